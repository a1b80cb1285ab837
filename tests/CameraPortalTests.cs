/*
 * Drives the camera with scripted input and checks where it ends up. The first test covers wheel
 * zoom, a right-drag with inertia, and trackpad pinch and pan. The second zooms toward a portal,
 * stops in front of it, crosses into its workspace and backs out again. World.Start loads the
 * given workspace JSON or the default data, World.Run plays input commands, and World.Until waits
 * for a condition for at most the given number of seconds.
 */
using UnityEngine;
using Xunit;

[Collection("World")]
public class CameraPortalTests
{
    // X inverted at sensitivity 70 (factor -4.9); the tutorial window 10 in front of the camera.
    private const string InvertedXData = @"{
  ""workspaces"": [
    { ""id"": ""main"", ""name"": ""Main"",
      ""settings"": [{ ""invert_xyz"": [true, false, false], ""sensitivity"": [70, 50, 50], ""ground"": ""#6B6B6B"", ""horizon"": ""#D9E6F2"", ""sky"": ""#87CFEB"" }],
      ""windows"": [{ ""id"": ""tutorialguid"", ""props"": { ""status"": 0, ""appid"": """", ""position"": [0, 0, 4], ""size"": [2, 2, 1], ""name"": ""Tutorial Window"", ""url"": """", ""workspaceid"": ""main"" } }],
      ""apps"": {} }
  ],
  ""managers"": [],
  ""properties"": []
}";

    [Fact]
    public void WheelPinchPanAndRightDragMoveTheCameraBySensitivityWithinTheFloorAndWindowStops()
    {
        var gameManager = World.Start(InvertedXData);
        var camera = gameManager.cameraController;

        World.Run("wheel 200");
        // The wheel input should settle the camera at z = 3, within 0.01.
        Assert.True(World.Until(() => Mathf.Abs(camera.transform.position.z - 3f) < 0.01f, 10), "zoom " + camera.transform.position);

        World.Run("press right", "wait 0.1", "mouse 1000 540", "wait 0.1", "release right");
        // The expected x is 40 × 2 × 0.02 × 4.9 = 7.84, which is positive even though the X factor
        // is −4.9.
        Assert.Equal(40f * 2f * 0.02f * 4.9f, camera.transform.position.x, 0.001f);
        World.Run("wait 1");
        // After the button is released the camera keeps drifting, from 7.84 to past 9 within one
        // second.
        Assert.True(camera.transform.position.x > 9f, "inertia " + camera.transform.position);

        // A negative pinch followed by a zero reading moves the camera forward, to below z = 1.
        World.Run("trackpad 0 0 -0.05", "trackpad 0 0 0", "wait 1");
        Assert.True(camera.transform.position.z < 1f, "pinch " + camera.transform.position);

        var x = camera.transform.position.x;
        World.Run("trackpad 3 -3 0", "wait 0.3", "trackpad 0 0 0", "wait 0.5");
        Assert.True(camera.transform.position.x > x + 1f, "pan " + camera.transform.position);
        // y stays exactly 0 even though the pan has a vertical component of −3.
        Assert.Equal(0f, camera.transform.position.y);
    }

    [Fact]
    public void ZoomStopsBeforeAPortalThenCrossesIntoItsWorkspaceAndZoomingOutLeavesIt()
    {
        var gameManager = World.Start();
        var controller = gameManager.workspaceController;
        var main = controller.currentWorkspace;
        World.Run("ui HomeBar/ButtonPortal");
        // Until also waits for the portal camera to be linked to the player camera, because the
        // assertions below depend on that link.
        Assert.True(World.Until(() => main.portalEntities.Count == 1 && main.portalEntities[0].portalCamera.playerCamera != null, 10));
        var portal = main.portalEntities[0];
        var camera = gameManager.cameraController.transform;
        Assert.NotNull(portal.portalCamera.GetComponent<Camera>().targetTexture);
        // The portal's first material shows whatever the portal camera renders into its target
        // texture.
        Assert.Equal(portal.portalCamera.GetComponent<Camera>().targetTexture, portal.portalRenderer.materials[0].mainTexture);

        World.Run("wheel -600", "wait 1");
        Assert.Equal(new Vector3(0.1f, 0.1f, 1f), portal.portalEnterCollider.transform.localScale);
        Assert.True(camera.position.z < -30f, "zoomed out " + camera.position);
        // The portal camera's offset from its workspace must match the player camera's offset from
        // the portal window, within 0.001.
        Assert.Equal(camera.position.z - portal.windowEntity.transform.position.z, portal.portalCamera.transform.position.z - portal.workspaceEntity.transform.position.z, 0.001f);

        World.Run("wheel 600");
        // Zooming in stops at z = −23.75, in front of the portal, and does not enter it.
        Assert.True(World.Until(() => Mathf.Abs(camera.position.z + 23.75f) < 0.01f, 10), "stopped " + camera.position);
        // Once the camera has stopped, further wheel pushes are needed to cross; the loop tries at
        // most 8 times and ends as soon as the workspace changes.
        for (var i = 0; i < 8 && controller.currentWorkspace == main; i++)
            World.Run("wheel 60", "wait 0.3");
        Assert.Equal(portal.workspaceEntity, controller.currentWorkspace);
        // The entered workspace lies far along z, beyond 2000.
        Assert.True(camera.position.z > 2000f, "entered " + camera.position);

        // Zooming out is likewise repeated at most 8 times until the main workspace is current
        // again.
        for (var i = 0; i < 8 && controller.currentWorkspace != main; i++)
            World.Run("wheel -100", "wait 0.3");
        Assert.Equal(main, controller.currentWorkspace);
        Assert.True(camera.position.z < -7f, "left " + camera.position);
    }
}
