/*
 * Exercises the home bar and the tutorial window through the UI: sensitivity toggles and sliders,
 * theme colour swatches and pickers, the manager and property lists, tutorial page buttons and
 * videos, and the clock. Each test starts a fresh world and acts through World.Run commands or
 * direct component calls. Results are read back from scene objects found by path, or from the
 * saved state through Settings.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

[Collection("World")]
public class HomeBarTests
{
    /// <summary>
    /// The path ends with a slash, so page and button names can be appended directly.
    /// </summary>
    private const string Tutorial = "MainWorkspace/Tutorial Window/Canvas/BodyPanel/TutorialPanel/";

    /// <summary>
    /// State is read afresh on every call, so a polling Until sees values as soon as they are
    /// saved.
    /// </summary>
    private static JsonNode Settings() => World.State()[0]["settings"][0];

    /// <summary>
    /// Tests compare the names of these sprites, for example "AxisSelected" against "Axis".
    /// </summary>
    private static Sprite SpriteOf(string path) => World.Find(path).GetComponent<Image>().sprite;

    [Fact]
    public void SensitivityToggleSavesAtOnceAndSliderWhenLetGo()
    {
        World.Start();
        World.Run("ui HomeBar/Sensitivity/InvertY");
        Assert.True(World.Find("HomeBar/Sensitivity/InvertY/Checkmark").GetComponent<Image>().enabled);
        // invert_xyz is saved in X, Y, Z order, so toggling InvertY gives [false,true,false].
        Assert.True(World.Until(() => Settings()["invert_xyz"].ToJsonString() == "[false,true,false]"));

        // A drag moves the value and its label; nothing is saved before the slider is let go.
        World.Find("HomeBar/Sensitivity/SliderZ").GetComponent<Slider>().value = 30f;
        // The condition is never true, so this only lets one second of frames pass.
        World.Until(() => false, 1);
        Assert.Equal("30", World.Find("HomeBar/Sensitivity/ValueZ").GetComponent<TMP_Text>().text);
        Assert.Equal("[50,50,50]", Settings()["sensitivity"].ToJsonString());
        // Unlike setting value directly, this command ends with the slider let go, so the 80 is
        // saved into the third place.
        World.Run("slider HomeBar/Sensitivity/SliderZ 80");
        Assert.Equal("80", World.Find("HomeBar/Sensitivity/ValueZ").GetComponent<TMP_Text>().text);
        Assert.True(World.Until(() => Settings()["sensitivity"].ToJsonString() == "[50,50,80]"));
    }

    [Fact]
    public void ThemeSwatchOpensItsPickerAndThePickedColourIsShownAndSaved()
    {
        World.Start();
        var sky = World.Find("HomeBar/Themes/Sky");
        // Hovering alone shows the swatch's outline.
        Player.Enter(sky);
        Assert.True(World.Find("HomeBar/Themes/Sky/Color/Outline").activeSelf);
        // The pointer-down is sent straight to the handler, so the pressed state is checked before
        // any click completes.
        Player.Send<IPointerDownHandler>(sky, handler => handler.OnPointerDown(new PointerEventData(EventSystem.current)));
        Assert.True(World.Find("HomeBar/Themes/Sky/Color/Pressed").activeSelf);
        World.Run("ui HomeBar/Themes/Sky");
        Assert.False(World.Find("HomeBar/Themes/Sky/Color/Pressed").activeSelf);
        Assert.True(World.Find("HomeBar/Themes/SkyPicker").activeSelf);

        World.Run("pick HomeBar/Themes/SkyPicker #FF8000");
        // ToHtmlStringRGB drops the alpha and the leading '#', hence "FF8000", while the saved
        // value keeps the '#'.
        Assert.Equal("FF8000", ColorUtility.ToHtmlStringRGB(RenderSettings.skybox.GetColor("_SkyColor")));
        Assert.Equal("FF8000", ColorUtility.ToHtmlStringRGB(World.Find("HomeBar/Themes/Sky/Color").GetComponent<Image>().color));
        Assert.True(World.Until(() => (string)Settings()["sky"] == "#FF8000"));

        // A click at (960, 900) lands outside the picker and closes both the picker and the hover
        // outline.
        World.Run("mouse 960 900", "click");
        Assert.False(World.Find("HomeBar/Themes/SkyPicker").activeSelf);
        Assert.False(World.Find("HomeBar/Themes/Sky/Color/Outline").activeSelf);
    }

    [Fact]
    public void PickingAManagerFillsItsPropertiesAndAClickOutsideClosesThePanels()
    {
        World.Start();
        // The manager list fills in asynchronously, so the test waits for its entry before
        // clicking.
        Assert.True(World.Until(() => World.Find("HomeBar/HZ/PortfolioManagerPanel/Ben Carter") != null));
        var properties = World.Find("HomeBar/HZ/PropertyManagerPanel");
        World.Run("mouse 960 900", "click");
        Assert.False(World.Find("HomeBar/HZ/PortfolioManagerPanel").activeSelf);
        Assert.False(properties.activeSelf);

        // The properties are filled while their panel is closed.
        World.Run("ui HomeBar/HZ/PortfolioSelect", "ui \"HomeBar/HZ/PortfolioManagerPanel/Ben Carter\"");
        Assert.False(World.Find("HomeBar/HZ/PortfolioManagerPanel").activeSelf);
        Assert.True(World.Until(() => properties.transform.childCount == 2, 10));
        World.Run("ui HomeBar/HZ/PropertySelect");
        // The property names must appear in this order.
        Assert.Equal(new[] { "Pine Lofts", "Cedar House" }, properties.GetComponentsInChildren<TMP_Text>().Select(t => t.text));
    }

    [Fact]
    public void TutorialButtonsHighlightAndSwitchPictureAndVideos()
    {
        World.Start();
        World.Run($"ui \"{Tutorial}Page0/Z\"");
        Assert.Equal("AxisSelected", SpriteOf(Tutorial + "Page0/Z").name);
        Assert.Equal("Axis", SpriteOf(Tutorial + "Page0/X").name);
        // The picture's sprite name combines the page and the selected axis.
        Assert.Equal("Page0FromZ", SpriteOf(Tutorial + "Page0/Gif").name);
        var trackpadVideo = World.Find(Tutorial + "Page0/TrackpadVideo").GetComponent<VideoPlayer>();
        // The trackpad video's URL switches to the Z clip and the video starts playing.
        Assert.True(World.Until(() => trackpadVideo.isPlaying, 10));
        Assert.EndsWith("Page0-Trackpad_From_Z.mp4", trackpadVideo.url);
        Assert.EndsWith("Page0-Window_From_Z.mp4", World.Find(Tutorial + "Page0/WindowVideo").GetComponent<VideoPlayer>().url);
        Assert.False(World.Find(Tutorial + "Page0/TrackpadImage").activeSelf);

        // The last page has no trackpad videos: its still picture shows instead.
        World.Run($"ui \"{Tutorial}Page2/Y\"", $"ui \"{Tutorial}CategoryPanel/Category2\"");
        // The condition is never true, so this waits 0.3 s for the page switch to settle.
        World.Until(() => false, 0.3f);
        Assert.Equal("CategorySelected", SpriteOf(Tutorial + "CategoryPanel/Category2").name);
        Assert.Equal("Category", SpriteOf(Tutorial + "CategoryPanel/Category0").name);
        Assert.Equal("AxisSelected", SpriteOf(Tutorial + "Page2/Y").name);
        Assert.Equal("Page2FromY", SpriteOf(Tutorial + "Page2/Gif").name);
        // On page 2 the still trackpad picture is shown and its video object is hidden.
        Assert.True(World.Find(Tutorial + "Page2/TrackpadImage").activeSelf);
        Assert.False(World.Find(Tutorial + "Page2/TrackpadVideo").activeSelf);
    }

    [Fact]
    public void ClockShowsTheTimeAndDateEveryFrame()
    {
        World.Start();
        var clock = World.Find("HomeBar/Clock").GetComponent<TMP_Text>();
        // The text is cleared so that a fresh write by the clock can be detected.
        clock.text = "";
        Assert.True(World.Until(() => clock.text != "", 10));
        // The expected text is an hour of one or two digits, two-digit minutes, AM or PM, then a
        // newline.
        Assert.Matches(@"^\d{1,2}:\d\d[AP]M\n", clock.text);
        // '/' in a custom format is the current culture's date separator, so the expected date
        // follows the culture the tests run under.
        Assert.EndsWith(DateTime.Now.ToString("MM/dd/yyyy"), clock.text);
    }
}
