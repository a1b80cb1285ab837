/*
 * Drives a Portfolio window with simulated mouse and trackpad input. It checks that dragging,
 * pushing and resizing change the window's transform and reach the service once the window is let
 * go. OpenPortfolio launches the app from the home bar and waits until the window joins the
 * current workspace. SavedPosition reads its stored position back from the service state. In these
 * checks the header color EBEBEB marks a held window and F7F7F7 a released one.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("World")]
public class WindowInputTests
{
    private static WindowEntity OpenPortfolio(GameManager gameManager)
    {
        World.Run("ui HomeBar/Apps/Portfolio");
        Assert.True(World.Until(() => gameManager.workspaceController.currentWorkspace.windowEntities.Any(w => w.name == "Portfolio"), 15));
        return World.Find("MainWorkspace/Portfolio").GetComponent<WindowEntity>();
    }

    private static float[] SavedPosition() =>
        World.State()[0]["apps"]["app-portfolio"]["settings"][0]["props"]["position"].AsArray().Select(v => (float)v).ToArray();

    private static string HeaderColor(WindowEntity window) => ColorUtility.ToHtmlStringRGB(window.headerEntity.headerImage.color);

    [Fact]
    public void MouseDragsByTheHeaderPushesAfterADoubleClickAndEscapeSaves()
    {
        var gameManager = World.Start();
        var window = OpenPortfolio(gameManager);
        World.Run("wheel -1");

        // Drags from the header at 960,630 toward the right edge; the window moves past x 3 on its
        // plane with y held at 0, and the camera follows past x 1.
        World.Run("mouse 960 630", "press left", "mouse 1880 580", "wait 1", "release left", "wait 0.5");
        Assert.Equal("EBEBEB", HeaderColor(window));
        Assert.True(window.transform.position.x > 3f, "dragged " + window.transform.position);
        Assert.Equal(0f, window.transform.position.y, 0.001f);
        Assert.True(gameManager.cameraController.transform.position.x > 1f, "camera " + gameManager.cameraController.transform.position);

        // Two clicks on the header enter double-click mode, after which wheel steps move the
        // window along z.
        World.Run(World.MouseAt(window.headerCollider.transform.position), "click", "click", "wheel -3", "wheel -3", "wait 1");
        Assert.True(gameManager.mouseWindowRules.isDoubleClick);
        Assert.True(window.transform.position.z > 0.3f, "pushed " + window.transform.position);

        World.Run("key escape");
        Assert.Equal("F7F7F7", HeaderColor(window));
        // Saving happens later than the escape, so the saved z is waited for before x is compared.
        Assert.True(World.Until(() => Mathf.Abs(SavedPosition()[2] - window.transform.position.z) < 0.001f));
        Assert.Equal(window.transform.position.x, SavedPosition()[0], 0.001f);
    }

    [Fact]
    public void TrackpadDoubleTapLetsPanAndPinchMoveTheWindowAndAClickOnNothingSaves()
    {
        var gameManager = World.Start();
        var window = OpenPortfolio(gameManager);
        var rules = gameManager.trackpadWindowRules;

        // A single click on the window makes it the active window for the trackpad rules.
        World.Run("mouse 960 500", "click");
        Assert.Equal(window, rules.activeWindow);
        Assert.Equal("EBEBEB", HeaderColor(window));

        World.Run("mouse 960 630", "click", "click");
        Assert.True(rules.isDoubleTap);
        // A pan held for 1.5 seconds moves the window below x -4 and the camera with it; the zero
        // command ends the gesture.
        World.Run("trackpad 3 0 0", "wait 1.5", "trackpad 0 0 0", "wait 0.5");
        Assert.True(window.transform.position.x < -4f, "panned " + window.transform.position);
        Assert.True(gameManager.cameraController.transform.position.x < -0.5f, "camera " + gameManager.cameraController.transform.position);
        // A negative pinch value pushes the window away along z.
        World.Run("trackpad 0 0 -0.05", "wait 0.5", "trackpad 0 0 0", "wait 0.5");
        Assert.True(window.transform.position.z > 1f, "pinched " + window.transform.position);

        // A click near the bottom edge hits nothing, which releases the window and triggers the
        // save.
        World.Run("mouse 960 1050", "click");
        Assert.True(World.Until(() => rules.activeWindow == null, 10));
        Assert.Equal("F7F7F7", HeaderColor(window));
        Assert.True(World.Until(() => Mathf.Abs(SavedPosition()[2] - window.transform.position.z) < 0.001f));
        Assert.Equal(window.transform.position.x, SavedPosition()[0], 0.001f);
    }

    [Fact]
    public void DraggingACornerResizesWithinThePortfolioLimitsAndSavesOnRelease()
    {
        var gameManager = World.Start();
        var window = OpenPortfolio(gameManager);

        World.Run(World.MouseAt(World.Find("MainWorkspace/Portfolio/Borders/BottomRight").transform.position));
        Assert.Equal("CursorBottomRight", Cursor.current.name);
        // Dragging the bottom-right corner widens the window past 2 while its height stays at 1.5.
        World.Run("press left", "mouse 1500 700", "wait 0.5", "release left");
        var scale = window.transform.localScale;
        Assert.True(scale.x > 2f, "scale " + scale);
        Assert.Equal(1.5f, scale.y);
        // The left edge stays fixed: x minus 0.96 times the width scale stays at -0.96, so a scale
        // of 2.5 puts the center at 2.4 - 0.96 = 1.44.
        Assert.Equal(-0.96f, window.transform.position.x - 0.96f * scale.x, 0.01f);
        // After the resize, the top border lines up with the header's second row.
        Assert.Equal(World.Find("MainWorkspace/Portfolio/Canvas/Header/PanelRow2").transform.position.y, World.Find("MainWorkspace/Portfolio/Borders/Top").transform.position.y);

        Assert.True(World.Until(() => (float)World.State()[0]["apps"]["app-portfolio"]["settings"][0]["props"]["size"][0] == scale.x));
        // The web view width is 1920 times the width scale divided by 3 and its height a fixed
        // 720; a scale of 2.5 gives 4800 / 3 = 1600.
        Assert.True(World.Until(() => window.webviewController.webViewPrefab.WebView.Size == new Vector2((int)(1920 * scale.x) / 3, 720), 10));
    }
}
