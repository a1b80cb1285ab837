/*
 * Wires a window's header buttons to their actions and carries those actions out: toggling full
 * screen, closing a window or a nested portal, and handing the window to mouse or trackpad
 * navigation. The full-screen flag lives in the ControlHeaderState on the GameManager object
 * rather than on the window. Entering full screen saves the scale, pushes the window to a far z,
 * snaps the camera in front of it and activates it. Leaving restores the stored position and scale
 * and resets both input rule sets.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Telemetry;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class ControlWindow : MonoBehaviour
{
    private GameManager gameManager;
    public WindowEntity windowEntity;
    public ControlWindowUi controlWindowUi;
    private ControlHeaderState controlHeaderState;
    public List<Button> buttons;
    private Vector3 previousWindowScale;
    private Vector3 previousUiScale;
    private Vector3 previousHeaderPanelScale;
    /// <summary>
    /// These are the webview parent's local y in full screen and in windowed mode;
    /// SetBrowserTransform picks one of them together with one of the two scales below.
    /// </summary>
    private const float FULL_SCREEN_BROWSER_Y = 5.16f;
    private const float DEFAULT_BROWSER_Y = 4.7f;
    /// <summary>
    /// 1.92 by 1.08 is 16:9, the same shape as the 1920x1080 full-screen resize; the default scale
    /// is slightly shorter in y.
    /// </summary>
    private Vector3 fullScreenWebviewScale = new (1.92f, 1.08f, 1);
    private Vector3 defaultWebviewScale = new (1.92f, 1.034f, 1);

    private void Awake() {
        controlWindowUi = GetComponent<ControlWindowUi>();
        // Hierarchy order matters, because SetControlActionButtons casts each button's index to an
        // ActionButton.
        buttons = new List<Button>(GetComponentsInChildren<Button>());
        gameManager = GameObject.FindWithTag("GameManager").GetComponent<GameManager>();
        controlHeaderState = gameManager.GetComponent<ControlHeaderState>();
        SetControlActionButtons();
    }

    public async Task SetFullScreenStatus() {
        // The flag is flipped first, so from here on true means the window is entering full
        // screen.
        controlHeaderState.isFullScreen = !controlHeaderState.isFullScreen;

        Debug.Log($"full screen status: {controlHeaderState.isFullScreen}");
        if (controlHeaderState.isFullScreen){ 
            StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(false, .5f));
            windowEntity.controlWindow.controlWindowUi.SetSelectedButtons();
            windowEntity.boxCollider.enabled = true;

            // The scale is saved so the exit branch can restore it.
            previousWindowScale = windowEntity.transform.localScale;
            windowEntity.transform.localScale = Vector3.one;

            // Keeps x and y but moves the window to z -5000; target, transform and rigidbody all
            // get the same point so the three agree.
            windowEntity.targetPosition = new Vector3(windowEntity.transform.position.x, windowEntity.transform.position.y, -5000f);
            windowEntity.transform.position = windowEntity.targetPosition;
            windowEntity.rb.position = windowEntity.targetPosition;

            // The camera's z is the collider's bounds center z minus the collider object's z
            // scale; for example, a center at -5000 and a z scale of 1 give -5001.
            var targetZ = windowEntity.boxCollider.bounds.center.z - windowEntity.boxCollider.transform.localScale.z;

            gameManager.cameraController.previousCameraPosition = gameManager.cameraController.targetPosition;
            if (windowEntity.windowType != WindowType.Portal) {
                // Only non-portal windows resize their web view, to 1920x1080 while in full
                // screen.
                windowEntity.webviewController.webViewPrefab.WebView.Resize(1920, 1080);
            }

            // Tutorial windows get the camera centered on the window, and all others get it 0.27
            // units lower; target, rigidbody and transform all receive the point, so the camera is
            // there at once.
            var offset  = windowEntity.name.Contains("Tutorial") ? 0: -0.27f;
            gameManager.cameraController.targetPosition = new Vector3(windowEntity.transform.position.x, windowEntity.transform.position.y + offset, targetZ);
            gameManager.cameraController.rb.position = new Vector3(windowEntity.transform.position.x, windowEntity.transform.position.y + offset, targetZ);
            gameManager.cameraController.transform.position = new Vector3(windowEntity.transform.position.x, windowEntity.transform.position.y + offset, targetZ);

            SetBrowserTransform(true);

            // Activation goes through the rule set that matches the input mode, wrapped in a
            // traced operation tagged with the component and the operation type.
            if(gameManager.cameraController.inputState == InputState.Trackpad) {
                await TracingUtility.TraceOperationAsync(
                    "trackpad.window.activate",
                    async activity => {
                        await gameManager.trackpadWindowRules.SetActiveWindow(activity, null, windowEntity);
                    },
                    new Dictionary<string, object> {
                        { "component", "TrackpadWindowRules" },
                        { "operation.type", "set_active_window" },
                        { "service.name", "oa-app" }
                    });
            } else {
                await TracingUtility.TraceOperationAsync(
                    "mouse.window.activate",
                    async activity => {
                        await gameManager.mouseWindowRules.SetActiveWindow(activity, null, windowEntity);
                    },
                    new Dictionary<string, object> {
                        { "component", "MouseWindowActivate" },
                        { "operation.type", "set_active_window" },
                        { "service.name", "oa-app" }
                    });
            }

            gameManager.cursorController.SetCursorImage(0);
        }
        else{
            // Restores the position from the settings array, with x, y and z at indices 0 to 2,
            // and the scale saved on entry.
            windowEntity.targetPosition = new Vector3(windowEntity.windowSettings.position[0], windowEntity.windowSettings.position[1], windowEntity.windowSettings.position[2]);
            windowEntity.transform.position = windowEntity.targetPosition;
            windowEntity.rb.position = windowEntity.targetPosition;
            windowEntity.transform.localScale = previousWindowScale;

            SetBrowserTransform(false);

            // This runs after the scale and the browser transform are restored, so it works from
            // the windowed size.
            gameManager.windowResizing.ResizeContentResolution(windowEntity);

            gameManager.cameraController.SetCameraOriginalPosition();

            // Each rule set is reset through its traced call and then directly, before the
            // trackpad plugin restarts and the buttons return to their default icons.
            await gameManager.trackpadWindowRules.OtelResetTrackpadWindowAsync();
            await gameManager.mouseWindowRules.OtelResetMouseWindowAsync();

            await gameManager.trackpadWindowRules.ResetTrackpadWindow();
            await gameManager.mouseWindowRules.ResetMouseWindow();
            StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(true, .5f));
            windowEntity.controlWindow.controlWindowUi.SetDefaultButtons();
        }
        
        // For non-portal windows the web view is active only in full screen, and the home bar is
        // hidden exactly then.
        if(windowEntity.windowType != WindowType.Portal) {
            windowEntity.webviewController.SetWebviewActive(controlHeaderState.isFullScreen);
        }

        gameManager.homebarController.gameObject.SetActive(!controlHeaderState.isFullScreen);
    }

    /// <summary>
    /// Non-portal windows are removed from the current workspace list, browser windows get a final
    /// save awaited, and then the object is destroyed. Unity defers Destroy to the end of the
    /// frame, so the analytics call can still read the entity.
    /// </summary>
    public async void CloseWindow(){
        if(windowEntity.windowType == WindowType.Portal) {
            CloseNestedPortal();
        } else {
            gameManager.workspaceController.currentWorkspace.windowEntities.Remove(windowEntity);
            if(windowEntity.windowType == WindowType.Browser) {
                await gameManager.persistencyManager.queueHttpController.QueueSaveRequest(windowEntity, true, true, "", -1);
            }
            Destroy(windowEntity.gameObject);
        }

        gameManager.analyticsManager.TrackWindowClosed(windowEntity);
    }

    /// <summary>
    /// Deletes each portal nested in this portal's workspace and then this portal itself. Each
    /// delete is awaited in list order and dropped from the main workspace's window and portal
    /// lists. Then a save is queued and the portal object is destroyed before the mapping is
    /// cleaned up.
    /// </summary>
    public async void CloseNestedPortal(){
        for (int i = 0; i < windowEntity.portalEntity.workspaceEntity.portalEntities.Count; i++)
        {
            var portalEntity = windowEntity.portalEntity.workspaceEntity.portalEntities[i];
            await gameManager.persistencyManager.queueHttpController.QueueDeleteWorkspaceRequest(portalEntity.windowEntity);
            gameManager.instantiateWindowController.mainWorkspace.windowEntities.Remove(portalEntity.windowEntity);
            gameManager.instantiateWindowController.mainWorkspace.portalEntities.Remove(portalEntity);
        }

        await gameManager.persistencyManager.queueHttpController.QueueDeleteWorkspaceRequest(windowEntity);
        gameManager.instantiateWindowController.mainWorkspace.windowEntities.Remove(windowEntity);
        gameManager.instantiateWindowController.mainWorkspace.portalEntities.Remove(windowEntity.portalEntity);

        await gameManager.persistencyManager.queueHttpController.QueueSaveRequest(windowEntity, true, true, "", -1);

        Destroy(windowEntity.portalEntity.gameObject);
        gameManager.instantiateWindowController.CleanUpPortalMapping();
    }
    
    public void SetControlActionButtons() {
        for (var i = 0; i < buttons.Count; i++) {
            // Index i must line up with the ActionButton order; Minimize gets no listener, and
            // indices beyond the named values match no case.
            var buttonAction = (ActionButton)i;
            
            switch (buttonAction) {
                case ActionButton.Minimize:
                    break;
                case ActionButton.Navigation:
                    buttons[i].onClick.AddListener(() => {
                        SetWindowNavigation();
                    });
                    break;
                case ActionButton.FullScreen:
                    buttons[i].onClick.AddListener(async () => {
                        await SetFullScreenStatus();
                    });
                    break;
                case ActionButton.Close:
                    buttons[i].onClick.AddListener(() => {
                        CloseWindow();
                    });
                    break;
            }
        }
    }

    /// <summary>
    /// Clears the GameManager's active window and hands this window to the rule set for the current
    /// input mode, with its double-click or double-tap flag set, then resets the other set; any
    /// other input state does nothing.
    /// </summary>
    public async void SetWindowNavigation() {
        Debug.Log("SetWindowNavigation");
        if (gameManager.cameraController.inputState == InputState.Mouse) {
            gameManager.activeWindow = null;
            gameManager.mouseWindowRules.activeWindow = windowEntity;
            gameManager.mouseWindowRules.isDoubleClick = true;
            await gameManager.trackpadWindowRules.OtelResetTrackpadWindowAsync();
            await gameManager.trackpadWindowRules.ResetTrackpadWindow();
        } else if (gameManager.cameraController.inputState == InputState.Trackpad) {
            gameManager.activeWindow = null;
            gameManager.trackpadWindowRules.activeWindow = windowEntity;
            gameManager.trackpadWindowRules.isDoubleTap = true;
            await gameManager.mouseWindowRules.OtelResetMouseWindowAsync();
            await gameManager.mouseWindowRules.ResetMouseWindow();
        }
    }

    /// <summary>
    /// In full screen the header panel and its direct children are set to unit scale; otherwise the
    /// saved scales are used.
    /// </summary>
    private void SetUiScale() {
        var headerScale = gameManager.controlHeaderState.isFullScreen ? Vector3.one : previousUiScale;
        var headerPanelScale = gameManager.controlHeaderState.isFullScreen ? Vector3.one : previousHeaderPanelScale;
        windowEntity.headerEntity.transform.localScale = headerPanelScale;
        foreach (var child in windowEntity.headerEntity.transform) {
            ((Transform)child).transform.localScale = headerScale;
        }
    }

    /// <summary>
    /// Applies to browser windows only: the webview parent's y, the scale of the webview's first
    /// child and the canvas visibility all follow the flag, with the canvas hidden in full screen.
    /// </summary>
    private void SetBrowserTransform(bool isFullScreen) {
        if (windowEntity.windowType == WindowType.Browser) {
            var parent = windowEntity.webviewController.transform.parent;

            var focusedY = isFullScreen ? FULL_SCREEN_BROWSER_Y : DEFAULT_BROWSER_Y;
            var webviewFocusedScale = isFullScreen ? fullScreenWebviewScale : defaultWebviewScale;
            parent.localPosition = new Vector3(parent.localPosition.x, focusedY ,parent.localPosition.z);
            windowEntity.webviewController.transform.GetChild(0).localScale = webviewFocusedScale;
            windowEntity.canvas.gameObject.SetActive(!isFullScreen);
        }
    }
}
