/*
 * Keeps one WebSocket connection to a server that sends JSON-RPC messages, and retries with a
 * doubling delay after each failure. ConnectAsync runs the retry loop and, once connected, starts
 * ReceiveMessagesAsync on a pool thread. That loop decodes each text message and sends it one of
 * three ways: install progress goes to the splash screen, portfolio download events go to the
 * window progress bars, and anything else goes to HandleHttpResponse, which opens, closes or
 * searches windows. Receiving runs off the main thread, so all work on Unity objects is queued to
 * UnityMainThreadDispatcher, and EnqueueAsync lets the loop await that queued work. The send path
 * and the receive path both call ConnectAsync again when auto-reconnect is on and an address is
 * known.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Telemetry;
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class WebSocketClient : MonoBehaviour
{
    /// <summary>
    /// Every handler reaches the splash screen, the workspace windows, the camera and the save
    /// queue through this reference, and none of them checks it for null.
    /// </summary>
    public GameManager gameManager;

    /// <summary>
    /// ConnectAsync replaces this whenever it is not open, and again after a failed attempt leaves
    /// it aborted or closed. Disconnect can set it to null, and the send and receive paths check
    /// for that.
    /// </summary>
    private ClientWebSocket _client;
    /// <summary>
    /// Remembered from the last ConnectAsync call that got past the gate. While it is null, neither
    /// sending nor receiving tries to reconnect.
    /// </summary>
    private Uri _serverUri;
    /// <summary>
    /// Connect, send and receive all share this source, so the single Cancel in Disconnect reaches
    /// all three. ConnectAsync replaces it once it has been cancelled.
    /// </summary>
    private CancellationTokenSource _cts;
    private InitHttp initHttp;
    /// <summary>
    /// Checked and set under _connectGate so that only one retry loop runs at a time; cleared when
    /// that loop ends.
    /// </summary>
    private bool _isConnecting;
    private readonly object _connectGate = new object();
    private bool _autoReconnect = true;
    /// <summary>
    /// Retry delays in milliseconds. The delay is doubled before the first wait, so the waits run
    /// 2, 4, 8, 16 and then 30 seconds for every later attempt.
    /// </summary>
    private int _baseDelay = 1000;
    private int _maxDelay = 30000;
    /// <summary>
    /// The last whole percentage seen while an install reported InProgress. If it is still zero
    /// when Completed arrives, no progress was shown, and the splash screen is reset.
    /// </summary>
    private int lastProgressPercentage = 0;

#pragma warning disable IL2026
    /// <summary>
    /// Keeps retrying until a connection succeeds or Disconnect is called. It returns early only
    /// when a loop is already running or the socket is already open, so the caller's await can last
    /// as long as the service is down.
    /// </summary>
    public async Task ConnectAsync(string serverAddress)
    {
        // The receive loop and SendMessageAsync can both call this at the same time, from different
        // threads. The flag, checked and set under the lock, lets only one retry loop run.
        lock (_connectGate)
        {
            if (_isConnecting)
            {
                Debug.Log("Connection attempt already in progress. Skipping.");
                return;
            }

            _isConnecting = true;
        }
        // Stored on every call that gets past the gate, including one that then finds the socket
        // already open, so later reconnects use this address.
        _serverUri = new Uri(serverAddress);

        // A ClientWebSocket cannot connect again once it has been used (closed by either side or
        // aborted), so a new one is made here unless the socket is open.
        if (_client == null || _client.State != WebSocketState.Open)
        {
            _client = new ClientWebSocket();
            Debug.Log("Created new WebSocket client instance.");
        }
        else if (_client.State == WebSocketState.Open)
        {
            // This branch is reached only with an open socket. No loop will run, so the flag is
            // cleared here before returning.
            Debug.Log("WebSocket is already connected.");
            _isConnecting = false;
            return;
        }

        // A cancelled source is replaced, so ConnectAsync can run again after Disconnect. A source
        // that has not been cancelled is kept, because a running receive loop still shares it.
        if (_cts == null || _cts.IsCancellationRequested)
        {
            _cts = new CancellationTokenSource();
        }

        // The retry delay is doubled before each wait; the trace is at the catch below.
        int delay = _baseDelay;
        bool connected = false;

        // Disconnect cancels the token and drops the client, which ends the retries.
        while (!connected && !_cts.IsCancellationRequested)
        {
            try
            {
                await _client.ConnectAsync(_serverUri, _cts.Token);
                Debug.Log("WebSocket connected successfully.");
                connected = true;
                // The receive loop is not awaited, so ConnectAsync returns as soon as it connects
                // while receiving goes on. The loop handles its own exceptions.
                _ = Task.Run(async () => await ReceiveMessagesAsync());
            }
            catch (Exception ex)
            {
                // Example: 1000 becomes 2000, then 4000, 8000, 16000, and 32000 clamped to 30000,
                // and it stays at 30000 after that. The log divides by 1000 as integers, so it
                // shows whole seconds.
                delay = Math.Min(_maxDelay, delay * 2);
                Debug.Log("WebSocket connection failed: " + ex.Message);
                Debug.Log($"Retrying in {delay / 1000} seconds...");

                // A failed attempt can leave the client aborted or closed, and such a client
                // cannot connect again. In that case it is replaced before the next attempt.
                if (_client != null && (_client.State == WebSocketState.Aborted || _client.State == WebSocketState.Closed))
                {
                    _client.Dispose();
                    _client = new ClientWebSocket();
                    Debug.Log("Recreated WebSocket client after failure.");
                }

                // This wait takes no token. After Disconnect, the loop sees the cancellation only
                // when the delay ends and the while condition is checked again.
                await Task.Delay(delay);
            }
        }

        // The loop repeats until it connects, so this point is reached without a connection only
        // when the token was cancelled.
        if (!connected)
        {
            Debug.LogError("Failed to establish WebSocket connection after all retry attempts.");
            try
            {
                Debug.LogWarning("WebSocketConnectionFailed: Failed to establish WebSocket connection after all retry attempts");
            }
            catch (Exception trackEx)
            {
                Debug.LogError("Failed to track WebSocket connection failure: " + trackEx.Message);
            }
        }

        // Clearing the flag lets a later call start a new retry loop.
        _isConnecting = false;
    }
#pragma warning restore IL2026

#pragma warning disable IL2026
    /// <summary>
    /// Sends one UTF-8 text message as a single final frame. If the socket is not open, and
    /// auto-reconnect is on with a known address, it awaits ConnectAsync, which may keep retrying
    /// for a long time. It then sends only if the socket is open by then; otherwise the message is
    /// dropped after the log. Any exception is logged and rethrown to the caller.
    /// </summary>
    public async Task SendMessageAsync(string message)
    {
        try
        {
            if (_client != null && _client.State == WebSocketState.Open)
            {
                byte[] responseBytes = Encoding.UTF8.GetBytes(message);
                // The send uses the shared token, so Disconnect cancels a send that is still in
                // progress.
                await _client.SendAsync(new ArraySegment<byte>(responseBytes), WebSocketMessageType.Text, true, _cts.Token);
                return;
            }

            Debug.LogError("WebSocket is not connected.");
            try
            {
                Debug.LogWarning("WebSocketNotConnected: Attempted to send message when WebSocket is not connected");
            }
            catch (Exception trackEx)
            {
                Debug.LogError("Failed to track WebSocket not connected error: " + trackEx.Message);
            }

            if (_autoReconnect && _serverUri != null)
            {
                Debug.Log("Attempting to reconnect before sending message...");
                // If another retry loop is already running, this call returns at once. If the
                // socket is not yet open at that point, the message is not sent.
                await ConnectAsync(_serverUri.ToString());

                if (_client != null && _client.State == WebSocketState.Open)
                {
                    byte[] responseBytes = Encoding.UTF8.GetBytes(message);
                    await _client.SendAsync(new ArraySegment<byte>(responseBytes), WebSocketMessageType.Text, true, _cts.Token);
                }
            }
        }
        catch (Exception ex)
        {
            try
            {
                Debug.LogWarning($"{ex}: Error sending WebSocket message");
            }
            catch (Exception trackEx)
            {
                Debug.LogError("Failed to track WebSocket send error: " + trackEx.Message);
            }
            // A bare throw rethrows the original exception with its stack trace after the warning
            // is logged.
            throw;
        }
    }
#pragma warning restore IL2026

#pragma warning disable IL2026
    /// <summary>
    /// Reads messages for as long as the socket stays open. A message longer than the 1024-byte
    /// buffer arrives in several parts, which are joined before it is decoded. Non-text frames are
    /// ignored.
    /// </summary>
    private async Task ReceiveMessagesAsync()
    {
        // One 1024-byte buffer is reused for every read; each read fills it from the start.
        var buffer = new ArraySegment<byte>(new byte[1024]);
        // Collects the parts of one message. It is emptied after each complete message, so bytes
        // never carry over into the next one.
        var message = new MemoryStream();
        // The catch blocks only record what failed. Logging and reconnecting happen after the try:
        // 1 means a WebSocket error, 2 means any other exception, and 0 means the loop ended
        // normally, with no reconnect.
        Exception webSocketException = null;
        int errorType = 0;

        try
        {
            // A close frame from the server moves the state out of Open. The loop then ends with
            // errorType still 0, so it does not reconnect.
            while (_client != null && _client.State == WebSocketState.Open)
            {
                var result = await _client.ReceiveAsync(buffer, _cts.Token);
                // Only the bytes read this time are appended. For example, a 2500-byte message
                // might arrive as 1024, 1024 and 452 bytes, and it is decoded only after the part
                // marked EndOfMessage.
                message.Write(buffer.Array, 0, result.Count);
                if (!result.EndOfMessage)
                {
                    continue;
                }
                var messageBytes = message.ToArray();
                // SetLength(0) empties the stream so the next message starts from the beginning.
                message.SetLength(0);

                if (result.MessageType == WebSocketMessageType.Text)
                {
                    var responseString = Encoding.UTF8.GetString(messageBytes);

                    try
                    {
                        // Malformed JSON goes to the JsonException handler below, which logs it,
                        // and the loop keeps reading.
                        var response = JsonSerializer.Deserialize<JsonRpcWebsocketResponse>(responseString);

                        // Download progress is routed by method name before Params is
                        // null-checked. Its handler runs on the main thread.
                        if (response.Method == "download_progress")
                        {
                            UnityMainThreadDispatcher.Instance().Enqueue(() => HandleDownloadProgress(response));
                        }
                        else if (response?.Params?.Result != null)
                        {
                            AppResult result2 = response.Params.Result;

                            if (result2.PortfolioEvent != null)
                            {
                                // The main thread adds and removes windows, so the list is copied there.
                                List<WindowEntity> windowEntities = null;
                                await EnqueueAsync(async () => windowEntities = gameManager.instantiateWindowController.mainWorkspace.windowEntities.ToList());

                                // EnqueueAsync is awaited, so windowEntities is filled before
                                // either branch reads it. Windows opened after the copy is taken
                                // get nothing from this event.
                                if (result2.PortfolioEvent.Action == "downloading")
                                {
                                    // Only portfolio or action windows that have a progress bar
                                    // are updated. Each one gets its own queued action, and
                                    // foreach gives every iteration its own windowEntity to
                                    // capture.
                                    foreach (var windowEntity in windowEntities)
                                    {
                                        if (windowEntity.isPortfolio || windowEntity.isActionWindow)
                                        {
                                            if (windowEntity.popupProgressbar != null)
                                            {
#pragma warning disable IL2026
                                                UnityMainThreadDispatcher.Instance().Enqueue(() =>
                                                {
                                                    if (!windowEntity.popupProgressbar.gameObject.activeSelf)
                                                    {
                                                        windowEntity.popupProgressbar.gameObject.SetActive(true);
                                                    }

                                                    // The panel loader is hidden while the progress bar
                                                    // is shown.
                                                    if (windowEntity.webviewController.panelLoader.gameObject.activeSelf)
                                                    {
                                                        windowEntity.webviewController.panelLoader.gameObject.SetActive(false);
                                                    }

                                                    // With Current 12, Total 48 and Percentage 25, this
                                                    // reads "12 MB /48 MB (25%)".
                                                    var text =
                                                        result2.PortfolioEvent.Current +
                                                        " MB /" +
                                                        result2.PortfolioEvent.Total +
                                                        " MB (" +
                                                        result2.PortfolioEvent.Percentage +
                                                        "%)";

                                                    // Percentage arrives as a string, is parsed with the
                                                    // invariant culture and is clamped, so "104.5" shows
                                                    // as 100.
                                                    windowEntity.popupProgressbar.UpdateProgress(Mathf.Clamp(float.Parse(result2.PortfolioEvent.Percentage, CultureInfo.InvariantCulture), 0f, 100f), text);
                                                });
#pragma warning restore IL2026
                                            }
                                        }
                                    }
                                }
                                else if (result2.PortfolioEvent.Action == "ready")
                                {
                                    // Every portfolio or action window is reloaded, whether or not
                                    // it was showing a progress bar; a bar still showing is hidden
                                    // first.
                                    foreach (var windowEntity in windowEntities)
                                    {
                                        if (windowEntity.isPortfolio || windowEntity.isActionWindow)
                                        {
#pragma warning disable IL2026
                                            UnityMainThreadDispatcher.Instance().Enqueue(async () =>
                                            {
                                                if (windowEntity.popupProgressbar != null && windowEntity.popupProgressbar.gameObject.activeSelf)
                                                {
                                                    windowEntity.popupProgressbar.gameObject.SetActive(false);
                                                }

                                                windowEntity.webviewController.webViewPrefab.WebView.Reload();
                                                await Task.Delay(1000);
                                            });
#pragma warning restore IL2026
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // HandleHttpResponse runs on the main thread inside a traced
                                // operation. The receive loop waits for it to return before it
                                // reads the next message, but the window work that it queues runs
                                // later.
                                await EnqueueAsync(async () =>
                                {
                                    await TracingUtility.TraceOperationAsync(
                                        "portfolio.request.initialization",
                                        async activity => await HandleHttpResponse(response, activity),
                                        new Dictionary<string, object> { { "component", "WebSocketClient" }, { "operation.type", "handle_portfolio_response" }, { "service.name", "oa-app" } });
                                });
                            }
                        }
                    }
                    catch (JsonException jex)
                    {
                        // Only the JSON failure is handled here. The socket stays open and the
                        // loop continues.
                        UnityEngine.Debug.LogError("Deserialization error: " + jex.Message);
                    }
                }
            }
        }
        catch (WebSocketException wex)
        {
            webSocketException = wex;
            errorType = 1;
        }
        catch (Exception ex)
        {
            webSocketException = ex;
            errorType = 2;
        }

        // Both failure kinds log the error and then reconnect with the stored address.
        // ConnectAsync skips the call if a retry loop is already running.
        switch (errorType)
        {
            case 1:
                UnityEngine.Debug.LogError("WebSocket error: " + webSocketException.Message);
                if (_autoReconnect && _serverUri != null)
                {
                    await ConnectAsync(_serverUri.ToString());
                }
                break;
            case 2:
                UnityEngine.Debug.LogError("Unexpected error in WebSocket receive loop: " + webSocketException.Message);
                if (_autoReconnect && _serverUri != null)
                {
                    await ConnectAsync(_serverUri.ToString());
                }
                break;
        }
    }
#pragma warning restore IL2026

#pragma warning disable IL2026
    /// <summary>
    /// Turns the dispatcher's fire-and-forget queue into an awaitable task. The returned task
    /// completes when the queued function's task finishes, or fails with that function's exception.
    /// It stays pending until the dispatcher runs the action.
    /// </summary>
    public Task EnqueueAsync(Func<Task> task)
    {
        // The object result is always null; the task only signals completion or failure.
        var tcs = new TaskCompletionSource<object>();

        UnityMainThreadDispatcher.Instance().Enqueue(async () =>
        {
            try
            {
                await task();
                tcs.SetResult(null);
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }
        });

        return tcs.Task;
    }
#pragma warning restore IL2026

    private readonly Dictionary<string, object> websocketDict = new(){{"component", "WebSocketClient"},{"operation.type", "handle_http_response"},{"service.name", "oa-app"}};

    /// <summary>
    /// Called on the main thread for download_progress messages. It writes the install state, app
    /// name, version and percentage to the splash screen, then tracks the percentage so that an
    /// install that completes without any progress shown resets the splash screen. Exceptions are
    /// logged and not rethrown.
    /// </summary>
    public void HandleDownloadProgress(JsonRpcWebsocketResponse response)
    {
        try
        {
            AppInstallationStates appInstall = gameManager.splashScreenController.appInstallationStates;
            gameManager.splashScreenController.UpdateLoadingText($"{appInstall} {response.Params.Result.AppName.UppercaseFirst()}");
            // For example, "v.1.2" becomes "Version 1.2", and a null version shows as empty text.
            gameManager.splashScreenController.UpdateVersionText(response.Params.Result.ContainerVersion?.Replace("v.", "Version ") ?? "");
            gameManager.splashScreenController.UpdateProgress(response.Params.Result.Percentage);

            if (response.Params.Result.Status == "InProgress")
            {
                // The cast truncates, so 42.9 is stored as 42. A run whose last InProgress value
                // was below 1 still counts as zero when it completes.
                lastProgressPercentage = (int)response.Params.Result.Percentage;
            }
            else if (response.Params.Result.Status == "Completed")
            {
                if (lastProgressPercentage == 0)
                {
                    gameManager.splashScreenController.ResetSplashScreen();
                }
                // Cleared so the next install starts from zero.
                lastProgressPercentage = 0;
            }
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError("Error handling download progress: " + ex.Message);
        }
    }

#pragma warning disable IL2026
    /// <summary>
    /// Handles HTTP responses from websocket messages.
    /// </summary>
    public async Task HandleHttpResponse(JsonRpcWebsocketResponse response, Activity activity)
    {
        try
        {
            // An incomplete payload is marked on the activity and dropped before anything is
            // queued.
            if (response == null || response.Params == null || response.Params.Result == null)
            {
                activity?.SetTag("response.valid", false);
                TracingUtility.AddEvent("portfolio.response.invalid");
                UnityEngine.Debug.LogError("Invalid response payload");
                activity?.SetStatus(ActivityStatusCode.Error, "Invalid response payload");
                return;
            }

            activity?.SetTag("handler.name", "portfolio.http_response");
            // These values are copied into locals, which the queued functions below capture and
            // read after this method has returned.
            string title = response.Params.Result.Title;
            string action = response.Params.Result.Action;
            string id = response.Params.Result.Id;
            bool active = response.Params.Result.Active;
            string position = response.Params.Result.Position;
            float[] coordinates = response.Params.Result.Coordinates;
            float[] size = response.Params.Result.Size;
            int[] contentResolution = response.Params.Result.ContentResolution;
            string type = response.Params.Result.Type;
            string url = response.Params.Result.Url;
            string propertyId = response.Params.Result.PropertyId;

            // Null arrays are logged as empty. A null action throws in ToUpper, and the outer
            // catch records it.
            UnityEngine.Debug.Log($"Property: {propertyId}, Action: {action.ToUpper()}, ID: {id}, Active: {active}, Position: {position}, Coordinates: {string.Join(",", coordinates ?? new float[] { })}, Size: {string.Join(",", size ?? new float[] { })}, Content Resolution: {string.Join(",", contentResolution ?? new int[] { })}, Type: {type}, URL: {url}");

            activity?.SetTag("portfolio.window.id", id);
            activity?.SetTag("portfolio.window.title", title);
            activity?.SetTag("portfolio.window.action", action);
            activity?.SetTag("portfolio.window.active", active);
            activity?.SetTag("portfolio.window.type", type);
            activity?.SetTag("portfolio.window.url", url);

            TracingUtility.AddEvent("portfolio.response.received", new Dictionary<string, object> {{"action", action}, {"window.id", id}, {"active", active}});

            // The active window is captured once. The queued actions work on it even if another
            // window becomes active before they run.
            var windowEntity = gameManager.activeWindow;

            // Because the action is upper-cased, "init", "Init" and "INIT" all select the same
            // case.
            switch (action.ToUpper())
            {
                case "INIT":
                    TracingUtility.AddEvent("portfolio.window.init.start");
                    UnityMainThreadDispatcher.Instance().Enqueue(() => 
                    {
                        if (windowEntity?.controlWindow != null)
                        {
                            // A window with an empty websocketId takes the message id. One that
                            // already has an id is set to its property id instead. For example, ""
                            // becomes "abc", and a later INIT replaces "abc" with
                            // windowSettings.propertyId.
                            windowEntity.websocketId = windowEntity.websocketId == "" ? id : windowEntity.windowSettings.propertyId;
                        }
                        // The status is set when the queued action runs, after HandleHttpResponse
                        // has already returned.
                        activity.SetStatus(ActivityStatusCode.Ok);
                    });
                    TracingUtility.AddEvent("portfolio.window.init.dispatched");
                    break;
                case "CLOSE":
                    TracingUtility.AddEvent("portfolio.window.close.start");
                    // The local async void function is queued as a plain action, so nothing awaits
                    // it. Its exceptions are caught inside and recorded on the activity.
                    async void CloseWindow()
                    {
                        try
                        {
                            // The action windows are read before CleanUpActionWindows runs, and
                            // every window in that list is then closed.
                            var actionWindows = windowEntity?.actionWindows;
                            gameManager.instantiateWindowController.CleanUpActionWindows();

                            foreach (var window in actionWindows ?? Enumerable.Empty<WindowEntity>())
                            {
                                window?.controlWindow?.CloseWindow();
                            }

                            if (windowEntity?.controlWindow != null)
                            {
                                // The save is awaited, so the window closes only after its save
                                // request has been queued.
                                await gameManager.persistencyManager.queueHttpController.QueueSaveRequest(windowEntity, false, true);
                                windowEntity.controlWindow.CloseWindow();
                            }
                            
                            // Leaving full screen clears the current window, shows the home bar
                            // again and moves the camera back to its original position.
                            if (gameManager.controlHeaderState.isFullScreen)
                            {
                                gameManager.controlHeaderState.currentWindowEntity = null;
                                gameManager.homebarController.gameObject.SetActive(true);
                                gameManager.cameraController.SetCameraOriginalPosition();
                                gameManager.controlHeaderState.isFullScreen = false;
                            }

                            // The coroutine runs on this component.
                            StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(false));
                            activity?.SetStatus(ActivityStatusCode.Ok);
                        }
                        catch (Exception ex)
                        {
                            TelemetryHelper.SetCatchExceptionTag(activity, ex, "portfolio.window.close");
                        }
                    }
                    UnityMainThreadDispatcher.Instance().Enqueue(CloseWindow);
                    TracingUtility.AddEvent("portfolio.window.close.dispatched");
                    break;
                case "SEARCH":
                    TracingUtility.AddEvent("portfolio.window.search.start");
                    async void SearchWindow()
                    {
                        try
                        {
                            // Unlike CLOSE, cleanup runs before the list is read. The main window
                            // stays open and is saved after a one-second wait and a second
                            // cleanup.
                            gameManager.instantiateWindowController.CleanUpActionWindows();
                            var actionWindows = windowEntity?.actionWindows;

                            foreach (var window in actionWindows ?? Enumerable.Empty<WindowEntity>())
                            {
                                window.controlWindow.CloseWindow();
                            }

                            await Task.Delay(1000);
                            gameManager.instantiateWindowController.CleanUpActionWindows();
                            await gameManager.persistencyManager.queueHttpController.QueueSaveRequest(windowEntity, true);
                            activity?.SetStatus(ActivityStatusCode.Ok);
                        }
                        catch (Exception ex)
                        {
                            TelemetryHelper.SetCatchExceptionTag(activity, ex, "portfolio.window.search");
                            UnityEngine.Debug.LogError("Error searching window: " + ex.Message);
                        }
                    }
                    UnityMainThreadDispatcher.Instance().Enqueue(SearchWindow);
                    TracingUtility.AddEvent("portfolio.window.search.dispatched");
                    break;
                default:
                    TracingUtility.AddEvent("portfolio.window.action.start");
                    // When active is false, it closes action windows that share the message's
                    // title. When active is true, it opens one only if no action window has that
                    // title yet. In both cases it then waits 100 ms, cleans up and saves the main
                    // window.
                    async void AddWindow()
                    {
                        try
                        {
                            if (!active)
                            {
                                TracingUtility.AddEvent("portfolio.window.action.destroy");
                                var actionWindows = windowEntity.actionWindows;
                                gameManager.instantiateWindowController.CleanUpActionWindows();
                                
                                foreach (var window in actionWindows)
                                {
                                    // Only visible windows with the same title are closed; the
                                    // main window itself is never closed here.
                                    if (window != null && window.gameObject.activeInHierarchy && window != windowEntity && title == window.windowSettings.title)
                                    {
                                        window.controlWindow.CloseWindow();
                                    }
                                }
                            }
                            else
                            {
                                var actionWindows = windowEntity.actionWindows;
                                gameManager.instantiateWindowController.CleanUpActionWindows();
                                var hasWindow = false;

                                foreach (var window in actionWindows)
                                {
                                    // Unlike the closing branch, this counts inactive windows too,
                                    // so a hidden window with the same title also blocks a new
                                    // one.
                                    if (window != null && title == window.windowSettings.title)
                                    {
                                        hasWindow = true;
                                    }
                                }

                                if (!hasWindow)
                                {
                                    TracingUtility.AddEvent("portfolio.window.action.instantiate");
                                    // The new window is placed relative to the mouse point on the
                                    // plane at the main window's depth.
                                    var mouseWorldPosition = WindowHelper.GetMouseWorldOnPlane(windowEntity.transform.position.z, gameManager.cameraController.mainCamera);
                                    // In full screen with scale[0] = 6 and coordinates[0] = 1, the
                                    // offset is 1 × 2 × 2.75 = 5.5. Outside full screen,
                                    // coordinates[0] is added unchanged.
                                    float originalPositionX = mouseWorldPosition.x + (gameManager.controlHeaderState.isFullScreen ? coordinates[0] * (gameManager.activeWindow.windowSettings.scale[0] / 3) * 2.75f : coordinates[0]);
                                    // In full screen with scale[1] = 6 (below 7, so the factor is
                                    // 2): coordinates[1] = 1 gives 1 × 2 × 2 + 0 = 4, and -1 gives
                                    // -4 + -1 = -5. With scale 9, 1 × 3 × 2.5 gives 7.5.
                                    float originalPositionY = mouseWorldPosition.y + (gameManager.controlHeaderState.isFullScreen ? coordinates[1] * (gameManager.activeWindow.windowSettings.scale[1] / 3f) * (gameManager.activeWindow.windowSettings.scale[1] < 7 ? 2f : 2.5f) + (coordinates[1] > 0 ? 0 : coordinates[1]) : coordinates[1]);

                                    try
                                    {
                                        activity.SetTag("window.title", title);
                                        activity.SetTag("window.id", id);
                                        activity.SetTag("window.type", type);
                                        // coordinates needs two entries and size needs three. A
                                        // shorter array throws into the outer catch, and the save
                                        // below is skipped.
                                        await gameManager.instantiateWindowController.InstantiateActionWindow(title, new(originalPositionX, originalPositionY, windowEntity.windowSettings.position[2]), url, true, new(size[0], size[1], size[2]), contentResolution, propertyId);
                                        // The property id is stored on the main window only after
                                        // the new window has been created.
                                        windowEntity.windowSettings.propertyId = propertyId;

                                        activity?.SetStatus(ActivityStatusCode.Ok);
                                    }
                                    catch (Exception ex)
                                    {
                                        TelemetryHelper.SetCatchExceptionTag(activity, ex, "portfolio.window.instantiate");
                                        UnityEngine.Debug.LogError("Error instantiating window: " + ex.Message);
                                        // The rethrow sends the failure to the outer catch, so the
                                        // wait, cleanup and save below do not run.
                                        throw;
                                    }
                                }
                            }

                            // After the short wait, the action windows are cleaned up again before
                            // the main window is saved.
                            await Task.Delay(100);
                            gameManager.instantiateWindowController.CleanUpActionWindows();
                            await gameManager.persistencyManager.queueHttpController.QueueSaveRequest(windowEntity, true);
                        }
                        catch (Exception ex)
                        {
                            TelemetryHelper.SetCatchExceptionTag(activity, ex, "portfolio.window.default", false);
                            UnityEngine.Debug.LogError("Error initializing or close window: " + ex.Message);
                        }
                    }
                    UnityMainThreadDispatcher.Instance().Enqueue(AddWindow);
                    TracingUtility.AddEvent("portfolio.window.action.dispatched");
                    break;
            }
        }
        catch (Exception ex)
        {
            // Only failures that happen before anything is queued land here. Errors inside queued
            // functions are caught within those functions.
            TelemetryHelper.SetCatchExceptionTag(activity, ex, "portfolio.http_response");
            UnityEngine.Debug.LogError(string.Format("Error handling HTTP response: {0} {1}", activity, ex.Message));
        }
    }
#pragma warning restore IL2026

    /// <summary>
    /// Cancels the shared token, which cancels pending connect, send and receive calls, then
    /// disposes the client unless it is already closed. A closed client is kept, and the next
    /// ConnectAsync replaces it.
    /// </summary>
    public void Disconnect()
    {
        if (_cts != null)
        {
            _cts.Cancel();
        }
        if (_client != null && _client.State != WebSocketState.Closed)
        {
            _client.Dispose();
            _client = null;
        }
    }

    /// <summary>
    /// Read when a send finds the socket not open and after the receive loop fails. A retry loop
    /// that is already running is not affected.
    /// </summary>
    public void SetAutoReconnect(bool enabled)
    {
        _autoReconnect = enabled;
    }

    private void Awake() {
        // Instance is called here, in Awake on the main thread, before the receive loop first
        // calls it from a pool thread.
        UnityMainThreadDispatcher.Instance();
    }
}
