/*
 * Lets the trackpad select, move, zoom and release windows. Update raycasts left clicks against
 * the Header and Webview layers and passes a hit to SetActiveWindow inside a traced operation. A
 * click on empty space, or Escape, marks the window for reset. While the user pans after a double
 * tap on a header, the window's target position moves with the pan and the camera may follow.
 * FixedUpdate eases the window's rigidbody toward that target. `activeWindow` is mirrored in
 * `gameManager.activeWindow`. Reset runs in two steps, in this order: OtelResetTrackpadWindowAsync
 * only records trace events, and ResetTrackpadWindow does the actual work.
 */
using OpenTelemetry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Vuplex.WebView;
using Debug = UnityEngine.Debug;

public class TrackpadWindowRules : MonoBehaviour
{
    /// <summary>
    /// Maximum number of seconds between two header taps for them to count as a double tap.
    /// </summary>
    private float timeThreshold = 0.5f;
    private CameraController cameraController;
    private GameManager gameManager;
    public float panSpeed = 2f;
    private float decay = 3f;
    /// <summary>
    /// Built each frame outside full screen and reused by the empty-space raycast later in the same
    /// Update.
    /// </summary>
    private Ray ray;

    /// <summary>
    /// Layer bitmasks; combined with | so one raycast can hit either layer.
    /// </summary>
    private int headerBorderMask;
    private int webviewBorderMask;

    /// <summary>
    /// Time.time of the last header tap; the reset sets it back to 0.
    /// </summary>
    private float lastTapTime;

    public WindowEntity activeWindow;

    public bool isDoubleTap;
    /// <summary>
    /// Set by Escape or by clicking empty space; cleared on mouse release or by the reset.
    /// </summary>
    public bool escPressed;
    public bool isOverlapped;
    private bool isHeaderHit;

    /// <summary>
    /// Offset from the camera to the mouse point on the window's z plane, recorded on a single tap.
    /// </summary>
    private Vector3 cameraDistance;

    private void Awake()
    {
        gameManager = GetComponent<GameManager>();

        cameraController = GameObject.FindWithTag("Player").GetComponent<CameraController>();

        headerBorderMask = LayerMask.GetMask("Header");
        webviewBorderMask = LayerMask.GetMask("Webview");
    }

    /// <summary>
    /// Because Update is async void, Unity does not wait for it; code after an await may resume in
    /// a later frame.
    /// </summary>
    private async void Update()
    {
        // unfocus input when user clicks the window (disables keyboard controls)
        if (Mouse.current.leftButton.wasPressedThisFrame)
            EventSystem.current.SetSelectedGameObject(null);

        if (!gameManager.controlHeaderState.isFullScreen)
        {
            ray = cameraController.mainCamera.ScreenPointToRay(Input.mousePosition);

            if (Mouse.current.leftButton.wasPressedThisFrame && cameraController.inputState == InputState.Trackpad && gameManager.cursorController.isDefaultCursor)
            {
                if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, headerBorderMask | webviewBorderMask))
                {
                    // Only header hits feed SetDoubleTap, so double taps on the webview body are
                    // never detected.
                    isHeaderHit = hit.collider.tag == "Header";

                    await Telemetry.TracingUtility.TraceOperationAsync(
                        "trackpad.window.activate",
                        async (activity) =>
                        {
                            await SetActiveWindow(activity, hit);
                        },
                        new Dictionary<string, object>
                        {
                            { "component", "TrackpadWindowRules" },
                            { "operation.type", "set_active_window" },
                            { "service.name", "oa-app" }
                        });
                }
            }
        }

        if (activeWindow != null)
        {
            if (!gameManager.controlHeaderState.isFullScreen)
            {
                if (Mouse.current.leftButton.wasPressedThisFrame && cameraController.inputState == InputState.Trackpad && gameManager.cursorController.isDefaultCursor)
                {
                    // user clicks anywhere that is not a button or window
                    if (!Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, headerBorderMask | webviewBorderMask))
                    {
                        await OtelResetTrackpadWindowAsync();
                        
                        escPressed = true;
                    }
                }
                // while panning, move the window along on double tap
                if (Math.Abs(gameManager.trackpadUtilities.panDeltaX) > 1f || Math.Abs(gameManager.trackpadUtilities.panDeltaY) > 1f)
                {
                    if (Keyboard.current.escapeKey.wasPressedThisFrame)
                    {
                        escPressed = true;
                    }
                    if (escPressed)
                    {
                        // Returning here skips the zoom, reset and release handling for this
                        // frame. escPressed stays set until the pan deltas drop below 1.
                        return;
                    }
                    if (isDoubleTap)
                    {
                        // The window's new target is clamped by GetFloorClamp against its current
                        // rigidbody position.
                        Vector3 targetPosition = gameManager.trackpadUtilities.GetTargetPosition(true, cameraController.lastZoom, activeWindow.gameObject, 1f, 1f, 1f);

                        activeWindow.targetPosition = cameraController.GetFloorClamp(activeWindow.rb.position, targetPosition);
                        
                        Vector3 viewportTargetPosition = gameManager.trackpadUtilities.GetTargetPosition(true, cameraController.lastZoom, cameraController.gameObject, 1f, 1f, 1f);
                        // Keeps the camera's current z, so only x and y follow the pan.
                        Vector3 cameraTargetPosition = new Vector3(viewportTargetPosition.x, viewportTargetPosition.y, cameraController.targetPosition.z);

                        // The camera follows only when the window is within 5% of a viewport edge
                        // and the pan pushes further outward.
                        if (IsWindowAtBorder(cameraTargetPosition))
                        {
                            cameraController.targetPosition = cameraTargetPosition;
                        }
                    }
                }
                // Runs once per zoom change, because lastZoom is synced to the trackpad zoom right
                // after. Scroll velocity is replaced with zoom × up × 1000, so a zoom of 0.2 gives
                // (0,200).
                if (cameraController.lastZoom != gameManager.trackpadUtilities.zoom && isDoubleTap)
                {
                    cameraController.scrollVelocity = Vector2.zero;

                    cameraController.scrollVelocity += gameManager.trackpadUtilities.zoom * Vector2.up * 1000;

                    // Uses the old lastZoom, which is assigned only on the next line, and adds the
                    // result to the current target.
                    activeWindow.targetPosition += gameManager.trackpadUtilities.GetTargetPosition(false, cameraController.lastZoom, activeWindow.gameObject, 1f, 1f, 1f);
                    cameraController.lastZoom = gameManager.trackpadUtilities.zoom;
                    cameraController.SetZoomState(cameraController.lastZoom);
                }
            }
            // once panning stops, reset the window on escape
            if (Math.Abs(gameManager.trackpadUtilities.panDeltaX) < 1f && Math.Abs(gameManager.trackpadUtilities.panDeltaY) < 1f)
            {
                if (escPressed || Keyboard.current.escapeKey.wasPressedThisFrame)
                {
                    if (activeWindow != null)
                    {
                        if (gameManager.controlHeaderState.isFullScreen)
                        {
                            // Full screen is left first, then the camera is reset, then the
                            // window.
                            await activeWindow.controlWindow.SetFullScreenStatus();
                        }
                        
                        cameraController.ResetCamera();
                        await ResetTrackpadWindow();
                    }
                }
            }
            if (Mouse.current.leftButton.wasReleasedThisFrame)
            {
                // Releasing the button clears the Escape and header-hit state for the next click.
                escPressed = false;
                isHeaderHit = false;
            }
        }
    }

    public void FixedUpdate()
    {
        // Exponential smoothing: each step covers 1 − exp(−scrollDecay·dt) of the remaining
        // distance. With scrollDecay 5 and dt 0.02, that is about 9.5%.
        if (activeWindow != null && activeWindow.targetPosition != activeWindow.rb.position)
        {
            // low decay constant gives smooth movement for a longer period
            Vector3 displacement = Vector3.Lerp(activeWindow.rb.position, activeWindow.targetPosition, 1 - Mathf.Exp(-cameraController.scrollDecay * Time.fixedDeltaTime));
            activeWindow.rb.MovePosition(cameraController.GetFloorClamp(activeWindow.rb.position, displacement));
            // The transform is also set directly, clamped from the rigidbody's position as well.
            activeWindow.transform.position = cameraController.GetFloorClamp(activeWindow.rb.position, displacement);
        }
    }

    /// <summary>
    /// When a hit is given, the window found from it replaces the windowEntity argument.
    /// </summary>
    public async Task SetActiveWindow(Activity activity, RaycastHit? hit = null, WindowEntity windowEntity = null)
    {
        try
        {
            activity?.SetTag("input.device", "trackpad");

            WindowEntity newActiveWindow = windowEntity;

            if (hit.HasValue)
            {
                // Lookup order: the WindowEntity on the collider's parent, then the
                // WebviewController's window on the grandparent, then the collider itself, then
                // the parent's first child.
                newActiveWindow = hit.Value.collider.transform.parent.gameObject.GetComponent<WindowEntity>()
                    ?? hit.Value.collider.transform.parent.parent.GetComponent<WebviewController>()?.windowEntity
                    ?? hit.Value.collider.transform.GetComponent<WindowEntity>()
                    ?? hit.Value.collider.transform.parent.GetChild(0).GetComponent<WindowEntity>();
            }
            
            if (newActiveWindow == null)
            {
                activity?.SetTag("window.not.found", true);
                activity?.SetStatus(ActivityStatusCode.Ok);
                return;
            }

            activity?.SetTag("window.id", newActiveWindow.windowSettings.guid);
            activity?.SetTag("window.title", newActiveWindow.windowSettings?.title);

            // Switching windows resets the previous one first, trace then reset, before adopting
            // the new one.
            if (activeWindow != newActiveWindow)
            {
                if (activeWindow != null)
                {
                    await OtelResetTrackpadWindowAsync();
                    Telemetry.TracingUtility.AddEvent("trackpad.window.reset_previous");
                    await ResetTrackpadWindow();
                }
              
                activeWindow = newActiveWindow;
                Telemetry.TracingUtility.AddEvent("trackpad.new.active_window");
                gameManager.activeWindow = activeWindow;
                
                if (activeWindow.windowType == WindowType.App || activeWindow.windowType == WindowType.Browser)
                {
                    activeWindow.webviewController.webViewPrefab.isActive = true;
                    Telemetry.TracingUtility.AddEvent("webview.activated");
                }

                activeWindow.headerEntity.headerUi.SetHeaderColor(true);
                Telemetry.TracingUtility.AddEvent("window.header.changed.active");
            }
            // The active window's colliders are disabled at once; re-enabling in the reset waits
            // 0.25 s.
            StartCoroutine(SetCollider(activeWindow, false));

            // Tap timing is updated only on a click frame and only while not already in double-tap
            // mode.
            if (Mouse.current.leftButton.wasPressedThisFrame && activeWindow != null && !isDoubleTap)
            {
                SetDoubleTap();
            }
            
            // Double-tap mode turns off the webview, starts the trackpad plugin, and resets the
            // mouse window rules in their trace-then-reset order.
            if (isDoubleTap)
            {
                Telemetry.TracingUtility.AddEvent("trackpad.window.navigation_mode");
                
                // to avoid trackpad scroll jiggle
                if (activeWindow.windowType == WindowType.App || activeWindow.windowType == WindowType.Browser)
                {
                    activeWindow.webviewController.SetWebviewActive(false);
                    Telemetry.TracingUtility.AddEvent("webview.deactivated");
                }
                
                StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(true, 0.5f));
                Telemetry.TracingUtility.AddEvent("trackpad.plugin.started");
                
                await gameManager.mouseWindowRules.OtelResetMouseWindowAsync();
                await gameManager.mouseWindowRules.ResetMouseWindow();
                Telemetry.TracingUtility.AddEvent("mouse.window.reset");
            }
            else
            {
                cameraDistance = cameraController.transform.position - WindowHelper.GetMouseWorldOnPlane(activeWindow.transform.position.z, cameraController.mainCamera);

                activeWindow.controlWindow.controlWindowUi.SetSelectedButtons();
                Telemetry.TracingUtility.AddEvent("window.ui.changed");
            }
            
            activity?.SetStatus(ActivityStatusCode.Ok);
            newActiveWindow = null;
        }
        catch (Exception ex)
        {
            Debug.LogError("Error in SetActiveWindow: " + ex.Message);
            TelemetryHelper.SetCatchExceptionTag(activity, ex, "trackpad.window.activate");
            // After logging and tagging, the exception is rethrown to TraceOperationAsync and from
            // there into Update.
            throw;
        }
    }
    
    public void SetWorkspaceParent()
    {
    }

    public void SetCameraParent()
    {
    }
    
    /// <summary>
    /// Calls the untraced reset directly; OtelResetTrackpadWindowAsync supplies the trace events
    /// separately.
    /// </summary>
    public async Task ResetTrackpadWindow()
    {
        // running this without otel to avoid overloading of trace data 
        await InternalResetTrackpadWindow();
    }

    public async Task InternalResetTrackpadWindow()
    {
        try
        {
            // Re-enables colliders on gameManager.activeWindow after a delay; errors from starting
            // the coroutine are ignored.
            StartCoroutine(SetCollider(gameManager.activeWindow, true));
        }
        catch (Exception)
        {
        }

        try
        {
            if (activeWindow != null)
            {
                lastTapTime = 0f;
                // Setting the target to the current position stops FixedUpdate from moving the
                // window further.
                activeWindow.targetPosition = activeWindow.transform.position;
                activeWindow.controlWindow.controlWindowUi.SetDefaultButtons();
                gameManager.controlHeaderState.isFullScreen = false;

                // Windows whose guid string contains "tutorial" keep their webview active state.
                if (!activeWindow.windowSettings.guid.ToString().Contains("tutorial"))
                {
                    if (activeWindow.windowType == WindowType.App || activeWindow.windowType == WindowType.Browser)
                    {
                        activeWindow.webviewController.SetWebviewActive(false);
                        activeWindow.webviewController.webViewPrefab.isActive = false;
                    }
                }
                
                StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(true, 0.5f));
                activeWindow.headerEntity.headerUi.SetHeaderColor(false);

                // State is saved only once workspaces are loaded, tagging the window with the
                // current workspace id.
                if (gameManager.initHttp.workspaces != null)
                {
                    activeWindow.SetWindowSettings(activeWindow, string.Empty, gameManager.workspaceController.currentWorkspace.workspaceId, string.Empty, string.Empty, string.Empty, null, string.Empty, false);
                    await gameManager.persistencyManager.queueHttpController.QueueSaveRequest(activeWindow, saveTransform: true);
                }

                if (activeWindow != null && !activeWindow.windowSettings.guid.ToString().Contains("tutorial") && activeWindow.windowType != WindowType.Portal)
                {
                    // Blurs the focused page element so later keystrokes do not reach the webview;
                    // portal and tutorial windows are skipped.
                    await activeWindow.webviewController.webViewPrefab.WebView.ExecuteJavaScript("document.activeElement.blur();");
                }

                gameManager.webviewUtility.DisableAllWebviewInteractions();
                isDoubleTap = false;
                escPressed = false;
                isOverlapped = false;

                // Both references are cleared last, after the steps above have used activeWindow.
                activeWindow = null;
                gameManager.activeWindow = null;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error in InternalResetTrackpadWindow: " + e.Message);
            throw;
        }
    }

    public async Task OtelResetTrackpadWindowAsync()
    {
        // Wraps ExecuteResetTrackpadWindow in a traced operation with fixed component and
        // operation attributes.
        await Telemetry.TracingUtility.TraceOperationAsync(
            "reset.trackpad.window",
            async (activity) =>
            {
                await ExecuteResetTrackpadWindow(activity);
            },
            new Dictionary<string, object>
            {
                { "component", "TrackpadWindowRules" },
                { "operation.type", "reset_trackpad_window" },
                { "service.name", "oa-app" }
            });
    }

    /// <summary>
    /// Follows the same branch conditions as InternalResetTrackpadWindow, but only emits the
    /// matching trace events and changes no state.
    /// </summary>
    public async Task ExecuteResetTrackpadWindow(Activity activity)
    {
        try
        {
            if (activeWindow == null)
            {
                // With no active window, the span is tagged "window.not.found" and still ends with
                // status Ok.
                activity?.SetTag("window.not.found", true);
                activity?.SetStatus(ActivityStatusCode.Ok);
                return;
            }

            activity?.SetTag("window.id", activeWindow.windowSettings.guid);
            activity?.SetTag("window.title", activeWindow.windowSettings?.title);
            
            Telemetry.TracingUtility.AddEvent("colliders.enabled");

            Telemetry.TracingUtility.AddEvent("window.ui.reset");
            Telemetry.TracingUtility.AddEvent("fullscreen.disabled");

            if (!activeWindow.windowSettings.guid.ToString().Contains("tutorial"))
            {
                if (activeWindow.windowType == WindowType.App || activeWindow.windowType == WindowType.Browser)
                {
                    Telemetry.TracingUtility.AddEvent("webview.disabled");
                    Telemetry.TracingUtility.AddEvent("disable.webview");
                }
            }

            Telemetry.TracingUtility.AddEvent("trackpad.plugin.started");
            Telemetry.TracingUtility.AddEvent("window.header.changed.inactive");

            if (gameManager.initHttp.workspaces != null)
            {
                Telemetry.TracingUtility.AddEvent("window.state.persisted");
                Telemetry.TracingUtility.AddEvent("window.state.saved");
            }

            activity?.SetStatus(ActivityStatusCode.Ok);
        }
        catch (Exception ex)
        {
            Debug.LogError("Error in ResetTrackpadWindow: " + ex.Message);
            TelemetryHelper.SetCatchExceptionTag(activity, ex, "trackpad.window.reset");
            throw;
        }
    }

    /// <summary>
    /// The parameter is the window passed when the coroutine starts, not the field's later value.
    /// Enabling waits 0.25 s, disabling happens at once, and errors are logged as warnings.
    /// </summary>
    private IEnumerator SetCollider(WindowEntity activeWindow, bool status)
    {
        if (status)
        {
            yield return new WaitForSeconds(0.25f);
        }

        try
        {
            activeWindow.boxCollider.enabled = status;
            
            foreach (GameObject border in activeWindow.borders)
            {
                 border.GetComponent<BoxCollider>().enabled = status;
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Error in Setting the collider: " + e.Message);
        }
    }

    private void SetDoubleTap()
    {
        if (isHeaderHit)
        {
            float timeSinceLastTap = Time.time - lastTapTime;

            // For example, taps at 3.0 s and 3.4 s give 0.4 ≤ 0.5, which is a double tap. After a
            // reset, lastTapTime is 0, so the first tap counts only if Time.time is at most 0.5.
            isDoubleTap = timeSinceLastTap <= timeThreshold;
            
            lastTapTime = Time.time;
        }
    }
    
    /// <summary>
    /// Runs only for a single-tapped window parented to the Player. It casts a ray 100 units behind
    /// the window; if the ray hits another window, the active window is brought in front of it and
    /// the hit window is pushed back 2 units.
    /// </summary>
    private void OverlappedWindow()
    {
        if (activeWindow != null && !isDoubleTap)
        {
            if (activeWindow.transform.parent.CompareTag("Player"))
            {
                Vector3 rayVector = new Vector3(activeWindow.transform.position.x, activeWindow.transform.position.y, activeWindow.transform.position.z);

                Debug.DrawRay(rayVector, -activeWindow.transform.forward * 100f, Color.red);

                if (Physics.Raycast(rayVector, -activeWindow.transform.forward, out RaycastHit hitInfo, 100f)
                    && hitInfo.collider.CompareTag("Window") && hitInfo.collider.gameObject != activeWindow.gameObject)
                {
                    // isOverlapped makes the move happen once, until the ray stops hitting a
                    // window.
                    if (!isOverlapped)
                    {
                        float windowPositionZ = hitInfo.transform.position.z - 10f;
                        
                        // If the hit is at z 0, the target is -10. With the camera at -22, 22 − 10
                        // = 12 < 15, so the window is placed at -12 instead.
                        if (Mathf.Abs(cameraController.transform.position.z) - Mathf.Abs(windowPositionZ) < 15f)
                        {
                            windowPositionZ = cameraController.transform.position.z + 10f;
                        }

                        activeWindow.transform.position = new Vector3(activeWindow.transform.position.x, activeWindow.transform.position.y, windowPositionZ);

                        hitInfo.transform.position = new Vector3(hitInfo.transform.position.x, hitInfo.transform.position.y, hitInfo.transform.position.z + 2f);

                        isOverlapped = true;
                    }
                }
                else
                {
                    if (isOverlapped)
                    {
                        isOverlapped = false;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Returns true when the window is within 5% of a viewport edge and the camera would move
    /// further past that edge. For example, viewport x 0.03 with direction x −0.7 returns true.
    /// </summary>
    private bool IsWindowAtBorder(Vector3 finalPosition)
    {
        float borderTolerance = 0.05f;

        Vector3 activeWindowViewportPosition = cameraController.mainCamera.WorldToViewportPoint(activeWindow.transform.position);
        // Direction from the camera's current target to the proposed target; only the signs of x
        // and y are used.
        Vector3 direction = (finalPosition - cameraController.targetPosition).normalized;
        
        bool isLeftBorder = activeWindowViewportPosition.x < borderTolerance;
        bool isRightBorder = activeWindowViewportPosition.x > 1 - borderTolerance;
        bool isBottomBorder = activeWindowViewportPosition.y < borderTolerance;
        bool isTopBorder = activeWindowViewportPosition.y > 1 - borderTolerance;

        if (isLeftBorder && direction.x < 0 || isRightBorder && direction.x > 0 || isBottomBorder && direction.y < 0 || isTopBorder && direction.y > 0)
        {
            return true;
        }

        return false;
    }
}
