/*
 * Wraps the native trackpad plugin: Awake starts it and OnDestroy stops it. Each frame outside
 * full screen, Update copies the pan deltas and magnification into public fields that
 * CameraController reads, and sets its isMouseScroll flag from the plugin's wheel delta.
 * GetTargetPosition turns those values into a pan destination or a zoom offset.
 */
using UnityEngine;
using System.Collections;
using System.Runtime.InteropServices;

public class TrackpadUtilities : MonoBehaviour
{
    private GameManager gameManager;

    /// <summary>
    /// Multipliers applied after the raw deltas are scaled down in GetTargetPosition.
    /// </summary>
    public float panSpeed = 2f;
    public float trackpadZoomSpeed = 2f;
    public float panDeltaX;
    public float panDeltaY;
    public float scrollY;
    public float zoom;

    /// <summary>
    /// Mirrors whether trackpad panning was last enabled, so SetTrackpadPluginRunningState only
    /// acts on a change.
    /// </summary>
    private bool isRunning = true;

    // Native functions from the plugin
    [DllImport("UnityTrackpadPlugin")]
    private static extern void StartTrackpadPlugin();

    [DllImport("UnityTrackpadPlugin")]
    private static extern void StopTrackpadPlugin();

    [DllImport("UnityTrackpadPlugin")]
    private static extern float GetMagnificationDelta();

    [DllImport("UnityTrackpadPlugin")]
    public static extern float GetPanDeltaX();

    [DllImport("UnityTrackpadPlugin")]
    public static extern float GetPanDeltaY();

    [DllImport("UnityTrackpadPlugin")]
    private static extern float GetMouseScrollDeltaY();


    [DllImport("UnityTrackpadPlugin")]
    public static extern void SetTrackpadPanningEnabled(bool enabled);

    public void Awake()
    {
        gameManager = GetComponent<GameManager>();
        StartTrackpadPlugin();
    }

    private void OnDestroy()
    {
        StopTrackpadPlugin();
    }

    public void Update()
    {
        // If not in full screen mode
        if (!gameManager.controlHeaderState.isFullScreen)
        {
            panDeltaY = GetPanDeltaY();
            panDeltaX = GetPanDeltaX();

            // Any wheel delta above 0.0001 counts as mouse scrolling for the current frame.
            if (Mathf.Abs(GetMouseScrollDeltaY()) > 0.0001f)
            {
                gameManager.cameraController.isMouseScroll = true;
            }
            else
            {
                gameManager.cameraController.isMouseScroll = false;
            }

            zoom = GetMagnificationDelta();
        }
    }

    /// <summary>
    /// Waits one frame, then acts only on a change of state. Turning it off only disables panning.
    /// Turning it on calls StartTrackpadPlugin again and re-enables panning.
    /// </summary>
    public IEnumerator SetTrackpadPluginRunningState(bool isRunning, float timer = 0.5f)
    {
        yield return new WaitForSeconds(0f);

        if (this.isRunning == false && isRunning == true)
        {
            StartTrackpadPlugin();
            SetTrackpadPanningEnabled(true);
            this.isRunning = true;
        }
        else if (this.isRunning == true && isRunning == false)
        {
            SetTrackpadPanningEnabled(false);
            this.isRunning = false;
        }
    }

    /// <summary>
    /// In panning mode, deltas of 1 or less in both axes return the object's own Rigidbody
    /// position. In zoom mode, an unchanged zoom returns a zero vector.
    /// </summary>
    public Vector3 GetTargetPosition(bool isPanning, float lastZoom, GameObject activeWindow, float invertX = 1f, float invertY = 1f,  float invertZ = 1f)
    {
        if (isPanning)
        {
            if (Mathf.Abs(panDeltaX) > 1f || Mathf.Abs(panDeltaY) > 1f)
        {
            // Deltas are divided by 10 before scaling. For example, panDeltaX 20, panSpeed 2 and
            // invertX 1 give 4 units along -right.
            float targetY = (panDeltaY / 10f) * panSpeed;

            Vector3 offsetPositionZ = (-zoom) * activeWindow.transform.forward * invertZ;

            return (activeWindow.GetComponent<Rigidbody>().position) 
                                      + (-panDeltaX / 10f) * panSpeed * activeWindow.transform.right * invertX
                                      + (targetY) * activeWindow.transform.up * invertY
                                      + offsetPositionZ;
            }

            // Too small a pan leaves the object where it is.
            return activeWindow.GetComponent<Rigidbody>().position;
        }
        else
        {
            if (lastZoom != zoom)
            {
                Vector2 scroll = Vector2.zero;
                scroll += zoom * Vector2.up * 1000f;

                // The result is an offset, not a position. For example, zoom 0.01 becomes 10 after
                // the ×1000, and with speed 2 and dt 0.016 it gives 0.32 units along -forward.
                Vector3 offsetPositionZ = activeWindow.transform.forward * -scroll.y * trackpadZoomSpeed * Time.deltaTime * invertZ;

                return offsetPositionZ;
            }

            return new Vector3(0f, 0f, 0f);
        }
    }
}
