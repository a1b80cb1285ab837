/*
 * Starts the native trackpad plugin and polls its gestures each frame only to log them. A pinch is
 * logged when its magnitude exceeds 0.001 and it differs from the last logged value. Pan deltas
 * are logged every frame.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class TrackpadGestures : MonoBehaviour
{
    /// <summary>
    /// Last pinch value that was logged, used to skip repeats.
    /// </summary>
    private float lastZoom = 0f; // Track the last zoom value
    private CameraController cameraController;

    // Native functions from the plugin
    [DllImport("UnityTrackpadPlugin")]
    private static extern void StartTrackpadPlugin();

    [DllImport("UnityTrackpadPlugin")]
    private static extern float GetMagnificationDelta();

    [DllImport("UnityTrackpadPlugin")]
    private static extern float GetPanDeltaX();

    [DllImport("UnityTrackpadPlugin")]
    private static extern float GetPanDeltaY();

    void Start()
    {
        StartTrackpadPlugin();
        Debug.Log("Started Trackpad Plugin");
        cameraController = GetComponent<CameraController>();
    }

    void Update()
    {
        float zoomGesture = GetMagnificationDelta();
        float panDeltaX = GetPanDeltaX();
        float panDeltaY = GetPanDeltaY();

        // Log zoom only if there's a significant change
        if (Mathf.Abs(zoomGesture) > 0.001f && zoomGesture != lastZoom)
        {
            lastZoom = zoomGesture; // Update to the latest zoom
            Debug.Log("Pinch Zoom: " + zoomGesture);
        }

        Debug.Log($"Pan Gesture: ({panDeltaX}, {panDeltaY})");
    }
}
