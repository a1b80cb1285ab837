/*
 * Holds references to the scene's controllers so that other scripts reach them through one
 * component. Awake assigns each field except activeWindow. Most come from components on this same
 * object; PersistencyManager, HomebarController and SplashScreenController are found by type
 * anywhere in the scene, and the camera controller comes from the object tagged Player. A field
 * whose component is absent stays null, since GetComponent and FindFirstObjectByType return null
 * rather than throw.
 */
using UnityEngine;

/// <summary>
/// The hub the other scripts reach each other through; sits on the object named and tagged "GameManager".
/// </summary>
public class GameManager : MonoBehaviour
{
    public InitHttp initHttp;
    public InstantiateWindowController instantiateWindowController;
    /// <summary>
    /// MainScene.Build points this at the tutorial window.
    /// </summary>
    public WindowEntity activeWindow;
    public PersistencyManager persistencyManager;
    public ControlHeaderState controlHeaderState;
    public HomebarController homebarController;
    public CameraController cameraController;
    public TrackpadUtilities trackpadUtilities;
    public MouseWindowRules mouseWindowRules;
    public TrackpadWindowRules trackpadWindowRules;
    public WorkspaceController workspaceController;
    public SplashScreenController splashScreenController;
    public AnalyticsManager analyticsManager;
    public CursorController cursorController;
    public WebviewUtility webviewUtility;
    public WindowResizing windowResizing;

    private void Awake()
    {
        initHttp = GetComponent<InitHttp>();
        instantiateWindowController = GetComponent<InstantiateWindowController>();
        persistencyManager = FindFirstObjectByType<PersistencyManager>();
        controlHeaderState = GetComponent<ControlHeaderState>();
        homebarController = FindFirstObjectByType<HomebarController>();
        // Without a Player-tagged object, FindWithTag returns null and the GetComponent call on it
        // throws.
        cameraController = GameObject.FindWithTag("Player").GetComponent<CameraController>();
        trackpadUtilities = GetComponent<TrackpadUtilities>();
        mouseWindowRules = GetComponent<MouseWindowRules>();
        trackpadWindowRules = GetComponent<TrackpadWindowRules>();
        workspaceController = GetComponent<WorkspaceController>();
        splashScreenController = FindFirstObjectByType<SplashScreenController>();
        analyticsManager = GetComponent<AnalyticsManager>();
        cursorController = GetComponent<CursorController>();
        webviewUtility = GetComponent<WebviewUtility>();
        windowResizing = GetComponent<WindowResizing>();
    }
}
