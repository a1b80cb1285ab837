/*
 * Covers three separate areas. The first is webview resolution as a window leaves and re-enters
 * the view. The second is the sample components (a dropdown report, a wheel controller and a
 * trackpad logger), built by hand on one GameObject with their serialized fields set through
 * Inspector.Set. The third is crash reporting, both for a crash file left by an earlier run and
 * for an unhandled-exception event.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using TMPro;
using UnityEngine;
using Xunit;

[Collection("World")]
public class ResolutionSamplesErrorsTests
{
    [Fact]
    public void WindowsOffScreenDropTo720pWithBlurAndVisibleOnesGetTheirFullResolution()
    {
        var gameManager = World.Start();
        World.Run("ui HomeBar/Apps/Portfolio");
        WindowEntity window = null;
        // The lambda assigns window as it checks, and Until also waits until the webview is
        // initialized and the window belongs to the current workspace.
        Assert.True(World.Until(() => (window = World.Find("MainWorkspace/Portfolio")?.GetComponent<WindowEntity>()) != null
            && window.isWebviewInitialized && gameManager.workspaceController.currentWorkspace.windowEntities.Contains(window)));
        var webView = window.webviewController.webViewPrefab.WebView;

        // Panning the camera to the left takes the window out of view, panning back brings it in again.
        Player.Trackpad(4f, 0f, 0f);
        Assert.True(World.Until(() => !window.isWebviewRendering, 10));
        Player.Trackpad(0f, 0f, 0f);
        // Out of view, the webview drops to 1280 × 720 and the blur overlay covers it.
        Assert.Equal(new Vector2(1280, 720), webView.Size);
        Assert.True(window.webviewController.blurOverlay.activeSelf);

        Player.Trackpad(-4f, 0f, 0f);
        Assert.True(World.Until(() => window.isWebviewRendering, 10));
        Player.Trackpad(0f, 0f, 0f);
        Assert.Equal(new Vector2(640, 360), webView.Size); // 1920x1080 by scale 1, a third for a portfolio
        Assert.False(window.webviewController.blurOverlay.activeSelf);
    }

    [Fact]
    public void SamplesReportTheSelectionSpinTheWheelWithTheArrowKeysAndLogTheTrackpad()
    {
        var samples = new GameObject("Samples", typeof(Rigidbody));
        var text = samples.AddComponent<TextMeshProUGUI>();
        var plain = samples.AddComponent<TMP_Dropdown>();
        var withPlaceholder = samples.AddComponent<TMP_Dropdown>();
        var dropdown = samples.AddComponent<DropdownSample>();
        Inspector.Set(dropdown, "text", text);
        Inspector.Set(dropdown, "dropdownWithoutPlaceholder", plain);
        Inspector.Set(dropdown, "dropdownWithPlaceholder", withPlaceholder);
        // −1 means nothing is picked in the dropdown with a placeholder, so the sample reports an
        // error.
        withPlaceholder.value = -1;
        dropdown.OnButtonClick();
        Assert.Equal("Error: Please make a selection", text.text);
        (plain.value, withPlaceholder.value) = (2, 1);
        dropdown.OnButtonClick();
        Assert.Equal("Selected values:\n2 - 1", text.text);

        var wheel = samples.AddComponent<ExampleWheelController>();
        wheel.acceleration = 10f;
        wheel.motionVectorRenderer = samples.AddComponent<MeshRenderer>();
        wheel.motionVectorRenderer.materials = new[] { new Material() };
        // Holding up for one second with acceleration 10 gives a positive motion amount and turns
        // the object.
        World.Run("hold up 1");
        Assert.True(wheel.motionVectorRenderer.material.GetFloat("_MotionAmount") > 0.05f);
        Assert.NotEqual(Quaternion.identity, samples.transform.rotation);
        // Holding down for two seconds has to reverse the spin far enough to make the motion
        // amount negative.
        World.Run("hold down 2");
        Assert.True(wheel.motionVectorRenderer.material.GetFloat("_MotionAmount") < -0.05f);

        // Printed is cleared so the trackpad lines checked below come only from this part.
        World.ClearPrinted();
        samples.AddComponent<TrackpadGestures>();
        Player.Trackpad(3f, -2f, 0.5f);
        // The gesture is held for 0.2 s before the zero reading ends it.
        World.Until(() => false, 0.2f);
        Player.Trackpad(0f, 0f, 0f);
        // The object is destroyed and a further 0.1 s passes before the log is checked.
        UnityEngine.Object.Destroy(samples);
        World.Until(() => false, 0.1f);
        Assert.Contains("Started Trackpad Plugin", World.Printed);
        Assert.Contains("Pan Gesture: (3, -2)", World.Printed);
        // The 0.5 pinch must appear on exactly one line and not once per frame while it is held.
        Assert.Single(World.Printed.Split('\n'), line => line == "Pinch Zoom: 0.5");
    }

    [Fact]
    public void CrashReportsOfAnEarlierRunAndUnhandledExceptionsAreReported()
    {
        var reports = Path.Combine(World.Home, "appstore", "CrashReports");
        Directory.CreateDirectory(reports);
        // An empty file in the crash folder counts as a crash report from an earlier run.
        File.WriteAllText(Path.Combine(reports, "crash.txt"), "");
        World.ClearPrinted();
        World.Start();
        // The leftover report is sent as an UnityCrash exception capture, and the file is then
        // removed.
        Assert.True(World.Until(() => World.WasPrinted("capture: $exception {\"error_type\":\"UnityCrash\""), 5));
        Assert.Empty(Directory.GetFiles(reports));

        // The runtime would end the process after raising the event; this public call raises it the same way without that.
        Exception thrown;
        try
        {
            // The exception is thrown and caught so that it carries a stack trace before it is
            // raised.
            throw new InvalidOperationException("nobody caught this");
        }
        catch (Exception e)
        {
            thrown = e;
        }
        ExceptionHandling.RaiseAppDomainUnhandledExceptionEvent(thrown);
        Assert.True(World.Until(() => World.WasPrinted("capture: $exception {\"context\":\"Unhandled Exception\""), 5));
        // The capture carries the exception's type and its message.
        Assert.Contains("\"type\":\"InvalidOperationException\",\"value\":\"nobody caught this\"", World.Printed);
    }
}
