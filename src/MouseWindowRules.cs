/*
 * Turns mouse input into three behaviours: selecting a window, dragging it by its header, and a
 * double-click navigation mode in which the scroll wheel pushes the selected window along its
 * forward axis. On each left press, Update raycasts against the header and webview layers. A hit
 * activates the window through SetActiveWindow inside a trace, and a miss resets the selection;
 * Update also handles Escape and the button release. FixedUpdate then moves the active window,
 * either following the cursor while the header is held or easing it toward its scroll-driven
 * target. Both loops share activeWindow, isDragging, isDoubleClick and isHeaderHit, and
 * activeWindow is mirrored into GameManager.activeWindow.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Telemetry;
using UnityEngine;
using UnityEngine.InputSystem;
using Debug = UnityEngine.Debug;

public class MouseWindowRules : MonoBehaviour
{
    /// <summary>
    /// Longest gap in seconds between two header taps that SetDoubleClick still counts as a double
    /// click.
    /// </summary>
    private float timeThreshold = 0.5f;
    /// <summary>
    /// Rate of the exponential ease that pulls the camera toward a dragged window near the screen
    /// edge; larger values follow faster.
    /// </summary>
    private float decay = 3f;

    private CameraController cameraController;
    private GameManager gameManager;
    /// <summary>
    /// Cursor ray rebuilt in Update only while not full screen; FixedUpdate reuses the last one for
    /// its header raycast.
    /// </summary>
    private Ray ray;
    /// <summary>
    /// Layer bit masks for header and webview colliders, combined with | so one raycast can hit
    /// either layer.
    /// </summary>
    private int borderMask;
    private int webviewBorderMask;
    /// <summary>
    /// Time.time of the previous counted header tap.
    /// </summary>
    private float lastTapTime;

    public WindowEntity activeWindow;
    public bool isDragging;
    public bool isDoubleClick;
    /// <summary>
    /// Window position minus the cursor's world point at press time, so the grabbed point stays
    /// under the cursor while dragging.
    /// </summary>
    private Vector3 dragOffset;
    /// <summary>
    /// Camera position minus that same cursor point, so the camera keeps its offset when it follows
    /// a drag.
    /// </summary>
    private Vector3 cameraDistance;
    public bool isHeaderHit;
    /// <summary>
    /// Window position at activation, compared on release to tell whether a drag actually moved the
    /// window.
    /// </summary>
    private Vector3 previousPosition;

    private void Awake()
    {
        gameManager = GetComponent<GameManager>();
        cameraController = GameObject.FindWithTag("Player").GetComponent<CameraController>();
        gameManager = GetComponent<GameManager>();
        borderMask = LayerMask.GetMask("Header");
        webviewBorderMask = LayerMask.GetMask("Webview");
    }

    /// <summary>
    /// Runs as async void, so awaits here let later frames start before this frame's work finishes,
    /// and exceptions are not returned to any caller.
    /// </summary>
    private async void Update()
    {
        // Clicks are ignored while in full screen, so the selection cannot change there.
        if (!gameManager.controlHeaderState.isFullScreen)
        {
            ray = cameraController.mainCamera.ScreenPointToRay(Input.mousePosition);

            if (Mouse.current.leftButton.wasPressedThisFrame)
            {
                // A hit counts only while the default cursor is showing; otherwise, or when
                // neither layer is hit, the current window is released.
                if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, borderMask | webviewBorderMask) && gameManager.cursorController.isDefaultCursor)
                {
                    // Records whether the press landed on the header, which gates both dragging
                    // and double-click detection.
                    isHeaderHit = hit.collider.tag == "Header";
                    await TracingUtility.TraceOperationAsync(
                        "mouse.window.activate",
                        async (activity) => await SetActiveWindow(activity, hit),
                        new Dictionary<string, object> {
                            { "component", "MouseWindowRules" },
                            { "operation.type", "set_active_window" },
                            { "service.name", "oa-app" }
                        }
                    );
                }
                else
                {
                    await OtelResetMouseWindowAsync();
                    await ResetMouseWindow();
                }
            }
        }

        if (activeWindow != null)
        {
            // In navigation mode the wheel adds to the camera's scrollVelocity and moves the
            // window instead of only moving the camera.
            if (isDoubleClick && cameraController.inputState == InputState.Mouse)
            {
                Vector2 scroll = cameraController.inputActions.Player.MouseWheel.ReadValue<Vector2>();
                // Dead zone that ignores tiny wheel readings.
                if (Mathf.Abs(scroll.y) > 0.01f)
                {
                    cameraController.scrollVelocity += scroll;
                    cameraController.SetZoomState(scroll.y * -1f);
                }
                if (cameraController.scrollVelocity.sqrMagnitude > 0.001f)
                {
                    // Positive scroll y moves the target back along the window's forward axis,
                    // scaled by the trackpad zoom speed and frame time; FixedUpdate eases the body
                    // toward this target.
                    Vector3 moveDir = activeWindow.transform.forward * cameraController.scrollVelocity.y * gameManager.trackpadUtilities.trackpadZoomSpeed * Time.deltaTime;
                    activeWindow.targetPosition -= moveDir;
                    // Frame-rate independent decay: with scrollDecay 5 and deltaTime 0.02 the
                    // factor is 1 - e^-0.1 ≈ 0.095, removing about 9.5% of the remaining velocity
                    // per application.
                    cameraController.scrollVelocity = Vector2.Lerp(cameraController.scrollVelocity, Vector2.zero, 1f - Mathf.Exp(-cameraController.scrollDecay * Time.deltaTime));
                }
                cameraController.scrollVelocity = Vector2.Lerp(cameraController.scrollVelocity, Vector2.zero, 1f - Mathf.Exp(-cameraController.scrollDecay * Time.deltaTime));
            }
            // Escape first leaves full screen if it is on, then resets the camera and releases the
            // window.
            if (Keyboard.current.escapeKey.wasPressedThisFrame)
            {
                if (gameManager.controlHeaderState.isFullScreen && gameManager.activeWindow != null)
                {
                    await activeWindow.controlWindow.SetFullScreenStatus();
                }
                cameraController.ResetCamera();
                await OtelResetMouseWindowAsync();
                await ResetMouseWindow();
            }
        }

        // Ending a drag restores the cursor image; if the window moved since activation, the
        // header flag is cleared so the next press must hit the header again.
        if (Mouse.current.leftButton.wasReleasedThisFrame && isDragging && activeWindow != null)
        {
            isDragging = false;
            gameManager.cursorController.SetCursorImage(0);

            if (activeWindow != null)
            {
                if (previousPosition != activeWindow.transform.position)
                    isHeaderHit = false;
            }
        }
    }
    
    /// <summary>
    /// Physics step: drags the active window while the left button is held on its header outside
    /// navigation mode, and in navigation mode eases its rigidbody toward the scroll target.
    /// </summary>
    public async void FixedUpdate()
    {
        if (Mouse.current.leftButton.IsPressed() && activeWindow != null && isHeaderHit && !isDoubleClick)
        {
            // The drag continues only while the header under the cursor belongs to the active
            // window.
            if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, borderMask) && 
                hit.collider.transform.parent.gameObject.GetComponent<WindowEntity>() == activeWindow 
                || hit.collider == null)
            {
                isDragging = true;
                gameManager.cursorController.SetCursorImage(9);

                // The cursor is projected onto the plane at the window's z, so dragging changes x
                // and y only and keeps the window's depth.
                Vector3 mouseWorld = WindowHelper.GetMouseWorldOnPlane(activeWindow.transform.position.z, cameraController.mainCamera);
                activeWindow.transform.position = mouseWorld + dragOffset;
                activeWindow.targetPosition = activeWindow.transform.position;

                // The camera target keeps its own z and takes x and y from the cursor plus the
                // offset saved at press time.
                Vector3 desiredCamPosition = cameraDistance + mouseWorld;
                Vector3 targetPosition = new Vector3(
                    desiredCamPosition.x,
                    desiredCamPosition.y,
                    cameraController.targetPosition.z
                );

                // The camera follows only when the window is within 10% of a viewport edge; for
                // example, viewport x 0.95 exceeds 0.9 and triggers the ease.
                float margin = 0.1f;
                Vector3 viewportPos = cameraController.mainCamera.WorldToViewportPoint(activeWindow.transform.position);
                if (viewportPos.x < margin || viewportPos.x > 1 - margin ||
                    viewportPos.y < margin || viewportPos.y > 1 - margin)
                {
                    cameraController.targetPosition = Vector3.Lerp(cameraController.targetPosition, targetPosition, 1f - Mathf.Exp(-decay * Time.deltaTime));
                }

                // The body's transform and the window transform are both set to the position
                // GetFloorClamp returns for the current body position and the target.
                activeWindow.rb.transform.position = cameraController.GetFloorClamp(activeWindow.rb.position, activeWindow.targetPosition);
                activeWindow.transform.position = cameraController.GetFloorClamp(activeWindow.rb.position, activeWindow.targetPosition);
            }
        }
        if (isDoubleClick == true && activeWindow != null)
        {
            // Uses the same exponential factor as the scroll decay, but with fixedDeltaTime, so
            // the body covers a fixed fraction of the remaining distance each physics step.
            Vector3 smoothedPosition = Vector3.Lerp(activeWindow.rb.position, activeWindow.targetPosition, 1f - Mathf.Exp(-cameraController.scrollDecay * Time.fixedDeltaTime));
            // MovePosition moves the rigidbody, and the transform is also set directly so both
            // match within the same step.
            activeWindow.rb.MovePosition(cameraController.GetFloorClamp(activeWindow.rb.position, smoothedPosition));
            activeWindow.transform.position = cameraController.GetFloorClamp(activeWindow.rb.position, smoothedPosition);
        }
    }

    /// <summary>
    /// Activates a window from a raycast hit or an explicit WindowEntity; a hit replaces the
    /// explicit argument. When switching, it resets the previous window first. It then marks the
    /// new window active, enables its webview prefab for App and Browser types and highlights its
    /// header. A click may then enter navigation mode; otherwise it captures the drag offsets that
    /// FixedUpdate uses.
    /// </summary>
    public async Task SetActiveWindow(Activity activity, RaycastHit? hit = null, WindowEntity windowEntity = null)
    {
        try
        {
            activity?.SetTag("input.device", "mouse");
            var foundWindow = windowEntity;
            if (hit.HasValue)
            {
                // Looks up the window in this order: on the collider's parent, through a
                // WebviewController on the grandparent, on the collider itself, then on the
                // parent's first child. The first non-null result wins.
                foundWindow = hit?.collider.transform.parent.gameObject.GetComponent<WindowEntity>()
                              ?? hit?.collider.transform.parent.parent.GetComponent<WebviewController>()?.windowEntity
                              ?? hit?.collider.transform.GetComponent<WindowEntity>()
                              ?? hit?.collider.transform.parent.transform.GetChild(0).GetComponent<WindowEntity>();
            }

            // Finding nothing is not an error: the trace is marked Ok and all state is left
            // unchanged.
            if (foundWindow == null)
            {
                activity?.SetTag("window.not.found", true);
                activity?.SetStatus(ActivityStatusCode.Ok);
                return;
            }
            
            activity?.SetTag("window.id", foundWindow.windowSettings.guid);
            activity?.SetTag("window.title", foundWindow.windowSettings?.title);

            // Clicking the window that is already active skips the reset and re-activation and
            // goes straight to click handling.
            if (activeWindow != foundWindow)
            {
                if (activeWindow != null)
                {
                    await OtelResetMouseWindowAsync();
                    TracingUtility.AddEvent("mouse.window.reset_previous");
                    await ResetMouseWindow();
                }
                
                activeWindow = foundWindow;
                TracingUtility.AddEvent("mouse.new.active_window");
                
                // Snapshot read on release to detect whether a drag moved the window.
                previousPosition = activeWindow.transform.position;
                TracingUtility.AddEvent("mouse.set.previous.position");
                
                gameManager.activeWindow = activeWindow;

                if (activeWindow.windowType == WindowType.App || activeWindow.windowType == WindowType.Browser)
                {
                    activeWindow.webviewController.webViewPrefab.isActive = true;
                    TracingUtility.AddEvent("webview.activated");
                }

                activeWindow.headerEntity.headerUi.SetHeaderColor(true);
                TracingUtility.AddEvent("window.header.changed");
            }

            // Only a press this frame counts as a tap, and no further taps are counted once
            // navigation mode is on.
            if (Mouse.current.leftButton.wasPressedThisFrame && activeWindow != null)
            {
                if(!isDoubleClick)
                    SetDoubleClick();
            }

            // Navigation mode turns the webview off so the wheel drives the window, starts the
            // trackpad plugin and cancels any drag.
            if(isDoubleClick)
            {
                TracingUtility.AddEvent("mouse.window.navigation_mode");
                
                if (activeWindow.windowType == WindowType.App || activeWindow.windowType == WindowType.Browser)
                {
                    activeWindow.webviewController.SetWebviewActive(false);
                    TracingUtility.AddEvent("webview.deactivated");
                }
                StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(true, 0.5f));
                TracingUtility.AddEvent("trackpad.plugin.started");
                
                isHeaderHit = false;
                isDragging = false;
                return;
            }
            else
            {
                activeWindow.controlWindow.controlWindowUi.SetSelectedButtons();
                TracingUtility.AddEvent("window.ui.changed");
                
                // Both offsets use the cursor on the window's z plane, the same projection
                // FixedUpdate uses while dragging.
                Vector3 mouseWorld = WindowHelper.GetMouseWorldOnPlane(activeWindow.transform.position.z, cameraController.mainCamera);
                dragOffset = activeWindow.transform.position - mouseWorld;
                cameraDistance = cameraController.transform.position - WindowHelper.GetMouseWorldOnPlane(activeWindow.transform.position.z, cameraController.mainCamera);
            }
            activity?.SetStatus(ActivityStatusCode.Ok);
        }
        catch (Exception e)
        {
            // Logs the error, tags the trace and rethrows, so TraceOperationAsync and the caller
            // both see the failure.
            Debug.LogError("Error in SetActiveWindow: " + e.Message);
            TelemetryHelper.SetCatchExceptionTag(activity, e, "mouse.window.activate");
            throw;
        }
    }
   
    /// <summary>
    /// Untraced reset path; it only awaits InternalResetMouseWindow.
    /// </summary>
    public async Task ResetMouseWindow()
    {
        await InternalResetMouseWindow();
    }

    /// <summary>
    /// Clears the active window. It restores default buttons, leaves full screen, deactivates the
    /// webview, restarts the trackpad plugin and unhighlights the header. When workspaces are
    /// loaded it queues a save of the window settings, then blurs the focused page element and
    /// disables all webview interaction. It does nothing when no window is active.
    /// </summary>
    public async Task InternalResetMouseWindow()
    {
        try
        {
            if (activeWindow != null)
            {
                activeWindow.controlWindow.controlWindowUi.SetDefaultButtons();
                gameManager.controlHeaderState.isFullScreen = false;
    
                if (activeWindow.windowSettings.guid.ToString().Contains("tutorial") == false && activeWindow.windowType == WindowType.App || activeWindow.windowType == WindowType.Browser)
                {
                    activeWindow.webviewController.SetWebviewActive(false);
                    activeWindow.webviewController.webViewPrefab.isActive = false;
                }
                StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(true, 0.5f));
                activeWindow.headerEntity.headerUi.SetHeaderColor(false);
                
                if(gameManager.initHttp.workspaces != null)
                {
                    // Passes the current workspace id, with empty strings, null and false for the
                    // other arguments, before queueing the save.
                    activeWindow.SetWindowSettings(activeWindow, "", gameManager.workspaceController.currentWorkspace.workspaceId, "", "", "", null, "", false);  
                    await gameManager.persistencyManager.queueHttpController.QueueSaveRequest(activeWindow);
                }

                // Removes focus from the focused page element; skipped for tutorial windows and
                // Portal windows.
                if(activeWindow.windowSettings.guid.ToString().Contains("tutorial") == false && activeWindow != null && activeWindow.windowType != WindowType.Portal)
                    await activeWindow.webviewController.webViewPrefab.WebView.ExecuteJavaScript("document.activeElement.blur();");
                gameManager.webviewUtility.DisableAllWebviewInteractions();

                // The fields are cleared only after the awaited save and blur, because those steps
                // still read activeWindow.
                previousPosition = activeWindow.transform.position;
                isDoubleClick = false;
                isDragging = false;    
                activeWindow = null;     
                gameManager.activeWindow = null;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error in ResetMouseWindow: " + e.Message);
            throw;
        }
    }
        
    /// <summary>
    /// Traced variant of the reset: the dictionary labels the span, and ExecuteResetMouseWindow
    /// does the work with the activity.
    /// </summary>
    public async Task OtelResetMouseWindowAsync()
    {
        await TracingUtility.TraceOperationAsync(
            "reset.mouse.window",
            async (activity) => await ExecuteResetMouseWindow(activity),
            new Dictionary<string, object> {
                { "component", "MouseWindowRules" },
                { "operation.type", "reset_mouse_window" },
                { "service.name", "oa-app" }
            }
        );
    }

    /// <summary>
    /// Follows the same steps as InternalResetMouseWindow while recording tags and events on the
    /// activity; an empty selection is recorded as window.not.found with status Ok.
    /// </summary>
    public async Task ExecuteResetMouseWindow(Activity activity)
    {
        try
        {
            if (activeWindow == null)
            {
                activity?.SetTag("window.not.found", true);
                activity?.SetStatus(ActivityStatusCode.Ok);
                return;
            }
            activity?.SetTag("window.id", activeWindow.windowSettings.guid);
            activity?.SetTag("window.title", activeWindow.windowSettings?.title);
            activeWindow.controlWindow.controlWindowUi.SetDefaultButtons();
            TracingUtility.AddEvent("window.ui.reset");
            gameManager.controlHeaderState.isFullScreen = false;
            TracingUtility.AddEvent("fullscreen.disabled");
            if ((activeWindow.windowSettings.guid.ToString().Contains("tutorial") == false && activeWindow.windowType == WindowType.App)
                || activeWindow.windowType == WindowType.Browser)
            {
                activeWindow.webviewController.SetWebviewActive(false);
                TracingUtility.AddEvent("webview.disabled");
                activeWindow.webviewController.webViewPrefab.isActive = false;
                TracingUtility.AddEvent("disable.webview");
            }
            StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(true, 0.5f));
            TracingUtility.AddEvent("mouse.plugin.started");
            activeWindow.headerEntity.headerUi.SetHeaderColor(false);
            TracingUtility.AddEvent("window.header.changed.inactive");
            if (gameManager.initHttp.workspaces != null)
            {
                activeWindow.SetWindowSettings(activeWindow, "", gameManager.workspaceController.currentWorkspace.workspaceId, "", "", "", null, "", false);
                TracingUtility.AddEvent("window.state.persisted");
                await gameManager.persistencyManager.queueHttpController.QueueSaveRequest(activeWindow);
                TracingUtility.AddEvent("window.state.saved");
            }
            if (activeWindow.windowSettings.guid.ToString().Contains("tutorial") == false && activeWindow != null && activeWindow.windowType != WindowType.Portal)
            {
                await activeWindow.webviewController.webViewPrefab.WebView.ExecuteJavaScript("document.activeElement.blur();");
            }
            gameManager.webviewUtility.DisableAllWebviewInteractions();
            previousPosition = activeWindow.transform.position;
            isDoubleClick = false;
            isDragging = false;
            activeWindow = null;
            gameManager.activeWindow = null;
            activity?.SetStatus(ActivityStatusCode.Ok);
        }
        catch (Exception e)
        {
            Debug.LogError("Error in ResetMouseWindow: " + e.Message);
            TelemetryHelper.SetCatchExceptionTag(activity, e, "mouse.window.reset");
            throw;
        }
    }

    /// <summary>
    /// Counts a tap only when it hit the header. Two header taps within timeThreshold set
    /// isDoubleClick; for example, taps at 3.0 s and 3.4 s give 0.4 ≤ 0.5. Each counted tap updates
    /// lastTapTime, so a slower second tap starts a new pair.
    /// </summary>
    private void SetDoubleClick()
    {
        if(isHeaderHit)
        {
            float timeSinceLastTap = Time.time - lastTapTime; 
            isDoubleClick = timeSinceLastTap <= timeThreshold;
            lastTapTime = Time.time;
        }
    }
}
