/*
 * Moves a camera rig's Rigidbody from trackpad pinch and pan gestures, mouse-wheel scrolling and
 * right-button dragging, and does nothing while the game manager's header state is full screen.
 * Update reads the input, switches trackpad panning on or off depending on whether the pointer
 * rays onto the active window's webview, and writes targetPosition. FixedUpdate then moves the
 * Rigidbody in one of three ways: directly during a right-drag, by decaying pan inertia after a
 * drag, or by easing toward targetPosition. GetFloorClamp and GetMaxZDistance linecast from the
 * current position to a proposed one, so motion stops at the ground, at portal entrance colliders
 * or at window colliders.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using Vuplex.WebView;

public class CameraController : MonoBehaviour
{
    Ray ray;

    int headerMask;
    /// <summary>
    /// Layer mask for the "Webview" layer, built in Awake and used by the pointer raycast in
    /// Update.
    /// </summary>
    int borderMask;

    private GameManager gameManager;

    public PlayerInputAction inputActions;
    public Camera mainCamera;
    public Rigidbody rb;
    private Collider playerCollider;

    /// <summary>
    /// Point FixedUpdate eases toward when it is neither dragging nor coasting. Update,
    /// GetMaxZDistance, TeleportTo, ResetCamera and the drag code all write it.
    /// </summary>
    public Vector3 targetPosition;

    private bool isDragging = false;
    /// <summary>
    /// Velocity in world units per second that is left over after a right-drag is released. A new
    /// drag, any zoom or any collision contact clears it.
    /// </summary>
    private Vector3 panInertia;
    Vector2 lastMousePos;
    /// <summary>
    /// The summed drag movement and drag time are divided on release to get the average drag
    /// velocity.
    /// </summary>
    Vector3 totalDragDelta;
    float totalDragTime;

    public InputState inputState = InputState.Trackpad;
    /// <summary>
    /// Minimum average drag speed, in units per second, that makes the camera coast after release.
    /// </summary>
    public float panInertiaThreshold = 1.5f;
    /// <summary>
    /// Decay rate for the smoothing factor 1 - exp(-scrollDecay * dt). With 10 and a 0.02 s step
    /// the factor is about 0.18, so each step covers roughly 18% of the remaining distance or
    /// velocity.
    /// </summary>
    public float scrollDecay = 10f;

    /// <summary>
    /// Only the y component is used; it drives movement along the camera's forward axis.
    /// </summary>
    public Vector2 scrollVelocity;
    /// <summary>
    /// Last trackpad magnification that Update acted on. A pinch is handled only when the live
    /// value differs, and trackpad panning runs only while this is 0.
    /// </summary>
    public float lastZoom = 0f;

    public ZoomState zoomState = ZoomState.ZoomIdle;

    public bool isMouseScroll = false;
    /// <summary>
    /// Added to the z that GetMaxZDistance returns when a portal entrance is hit. At -10 the camera
    /// stops 10 units lower in z than the portal edge.
    /// </summary>
    public float portalCameraOffset = -10f;
    /// <summary>
    /// Restored by SetCameraOriginalPosition.
    /// </summary>
    public Vector3 previousCameraPosition;

    private void OnEnable()
    {
        // Unity runs Awake before OnEnable on the same component, so the PlayerInputAction created
        // in Awake exists here.
        inputActions.Enable();
    }

    private void OnDisable()
    {
        inputActions.Disable();
    }

    void Awake()
    {
        // Needs a scene object named "GameManager" that has a GameManager component.
        gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
        inputActions = new PlayerInputAction();
        rb = GetComponent<Rigidbody>();
        // Must be a BoxCollider. OnCollisionStay turns it off, and zooming out, panning or
        // dragging turns it back on.
        playerCollider = GetComponent<BoxCollider>();
        // Physics must not rotate or drop the rig. Continuous detection keeps fast moves from
        // passing through colliders, and interpolation smooths rendering between fixed steps.
        rb.useGravity = false;
        rb.freezeRotation = true;
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
        rb.interpolation = RigidbodyInterpolation.Interpolate;

        if (mainCamera == null)
        {
            mainCamera = Camera.main;
        }

        // Starting the target at the current position keeps FixedUpdate from moving the rig on the
        // first steps.
        targetPosition = transform.position;

        borderMask = LayerMask.GetMask("Webview");

        inputState = InputState.Trackpad;
    }

    /// <summary>
    /// Maps the sign of the value to a state: positive gives ZoomIn, negative gives ZoomOut, and
    /// zero gives ZoomIdle. For zero, the first line sets ZoomOut and the first branch then
    /// replaces it. Mouse callers pass the wheel y negated, so a positive wheel y records ZoomOut.
    /// </summary>
    public void SetZoomState(float scrollValue)
    {
        zoomState = scrollValue > 0f ? ZoomState.ZoomIn : ZoomState.ZoomOut;

        if (scrollValue == 0f && zoomState != ZoomState.ZoomIdle)
        {
            zoomState = ZoomState.ZoomIdle;
        }
        else if (scrollValue > 0f && zoomState != ZoomState.ZoomIn)
        {
            zoomState = ZoomState.ZoomIn;
        }
        else if (scrollValue < 0f && zoomState != ZoomState.ZoomOut)
        {
            zoomState = ZoomState.ZoomOut;
        }
    }

    /// <summary>
    /// Each await suspends the rest of this pass and resumes it later, while Unity keeps calling
    /// Update every frame. More than one pass can therefore be in progress at once.
    /// </summary>
    async void Update()
    {
        // If not in full screen mode
        if (!gameManager.controlHeaderState.isFullScreen)
        {
            ray = mainCamera.ScreenPointToRay(Input.mousePosition);
            // Leaves the plugin state alone while the mouse rules are dragging a window.
            if (!gameManager.mouseWindowRules.isDragging)
            {
                // Raycast against the Webview layer
                if (
                    Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, borderMask) &&
                    !gameManager.trackpadWindowRules.isDoubleTap &&
                    !gameManager.mouseWindowRules.isDoubleClick &&
                    gameManager.activeWindow != null
                )
                {
                    if (gameManager.trackpadWindowRules.activeWindow != null || gameManager.mouseWindowRules.activeWindow != null)
                    {
                        // The webview collider's grandparent holds the WebviewController. When it
                        // belongs to the active window, the webview is activated and trackpad
                        // panning is switched off so gestures reach the page. Every other case
                        // switches panning back on.
                        if (hit.collider.transform.parent.parent.GetComponent<WebviewController>().windowEntity == gameManager.activeWindow)
                        {
                            gameManager.activeWindow.webviewController.SetWebviewActive(true);

                            // This is started every frame, but the coroutine only acts when the
                            // requested state differs from the current one.
                            StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(false, 0.5f));
                        }
                    }
                    else
                    {
                        StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(true, 0.5f));
                    }
                }
                else
                {
                    StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(true, 0.5f));
                }
            }

            Vector2 scroll = inputActions.Player.MouseWheel.ReadValue<Vector2>();

            // A pinch is handled only when its magnification changed since the last handled value
            // and neither rule set holds a window.
            if (lastZoom != gameManager.trackpadUtilities.zoom &&
                gameManager.mouseWindowRules.activeWindow == null &&
                gameManager.trackpadWindowRules.activeWindow == null)
            {
                gameManager.workspaceController.currentWorkspace.SetPortalCollidersScale(gameManager.trackpadUtilities.zoom > 0f);

                 // Set parent and clear position
                gameManager.trackpadWindowRules.SetWorkspaceParent();

                await gameManager.mouseWindowRules.ResetMouseWindow();

                panInertia = Vector3.zero;

                if (inputState != InputState.Trackpad) inputState = InputState.Trackpad;

                scrollVelocity = Vector2.zero;
                // Given a changed zoom, GetTargetPosition(false, ...) returns forward * -(zoom *
                // 1000) * trackpadZoomSpeed * deltaTime * invertZ, and subtracting it moves the
                // target forward. For example, zoom 0.01, speed 2, dt 0.016 and invertZ 1 give
                // 0.32 units forward.
                scrollVelocity += gameManager.trackpadUtilities.zoom * Vector2.up * 1000f;
                targetPosition -= gameManager.trackpadUtilities.GetTargetPosition(false, lastZoom, gameObject, 1f, 1f, GetSensitivityInvertZ());
                // C# reads targetPosition.x and .y before GetMaxZDistance runs, so this assignment
                // replaces that method's own write to targetPosition. Only its returned z is kept.
                targetPosition = new Vector3(targetPosition.x, targetPosition.y, GetMaxZDistance(rb.position, targetPosition));
                lastZoom = gameManager.trackpadUtilities.zoom;
                SetZoomState(lastZoom);

                // A pinch out re-enables the collider that OnCollisionStay turned off.
                if (lastZoom < 0 && !playerCollider.enabled) playerCollider.enabled = true;
            }

            scrollVelocity = Vector2.Lerp(scrollVelocity, Vector2.zero,
                    1f - Mathf.Exp(-scrollDecay * Time.deltaTime));

            if (isMouseScroll)
            {
                if (gameManager.mouseWindowRules.activeWindow == null &&
                gameManager.trackpadWindowRules.activeWindow == null &&
                !gameManager.mouseWindowRules.isDoubleClick)
                {
                    await gameManager.trackpadWindowRules.ResetTrackpadWindow();

                    if (inputState != InputState.Mouse) inputState = InputState.Mouse;

                    // In mouse mode the target is reset to the current position every frame, so
                    // motion comes only from zoomOffset below and not from an accumulated target.
                    targetPosition = transform.position;

                    if (Mathf.Abs(scroll.y) > 0.01f)
                    {
                        scrollVelocity += scroll;
                        // The wheel y is negated before the state is set; see SetZoomState.
                        SetZoomState(scroll.y * -1);

                        if (scroll.y < 0 && !playerCollider.enabled) playerCollider.enabled = true;
                    }

                    gameManager.workspaceController.currentWorkspace.SetPortalCollidersScale(scroll.y > 0f);

                    if (scrollVelocity.sqrMagnitude > 0.001f)
                    {
                        panInertia = Vector3.zero;

                        // Example: scrollVelocity.y of 10, trackpadZoomSpeed 2, dt 0.016 and
                        // invertZ 1 move the target 0.32 units along the camera forward.
                        Vector3 zoomOffset = (mainCamera.transform.forward * scrollVelocity.y * 
                                            gameManager.trackpadUtilities.trackpadZoomSpeed * Time.deltaTime * 
                                            GetSensitivityInvertZ());

                        targetPosition += zoomOffset;
                        targetPosition = new Vector3(targetPosition.x, targetPosition.y, GetMaxZDistance(rb.position, targetPosition));
                        // In the mouse branch this is a second decay in the same frame, on top of
                        // the one applied to every frame above.
                        scrollVelocity = Vector2.Lerp(scrollVelocity, Vector2.zero,
                            1f - Mathf.Exp(-scrollDecay * Time.deltaTime));
                    }
                }
            }
            else
            {
                // On the trackpad path, a wheel-down or any pan above 0.01 re-enables the
                // collider.
                if (!playerCollider.enabled && 
                    (scroll.y < 0f || Mathf.Abs(gameManager.trackpadUtilities.panDeltaX) > 0.01f || Mathf.Abs(gameManager.trackpadUtilities.panDeltaY) > 0.01f))
                {
                    playerCollider.enabled = true;
                }

                // Pans of 1 or less in plugin units are ignored. A pan is also ignored while
                // either rule set holds a window or a pinch has been recorded (lastZoom not 0).
                if (Mathf.Abs(gameManager.trackpadUtilities.panDeltaX) > 1f || Mathf.Abs(gameManager.trackpadUtilities.panDeltaY) > 1f)
                {
                    if (gameManager.mouseWindowRules.activeWindow == null &&
                    gameManager.trackpadWindowRules.activeWindow == null &&
                    lastZoom == 0f)
                    {

                        await gameManager.mouseWindowRules.ResetMouseWindow();

                        inputState = InputState.Trackpad;

                        gameManager.trackpadWindowRules.SetCameraParent();

                        gameManager.workspaceController.currentWorkspace.SetPortalCollidersScale(false);

                        // Returns this rig's Rigidbody position offset by -panDeltaX/10 * panSpeed
                        // along right and panDeltaY/10 * panSpeed along up, each scaled by its
                        // sensitivity, plus -zoom along forward.
                        Vector3 newTargetPosition = gameManager.trackpadUtilities.GetTargetPosition(
                            true,
                            lastZoom,
                            gameObject,
                            GetSensitivityInvertX(),
                            GetSensitivityInvertY(),
                            GetSensitivityInvertZ()
                        );
                        targetPosition = GetFloorClamp(rb.position, newTargetPosition);
                    }
                }

                // A pinch out while the trackpad rules hold a window that was not double-tapped
                // snaps the camera in place, then runs the three resets one after another.
                if (gameManager.trackpadWindowRules.activeWindow != null && 
                    !gameManager.trackpadWindowRules.isDoubleTap && 
                    gameManager.trackpadUtilities.zoom < 0f)
                {
                    ResetCamera();

                    await gameManager.trackpadWindowRules.OtelResetTrackpadWindowAsync();

                    await gameManager.trackpadWindowRules.ResetTrackpadWindow();

                    await gameManager.mouseWindowRules.ResetMouseWindow();
                }
            }
        }
    }

    /// <summary>
    /// Right-drag takes priority, then coasting on leftover inertia, then easing toward
    /// targetPosition. Each branch clamps against the floor.
    /// </summary>
    void FixedUpdate()
    {
        if (!gameManager.controlHeaderState.isFullScreen)
        {
            // A right-drag is ignored while the mouse rules are dragging a window.
            if (Mouse.current.rightButton.isPressed &&
                !gameManager.mouseWindowRules.isDragging)
            {
                // Starting a drag resets the zoom state to idle. Coasting runs only while the zoom
                // state is idle, so this lets it run after release.
                zoomState = ZoomState.ZoomIdle;
                Vector2 mousePos = Mouse.current.position.ReadValue();

                if (!playerCollider.enabled) playerCollider.enabled = true;

                if (!isDragging)
                {
                    // The first step with the button held only records the start point; movement
                    // begins on the next step.
                    ResetDragging(mousePos);
                }
                else
                {
                    gameManager.workspaceController.currentWorkspace.SetPortalCollidersScale(false);

                    Vector2 delta = mousePos - lastMousePos;
                    lastMousePos = mousePos;

                    Vector3 right = mainCamera.transform.right * GetSensitivityInvertX();
                    Vector3 up = mainCamera.transform.up * GetSensitivityInvertY();

                    // The camera moves opposite to the mouse along its own right and up axes. For
                    // example, delta.x of 10 px, sensitivity 1, panSpeed 2 and a 0.02 s step give
                    // 0.4 units along -right.
                    Vector3 move = (-right * delta.x - up * delta.y)
                                    * gameManager.trackpadUtilities.panSpeed * Time.fixedDeltaTime;

                    Vector3 newPosition = rb.position + move;


                    rb.MovePosition(GetFloorClamp(rb.position, newPosition));
                    // Keeping the target on the dragged position stops the easing branch from
                    // pulling the camera back after release.
                    targetPosition = GetFloorClamp(rb.position, newPosition);

                    totalDragDelta += move;
                    totalDragTime += Time.fixedDeltaTime;
                }
            }
            else
            {
                if (isDragging)
                {
                    isDragging = false;

                    // Max guards against dividing by zero for a drag with no elapsed time. For
                    // example, 3 units over 0.5 s gives 6 u/s, which is above 1.5, so the camera
                    // coasts.
                    Vector3 avgVelocity = totalDragDelta / Mathf.Max(totalDragTime, 0.0001f);
                    if (avgVelocity.magnitude > panInertiaThreshold)
                    {
                        panInertia = avgVelocity;
                    }
                    else
                    {
                        panInertia = Vector3.zero;
                    }
                }
                else if (!isDragging && panInertia.sqrMagnitude > 0.001f && zoomState == ZoomState.ZoomIdle)
                {
                    Vector3 newPosition = rb.position + panInertia * Time.fixedDeltaTime;

                    rb.MovePosition(GetFloorClamp(rb.position, newPosition));
                    targetPosition = GetFloorClamp(rb.position, newPosition);

                    panInertia = Vector3.Lerp(panInertia, Vector3.zero,
                         1f - Mathf.Exp(-scrollDecay * Time.fixedDeltaTime));
                }
                else
                {
                    // Unity's Vector3 comparison tolerates tiny differences, so the easing
                    // eventually reaches the target and the zoom state returns to idle.
                    if (targetPosition != rb.position)
                    {
                        Vector3 nextPosition = Vector3.Lerp(rb.position, targetPosition,
                            1f - Mathf.Exp(-scrollDecay * Time.fixedDeltaTime));

                        rb.MovePosition(GetFloorClamp(rb.position, nextPosition));
                    }
                    else if (zoomState != ZoomState.ZoomIdle)
                    {
                        zoomState = ZoomState.ZoomIdle;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Aligns the target and the Rigidbody with the transform so that no easing is left pending.
    /// </summary>
    public void ResetCamera()
    {
        targetPosition = transform.position;
        rb.position = transform.position;
    }

    /// <summary>
    /// Linecasts against any collider between the two points. With no hit, y is held at least 10
    /// above the current workspace floor; for example, a floor at 0 turns y 4 into 10. A hit on a
    /// "Ground" collider returns the hit point itself. Any other hit returns newPosition unchanged.
    /// </summary>
    public Vector3 GetFloorClamp(Vector3 rbPosition, Vector3 newPosition)
    {
        if (!Physics.Linecast(rbPosition, newPosition, out RaycastHit floorHit))
        {
            GameObject floor = gameManager.workspaceController.currentWorkspace.GetComponent<WorkspaceEntity>().floor;

            float floorY = floor.transform.position.y + 10f;

            Vector3 clampedPosition = new Vector3(newPosition.x, Mathf.Clamp(newPosition.y, floorY, Mathf.Infinity), newPosition.z);

            return clampedPosition;
        }
        else if (floorHit.collider.CompareTag("Ground"))
        {
            Vector3 clampedFloor = new Vector3(floorHit.point.x, floorHit.point.y, floorHit.point.z);
            return clampedFloor;
        }
        else
        {
            return newPosition;
        }
    }

    /// <summary>
    /// Returns the z to move to and can also overwrite targetPosition. No hit, or a "Ground" hit,
    /// keeps newPosition.z. For a portal entrance or a non-portal window, z becomes bounds.center.z
    /// - localScale.z. For example, a center z of 50 and a scale z of 2 give 48; a portal then
    /// returns 38 with the -10 offset, while a window returns 48.
    /// </summary>
    public float GetMaxZDistance(Vector3 rbPosition, Vector3 newPosition)
    {
        if (!Physics.Linecast(rbPosition, newPosition, out RaycastHit hit))
        {
            return newPosition.z;
        }

        Collider portalCollider = hit.collider;

        if (hit.collider.CompareTag("Ground"))
        {
            return newPosition.z;
        }
        else if (hit.collider.CompareTag("Portal") && portalCollider.name == "PortalEnterCollider")
        {
            targetPosition = new Vector3(rb.position.x, rb.position.y, portalCollider.bounds.center.z - portalCollider.transform.localScale.z);
            return portalCollider.bounds.center.z - portalCollider.transform.localScale.z + portalCameraOffset;
        }
        else if (hit.collider.GetComponent<WindowEntity>() != null &&
        hit.collider.GetComponent<WindowEntity>().windowType != WindowType.Portal)
        {
            targetPosition = new Vector3(rb.position.x, rb.position.y, portalCollider.bounds.center.z - portalCollider.transform.localScale.z);
            return portalCollider.bounds.center.z - portalCollider.transform.localScale.z;
        }

        return newPosition.z;
    }

    /// <summary>
    /// Puts the target, the Rigidbody and the transform at the stored position together, so no
    /// easing follows the jump.
    /// </summary>
    public void SetCameraOriginalPosition()
    {
        targetPosition = previousCameraPosition;
        rb.position = previousCameraPosition;
        transform.position = previousCameraPosition;
    }

    /// <summary>
    /// The invert flag sets the sign. Values above 50 scale by 0.07 and values up to 50 divide by
    /// 25, so 25 gives 1, 50 gives 2 and 51 gives 3.57. The Y and Z methods below apply the same
    /// rule to Item2 and Item3.
    /// </summary>
    public float GetSensitivityInvertX()
    {
        SensitivityController sensitivityController = gameManager.homebarController.sensitivityController;

        return (sensitivityController.invertXYZ.Item1 ? -1 : 1) *
               (float)(sensitivityController.sensitivity.Item1 > 50
                   ? sensitivityController.sensitivity.Item1 * 0.07f
                   : sensitivityController.sensitivity.Item1 / 25f);
    }

    public float GetSensitivityInvertY()
    {
        SensitivityController sensitivityController = gameManager.homebarController.sensitivityController;

        return (sensitivityController.invertXYZ.Item2 ? -1 : 1) *
               (float)(sensitivityController.sensitivity.Item2 > 50
                   ? sensitivityController.sensitivity.Item2 * 0.07f
                   : sensitivityController.sensitivity.Item2 / 25f);
    }

    public float GetSensitivityInvertZ()
    {
        SensitivityController sensitivityController = gameManager.homebarController.sensitivityController;

        return (sensitivityController.invertXYZ.Item3 ? -1 : 1) *
               (float)(sensitivityController.sensitivity.Item3 > 50
                   ? sensitivityController.sensitivity.Item3 * 0.07f
                   : sensitivityController.sensitivity.Item3 / 25f);
    }

    /// <summary>
    /// Places the rig at the position and sets the target offset along z, so FixedUpdate eases by
    /// that offset afterwards. A zOffset of 0 means +3 when zooming in and -3 when zooming out.
    /// </summary>
    public void TeleportTo(Vector3 position, float zOffset, bool isZoomIn)
    {
        float offset = 0f;

        if (isZoomIn)
        {
            offset = zOffset == 0f ? 3f : zOffset;
        }
        else
        {
            offset = zOffset == 0f ? -3f : zOffset;
        }

        rb.position = position;
        rb.MovePosition(position);
        targetPosition = position + new Vector3(0f, 0f, offset);

        if (inputState == InputState.Mouse)
        {
            // With the button up, the next FixedUpdate sees isDragging, computes zero average
            // velocity and clears inertia. The net effect is to stop any carried-over motion.
            ResetDragging(Mouse.current.position.ReadValue());
        }
    }

    /// <summary>
    /// Reset the camera behaviour when is in mouse mode
    /// </summary>
    /// <param name="mousePos"></param>
    void ResetDragging(Vector2 mousePos)
    {
        // Clearing inertia, accumulators and scroll velocity keeps earlier motion out of the new
        // drag.
        isDragging = true;
        lastMousePos = mousePos;
        panInertia = Vector3.zero;
        totalDragDelta = Vector3.zero;
        totalDragTime = 0f;
        scrollVelocity = Vector2.zero;
    }

    /// <summary>
    /// Stop the camera when is near a collider
    /// </summary>
    /// <param name="collision"></param>
    void OnCollisionStay(Collision collision)
    {
        // Any contact stops coasting. A contact whose normal points along the camera's forward
        // axis turns the collider off.
        panInertia = Vector3.zero;

        foreach (ContactPoint contact in collision.contacts)
        {
            Vector3 normal = contact.normal;
            float dot = Vector3.Dot(transform.forward, normal);

            if (dot > 0f)
            {
                playerCollider.enabled = false;
            }
        }
    }
}
