/*
 * Holds the state of one spawned window and keeps a snapshot of it in windowSettings. Awake
 * gathers references by tag and from its own components, takes the rigidbody's position as
 * targetPosition, aims the canvas at the player camera and stamps the open time. Start then finds
 * the owning workspace from the parent and treats windows named Tutorial specially.
 * SetWindowSettings rebuilds the snapshot for a given window, using ControlHeaderState's
 * fullscreen and current-window fields to pick stored or live transform values.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;

public class WindowEntity : MonoBehaviour
{
    /// <summary>
    /// Public, but Awake replaces any inspector value with the tag lookup.
    /// </summary>
    public GameManager gameManager = null;
    public WindowType windowType = WindowType.App;
    public WebviewController webviewController = null;
    public HeaderEntity headerEntity = null;
    public GameObject bodyPanel = null;
    public BoxCollider headerCollider = null;
    public GameObject[] borders;
    public Rigidbody rb;
    public BoxCollider boxCollider;
    public Vector3 targetPosition;
    public WorkspaceEntity workspaceEntity;
    public ControlWindow controlWindow;
    public Canvas canvas;
    public PopupProgressbar popupProgressbar;
    public bool isPortfolio;
    public PortalEntity portalEntity;
    public WindowEntity parentPortfolio;
    public int id;
    public string websocketId;
    /// <summary>
    /// WebviewUtility only messages windows with this flag, after checking their parentPortfolio's
    /// isWebviewInitialized.
    /// </summary>
    public bool isActionWindow;
    public bool isWebviewInitialized;
    public List<WindowEntity> actionWindows = new List<WindowEntity>();
    public DateTime windowOpenTime;
    // Scripting Logic
    public bool isWebviewRendering = true;
    /// <summary>
    /// Starts as a default instance so SetWindowSettings can read its old fields on the first call.
    /// </summary>
    public WindowSettings windowSettings = new WindowSettings();

    private void Awake()
    {
        // Needs objects tagged GameManager and Player in the scene; if either is missing,
        // FindWithTag returns null and the chained GetComponent call throws.
        gameManager = GameObject.FindWithTag("GameManager").GetComponent<GameManager>();
        rb = GetComponent<Rigidbody>();
        boxCollider = GetComponent<BoxCollider>();
        targetPosition = rb.position;
        // canvas is never looked up here, so it must already be assigned before Awake runs.
        canvas.worldCamera = GameObject.FindWithTag("Player").GetComponent<CameraController>().mainCamera;
        windowOpenTime = DateTime.Now;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Expects the parent to carry a WorkspaceEntity; otherwise workspaceEntity is left null.
        workspaceEntity = transform.parent.gameObject.GetComponent<WorkspaceEntity>();
        // Case-sensitive substring test; hiding the first border's parent hides every border
        // placed under that same parent.
        if (name.Contains("Tutorial"))
        {
            // variations of tutorial window should render embed
            borders[0].transform.parent.gameObject.SetActive(false);
            DisableWebview(); // Fixing issue of the UI not being shown
        }
    }
    
    /// <summary>
    /// Method to set the window settings when windows spawn/open
    /// </summary>
    public void SetWindowSettings(WindowEntity windowEntity, string portalWorkspaceId = "", string workspaceId = "",
        string appId = "", string id = "", string propertyId = "", int[] contentResolution = null,
        string url = "", bool isLoaded = false)
    {
        // Non-portal windows get new float[3], which is all zeros.
        var portalWorkspacePosition = windowEntity.windowType == WindowType.Portal
            ? new[]
            {
                windowEntity.portalEntity.workspaceEntity.transform.position.x,
                windowEntity.portalEntity.workspaceEntity.transform.position.y,
                windowEntity.portalEntity.workspaceEntity.transform.position.z
            }
            : new float[3];
        // In fullscreen, for the window ControlHeaderState is tracking, the stored position is
        // copied instead of the live transform, so the stored array needs three entries.
        var position =
            gameManager.controlHeaderState.isFullScreen &&
            gameManager.controlHeaderState.currentWindowEntity == windowEntity
                ? new[]
                {
                    windowEntity.windowSettings.position[0], windowEntity.windowSettings.position[1],
                    windowEntity.windowSettings.position[2]
                }
                : new[]
                {
                    windowEntity.transform.position.x, windowEntity.transform.position.y,
                    windowEntity.transform.position.z
                };
        // Same choice as position, between the stored scale and the live localScale.
        var scale = gameManager.controlHeaderState.isFullScreen &&
                    gameManager.controlHeaderState.currentWindowEntity == windowEntity
            ? new[]
            {
                windowEntity.windowSettings.scale[0], windowEntity.windowSettings.scale[1],
                windowEntity.windowSettings.scale[2]
            }
            : new[]
            {
                windowEntity.transform.localScale.x, windowEntity.transform.localScale.y,
                windowEntity.transform.localScale.z
            };

        // Replaces the record wholesale, and the fallback rules differ: portalWorkspaceId and
        // appId keep a non-empty stored value over the argument; guid, propertyId and url take a
        // non-empty argument over the stored one; workspaceId always takes the argument. Example:
        // stored appId "a" with argument "b" stays "a", while stored url "x" with argument "y"
        // becomes "y". contentResolution defaults to 1920 by 1080 when null.
        windowEntity.windowSettings = new WindowSettings
        {
            // use current if we aren't updating the position of the window
            portalWorkspaceId = windowEntity.windowSettings.portalWorkspaceId == ""
                ? portalWorkspaceId
                : windowEntity.windowSettings.portalWorkspaceId,
            workspaceId = workspaceId,
            appId = windowEntity.windowSettings.appId == "" ? appId : windowEntity.windowSettings.appId,
            guid = id == "" ? windowEntity.windowSettings.guid : id,
            propertyId = propertyId == "" ? windowEntity.windowSettings.propertyId : propertyId,
            position = position,
            portalWorkspacePosition = portalWorkspacePosition,
            scale = scale,
            contentResolution = contentResolution ?? new [] { 1920, 1080 },
            url = url == "" ? windowEntity.windowSettings.url : url,
            title = windowEntity.windowType == WindowType.Browser ? windowEntity.headerEntity.browserTitle.text : windowEntity.headerEntity.title.text, 
        };
    }

    /// <summary>
    /// Start does not await this, so Start returns at once and the webview object is switched off
    /// about one second later.
    /// </summary>
    private async void DisableWebview()
    {
        await Task.Delay(1000);
        webviewController.gameObject.SetActive(false);
    }
    
}
