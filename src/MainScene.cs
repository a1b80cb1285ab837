/*
 * Build assembles the whole start scene in a fixed order: skybox colours, the manager object with
 * its controllers, the persistence object, the player and its camera, the main workspace with a
 * tutorial window, the inactive templates, and then the splash screen, home bar and event system.
 * The builders wire references in both directions, such as header and header UI or portal and
 * window, so each side reaches the other without a lookup. Every object comes from Make, which
 * parents it and sets its local position. The other helpers add colliders, images, buttons, texts,
 * input fields and bars on top of it. Window geometry is laid out around a 1.92 by 1.18 frame.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using Vuplex.WebView;

/// <summary>
/// The start scene, built in code: the objects the scripts look up, with the fields the inspector would set.
/// Load it with SceneManager.LoadScene(MainScene.Build). Art is blank placeholders named after what they show.
/// </summary>
public static class MainScene
{
    /// <summary>
    /// After the default, the names follow the Border enum's order, so index 5 is 'TopLeft' just as
    /// (int)Border.TopLeft is 5. The last entry, index 9, is the drag image.
    /// </summary>
    private static readonly string[] cursorNames = { "Default", "Left", "Right", "Top", "Bottom", "TopLeft", "TopRight", "BottomLeft", "BottomRight", "Drag" };
    /// <summary>
    /// Axis labels for the tutorial's axis buttons, art and video names, and for the sensitivity
    /// rows, in X, Y, Z order.
    /// </summary>
    private static readonly string[] axes = { "X", "Y", "Z" };

    public static void Build()
    {
        // BuildHomeBar reads these three colours back by name to seed each theme swatch and its
        // picker, so they must be set before it runs.
        RenderSettings.skybox = new Material();
        RenderSettings.skybox.SetColor("_GroundColor", new Color(0.42f, 0.42f, 0.42f));
        RenderSettings.skybox.SetColor("_HorizonColor", new Color(0.85f, 0.9f, 0.95f));
        RenderSettings.skybox.SetColor("_SkyColor", new Color(0.53f, 0.81f, 0.92f));

        var managerObject = Make("GameManager", null);
        // The home bar buttons look the hub up by this tag in their Awake.
        managerObject.tag = "GameManager";
        var gameManager = managerObject.AddComponent<GameManager>();
        managerObject.AddComponent<ControlHeaderState>();
        var instantiateWindowController = managerObject.AddComponent<InstantiateWindowController>();
        var workspaceController = managerObject.AddComponent<WorkspaceController>();
        managerObject.AddComponent<TrackpadUtilities>();
        managerObject.AddComponent<MouseWindowRules>();
        managerObject.AddComponent<TrackpadWindowRules>();
        var windowResizing = managerObject.AddComponent<WindowResizing>();
        managerObject.AddComponent<WebviewUtility>();
        managerObject.AddComponent<FrustumResolutionScaling>();
        managerObject.AddComponent<AnalyticsManager>();
        managerObject.AddComponent<GlobalErrorHandler>();
        managerObject.AddComponent<InitHttp>();
        managerObject.AddComponent<WebSocketClient>().gameManager = gameManager;
        // ConvertAll keeps order, so cursorTextures[i] is named 'Cursor' plus cursorNames[i];
        // index 9, for example, is 'CursorDrag'.
        managerObject.AddComponent<CursorController>().cursorTextures = Array.ConvertAll(cursorNames, cursor => Texture("Cursor" + cursor));

        var persistencyObject = Make("PersistencyManager", null);
        persistencyObject.AddComponent<PersistencyManager>();
        persistencyObject.AddComponent<QueueHttpController>();
        persistencyObject.AddComponent<SaveWindowController>();
        persistencyObject.AddComponent<LoadWindowController>();
        persistencyObject.AddComponent<LoadWorkspaceController>();
        persistencyObject.AddComponent<CreateWorkspaceController>();
        persistencyObject.AddComponent<DeleteWorkspaceController>();

        // The player starts 6 units back on z, facing along +z toward the main workspace at the
        // origin.
        var player = Make("Player", null, new Vector3(0f, 0f, -6f));
        // GameManager takes its CameraController from the object with this tag.
        player.tag = "Player";
        // A rigidbody and a solid box give the player a physical body that can hit colliders and
        // set off the portal triggers.
        player.AddComponent<Rigidbody>();
        Box(player, new Vector3(0.5f, 0.5f, 0.5f));
        var cameraController = player.AddComponent<CameraController>();
        var cameraObject = Make("Main Camera", player.transform);
        // This tag makes this the camera that Camera.main returns.
        cameraObject.tag = "MainCamera";
        var mainCamera = cameraObject.AddComponent<Camera>();
        cameraController.mainCamera = mainCamera;

        // Unlike a portal's workspace, the main workspace gets a floor but no portalEntity.
        var mainWorkspace = Make("MainWorkspace", null).AddComponent<WorkspaceEntity>();
        mainWorkspace.floor = Floor(mainWorkspace.transform);
        var tutorialWindow = BuildWindow("Tutorial Window", WindowType.App, mainWorkspace.transform, true);
        tutorialWindow.transform.localPosition = new Vector3(-3f, 0f, 0f);
        tutorialWindow.transform.localScale = new Vector3(2f, 2f, 1f);
        tutorialWindow.headerEntity.title.text = "Tutorial Window";
        // The saved settings mirror the transform just set, position (-3, 0, 0) and scale (2, 2,
        // 1), as arrays. They also hold the fixed guid 'tutorialguid' and a zeroed three-element
        // portalWorkspacePosition.
        tutorialWindow.windowSettings = new WindowSettings
        {
            guid = "tutorialguid",
            title = "Tutorial Window",
            position = new[] { -3f, 0f, 0f },
            scale = new[] { 2f, 2f, 1f },
            portalWorkspacePosition = new float[3],
        };
        gameManager.activeWindow = tutorialWindow;

        // Prefabs: held under an inactive object, so they have no lifecycle of their own.
        var templates = Make("Templates", null);
        templates.SetActive(false);
        // List index order: 0 portal, 1 app window, 2 tutorial window, 3 browser window.
        instantiateWindowController.windows = new List<GameObject>
        {
            BuildPortal(templates.transform),
            BuildWindow("App", WindowType.App, templates.transform).gameObject,
            BuildWindow("Tutorial", WindowType.App, templates.transform, true).gameObject,
            BuildWindow("Browser", WindowType.Browser, templates.transform).gameObject,
        };
        // A button template with an empty Label child, passed to BuildHomeBar to become the HZ
        // controller's propertyManagerButtonPrefab.
        var managerButton = UiButton("ManagerButton", templates.transform, Vector3.zero, "ManagerButton");
        Text("Label", managerButton.transform, Vector3.zero, "");

        instantiateWindowController.mainCamera = mainCamera;
        instantiateWindowController.mainWorkspace = mainWorkspace;
        instantiateWindowController.tutorialWindow = tutorialWindow;
        Inspector.Set(instantiateWindowController, "zOffeset", 2f);
        // ButtonAppsEntity reads currentWorkspace.workspaceId when it opens an app, so a current
        // workspace is set from the start.
        workspaceController.currentWorkspace = mainWorkspace;
        windowResizing.mainCamera = mainCamera;

        // The home bar is built after the templates and the skybox setup, because it takes the
        // manager button template and reads the skybox colours.
        BuildSplash();
        BuildHomeBar(gameManager, managerButton);
        // Without an EventSystem, the UI buttons and fields receive no pointer events.
        Make("EventSystem", null).AddComponent<EventSystem>();
    }

    /// <summary>
    /// Builds one window: a Window-tagged root with a rigidbody and a body collider, a header
    /// collider, eight border colliders, and a canvas holding the header, control buttons, body
    /// panel and a hidden progress popup. Browser windows add an icon, a title, and back, forward
    /// and reload buttons. Tutorial windows get the tutorial panel. Every kind except Portal gets a
    /// webview. The returned WindowEntity holds references to these parts.
    /// </summary>
    private static WindowEntity BuildWindow(string name, WindowType windowType, Transform parent, bool isTutorial = false)
    {
        var root = Make(name, parent);
        root.tag = "Window";
        var window = root.AddComponent<WindowEntity>();
        window.windowType = windowType;
        root.AddComponent<Rigidbody>();
        // Centred 0.05 up, the 1.18-high box runs from y -0.54 to 0.64, so it covers the body
        // panel and reaches the top edge of the header collider.
        Box(root, new Vector3(1.92f, 1.18f, 0.3f)).center = new Vector3(0f, 0.05f, 0f);

        // The header collider sits 0.06 toward the viewer on the Header tag and layer, so a layer
        // mask can pick it out from the body collider behind it.
        var headerCollider = Make("HeaderCollider", root.transform, new Vector3(0f, 0.58f, -0.06f));
        SetLayer(headerCollider, "Header");
        window.headerCollider = Box(headerCollider, new Vector3(1.92f, 0.12f, 0.02f));

        var borders = Make("Borders", root.transform);
        // The array order is Top, Bottom, Left, Right, then the four corners, which is not the
        // Border enum's order, so an index here is not a Border value. The top strip at y 0.66
        // lies just above the frame's top edge at 0.64. The sides at x ±0.975 lie just outside the
        // half width of 0.96, and the bottom strip straddles -0.54. The 0.05 corner squares sit
        // where the strips meet.
        window.borders = new[]
        {
            BorderCollider("Top", borders.transform, 0f, 0.66f, 1.92f, 0.03f),
            BorderCollider("Bottom", borders.transform, 0f, -0.54f, 1.92f, 0.03f),
            BorderCollider("Left", borders.transform, -0.975f, 0.06f, 0.03f, 1.18f),
            BorderCollider("Right", borders.transform, 0.975f, 0.06f, 0.03f, 1.18f),
            BorderCollider("TopLeft", borders.transform, -0.975f, 0.66f, 0.05f, 0.05f),
            BorderCollider("TopRight", borders.transform, 0.975f, 0.66f, 0.05f, 0.05f),
            BorderCollider("BottomLeft", borders.transform, -0.975f, -0.54f, 0.05f, 0.05f),
            BorderCollider("BottomRight", borders.transform, 0.975f, -0.54f, 0.05f, 0.05f),
        };

        var canvas = Make("Canvas", root.transform, Vector3.zero, typeof(RectTransform));
        window.canvas = canvas.AddComponent<Canvas>();
        var header = Make("Header", canvas.transform, new Vector3(0f, 0.58f, 0f), typeof(RectTransform));
        var headerEntity = header.AddComponent<HeaderEntity>();
        window.headerEntity = headerEntity;
        var headerUi = header.AddComponent<HeaderUi>();
        headerUi.headerEntity = headerEntity;
        // Header and HeaderUi point at each other, so either one can reach the other.
        headerEntity.headerUi = headerUi;
        headerEntity.headerImage = header.AddComponent<Image>();
        headerEntity.headerImage.color = new Color(0.969f, 0.969f, 0.969f);
        var titleParent = header.transform;
        // Browser windows move the title field into PanelUrl, after back, forward and reload
        // buttons wired to HeaderUi. Other kinds keep it directly under the header.
        if (windowType == WindowType.Browser)
        {
            headerEntity.browserIcon = UiImage("BrowserIcon", header.transform, new Vector3(-0.9f, 0f, 0f), "BrowserIcon");
            headerEntity.browserTitle = Text("BrowserTitle", header.transform, new Vector3(-0.6f, 0f, 0f), "");
            titleParent = Make("PanelUrl", header.transform, new Vector3(0.1f, 0f, 0f), typeof(RectTransform)).transform;
            UiButton("Back", titleParent, new Vector3(-0.3f, 0f, 0f), "Back").onClick.AddListener(headerUi.GoBack);
            UiButton("Forward", titleParent, new Vector3(-0.22f, 0f, 0f), "Forward").onClick.AddListener(headerUi.GoForward);
            UiButton("Reload", titleParent, new Vector3(-0.14f, 0f, 0f), "Reload").onClick.AddListener(headerUi.Reload);
        }
        // One field serves as the address bar in a browser and as the title elsewhere. Only the
        // object name differs, and callers reach it through headerEntity.title.
        headerEntity.title = InputField(windowType == WindowType.Browser ? "Address" : "Title", titleParent, new Vector3(-0.3f, 0f, 0f));

        // The control strip sits at the header's right end, 0.07 toward the viewer, with a 0.4 by
        // 0.1 collider on the ControlWindow tag and layer.
        var controlObject = Make("ControlWindow", header.transform, new Vector3(0.75f, 0f, -0.07f), typeof(RectTransform));
        SetLayer(controlObject, "ControlWindow");
        Box(controlObject, new Vector3(0.4f, 0.1f, 0.02f));
        var controlWindow = controlObject.AddComponent<ControlWindow>();
        var controlWindowUi = controlObject.AddComponent<ControlWindowUi>();
        controlWindow.windowEntity = window;
        controlWindow.controlWindowUi = controlWindowUi;
        window.controlWindow = controlWindow;
        // headerEntity.controlWindowUi receives the ControlWindow component itself, not the
        // ControlWindowUi.
        headerEntity.controlWindowUi = controlWindow;
        controlWindowUi.defaultIcon = Art("ControlDefault");
        controlWindowUi.selectedIcons = new List<Sprite>();
        controlWindowUi.hoveredIcons = new List<Sprite>();
        // Creates one button per ActionButton value, named after it and placed 0.1 apart from x
        // -0.15: Minimize at -0.15, Navigation at -0.05, FullScreen at 0.05 and Close at 0.15. The
        // selected and hovered icon lists fill in the same pass, so list index equals (int)action;
        // Close's icons, for example, are 'CloseSelected' and 'CloseHovered' at index 3.
        foreach (ActionButton action in Enum.GetValues(typeof(ActionButton)))
        {
            UiButton(action.ToString(), controlObject.transform, new Vector3(-0.15f + 0.1f * (int)action, 0f, 0f), "ControlDefault");
            controlWindowUi.selectedIcons.Add(Art(action + "Selected"));
            controlWindowUi.hoveredIcons.Add(Art(action + "Hovered"));
        }
        // The header's top edge, which the top borders follow.
        Make("PanelRow2", header.transform, new Vector3(0f, 0.08f, 0f), typeof(RectTransform));

        // The body panel fills the frame below the header, 1.92 by 1.034, centred 0.03 below the
        // window's origin.
        var bodyPanel = Make("BodyPanel", canvas.transform, new Vector3(0f, -0.03f, 0f), typeof(RectTransform));
        ((RectTransform)bodyPanel.transform).sizeDelta = new Vector2(1.92f, 1.034f);
        window.bodyPanel = bodyPanel;
        if (isTutorial)
        {
            BuildTutorialPanel(bodyPanel.transform);
        }

        // The progress popup starts hidden, 0.1 toward the viewer, with its bar and text inside a
        // Panel image.
        var popupObject = Make("PopupProgressbar", canvas.transform, new Vector3(0f, 0f, -0.1f), typeof(RectTransform));
        popupObject.SetActive(false);
        var popup = popupObject.AddComponent<PopupProgressbar>();
        var popupPanel = UiImage("Panel", popupObject.transform, Vector3.zero, "PopupPanel");
        popup.progressBar = Bar("Bar", popupPanel.transform);
        popup.popupProgressText = Text("Text", popupPanel.transform, new Vector3(0f, -0.05f, 0f), "");
        window.popupProgressbar = popup;

        // Portal windows get no webview; BuildPortal gives them a portal renderer as their face
        // instead.
        if (windowType != WindowType.Portal)
        {
            // The browser's page sits in a body raised by the height full screen switches between.
            var isBrowser = windowType == WindowType.Browser;
            var body = Make("Body", root.transform, new Vector3(0f, isBrowser ? 4.7f : 0f, 0f));
            // The -4.7 here cancels the body's +4.7, so at build time the page sits on the
            // window's origin.
            var webviewObject = Make("Webview", body.transform, new Vector3(0f, isBrowser ? -4.7f : 0f, 0f));
            var webviewController = webviewObject.AddComponent<WebviewController>();
            webviewController.webViewPrefab = webviewObject.AddComponent<WebViewPrefab>();
            window.webviewController = webviewController;
            var view = Make("View", webviewObject.transform);
            // Scaled to the body panel's 1.92 by 1.034, so the page covers the same area as the
            // panel.
            view.transform.localScale = new Vector3(1.92f, 1.034f, 1f);
            webviewController.webviewPrefabView = view.AddComponent<MeshRenderer>();
            webviewController.webviewPrefabView.enabled = false;
            // A thin collider 0.05 in front of the view on the Webview tag and layer. Its 1 by 1
            // size is in the view's scaled units, so it covers 1.92 by 1.034 of the window.
            var viewCollider = Make("ViewCollider", view.transform, new Vector3(0f, 0f, -0.05f));
            SetLayer(viewCollider, "Webview");
            Box(viewCollider, new Vector3(1f, 1f, 0.02f));
            webviewController.blurOverlay = Make("BlurOverlay", webviewObject.transform);
            webviewController.blurOverlay.SetActive(false);
            webviewController.panelLoader = Make("Loader", webviewObject.transform);
            UiImage("Icon", Make("IconHolder", webviewController.panelLoader.transform).transform, Vector3.zero, "LoaderIcon");
        }

        return window;
    }

    /// <summary>
    /// Builds a portal template with these parts: a double-size portal window whose face is a
    /// renderer with one material, and a separate workspace with its own floor. It adds an enter
    /// trigger in front of the window and an exit trigger inside the workspace, each with a
    /// PortalTeleporter. A camera in the workspace is given the workspace and window transforms as
    /// its two ends. PortalEntity holds all of these, and the window, workspace, teleporters and
    /// camera each hold it back.
    /// </summary>
    private static GameObject BuildPortal(Transform parent)
    {
        var root = Make("Portal", parent);
        var portalEntity = root.AddComponent<PortalEntity>();
        root.AddComponent<PortalTextureSetup>();

        var window = BuildWindow("PortalWindow", WindowType.Portal, root.transform);
        window.transform.localScale = new Vector3(2f, 2f, 1f);
        window.portalEntity = portalEntity;
        portalEntity.windowEntity = window;
        // The renderer sits 0.01 behind the window's front on z, so the frame's parts at negative
        // z stay in front of it.
        var renderer = Make("PortalRenderer", window.transform, new Vector3(0f, 0f, 0.01f)).AddComponent<MeshRenderer>();
        renderer.materials = new[] { new Material() };
        portalEntity.portalRenderer = renderer;

        var workspace = Make("PortalWorkspace", root.transform).AddComponent<WorkspaceEntity>();
        workspace.portalEntity = portalEntity;
        workspace.floor = Floor(workspace.transform);
        portalEntity.workspaceEntity = workspace;

        // The enter trigger reaches from just before the portal to where a zoom stops, and is crossed 2 in front of it.
        var enter = Make("PortalEnterCollider", window.transform, new Vector3(0f, 0f, -2f));
        enter.tag = "Portal";
        // In window units the box runs along z from -0.5 to -25. The -90° turn points its local y
        // toward the viewer, and the y scale of 10 stretches its 2.45 height, centred at 1.075,
        // from -1.5 to 23 around the collider's spot at z -2.
        enter.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
        enter.transform.localScale = new Vector3(1.5f, 10f, 1f);
        var enterBox = Box(enter, new Vector3(1f, 2.45f, 1f), true);
        enterBox.center = new Vector3(0f, 1.075f, 0f);
        var enterTeleporter = enter.AddComponent<PortalTeleporter>();
        // The enter teleporter gets the portal workspace as its reciever; the exit teleporter
        // below gets a point in front of the window.
        enterTeleporter.portalEntity = portalEntity;
        enterTeleporter.reciever = workspace.transform;
        portalEntity.portalEnterCollider = enter;

        // After the +90° turn swaps y and z, the unit box is 6 wide, 3 high and 4 deep. It spans z
        // -12 to -8 in workspace units around its spot at z -10.
        var exit = Make("PortalExitCollider", workspace.transform, new Vector3(0f, 0f, -10f));
        exit.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        exit.transform.localScale = new Vector3(6f, 4f, 3f);
        Box(exit, Vector3.one, true);
        var exitTeleporter = exit.AddComponent<PortalTeleporter>();
        exitTeleporter.portalEntity = portalEntity;
        // ExitReceiver lies 8 window units in front of the portal window, which is 16 in the
        // portal root's units because of the window's scale of 2.
        exitTeleporter.reciever = Make("ExitReceiver", window.transform, new Vector3(0f, 0f, -8f)).transform;
        portalEntity.portalExitCollider = exit;

        var cameraObject = Make("PortalCamera", workspace.transform);
        cameraObject.AddComponent<Camera>();
        var portalCamera = cameraObject.AddComponent<PortalCamera>();
        portalCamera.portal = workspace.transform;
        portalCamera.otherPortal = window.transform;
        // portalEntity is set through Inspector.Set rather than by a field assignment.
        Inspector.Set(portalCamera, "portalEntity", portalEntity);
        portalEntity.portalCamera = portalCamera;
        return root;
    }

    /// <summary>
    /// Builds the tutorial body: a category bar of three buttons over three pages. Each page holds
    /// a gif image, a trackpad image, window and trackpad video players, and three axis buttons
    /// with per-axis gifs and video file names. Category and axis buttons pass their own index to
    /// the matching SetButtonStatus.
    /// </summary>
    private static void BuildTutorialPanel(Transform parent)
    {
        var tutorialPanel = Make("TutorialPanel", parent, Vector3.zero, typeof(RectTransform)).AddComponent<TutorialPanelController>();
        var categoryPanel = Make("CategoryPanel", tutorialPanel.transform, new Vector3(0f, 0.4f, 0f), typeof(RectTransform)).AddComponent<CategoryPanelController>();
        categoryPanel.buttonStatus = new[] { Art("Category"), Art("CategorySelected") };
        categoryPanel.categoryButtons = new Button[3];
        tutorialPanel.categoryPanelController = categoryPanel;
        tutorialPanel.pagePanelController = new PagePanelController[3];
        for (var page = 0; page < 3; page++)
        {
            // C# shares one for-loop variable across passes, so the listener captures this copy.
            // Capturing page directly would make every category button pass 3.
            var index = page;
            // Category buttons sit at x -0.5, 0 and 0.5 along the bar.
            categoryPanel.categoryButtons[page] = UiButton("Category" + page, categoryPanel.transform, new Vector3(-0.5f + 0.5f * page, 0f, 0f), "Category");
            categoryPanel.categoryButtons[page].onClick.AddListener(() => categoryPanel.SetButtonStatus(index));

            var pagePanel = Make("Page" + page, tutorialPanel.transform, Vector3.zero, typeof(RectTransform)).AddComponent<PagePanelController>();
            tutorialPanel.pagePanelController[page] = pagePanel;
            pagePanel.buttonStatus = new[] { Art("Axis"), Art("AxisSelected") };
            pagePanel.gif = UiImage("Gif", pagePanel.transform, new Vector3(-0.4f, 0f, 0f), "");
            // Named per page, for example 'Page2Trackpad' on the last page.
            pagePanel.trackpadImage = UiImage("TrackpadImage", pagePanel.transform, new Vector3(0.4f, 0f, 0f), $"Page{page}Trackpad");
            var windowVideo = Make("WindowVideo", pagePanel.transform, new Vector3(0f, 0f, 0f), typeof(RectTransform));
            windowVideo.AddComponent<RawImage>();
            pagePanel.windowVideoPlayer = windowVideo.AddComponent<VideoPlayer>();
            var trackpadVideo = Make("TrackpadVideo", pagePanel.transform, new Vector3(0.4f, 0f, 0f), typeof(RectTransform));
            pagePanel.trackpadRawImage = trackpadVideo.AddComponent<RawImage>();
            pagePanel.trackpadVideoPlayer = trackpadVideo.AddComponent<VideoPlayer>();
            pagePanel.xyzButtons = new Button[3];
            pagePanel.gifs = new Sprite[3];
            pagePanel.videos = new PagePanelController.VideoEntry[3];
            for (var axis = 0; axis < 3; axis++)
            {
                // The same per-pass copy as index, here for the axis buttons.
                var axisIndex = axis;
                // Axis buttons sit at x -0.2, 0 and 0.2, 0.4 below the page centre.
                pagePanel.xyzButtons[axis] = UiButton(axes[axis], pagePanel.transform, new Vector3(-0.2f + 0.2f * axis, -0.4f, 0f), "Axis");
                pagePanel.xyzButtons[axis].onClick.AddListener(() => pagePanel.SetButtonStatus(axisIndex));
                // Names combine page and axis, so page 1 from Y gives the gif 'Page1FromY' and the
                // video file 'Page1-Window_From_Y.mp4'.
                pagePanel.gifs[axis] = Art($"Page{page}From{axes[axis]}");
                // The last page shows a still picture instead of a trackpad video.
                pagePanel.videos[axis] = new PagePanelController.VideoEntry
                {
                    windowVideoFile = $"Page{page}-Window_From_{axes[axis]}.mp4",
                    trackpadVideoFile = page < 2 ? $"Page{page}-Trackpad_From_{axes[axis]}.mp4" : null,
                };
            }
        }
    }

    /// <summary>
    /// Builds the splash screen: loading and version texts 40 above and below its centre, and a
    /// progress bar. GameManager finds the SplashScreenController by type, and InitHttp reports
    /// install states to it.
    /// </summary>
    private static void BuildSplash()
    {
        var splash = Make("Splash", null, Vector3.zero, typeof(RectTransform)).AddComponent<SplashScreenController>();
        splash.loadingText = Text("LoadingText", splash.transform, new Vector3(0f, 40f, 0f), "");
        splash.versionText = Text("VersionText", splash.transform, new Vector3(0f, -40f, 0f), "");
        splash.progressBar = Bar("ProgressBar", splash.transform);
    }

    /// <summary>
    /// Builds the home bar 500 below centre. From left to right by x offset it holds the app
    /// buttons, portal button, HZ panel selectors, theme swatches, sensitivity controls and clock.
    /// The HZ controller also receives the manager button template.
    /// </summary>
    private static void BuildHomeBar(GameManager gameManager, Button managerButton)
    {
        var homebar = Make("HomeBar", null, new Vector3(0f, -500f, 0f), typeof(RectTransform)).AddComponent<HomebarController>();
        homebar.gameManager = gameManager;

        var clock = Text("Clock", homebar.transform, new Vector3(880f, 0f, 0f), "");
        // The clock's DateTimeUpdater gets its text through Inspector.Set under the name
        // timeDateText.
        Inspector.Set(clock.gameObject.AddComponent<DateTimeUpdater>(), "timeDateText", clock);

        var sensitivity = Make("Sensitivity", homebar.transform, new Vector3(500f, 0f, 0f), typeof(RectTransform)).AddComponent<SensitivityController>();
        sensitivity.homebarController = homebar;
        homebar.sensitivityController = sensitivity;
        sensitivity.toggles = new Toggle[3];
        sensitivity.sensitivitySlider = new Slider[3];
        sensitivity.sensitivitySliderText = new TextMeshProUGUI[3];
        for (var axis = 0; axis < 3; axis++)
        {
            // Each axis takes one row, 30 apart: X at y 0, Y at 30 and Z at 60, each with a
            // toggle, a slider and a value text.
            var toggleObject = Make("Invert" + axes[axis], sensitivity.transform, new Vector3(0f, 30f * axis, 0f), typeof(RectTransform));
            UiImage("Off", toggleObject.transform, Vector3.zero, "ToggleOff");
            var toggle = toggleObject.AddComponent<Toggle>();
            toggle.graphic = UiImage("Checkmark", toggleObject.transform, Vector3.zero, "ToggleOn");
            // The WithoutNotify setters keep onValueChanged silent, so building the controls fires
            // no handlers.
            toggle.SetIsOnWithoutNotify(false);
            sensitivity.toggles[axis] = toggle;

            var slider = Make("Slider" + axes[axis], sensitivity.transform, new Vector3(100f, 30f * axis, 0f), typeof(RectTransform)).AddComponent<Slider>();
            slider.minValue = 0f;
            slider.maxValue = 100f;
            // Sliders run from 0 to 100 and start in the middle at 50, again without notifying
            // listeners.
            slider.SetValueWithoutNotify(50f);
            sensitivity.sensitivitySlider[axis] = slider;
            sensitivity.sensitivitySliderText[axis] = Text("Value" + axes[axis], sensitivity.transform, new Vector3(200f, 30f * axis, 0f), "");
        }

        var themes = Make("Themes", homebar.transform, new Vector3(200f, 0f, 0f), typeof(RectTransform)).AddComponent<ThemesController>();
        homebar.themesController = themes;
        themes.buttons = new GameObject[3];
        themes.colorPicker = new GameObject[3];
        // One swatch and one hidden picker per skybox colour, at x 0, 40 and 80 by enum index.
        foreach (CategoryPicker category in Enum.GetValues(typeof(CategoryPicker)))
        {
            var index = (int)category;
            // The interpolated name matches a property set at the top of Build, so the swatch and
            // the picker start with the skybox's current colour.
            var color = RenderSettings.skybox.GetColor($"_{category}Color");
            var swatch = UiButton(category.ToString(), themes.transform, new Vector3(40f * index, 0f, 0f), "Swatch");
            var theme = swatch.gameObject.AddComponent<CategoryThemeController>();
            theme.categoryPicker = category;
            theme.colorContainer = UiImage("Color", swatch.transform, Vector3.zero, "");
            theme.colorContainer.color = color;
            Make("Outline", theme.colorContainer.transform, Vector3.zero, typeof(RectTransform)).SetActive(false);
            Make("Pressed", theme.colorContainer.transform, Vector3.zero, typeof(RectTransform)).SetActive(false);

            var pickerObject = Make(category + "Picker", themes.transform, new Vector3(40f * index, 200f, 0f), typeof(RectTransform));
            pickerObject.SetActive(false);
            var picker = pickerObject.AddComponent<FlexibleColorPicker>();
            picker.startingColor = color;
            // Each picked colour goes first to the theme controller, then queues a workspace
            // update through the sensitivity controller. UnityEvent listeners run in the order
            // they were added.
            picker.onColorChange.AddListener(theme.SetThemeColor);
            picker.onColorChange.AddListener(picked => sensitivity.QueueUpdateWorkspace());
            swatch.onClick.AddListener(() => pickerObject.SetActive(true));
            themes.buttons[index] = swatch.gameObject;
            themes.colorPicker[index] = pickerObject;
        }

        var hz = Make("HZ", homebar.transform, new Vector3(-200f, 0f, 0f), typeof(RectTransform)).AddComponent<HZController>();
        homebar.hzController = hz;
        hz.portfolioManagerPanel = UiImage("PortfolioManagerPanel", hz.transform, new Vector3(0f, 200f, 0f), "Panel");
        hz.propertyManagerPanel = UiImage("PropertyManagerPanel", hz.transform, new Vector3(150f, 200f, 0f), "Panel");
        hz.portfolioSelect = UiButton("PortfolioSelect", hz.transform, Vector3.zero, "PortfolioSelect");
        // Each select button shows its manager panel, which sits 200 above it.
        hz.portfolioSelect.onClick.AddListener(() => hz.portfolioManagerPanel.gameObject.SetActive(true));
        hz.propertySelect = UiButton("PropertySelect", hz.transform, new Vector3(150f, 0f, 0f), "PropertySelect");
        hz.propertySelect.onClick.AddListener(() => hz.propertyManagerPanel.gameObject.SetActive(true));
        hz.propertyManagerButtonPrefab = managerButton;

        homebar.buttonPortalEntity = UiButton("ButtonPortal", homebar.transform, new Vector3(-400f, 0f, 0f), "Portal").gameObject.AddComponent<ButtonPortalEntity>();
        var apps = Make("Apps", homebar.transform, new Vector3(-600f, 0f, 0f), typeof(RectTransform)).AddComponent<ContainerAppsController>();
        // The two app buttons start without appId, appName or url. InitHttp later passes each app
        // of the first workspace to ContainerAppsController.SetButtons.
        UiButton("Portfolio", apps.transform, Vector3.zero, "Portfolio").gameObject.AddComponent<ButtonAppsEntity>();
        UiButton("Browser", apps.transform, new Vector3(60f, 0f, 0f), "Browser").gameObject.AddComponent<ButtonAppsEntity>();
    }

    /// <summary>
    /// Make at the parent's origin.
    /// </summary>
    private static GameObject Make(string name, Transform parent, params Type[] components)
    {
        return Make(name, parent, Vector3.zero, components);
    }

    /// <summary>
    /// Creates the object with the given components and parents it with worldPositionStays false,
    /// so localPosition is relative to the parent. A null parent leaves the object at the scene
    /// root.
    /// </summary>
    private static GameObject Make(string name, Transform parent, Vector3 localPosition, params Type[] components)
    {
        var gameObject = new GameObject(name, components);
        gameObject.transform.SetParent(parent, false);
        gameObject.transform.localPosition = localPosition;
        return gameObject;
    }

    /// <summary>
    /// One name serves as both tag and layer, so it must be defined as each in the project's tag
    /// and layer settings.
    /// </summary>
    private static void SetLayer(GameObject gameObject, string tagAndLayer)
    {
        gameObject.tag = tagAndLayer;
        gameObject.layer = LayerMask.NameToLayer(tagAndLayer);
    }

    /// <summary>
    /// A trigger collider reports overlaps instead of blocking movement.
    /// </summary>
    private static BoxCollider Box(GameObject gameObject, Vector3 size, bool isTrigger = false)
    {
        var box = gameObject.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = isTrigger;
        return box;
    }

    /// <summary>
    /// Border strips sit 0.08 toward the viewer, nearer than the header collider at 0.06 and the
    /// control strip at 0.07, each 0.02 thick.
    /// </summary>
    private static GameObject BorderCollider(string name, Transform parent, float x, float y, float width, float height)
    {
        var border = Make(name, parent, new Vector3(x, y, -0.08f));
        SetLayer(border, "Border");
        Box(border, new Vector3(width, height, 0.02f));
        return border;
    }

    /// <summary>
    /// A 500 by 500 Ground-tagged slab, 0.1 thick, 10 below the workspace origin.
    /// </summary>
    private static GameObject Floor(Transform workspace)
    {
        var floor = Make("Floor", workspace, new Vector3(0f, -10f, 0f));
        floor.tag = "Ground";
        floor.transform.localScale = new Vector3(500f, 0.1f, 500f);
        Box(floor, Vector3.one);
        return floor;
    }

    private static Texture2D Texture(string name)
    {
        return new Texture2D(1, 1) { name = name };
    }

    /// <summary>
    /// Wraps a fresh named texture in a sprite that covers its one pixel, with the pivot at the
    /// centre.
    /// </summary>
    private static Sprite Art(string name)
    {
        var sprite = Sprite.Create(Texture(name), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    /// <summary>
    /// An empty sprite name leaves the image without a sprite, as for the tutorial Gif.
    /// </summary>
    private static Image UiImage(string name, Transform parent, Vector3 localPosition, string sprite)
    {
        var image = Make(name, parent, localPosition, typeof(RectTransform)).AddComponent<Image>();
        image.sprite = sprite == "" ? null : Art(sprite);
        return image;
    }

    private static Button UiButton(string name, Transform parent, Vector3 localPosition, string sprite)
    {
        return UiImage(name, parent, localPosition, sprite).gameObject.AddComponent<Button>();
    }

    private static TextMeshProUGUI Text(string name, Transform parent, Vector3 localPosition, string text)
    {
        var label = Make(name, parent, localPosition, typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// The field's visible text is a child TextMeshProUGUI named Text.
    /// </summary>
    private static TMP_InputField InputField(string name, Transform parent, Vector3 localPosition)
    {
        var field = Make(name, parent, localPosition, typeof(RectTransform)).AddComponent<TMP_InputField>();
        field.textComponent = Text("Text", field.transform, Vector3.zero, "");
        return field;
    }

    /// <summary>
    /// The bar starts with a fill image whose fill amount is 0.
    /// </summary>
    private static ProgressBar Bar(string name, Transform parent)
    {
        var bar = Make(name, parent, Vector3.zero, typeof(RectTransform)).AddComponent<ProgressBar>();
        bar.fill = UiImage("Fill", bar.transform, Vector3.zero, "ProgressFill");
        bar.fill.fillAmount = 0f;
        return bar;
    }
}
