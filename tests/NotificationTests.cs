/*
 * Feeds JSON-RPC subscription notifications into the running app through World.Notify and checks
 * what each kind does. download_progress drives the splash screen. portfolio_event drives the
 * progress popups on the Portfolio window and its Editor action window, and its ready action
 * reloads both. window_action opens, places, closes and saves action windows on the window that
 * announced itself with INIT. Notify wraps a result in the 2.0 envelope with subscription 1, Act
 * builds a window_action result for the fixed id ws-7, and Data holds one Portfolio app window
 * with one saved Editor action window.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("World")]
public class NotificationTests
{
    /// <summary>
    /// The saved Editor window and every Act message share property id p1.
    /// </summary>
    private const string Data = @"{ ""workspaces"": [ { ""id"": ""main"", ""name"": ""Main"", ""settings"": null, ""windows"": [], ""apps"": {
    ""app-portfolio"": { ""name"": ""Portfolio"", ""url"": """", ""settings"": [
      { ""id"": ""w-app"", ""props"": { ""status"": 0, ""appid"": ""app-portfolio"", ""position"": [0, 0, 0], ""portal_workspace_position"": [0, 0, 0], ""size"": [1, 1, 1],
        ""name"": ""Portfolio"", ""url"": ""http://localhost:4011/portfolio"", ""propertyid"": """", ""window_type"": ""App"", ""workspaceid"": ""main"", ""portal_workspace_id"": """",
        ""windows"": [{ ""props"": { ""name"": ""Editor"", ""propertyid"": ""p1"", ""appid"": """", ""position"": [2, 0, 0], ""size"": [1, 1, 1], ""url"": ""http://localhost:4011/editor"" } }] } } ] } } } ],
  ""managers"": [], ""properties"": [] }";

    /// <summary>
    /// The doubled braces produce literal braces in the interpolated string, and result is spliced
    /// in unquoted, so it must itself be valid JSON.
    /// </summary>
    private static void Notify(string method, string result) =>
        World.Notify($@"{{""jsonrpc"":""2.0"",""method"":""{method}"",""params"":{{""subscription"":1,""result"":{result}}}}}");

    // The address is long enough that each message comes in more than one part.
    private static void Act(string action, string title = "", bool active = true) =>
        Notify("window_action", $@"{{""title"":""{title}"",""action"":""{action}"",""id"":""ws-7"",""active"":{(active ? "true" : "false")},""coordinates"":[0.5,0],
            ""size"":[1,1,1],""content_resolution"":[1920,1080],""type"":""editor"",""url"":""http://localhost:4011/notes?q={new string('a', 1100)}"",""property_id"":""p1""}}");

    /// <summary>
    /// These are the names of the action windows saved under the Portfolio app window; ToString
    /// gives a JSON string value without its quotes.
    /// </summary>
    private static string[] SavedActionWindows() =>
        World.State()[0]["apps"]["app-portfolio"]["settings"][0]["props"]["windows"].AsArray().Select(w => w["props"]["name"].ToString()).ToArray();

    [Fact]
    public void DownloadProgressShowsOnTheSplashAndCompletedWithoutProgressResetsIt()
    {
        // Here the app is started step by step and not through World.Start, and the test waits up
        // to 30 s for the workspaces to arrive.
        World.Leave();
        World.StartService(null);
        Player.Load();
        var gameManager = Object.FindFirstObjectByType<GameManager>();
        var splash = gameManager.splashScreenController;
        Assert.True(World.Until(() => gameManager.initHttp.workspaces != null, 30));

        // "portfolio" is expected to show as "Downloading Portfolio", "v.1.2" as "Version 1.2",
        // and 42.5 percent as a fill of 0.425.
        Notify("download_progress", @"{""app_name"":""portfolio"",""container_version"":""v.1.2"",""percentage"":42.5,""status"":""InProgress""}");
        Assert.True(World.Until(() => splash.loadingText.text == "Downloading Portfolio", 10));
        Assert.Equal("Version 1.2", splash.versionText.text);
        Assert.Equal(0.425f, splash.progressBar.fill.fillAmount, 0.001f);
        // A message without container_version still moves the bar, to 0.6.
        Notify("download_progress", @"{""app_name"":""portfolio"",""percentage"":60,""status"":""InProgress""}");
        Assert.True(World.Until(() => Mathf.Abs(splash.progressBar.fill.fillAmount - 0.6f) < 0.001f, 10));
        Notify("download_progress", @"{""app_name"":""portfolio"",""container_version"":""v.1.2"",""percentage"":100,""status"":""Completed""}");
        Assert.True(World.Until(() => splash.progressBar.fill.fillAmount == 1f, 10));
        // The same Completed message sent again clears the version, the label and the bar.
        Notify("download_progress", @"{""app_name"":""portfolio"",""container_version"":""v.1.2"",""percentage"":100,""status"":""Completed""}");
        Assert.True(World.Until(() => splash.versionText.text == "" && splash.loadingText.text == "" && splash.progressBar.fill.fillAmount == 0f, 10));
    }

    [Fact]
    public void PortfolioDownloadShowsOnPortfolioAndActionWindowsThenReadyHidesItAndReloads()
    {
        using var pages = new Pages();
        World.Start(Data);
        var windows = new[] { "MainWorkspace/Portfolio", "MainWorkspace/Editor" }.Select(path => World.Find(path).GetComponent<WindowEntity>()).ToArray();
        // The text shows current and total in MB with the raw percentage of 104.5, while the fill
        // is capped at 1.
        Notify("portfolio_event", @"{""portfolio_event"":{""action"":""downloading"",""percentage"":""104.5"",""current"":""5"",""total"":""10""}}");
        Assert.True(World.Until(() => windows.All(w => w.popupProgressbar.gameObject.activeSelf), 10));
        Assert.All(windows, w => Assert.Equal("5 MB /10 MB (104.5%)", w.popupProgressbar.popupProgressText.text));
        Assert.All(windows, w => Assert.Equal(1f, w.popupProgressbar.progressBar.fill.fillAmount));
        var culture = CultureInfo.CurrentCulture;
        // In de-DE the decimal separator is a comma, so "42.5" must still give 0.425; the finally
        // block restores the culture for later tests.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Notify("portfolio_event", @"{""portfolio_event"":{""action"":""downloading"",""percentage"":""42.5"",""current"":""4"",""total"":""10""}}");
            Assert.True(World.Until(() => windows.All(w => Mathf.Abs(w.popupProgressbar.progressBar.fill.fillAmount - 0.425f) < 0.001f), 10));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        // The two pages' request counts are taken before ready, which must reload each page once,
        // hence loads + 2.
        var loads = pages.Count("/portfolio") + pages.Count("/editor");
        Notify("portfolio_event", @"{""portfolio_event"":{""action"":""ready"",""percentage"":""100"",""current"":""10"",""total"":""10""}}");
        Assert.True(World.Until(() => windows.All(w => !w.popupProgressbar.gameObject.activeSelf) && pages.Count("/portfolio") + pages.Count("/editor") == loads + 2, 10));
    }

    [Fact]
    public void WindowActionsOpenAndCloseActionWindowsOnTheActiveWindowAndSaveIt()
    {
        using var pages = new Pages();
        var gameManager = World.Start(Data);
        var portfolio = World.Find("MainWorkspace/Portfolio").GetComponent<WindowEntity>();
        Act("INIT");
        // INIT binds the socket id ws-7 to the Portfolio window, and later actions for that id act
        // on it.
        Assert.True(World.Until(() => portfolio.websocketId == "ws-7", 10));

        // The mouse position fixes where a new action window opens; the assertion below expects it
        // 0.5 along x from the mouse's world point on plane 0, matching the first coordinate in
        // Act.
        World.Run("mouse 1200 700");
        Act("OPEN", "Notes");
        // OPEN is sent twice, and the Single below requires that only one Notes window results.
        Act("OPEN", "Notes");
        Assert.True(World.Until(() => SavedActionWindows().Contains("Notes"), 15));
        var notes = portfolio.actionWindows.Single(w => w.name == "Notes");
        Assert.True(Vector3.Distance(WindowHelper.GetMouseWorldOnPlane(0, Camera.main) + new Vector3(0.5f, 0, 0), notes.transform.position) < 0.01f);
        // OPEN with active false closes Notes again, leaving only Editor saved.
        Act("OPEN", "Notes", false);
        Assert.True(World.Until(() => World.Find("MainWorkspace/Notes") == null && SavedActionWindows().SequenceEqual(new[] { "Editor" }), 5));
        // SEARCH closes the Editor window as well, leaving no action window saved.
        Act("SEARCH");
        Assert.True(World.Until(() => World.Find("MainWorkspace/Editor") == null && SavedActionWindows().Length == 0, 5));

        // Full screen hides the home bar; CLOSE must then close the window, bring the bar back,
        // leave full screen and save status "1".
        World.Run("ui MainWorkspace/Portfolio/Canvas/Header/ControlWindow/FullScreen");
        Assert.True(World.Until(() => !World.Find("HomeBar").activeSelf, 10));
        Act("CLOSE");
        Assert.True(World.Until(() => World.Find("MainWorkspace/Portfolio") == null && World.Find("HomeBar").activeSelf, 5));
        Assert.False(gameManager.controlHeaderState.isFullScreen);
        Assert.Equal("1", World.State()[0]["apps"]["app-portfolio"]["settings"][0]["props"]["status"].ToString());
    }
}
