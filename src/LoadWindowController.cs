/*
 * Restores saved workspaces and their windows at startup and drives the splash screen while it
 * does so. LoadWorkspacesWithApps first polls a local HTTP status endpoint through
 * WaitUntilRequestIsReady and IsRequestReady until it answers "ready". It then loads workspace
 * settings and runs InitializePortfolio, which animates the progress bar until the active webview
 * is initialized. Next it walks each workspace's app settings JSON and recreates portal, app (with
 * child windows) and browser windows through the instantiate controller, while
 * LoadWindowsWorkspace recreates the tutorial window. listOfWindowTitles and offsetTimer are reset
 * for each workspace and feed the second progress pass and the pause after it.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Expects a PersistencyManager on the same GameObject and an InitHttp somewhere in the scene;
/// Start resolves both, so LoadWorkspacesWithApps must not run before Start.
/// </summary>
public class LoadWindowController : MonoBehaviour
{
    private PersistencyManager persistencyManager;
    private InitHttp initHttp;
    private InstantiateWindowController instantiateWindowController;
    private WorkspaceController workspaceController;
    /// <summary>
    /// Titles of the windows restored in the workspace being processed; they become the labels of
    /// the second progress pass.
    /// </summary>
    public List<string> listOfWindowTitles = new List<string>();
    /// <summary>
    /// Seconds added per non-portal window, child windows included, at 2.5 each; sets the length of
    /// the pause at the end of each workspace.
    /// </summary>
    public float offsetTimer = 0f;
    /// <summary>
    /// Passed to InitializePortfolio as the per-window time of the first progress pass over the
    /// single "Portfolio" title.
    /// </summary>
    private static int avgInitializationTime = 60;
    private HttpRequestNode httpRequestNode;
    /// <summary>
    /// Milliseconds awaited between steps of the progress fill loop in InitializePortfolio.
    /// </summary>
    private static int spf = 17;
    /// <summary>
    /// Shared between the tracking callback and the fill loop, so the loop continues from the value
    /// the coroutine last reported.
    /// </summary>
    private float _progress = 0;

    public void Start()
    {
        persistencyManager = this.GetComponent<PersistencyManager>();
        initHttp = FindFirstObjectByType<InitHttp>();
        instantiateWindowController = persistencyManager.gameManager.instantiateWindowController;
        httpRequestNode = initHttp.httpRequestNode;
    }

    /// <summary>
    /// Being async void, callers cannot await it; exceptions inside the try are caught and logged,
    /// and the finishing steps after the catch still run.
    /// </summary>
    public async void LoadWorkspacesWithApps()
    {
        try
        {
            await WaitUntilRequestIsReady();
            await Task.Delay(1000);
            // get settings from database and load them
            await persistencyManager.loadWorkspaceController.LoadWorkspaceSettings();

            // First progress pass, labelled "Initializing Portfolio App"; it returns only after
            // the active webview is initialized and the bar has reached 100.
            await InitializePortfolio(true, avgInitializationTime, new List<string> { "Portfolio" });
            await Task.Delay(1000);

            // after instatiating the workspaces, we will need to instatiate the apps and windows in the workspaces
            initHttp.appInstallationStates = AppInstallationStates.InitializingWindow;
            // Holds the greatest stored z among restored windows; it is only logged.
            var largestZ = 0f;

            if (initHttp.workspaces != null)
            {
                foreach (var workspace in initHttp.workspaces)
                {
                    if (workspace == null && workspace.Name != "Main") continue;

                    // Each workspace counts and lists only its own windows.
                    listOfWindowTitles = new List<string>();
                    offsetTimer = 0f;

                    // we need to load tutorial app and workspace properties whether a window was instantiate
                    LoadWindowsWorkspace(workspace);

                    foreach (var kvp in workspace.Apps)
                    {
                        // Apps whose Settings is absent or not a JSON array are skipped; each
                        // array element is one stored window.
                        if (kvp.Value.Settings is not { } settingsArray || settingsArray.ValueKind != JsonValueKind.Array)
                            continue;

                        foreach (var window in settingsArray.EnumerateArray())
                        {
                            // props, status, id, appid, position, portal_workspace_position, size,
                            // name, url and propertyid are required; GetProperty throws on a
                            // missing one, which ends the whole restore in the catch below.
                            var props = window.GetProperty("props");
                            // Windows stored with status 1 are not restored and get no one-second
                            // pause.
                            if (props.GetProperty("status").GetInt32() == 1) continue;

                            var id = window.GetProperty("id").GetString();
                            var appId = props.GetProperty("appid").GetString();
                            var position = props.GetProperty("position");
                            var portalWsPosition = props.GetProperty("portal_workspace_position");
                            var size = props.GetProperty("size");
                            var name = props.GetProperty("name").GetString();
                            var url = props.GetProperty("url").GetString();
                            var propertyId = props.GetProperty("propertyid").GetString();
                            // window_type, workspaceid and portal_workspace_id are optional and
                            // default to an empty string. An empty type matches no branch below,
                            // so no window is created, but its title is still listed and 2.5 s is
                            // still added.
                            var windowType = props.TryGetProperty("window_type", out var wt) ? wt.GetString() : "";
                            var wsId = props.TryGetProperty("workspaceid", out var ws) ? ws.GetString() : "";
                            var portalWsId = props.TryGetProperty("portal_workspace_id", out var portalWs) ? portalWs.GetString() : "";

                            // track window title
                            listOfWindowTitles.Add(name);

                            // build Vector3s from arrays
                            var pos = new Vector3(position[0].GetSingle(), position[1].GetSingle(), position[2].GetSingle());
                            // portal_workspace_position is read for every window, not just
                            // portals, so app and browser entries must carry it with three numbers
                            // too.
                            var portalPos = new Vector3(portalWsPosition[0].GetSingle(), portalWsPosition[1].GetSingle(), portalWsPosition[2].GetSingle());
                            var sizeVector = new Vector3(size[0].GetSingle(), size[1].GetSingle(), size[2].GetSingle());

                            if (windowType == WindowType.Portal.ToString())
                            {
                                // Portal windows are awaited and add nothing to offsetTimer, so
                                // they do not lengthen the end-of-workspace pause.
                                await persistencyManager.gameManager.instantiateWindowController.InstantiatePortalWindow(
                                    id, appId, name, portalWsId, wsId,
                                    pos, portalPos, sizeVector,
                                    null, true
                                );
                            }
                            else
                            {
                                offsetTimer += 2.5f;

                                if (windowType == WindowType.App.ToString())
                                {
                                    // Not awaited. The three trailing flags are false here; child
                                    // windows pass true as the second and the tutorial window in
                                    // LoadWindowsWorkspace passes true as the third.
                                    persistencyManager.gameManager.instantiateWindowController.InstantiateApp(
                                        wsId, id, appId, propertyId, name, url,
                                        pos, sizeVector,
                                        null, true, false, false
                                    );

                                    // An app's optional "windows" array holds child windows. Each
                                    // needs name, propertyid, appid, position, size and url, and
                                    // adds a title and 2.5 s like a top-level window.
                                    if (props.TryGetProperty("windows", out var windows))
                                    {
                                        foreach (var childWindow in windows.EnumerateArray())
                                        {
                                            var childProps = childWindow.GetProperty("props");
                                            var childName = childProps.GetProperty("name").GetString();
                                            var childPropertyId = childProps.GetProperty("propertyid").GetString();
                                            var childAppId = childProps.GetProperty("appid").GetString();
                                            var childPosition = childProps.GetProperty("position");
                                            var childSize = childProps.GetProperty("size");
                                            var childUrl = childProps.GetProperty("url").GetString();

                                            var childPos = new Vector3(childPosition[0].GetSingle(), childPosition[1].GetSingle(), childPosition[2].GetSingle());
                                            var childSizeVector = new Vector3(childSize[0].GetSingle(), childSize[1].GetSingle(), childSize[2].GetSingle());

                                            listOfWindowTitles.Add(childName);
                                            offsetTimer += 2.5f;
                                            // Child windows are stored without an id of their own.
                                            persistencyManager.gameManager.instantiateWindowController.InstantiateApp(
                                                wsId, "", childAppId, childPropertyId, childName, childUrl,
                                                childPos, childSizeVector,
                                                null, true, true, false
                                            );
                                        }
                                    }
                                }
                                else if (windowType == WindowType.Browser.ToString())
                                {
                                    persistencyManager.gameManager.instantiateWindowController.InstantiateBrowser(
                                        wsId, id, appId, propertyId, name, url,
                                        pos, sizeVector,
                                        null, true, false, false
                                    );
                                }
                            }

                            if (pos.z > largestZ)
                            {
                                largestZ = pos.z;
                                Debug.Log($"largestZ: {largestZ}");
                            }

                            // One-second pause after every restored window, including ones whose
                            // type matched no branch.
                            await Task.Delay(1000);
                        }
                    }

                    persistencyManager.gameManager.splashScreenController.UpdateVersionText("");

                    if (listOfWindowTitles.Count > 0)
                    {
                        // Second progress pass over this workspace's titles at 2.5 s each. With
                        // false, InitializePortfolio only starts the tracking coroutine and
                        // returns at once, so this await does not wait for the bar.
                        await InitializePortfolio(false, 2.5f, listOfWindowTitles);
                    }
                    else
                    {
                        persistencyManager.gameManager.splashScreenController.UpdateLoadingText("Starting OA-App");
                    }
                    // Each workspace waits for its own windows, 2.5 s per window plus 2 s. For
                    // example, four windows give a 12 s pause.
                    await Task.Delay((int)(offsetTimer * 1000) + 2000);
                }
            }
        }
        catch (Exception ex)
        {
            // Only the message is logged, and the steps below still run, so the splash screen is
            // dismissed even after a failed restore.
            Debug.LogError($"Error in LoadWorkspacesWithApps: {ex.Message}");
        }

        await persistencyManager.gameManager.webviewUtility.SetPortfolioActionWindowButton();
        persistencyManager.gameManager.workspaceController.SetPreviousWorkspace();
        persistencyManager.gameManager.workspaceController.WorkspaceChanged(
            persistencyManager.gameManager.workspaceController.currentWorkspace,
            true
        );
        persistencyManager.gameManager.splashScreenController.gameObject.SetActive(false);
        // Ready is set only after the splash screen is hidden, replacing the InitializingWindow
        // and InitializingPortfolio states set earlier.
        initHttp.appInstallationStates = AppInstallationStates.Ready;

        persistencyManager.gameManager.homebarController.hzController.InitHZController();
    }

    /// <summary>
    /// Sets InitializingPortfolio and starts the splash controller's TrackLoadingProgress
    /// coroutine, whose callback shows the current title and percentage. With
    /// isPortfolioInitialization false it returns right after that and leaves the coroutine
    /// running. With true it waits for the active window's webview, stops coroutines and fills the
    /// bar to 100 itself.
    /// </summary>
    private async Task InitializePortfolio(bool isPortfolioInitialization, float timePerWindow, List<string> windowTitles = null)
    {
        // Label suffix: "App" for the first pass and "Window" for per-workspace passes, as in
        // "Initializing Portfolio App".
        var category = isPortfolioInitialization ? "App" : "Window";
        initHttp.appInstallationStates = AppInstallationStates.InitializingPortfolio;
        persistencyManager.gameManager.splashScreenController.HandleOnAppInstallationStatesChanged(initHttp.appInstallationStates);
        StartCoroutine(persistencyManager.gameManager.splashScreenController.TrackLoadingProgress(windowTitles, timePerWindow, (progress, currentTitle) =>
        {
            persistencyManager.gameManager.splashScreenController.UpdateLoadingText($"Initializing {currentTitle} {category}");
            persistencyManager.gameManager.splashScreenController.UpdateProgress(progress * 100);
            
            if (isPortfolioInitialization)
            {
                // Only the first pass stores progress here, since only it runs the fill loop that
                // starts from _progress.
                _progress = progress * 100;
            }
        }));

        if (!isPortfolioInitialization)
            return;
        // wait until animation is visible

        await persistencyManager.gameManager.activeWindow.webviewController.webViewPrefab.WaitUntilInitialized();

        // Stops the tracking coroutine so its callback no longer writes label and progress while
        // the loop takes over; it also stops every other coroutine started on this component.
        StopAllCoroutines();
        while (_progress < 100)
        {
            // Range(1, 3) on ints yields 1 or 2 and the float part adds 0.1 to 0.3, so each step
            // is 1.1 to 2.3; from 40, passing 100 takes about 27 to 55 steps.
            _progress += UnityEngine.Random.Range(1, 3) + UnityEngine.Random.Range(0.1f, .3f);

            persistencyManager.gameManager.splashScreenController.UpdateLoadingText(
                $"Initializing {(windowTitles != null && windowTitles.Count > 0 ? windowTitles[0] : "")} {category}");

            // The last step can overshoot 100, so the shown value is clamped.
            persistencyManager.gameManager.splashScreenController.UpdateProgress(Mathf.Clamp(_progress, 0, 100));   

            await Task.Delay(spf);
        }

        persistencyManager.gameManager.splashScreenController.UpdateProgress(100);
    }

    /// <summary>
    /// Looks through the workspace's Windows array for the entry with id "tutorialguid" and
    /// restores it as an app unless its status is 1, then hides the initial tutorial window. Every
    /// element must have an id; other entries are ignored. It runs synchronously before the
    /// workspace's apps are restored.
    /// </summary>
    void LoadWindowsWorkspace(Workspace workspace)
    {
        if (workspace.Windows is { } windows && windows.ValueKind == JsonValueKind.Array)
        {
            foreach (var window in windows.EnumerateArray())
            {
                var windowId = window.GetProperty("id").GetString();

                // each workspace has a tutorial window, that will be loaded too, but will be the featured "tutorial" app.
                if (windowId == "tutorialguid")
                {
                    var props = window.GetProperty("props");

                    if (props.GetProperty("status").GetInt32() == 1)
                    {
                        continue;
                    }
                    var appId = props.GetProperty("appid").GetString();
                    var position = props.GetProperty("position");
                    var size = props.GetProperty("size");
                    var name = props.GetProperty("name").GetString();
                    var url = props.GetProperty("url").GetString();
                    // workspaceid is optional and defaults to an empty string; appid, position,
                    // size, name and url are required.
                    string wsId = props.TryGetProperty("workspaceid", out var id) ? id.GetString() : "";


                    Vector3 positionVector = new Vector3(position[0].GetSingle(), position[1].GetSingle(), position[2].GetSingle());
                    Vector3 sizeVector = new Vector3(size[0].GetSingle(), size[1].GetSingle(), size[2].GetSingle());

                    persistencyManager.gameManager.instantiateWindowController.InstantiateApp(wsId, windowId, appId, "", name, url, positionVector, sizeVector, null, true, false, true);
                    // hide the default window "tutorial", that will be instantiated on HomeBarController.Start()
                    persistencyManager.gameManager.instantiateWindowController.HideInitialTutorialWindow();
                }
            }
        }
    }
    
    /// <summary>
    /// Polls IsRequestReady once a second with no limit, so loading does not go on until the
    /// endpoint reports ready.
    /// </summary>
    public async Task WaitUntilRequestIsReady()
    {
        while (true)
        {
            // Check if request is ready
            var isReady = await IsRequestReady();
    
            if (isReady)
            {
                Debug.Log("Request is ready!");
                break; // Exit the loop when ready
            }
        
            Debug.Log("Request not ready, retrying...");
            await Task.Delay(1000); // Wait a bit before retrying
        }
    }

    /// <summary>
    /// Polls the operation with Task.Yield until it is done and returns the body text, or null for
    /// any non-success result; the using block disposes the request on both paths.
    /// </summary>
    public async Task<string> FetchStringFromUrl(string url)
    {
        using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
        {
            // Send the request and wait for it to complete
            var operation = webRequest.SendWebRequest();

            
            while (!operation.isDone)
            {
                await Task.Yield();
            }

            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"Request failed: {webRequest.error}");
                return null;
            }

            return webRequest.downloadHandler.text; // Return the string response
        }
    }

    public async Task<bool> IsRequestReady()
    {
        // The whole body is compared, so it must be exactly "ready" with nothing around it.
        var status = await FetchStringFromUrl("http://localhost:4004/about");
        Debug.Log($"FetchPortfolioStatus value: {status}");
        // Only "ready" lets loading start; "initializing", "downloading" or a failed request (null)
        // keep the wait loop in WaitUntilRequestIsReady going.
        return status == "ready";
    }
}
