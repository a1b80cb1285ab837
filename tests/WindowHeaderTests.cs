/*
 * Exercises window headers in scenes built from Data, which holds an app window, a browser window
 * and a portal whose workspace contains a second, nested portal. Window builds one saved window
 * entry as JSON, so the entries differ only in the arguments passed. Saved reads one prop of the
 * first window stored under an app key in the service state. Count counts how often a text was
 * printed. The tests act through World.Run commands and wait with World.Until, because saving and
 * service calls finish over later frames.
 */
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Vuplex.WebView;
using Xunit;

[Collection("World")]
public class WindowHeaderTests
{
    /// <summary>
    /// Paths to the Notes window's control buttons and the Browser window's address bar; the sprite
    /// names on the control buttons reflect hover and selection.
    /// </summary>
    private const string Control = "MainWorkspace/Notes/Canvas/Header/ControlWindow/";
    private const string Bar = "MainWorkspace/Browser/Canvas/Header/PanelUrl/";

    /// <summary>
    /// Outer is a portal in main leading to ws-2, and Inner is saved in ws-2 leading to ws-3, so
    /// closing Outer also has to take down a nested portal; Inner sits 10 along z past ws-2's
    /// origin at 2000.
    /// </summary>
    private static readonly string Data = @"{ ""workspaces"": [
  { ""id"": ""main"", ""name"": ""Main"", ""settings"": null, ""windows"": [], ""apps"": {
    ""app-notes"": { ""name"": ""Notes"", ""url"": """", ""settings"": [" + Window("w-notes", "app-notes", "Notes", "App", "http://localhost:4004/", "[0, 0, 0]", "[1.5, 1.5, 1]") + @"] },
    ""app-browser"": { ""name"": ""Browser"", ""url"": """", ""settings"": [" + Window("w-browser", "app-browser", "Browser", "Browser", "http://localhost:4004/about", "[3, 0, 0]", "[1, 1, 1]") + @"] },
    """": { ""name"": """", ""url"": """", ""settings"": [" + Window("w-outer", "", "Outer", "Portal", "", "[-8, 0, 0]", "[2, 2, 1]", "main", "ws-2", "[-8, 0, 2000]") + ","
        + Window("w-inner", "", "Inner", "Portal", "", "[-8, 0, 2010]", "[2, 2, 1]", "ws-2", "ws-3", "[-8, 0, 4000]") + @"] } } },
  { ""id"": ""ws-2"", ""name"": ""Outer"", ""settings"": {}, ""windows"": [], ""apps"": {} },
  { ""id"": ""ws-3"", ""name"": ""Inner"", ""settings"": {}, ""windows"": [], ""apps"": {} } ],
  ""managers"": [], ""properties"": [] }";

    /// <summary>
    /// The optional arguments default to a plain window in main with no portal workspace; braces
    /// are doubled because this is an interpolated verbatim string.
    /// </summary>
    private static string Window(string id, string app, string name, string type, string url, string position, string size,
        string workspace = "main", string portalWorkspace = "", string portalPosition = "[0, 0, 0]")
    {
        return $@"{{ ""id"": ""{id}"", ""props"": {{ ""status"": 0, ""appid"": ""{app}"", ""position"": {position}, ""portal_workspace_position"": {portalPosition},
            ""size"": {size}, ""name"": ""{name}"", ""url"": ""{url}"", ""propertyid"": """", ""window_type"": ""{type}"", ""workspaceid"": ""{workspace}"", ""portal_workspace_id"": ""{portalWorkspace}"" }} }}";
    }

    private static string Sprite(string path) => World.Find(path).GetComponent<Image>().sprite.name;

    /// <summary>
    /// Reads only the first saved window of an app key in the first workspace; in Data the empty
    /// key lists Outer first, so Saved("", ...) reads Outer.
    /// </summary>
    private static string Saved(string app, string field) => World.State()[0]["apps"][app]["settings"][0]["props"][field].ToString();

    /// <summary>
    /// The text is escaped so it matches literally, and the count covers everything printed since
    /// the last ClearPrinted.
    /// </summary>
    private static int Count(string text) => Regex.Matches(World.Printed, Regex.Escape(text)).Count;

    [Fact]
    public void HomeBarOpensAnAppABrowserAndAPortalWithItsWorkspaceAndSavesThem()
    {
        World.Start();
        World.ClearPrinted();
        // Two app launches and one portal button, which is why app_launched is expected twice and
        // button_clicked once.
        World.Run("ui HomeBar/Apps/Portfolio", "ui HomeBar/Apps/Browser", "ui HomeBar/ButtonPortal");
        Assert.True(World.Until(() => Count("capture: window_opened") == 3, 30));

        Assert.Equal("Portfolio", World.Find("MainWorkspace/Portfolio").GetComponentInChildren<WebViewPrefab>().WebView.Title);
        Assert.Equal(new Vector3(0, 0, -4), World.Find("MainWorkspace/Browser").transform.position);
        var portal = World.Find("MainWorkspace/Untitled Portal").GetComponent<PortalEntity>();
        var state = World.State();
        // Opening a portal adds a second workspace to the service state, and both the portal's
        // workspace entity and its saved portal_workspace_id take that new id.
        Assert.Equal((string)state[1]["id"], portal.workspaceEntity.workspaceId);
        Assert.Equal(portal.workspaceEntity.workspaceId, Saved("", "portal_workspace_id"));
        Assert.Equal("Portfolio", Saved("app-portfolio", "name"));
        Assert.Equal("Browser", Saved("app-browser", "window_type"));
        Assert.Equal(2, Count("capture: app_launched"));
        Assert.Equal(1, Count("capture: button_clicked"));
    }

    [Fact]
    public void HeaderButtonsShowTheirStateToggleFullScreenAndCloseWindowsAndNestedPortals()
    {
        var gameManager = World.Start(Data);
        var outer = World.Find("MainWorkspace/Outer").GetComponent<PortalEntity>();
        // Inner is found under Outer's PortalWorkspace, so the nested portal is built inside the
        // outer workspace and listed among its windows.
        Assert.Contains(World.Find("MainWorkspace/Outer/PortalWorkspace/Inner").GetComponent<PortalEntity>().windowEntity, outer.workspaceEntity.windowEntities);
        var notes = World.Find("MainWorkspace/Notes").GetComponent<WindowEntity>();
        var page = notes.webviewController.webViewPrefab.WebView;
        // Hovering the control window turns the close sprite to its hovered form; the header click
        // that follows selects the window.
        World.Run(World.MouseAt(notes.controlWindow.transform.position));
        Assert.True(World.Until(() => Sprite(Control + "Close") == "CloseHovered", 10));
        World.Run(World.MouseAt(notes.headerCollider.transform.position), "click");
        Assert.True(World.Until(() => Sprite(Control + "Close") == "CloseSelected", 10));
        // As a user would, the next click waits until the reset has saved and let the window go.
        World.Run("key escape");
        Assert.True(World.Until(() => Sprite(Control + "Close") == "ControlDefault" && gameManager.trackpadWindowRules.activeWindow == null
            && gameManager.mouseWindowRules.activeWindow == null, 10));
        // After the reset, clicking is still disabled on the other window's web view.
        Assert.False(World.Find("MainWorkspace/Browser").GetComponentInChildren<WebViewPrefab>().ClickingEnabled);

        World.Run("ui " + Control + "FullScreen");
        Assert.True(World.Until(() => !World.Find("HomeBar").activeSelf, 10));
        // In full screen the window moves to z -5000, the home bar hides and the page takes the
        // 1920x1080 screen size.
        Assert.Equal(-5000f, notes.transform.position.z);
        Assert.Equal(new Vector2(1920, 1080), page.Size);
        World.Run("ui " + Control + "FullScreen");
        Assert.True(World.Until(() => World.Find("HomeBar").activeSelf, 10));
        Assert.Equal(Vector3.zero, notes.transform.position);
        // Leaving full screen returns the window to the origin and sets the page to 1920x1080
        // times the window's 1.5 scale from Data, which gives 2880x1620.
        Assert.Equal(new Vector2(2880, 1620), page.Size);
        Assert.Equal(new Vector3(0, 0, -6), Camera.main.transform.position);

        // The navigation button makes the window active for the trackpad rules in double-tap mode,
        // without any tapping.
        World.Run("ui " + Control + "Navigation");
        Assert.True(gameManager.trackpadWindowRules.isDoubleTap);
        Assert.Equal(notes, gameManager.trackpadWindowRules.activeWindow);

        // A portal whose workspace the service could not delete stays.
        World.StopService();
        World.Run("ui MainWorkspace/Outer/PortalWindow/Canvas/Header/ControlWindow/Close");
        // With the service stopped the delete call fails and prints an error, and the second of
        // frames that follows gives the portal time to go before the check that it stayed.
        Assert.True(World.Until(() => World.WasPrinted("DeleteWorkspace: "), 10));
        World.Run("wait 1");
        Assert.NotNull(World.Find("MainWorkspace/Outer"));
        // StartService deletes the stored file and writes Data again, so the later checks see Data
        // rather than anything saved before the stop.
        World.StartService(Data);

        // Unity's overloaded equality makes a destroyed texture compare equal to null, so the
        // later wait on this reference shows that closing the portal released it.
        var texture = outer.portalCamera.GetComponent<Camera>().targetTexture;
        World.ClearPrinted();
        World.Run("ui " + Control + "Close", "ui MainWorkspace/Browser/Canvas/Header/ControlWindow/Close",
            "ui MainWorkspace/Outer/PortalWindow/Canvas/Header/ControlWindow/Close");
        // Closing Outer removes both ws-2 and the nested ws-3 from the three workspaces, leaving
        // only main.
        Assert.True(World.Until(() => World.Find("MainWorkspace/Outer") == null && World.State().AsArray().Count == 1, 10));
        // Closed windows stay in the saved state with status 1 rather than being removed.
        Assert.Equal("1", Saved("", "status"));
        Assert.Equal("1", Saved("app-browser", "status"));
        Assert.Null(World.Find("MainWorkspace/Notes") ?? World.Find("MainWorkspace/Browser"));
        Assert.True(World.Until(() => texture == null, 5));
        Assert.True(World.Until(() => Count("capture: window_closed") == 3, 10));
    }

    [Fact]
    public void TitlesRenamePortalsLoadOrSearchAddressesAndRefreshAppSettings()
    {
        World.Start(Data);
        var title = "MainWorkspace/Outer/PortalWindow/Canvas/Header/Title";
        World.Run($"type {title} Projects");
        // Typing into the portal title saves the name; next, the field text is set directly and
        // the field deselected, which must save too even though nothing was typed.
        Assert.True(World.Until(() => Saved("", "name") == "Projects", 5));
        World.Find(title).GetComponent<TMP_InputField>().text = "Archive";
        World.Run($"deselect {title}");
        Assert.True(World.Until(() => Saved("", "name") == "Archive", 5));

        World.Run($"type {Bar}Address http://localhost:4004/");
        Assert.True(World.Until(() => Saved("app-browser", "url") == "http://localhost:4004/", 5));
        Assert.Equal("Portfolio", World.Find("MainWorkspace/Browser/Canvas/Header/BrowserTitle").GetComponent<TMP_Text>().text);
        World.Run($"type {Bar}Address hello world");
        // Text that is not an address goes to a search page with spaces encoded as plus signs;
        // that page cannot load here, and the printed message shows which address was tried.
        Assert.True(World.Until(() => World.WasPrinted("could not load https://search.brave.com/search?q=hello+world"), 5));

        World.Run("type MainWorkspace/Notes/Canvas/Header/Title Journal");
        // Renaming an app window updates its window settings title at once, with no wait.
        Assert.Equal("Journal", World.Find("MainWorkspace/Notes").GetComponent<WindowEntity>().windowSettings.title);
    }

    [Fact]
    public void BrowserGoesBackForwardReloadsShowsAndSavesTheAddressAndTakesThePageIcon()
    {
        // Serves port 4011 only for this test; each page is titled after its path, so loading /two
        // makes the browser title "two".
        using var pages = new Pages();
        World.Start(Data);
        var browser = World.Find("MainWorkspace/Browser").GetComponent<WindowEntity>();
        Assert.False(browser.webviewController.panelLoader.activeSelf);
        World.Run($"type {Bar}Address http://localhost:4011/two");
        Assert.True(World.Until(() => browser.headerEntity.browserTitle.text == "two", 5));

        World.Run($"ui {Bar}Back");
        // Back returns to the address from Data, which is saved and shown as the header title.
        Assert.True(World.Until(() => Saved("app-browser", "url") == "http://localhost:4004/about", 5));
        Assert.Equal("http://localhost:4004/about", browser.headerEntity.title.text);
        World.Run($"ui {Bar}Forward");
        Assert.True(World.Until(() => browser.headerEntity.title.text == "http://localhost:4011/two", 5));
        World.Run($"ui {Bar}Reload");
        // Three requests for /two: the first load, the forward step and the reload.
        Assert.True(World.Until(() => pages.Count("/two") == 3, 5));

        World.Run("page MainWorkspace/Browser http://localhost:4011/icon.png");
        // A PNG page becomes the page icon, and a width of 16 shows that the served image was
        // used.
        Assert.True(World.Until(() => browser.headerEntity.browserIcon.sprite.texture.width == 16, 5));
        var icon = browser.headerEntity.browserIcon.sprite;
        World.Run("page MainWorkspace/Browser http://localhost:4011/other.png");
        // Loading another icon destroys the previous sprite, which then compares equal to null,
        // and puts a new 16-pixel-wide one in its place.
        Assert.True(World.Until(() => icon == null && browser.headerEntity.browserIcon.sprite.texture.width == 16, 5));
    }
}
