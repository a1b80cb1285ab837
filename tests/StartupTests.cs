/*
 * Drives the start scene against the in-process service and checks three paths: the first run, a
 * reconnect after a disconnect and the restore of saved data. Each test leaves the previous scene
 * first, so no websocket client from an earlier test keeps retrying. It then restarts the service
 * either on its seed or on SavedData, loads the player, and runs frames through World.Until until
 * loading reports Ready. The checks read the scene by object path, the text printed to the console
 * and the state the service has stored.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("World")]
public class StartupTests
{
    /// <summary>
    /// Stored data for the restore test: a main workspace with settings and a tutorial window, an
    /// app window with a nested Editor entry, a closed window with status 1, and a browser window.
    /// Under the empty app key sits a portal to a second workspace that has no windows, and the
    /// data holds one manager.
    /// </summary>
    private const string SavedData = @"{
  ""workspaces"": [
    { ""id"": ""main"", ""name"": ""Main"",
      ""settings"": [{ ""invert_xyz"": [true, false, false], ""sensitivity"": [70, 50, 30], ""ground"": ""#112233"", ""horizon"": ""#445566"", ""sky"": ""#778899"" }],
      ""windows"": [{ ""id"": ""tutorialguid"", ""props"": { ""status"": 0, ""appid"": """", ""position"": [-4, 1, 0], ""size"": [2, 2, 1], ""name"": ""Tutorial Window"", ""url"": """", ""workspaceid"": ""main"" } }],
      ""apps"": {
        ""app-portfolio"": { ""name"": ""Portfolio"", ""url"": ""http://localhost:4004/"", ""settings"": [
          { ""id"": ""w-app"", ""props"": { ""status"": 0, ""appid"": ""app-portfolio"", ""position"": [0, 0, 0], ""portal_workspace_position"": [0, 0, 0], ""size"": [1, 1, 1],
            ""name"": ""Portfolio"", ""url"": ""http://localhost:4004/"", ""propertyid"": """", ""window_type"": ""App"", ""workspaceid"": ""main"", ""portal_workspace_id"": """",
            ""windows"": [{ ""props"": { ""name"": ""Editor"", ""propertyid"": ""p1"", ""appid"": """", ""position"": [2, 0, 0], ""size"": [1, 1, 1], ""url"": ""http://localhost:4004/"" } }] } },
          { ""id"": ""w-closed"", ""props"": { ""status"": 1, ""appid"": ""app-portfolio"", ""position"": [0, 2, 0], ""portal_workspace_position"": [0, 0, 0], ""size"": [1, 1, 1],
            ""name"": ""Closed"", ""url"": ""http://localhost:4004/"", ""propertyid"": """", ""window_type"": ""App"", ""workspaceid"": ""main"", ""portal_workspace_id"": """" } } ] },
        ""app-browser"": { ""name"": ""Browser"", ""url"": """", ""settings"": [
          { ""id"": ""w-browser"", ""props"": { ""status"": 0, ""appid"": ""app-browser"", ""position"": [0, 1, -2], ""portal_workspace_position"": [0, 0, 0], ""size"": [1, 1, 1],
            ""name"": ""Browser"", ""url"": ""http://localhost:4004/"", ""propertyid"": """", ""window_type"": ""Browser"", ""workspaceid"": ""main"", ""portal_workspace_id"": """" } } ] },
        """": { ""name"": """", ""url"": """", ""settings"": [
          { ""id"": ""w-portal"", ""props"": { ""status"": 0, ""appid"": """", ""position"": [5, 0, 0], ""portal_workspace_position"": [5, 0, 2000], ""size"": [3, 3, 1],
            ""name"": ""Projects"", ""url"": """", ""propertyid"": """", ""window_type"": ""Portal"", ""workspaceid"": ""main"", ""portal_workspace_id"": ""ws-2"" } } ] } } },
    { ""id"": ""ws-2"", ""name"": ""Projects"", ""settings"": {}, ""windows"": [], ""apps"": {} }
  ],
  ""managers"": [{ ""id"": ""m1"", ""name"": ""Ada"" }],
  ""properties"": []
}";

    [Fact]
    public void FirstRunRetriesUntilTheServiceAnswersThenSavesDefaults()
    {
        // Leaving turns off auto-reconnect on any client from an earlier test, so only the newly
        // loaded scene's client retries.
        World.Leave();
        World.StopService();
        World.ClearPrinted();
        Player.Load();
        // The condition is never true, so this just runs three seconds of frames in which the
        // client, with no service to reach, prints its failure.
        World.Until(() => false, 3);
        Assert.Contains("WebSocket connection failed", World.Printed);

        // Null data starts the service on its seed, and the retrying client is expected to connect
        // and carry loading to Ready within 60 seconds.
        World.StartService(null);
        var gameManager = Object.FindFirstObjectByType<GameManager>();
        Assert.True(World.Until(() => gameManager.initHttp.appInstallationStates == AppInstallationStates.Ready, 60));

        Assert.False(World.Find("Splash").activeSelf);
        // The first workspace's settings now hold the defaults: every sensitivity axis at 50 and
        // no axis inverted.
        var settings = World.State()[0]["settings"][0];
        Assert.Equal("[50,50,50]", settings["sensitivity"].ToJsonString());
        Assert.Equal("[false,false,false]", settings["invert_xyz"].ToJsonString());
        // The manager panel fills after loading ends, hence a wait for three children rather than
        // a direct check.
        Assert.True(World.Until(() => World.Find("HomeBar/HZ/PortfolioManagerPanel").transform.childCount == 3));
    }

    [Fact]
    public void ADisconnectEndsTheRetriesAndTheNextMessageConnectsAgain()
    {
        World.Start();
        var client = Object.FindFirstObjectByType<WebSocketClient>();
        World.ClearPrinted();
        World.StopService();
        // With the service stopped under a running scene, the client's retry loop must print its
        // retry notice within ten seconds.
        Assert.True(World.Until(() => World.WasPrinted("Retrying in"), 10));

        client.Disconnect();
        // This wait is not asserted; it only gives the disconnect time to end the retries before
        // the service returns.
        World.Until(() => World.WasPrinted("Failed to establish WebSocket connection"), 15);
        World.StartService(null);
        // Sending on the disconnected client has to open a new connection, and the check expects
        // the message to show up in the printed text with a ws: prefix.
        var sent = client.SendMessageAsync("after disconnect");
        Assert.True(World.Until(() => sent.IsCompleted && World.WasPrinted("ws: after disconnect"), 20));
    }

    [Fact]
    public void SavedSettingsAndWindowsComeBack()
    {
        // Cleared first, so the application_started capture checked later comes from this load
        // only.
        World.ClearPrinted();
        World.Leave();
        World.StartService(SavedData);
        Player.Load();
        var gameManager = Object.FindFirstObjectByType<GameManager>();
        // The splash goes through the saved windows once: the second workspace has none of its own.
        var loadingText = gameManager.splashScreenController.loadingText;
        var previous = "";
        var rounds = 0;
        Assert.True(World.Until(() =>
        {
            // Adds one only when the text changes into the portfolio text, not for frames that
            // stay on it; the texts A, Portfolio, Portfolio, B give 1.
            rounds += loadingText.text != previous && loadingText.text == "Initializing Portfolio Window" ? 1 : 0;
            previous = loadingText.text;
            return gameManager.initHttp.appInstallationStates == AppInstallationStates.Ready;
        }, 90));
        // A second round would mean the saved windows were walked again.
        Assert.Equal(1, rounds);
        Assert.Contains("capture: application_started", World.Printed);

        Assert.Equal(new Vector3(0, 0, 0), World.Find("MainWorkspace/Portfolio").transform.position);
        var editor = World.Find("MainWorkspace/Editor").GetComponent<WindowEntity>();
        Assert.Equal(new Vector3(2, 0, 0), editor.transform.position);
        // The Editor entry nested in the app window's windows list comes back as an action window
        // whose parent is the Portfolio window.
        Assert.True(editor.isActionWindow);
        Assert.Equal(World.Find("MainWorkspace/Portfolio").GetComponent<WindowEntity>(), editor.parentPortfolio);
        Assert.Equal(WindowType.Browser, World.Find("MainWorkspace/Browser").GetComponent<WindowEntity>().windowType);
        Assert.Equal(new Vector3(0, 1, -2), World.Find("MainWorkspace/Browser").transform.position);
        // Status 1 marks a closed window, which is not instantiated at all.
        Assert.Null(World.Find("MainWorkspace/Closed"));

        var portal = World.Find("MainWorkspace/Projects").GetComponent<PortalEntity>();
        Assert.Equal(new Vector3(5, 0, 0), portal.windowEntity.transform.position);
        Assert.Equal(new Vector3(3, 3, 1), portal.windowEntity.transform.localScale);
        // The portal's workspace is placed at its saved portal_workspace_position, 2000 along z
        // from main, and takes the saved id.
        Assert.Equal(new Vector3(5, 0, 2000), portal.workspaceEntity.transform.position);
        Assert.Equal("ws-2", portal.workspaceEntity.workspaceId);

        var tutorial = gameManager.instantiateWindowController.loadedTutorialWindow;
        Assert.Equal(new Vector3(-4, 1, 0), tutorial.transform.position);
        // The saved tutorial window is placed at its position while the default tutorial window
        // stays inactive.
        Assert.False(gameManager.instantiateWindowController.tutorialWindow.gameObject.activeSelf);

        // invert_xyz [true,false,false] turns on the X toggle, sensitivity [70,50,30] sets slider
        // Z to 30 and the X label to 70, and the ground and sky colors reach the skybox and the
        // theme swatch.
        Assert.True(World.Find("HomeBar/Sensitivity/InvertX").GetComponent<Toggle>().isOn);
        Assert.Equal(30f, World.Find("HomeBar/Sensitivity/SliderZ").GetComponent<Slider>().value);
        Assert.Equal("70", World.Find("HomeBar/Sensitivity/ValueX").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("112233", ColorUtility.ToHtmlStringRGB(RenderSettings.skybox.GetColor("_GroundColor")));
        Assert.Equal("778899", ColorUtility.ToHtmlStringRGB(World.Find("HomeBar/Themes/Sky/Color").GetComponent<Image>().color));
        Assert.False(World.Find("Splash").activeSelf);
        // The entry for the saved manager can arrive after Ready, so it is waited for.
        Assert.True(World.Until(() => World.Find("HomeBar/HZ/PortfolioManagerPanel/Ada") != null));
    }
}
