/*
 * Lets the user resize windows by dragging their border colliders. Each frame, Update raycasts the
 * cursor against the Border layer and maps the hit collider's name to a side through BorderHelper.
 * A left press records the window, the drag start point, its scale and its position. While the
 * button is held, ResizeWindow turns the drag into a clamped scale and a shifted position, then
 * counter-scales the header, the loader and the top borders. On release the window is saved and
 * its web view is resized.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Each direction holds -1, 0 or +1 per axis: x is -1 on left edges, y is +1 on top edges, and 0
/// means that axis does not change.
/// </summary>
public class BorderHelper
{
    public static readonly Dictionary<Border, Vector2> sideDirections = new()
    {
        { Border.Left, new Vector2(-1, 0) },
        { Border.Right, new Vector2(1, 0) },
        { Border.Top, new Vector2(0, 1) },
        { Border.Bottom, new Vector2(0, -1) },
        { Border.TopLeft, new Vector2(-1, 1) },
        { Border.TopRight, new Vector2(1, 1) },
        { Border.BottomLeft, new Vector2(-1, -1) },
        { Border.BottomRight, new Vector2(1, -1) },
    };

    /// <summary>
    /// Any name other than the eight listed gives Border.None, which has no entry in
    /// sideDirections.
    /// </summary>
    public static Border GetBorder(string colliderName)
    {
        switch (colliderName)
        {
            case "Top":
                return Border.Top;
            case "Bottom":
                return Border.Bottom;
            case "Left":
                return Border.Left;
            case "Right":
                return Border.Right;
            case "TopLeft":
                return Border.TopLeft;
            case "TopRight":
                return Border.TopRight;
            case "BottomLeft":
                return Border.BottomLeft;
            case "BottomRight":
                return Border.BottomRight;
            default:
                return Border.None;
        }
    }
}

public class WindowResizing : MonoBehaviour
{
    private GameManager gameManager;
    public Camera mainCamera;
    /// <summary>
    /// True from a left press on a border until the next release; while true, side is not re-read
    /// from the hovered collider.
    /// </summary>
    private bool isResizing;
    private Border side;
    /// <summary>
    /// Recorded at the press, so each frame's resize depends only on the total drag.
    /// </summary>
    private Vector3 initialScale;
    private Vector3 initialPos;
    public WindowEntity windowEntity;
    private Vector3 dragStartPosition;
    private Ray ray;
    private int borderMask;

    /// <summary>
    /// Limits for x and y: portfolio windows use three times minimumScale and maximumScale, and
    /// browser windows use browserMinimumScale.
    /// </summary>
    Vector3 minimumScale = new Vector3(0.5f, 0.5f, 1);
    Vector3 browserMinimumScale = new Vector3(0.78f, 0.78f, 1);
    Vector3 maximumScale = new Vector3(3f, 3f, 1);

    private void Awake()
    {
        // GameManager must be on the same GameObject as this component.
        gameManager = GetComponent<GameManager>();
        borderMask = LayerMask.GetMask("Border");

    }

    private async void Update()
    {
        // Resizing is skipped in full screen and while the header state has a current window.
        if (!gameManager.controlHeaderState.isFullScreen &&
            gameManager.controlHeaderState.currentWindowEntity == null)
        {
            ray = mainCamera.ScreenPointToRay(Input.mousePosition);
            // A hit counts only if the collider is on the Border layer, carries the Border tag,
            // and no window drag is in progress.
            if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, borderMask) &&
                hit.collider.CompareTag("Border") && !gameManager.mouseWindowRules.isDragging)
            {
                if (!isResizing)
                    side = BorderHelper.GetBorder(hit.collider.name);

                // Set Cursor Image
                gameManager.cursorController.SetCursorImage((int)side);

                if (Mouse.current.leftButton.wasPressedThisFrame)
                {
                    // The window root is the border collider's grandparent.
                    windowEntity = hit.collider.transform.parent.parent.gameObject.GetComponent<WindowEntity>();
                    dragStartPosition = WindowHelper.GetMouseWorldOnPlane(windowEntity.transform.position.z, mainCamera);
                    initialScale = windowEntity.transform.localScale;
                    initialPos = windowEntity.transform.position;
                    isResizing = true;
                }
            }
            else
                gameManager.cursorController.SetCursorImage(0);

            if (Mouse.current.leftButton.wasReleasedThisFrame)
            {
                if (windowEntity != null && isResizing)
                {
                    windowEntity.targetPosition = windowEntity.transform.position;

                    // Saves with the current workspace id, and only once workspaces are loaded.
                    if (gameManager.initHttp.workspaces != null)
                    {
                        windowEntity.SetWindowSettings(windowEntity, "", gameManager.workspaceController.currentWorkspace.workspaceId,
                        "", "", "", null, "", false);
                        await gameManager.persistencyManager.queueHttpController.QueueSaveRequest(windowEntity,
                            true);
                    }

                    if (windowEntity.windowType != WindowType.Portal)
                    {
                        ResizeContentResolution(windowEntity);
                    }
                }
                isResizing = false;
            }

            // Resizing goes on while the button is held, even after the cursor leaves the border,
            // because this check sits outside the raycast branch.
            if (isResizing && !gameManager.mouseWindowRules.isDragging)
            {
                ResizeWindow(windowEntity);
            }
        }
    }

    /// <summary>
    /// Only windows with an enabled boxCollider resize. Each axis scale is initialScale × (1 + drag
    /// / window size at the press × direction). Example: a window 2 wide at scale 1, dragged 0.5
    /// right by its Right border, gets 1 + 0.5 / 2 × 1 = 1.25. Dragged 0.5 left by its Left border,
    /// it also gets 1.25, because the -1 direction flips the sign.
    /// </summary>
    public void ResizeWindow(WindowEntity windowEntity)
    {
        if (windowEntity.boxCollider != null && windowEntity.boxCollider.enabled)
        {
            Vector3 newScale = initialScale;
            Vector3 newPos = initialPos;
            Vector3 initialSize = windowEntity.GetComponent<Collider>().bounds.size;

            // Compute the unscaled (original) size of the window.
            Vector3 unwarpedSize = new Vector3(
                initialSize.x / windowEntity.transform.localScale.x * initialScale.x,
                initialSize.y / windowEntity.transform.localScale.y * initialScale.y,
                1f
            );

            Vector3 currentMousePos = WindowHelper.GetMouseWorldOnPlane(windowEntity.transform.position.z, mainCamera);
            Vector3 dragDelta = currentMousePos - dragStartPosition;

            // Create a resize bias factor based on the selected side.
            Vector3 sideBias = Vector3.zero;
            if (!BorderHelper.sideDirections.TryGetValue(side, out Vector2 direction))
            {
                // Border.None has no direction, so nothing moves.
                return;
            }

            // This factor tells us how much to resize based on the drag distance and side.
            sideBias.x = dragDelta.x / unwarpedSize.x * direction.x;
            // An axis whose direction is 0 gets no bias, so a side border leaves the height
            // unchanged.
            sideBias.y = dragDelta.y / unwarpedSize.y * direction.y;

            Vector3 currentMinimumScale = windowEntity.isPortfolio ? minimumScale * 3 :
                windowEntity.windowType == WindowType.Browser ? browserMinimumScale : minimumScale;
            Vector3 currentMaximumScale = windowEntity.isPortfolio ? maximumScale * 3 : maximumScale;

            newScale.x = Mathf.Clamp(
                initialScale.x * (1.0f + sideBias.x),
                currentMinimumScale.x,
                currentMaximumScale.x
            );
            newScale.y = Mathf.Clamp(
                initialScale.y * (1.0f + sideBias.y),
                currentMinimumScale.y,
                currentMaximumScale.y
            );

            // Adjust position based on which side is bias
            if (direction.x != 0)
            {
                // Moves the centre by half the size change toward the dragged side, which keeps
                // the opposite edge fixed. Continuing the example with the window at scale 1.25:
                // 2.5 / 1.25 / 2 × 0.25 = 0.25, so the centre moves 0.25 while the width grows
                // 0.5.
                newPos.x = initialPos.x + direction.x * initialSize.x / newScale.x / 2 * (newScale.x - initialScale.x);
            }
            if (direction.y != 0)
            {
                newPos.y = initialPos.y + direction.y * initialSize.y / newScale.y / 2 * (newScale.y - initialScale.y);
            }

            // The header, loader and borders are fitted after the transform changes, because they
            // read its new scale and the header's new positions.
            SetHeaderParentSize(newScale, newPos);
            SetHeaderChildSize(windowEntity);
            SetBorderTopPosition(windowEntity);
        }
    }

    public void SetHeaderParentSize(Vector3 newScale, Vector3 newPos)
    {
        Vector3 changingScale = windowEntity.transform.localScale;
        Vector3 changingPos = windowEntity.transform.position;
        // Lerp clamps its factor to 1, so at any frame time of 0.01 s or more the window goes
        // straight to the target.
        changingScale = Vector3.Lerp(changingScale, newScale, Time.deltaTime * 100);
        changingPos = Vector3.Lerp(changingPos, newPos, Time.deltaTime * 100);

        windowEntity.transform.localScale = changingScale;
        windowEntity.transform.position = changingPos;
    }

    /// <summary>
    /// Header parts inherit the window's scale, so they get its reciprocal to keep their world
    /// size; portfolio and action windows use 3 instead of 1. Example: window scale (2, 0.5) gives
    /// header y 2 and panel x 0.5.
    /// </summary>
    public void SetHeaderChildSize(WindowEntity windowEntity)
    {
        float yValue = !windowEntity.isPortfolio && !windowEntity.isActionWindow ?
            1 / windowEntity.transform.localScale.y :
            3 / windowEntity.transform.localScale.y;
        windowEntity.headerEntity.transform.localScale = new Vector3(1f, yValue, windowEntity.transform.localScale.z);

        float xValue = !windowEntity.isPortfolio && !windowEntity.isActionWindow ?
            1 / windowEntity.transform.localScale.x :
            3 / windowEntity.transform.localScale.x;

        foreach (Transform child in windowEntity.headerEntity.transform)
        {
            if (child.name != "PanelRow2")
            {
                child.transform.localScale = new Vector3(xValue, 1f, windowEntity.transform.localScale.z);
                if (child.name == "PanelUrl")
                {
                    // The PanelUrl's fourth child widens with the window to 17.2 × the window's x
                    // scale, keeping its height.
                    child.transform.GetChild(3).GetComponent<RectTransform>().sizeDelta = new Vector2(17.2f * windowEntity.transform.localScale.x,
                        child.transform.GetChild(3).GetComponent<RectTransform>().sizeDelta.y);
                }
            }
        }

        if (windowEntity.popupProgressbar != null)
            windowEntity.popupProgressbar.transform.GetChild(0).transform.localScale = new Vector3(xValue * 0.015f, yValue * 0.015f, windowEntity.transform.localScale.z);

        // Both loader factors are the reciprocal of the window scale for every window kind, and
        // checkMinimum is a third of the smaller axis. Example: scale (1.5, 0.9) gives
        // checkMinimum 0.3 and a loader x scale of 1 / 1.5 × 0.1 × 0.3 = 0.02.
        float loadingSizeX = !windowEntity.isPortfolio && !windowEntity.isActionWindow ?
            1 / windowEntity.transform.localScale.x :
            1 / windowEntity.transform.localScale.x;

        float loadingSizeY = !windowEntity.isPortfolio && !windowEntity.isActionWindow ?
            1 / windowEntity.transform.localScale.y :
            1 / windowEntity.transform.localScale.y;

        float checkMinimum = Mathf.Min(windowEntity.isPortfolio ? windowEntity.transform.localScale.x / 3 : windowEntity.transform.localScale.x / 3,
            windowEntity.isPortfolio ? windowEntity.transform.localScale.y / 3 : windowEntity.transform.localScale.y / 3);

        // Windows other than portals need a webviewController with a panelLoader here.
        if (windowEntity.windowType != WindowType.Portal)
            windowEntity.webviewController.panelLoader.transform.GetChild(0).transform.localScale = new Vector3(loadingSizeX * 0.1f * checkMinimum, loadingSizeY * 0.1f * checkMinimum, windowEntity.transform.localScale.z);
    }

    /// <summary>
    /// Multiplies the base resolution by the window scale, divides by 3 for portfolio windows, then
    /// clamps. Example: the 1920×1080 default at scale (1.25, 0.6) gives 2400×648, clamped to
    /// 2400×720. A portfolio window at scale 3 gives 5760×3240, then 1920×1080.
    /// </summary>
    public void ResizeContentResolution(WindowEntity windowEntity)
    {
        if (windowEntity != null)
        {
            // Get Init Resolution
            if (windowEntity.windowType == WindowType.Portal)
                return;

            Vector2Int initContentResolution = new Vector2Int(1920, 1080);

            // Uses the first two stored entries; if none are stored, 1920×1080 stays.
            if (windowEntity.windowSettings.contentResolution != null && windowEntity.windowSettings.contentResolution.Length > 0)
            {
                initContentResolution = new Vector2Int(windowEntity.windowSettings.contentResolution[0],
                        windowEntity.windowSettings.contentResolution[1]);
            }

            Vector2Int newContentResolution = new Vector2Int(
                (int)(initContentResolution.x * windowEntity.transform.localScale.x),
                (int)(initContentResolution.y * windowEntity.transform.localScale.y)
            );

            newContentResolution = windowEntity.isPortfolio ? new Vector2Int(newContentResolution.x / 3, newContentResolution.y / 3) : newContentResolution;

            Vector2Int clampedResolution = new Vector2Int(
                Mathf.Clamp(newContentResolution[0], 1280, 3840),  // Min: 1280, Max: 3840
                Mathf.Clamp(newContentResolution[1], 720, 3240)   // Min: 720, Max: 3240
            );

            windowEntity.webviewController.webViewPrefab.WebView.Resize(clampedResolution.x, clampedResolution.y);
        }

    }

    /// <summary>
    /// Top-edge borders take the y of the header's last child, and the header collider takes the y
    /// of the browser title or the title, so both line up after the header is rescaled.
    /// </summary>
    public void SetBorderTopPosition(WindowEntity windowEntity)
    {
        foreach (var update in windowEntity.borders)
        {
            if (update.name == "Top" || update.name == "TopLeft" || update.name == "TopRight")
            {
                update.transform.position = new Vector3(update.transform.position.x,
                    windowEntity.headerEntity.transform.GetChild(windowEntity.headerEntity.transform.childCount - 1).position.y, update.transform.position.z);
            }
        }

        windowEntity.headerCollider.transform.position = new Vector3(windowEntity.headerCollider.transform.position.x, 
        windowEntity.windowType == WindowType.Browser ? windowEntity.headerEntity.browserTitle.transform.position.y :
        windowEntity.headerEntity.title.transform.position.y,
        windowEntity.headerCollider.transform.position.z);
    }
}
