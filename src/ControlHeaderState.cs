using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Tracks the window whose controls are under the mouse and sets the control button state each
/// frame.
/// </summary>
public class ControlHeaderState : MonoBehaviour
{
     private CameraController cameraController = null;
        private GameManager gameManager = null;
        private Ray ray;
        private int controlBorderMask;

        public WindowEntity currentWindowEntity = null;
        public bool isFullScreen = false;
    
        // Start is called before the first frame update
        void Awake()
        {
            gameManager = GetComponent<GameManager>();
            cameraController = GameObject.FindWithTag("Player").GetComponent<CameraController>();
            // Only colliders on the ControlWindow layer are tested.
            controlBorderMask = LayerMask.GetMask("ControlWindow");
        }

        // Update is called once per frame
        void Update()
        {
            ray = cameraController.mainCamera.ScreenPointToRay(Input.mousePosition);

            if (Physics.Raycast(ray, out var hitInfo, Mathf.Infinity, controlBorderMask))
            {
                // controlWindow is read before its null check below, so a hit collider without
                // ControlWindow throws here.
                var controlWindow = hitInfo.collider.GetComponent<ControlWindow>();

                // on first hover, capture the window entity that the mouse is hovering over
                if (currentWindowEntity != controlWindow.windowEntity)
                {
                    // Remembering the window lets the else branch reset its buttons once the mouse
                    // leaves.
                    currentWindowEntity = controlWindow.windowEntity;
                }
            
                // unrelated - sets the controls highlighted
                if (controlWindow != null && controlWindow.controlWindowUi.controlWindowState !=
                    ControlWindowState.Hovered)
                    controlWindow.controlWindowUi.SetHoverButtons();
            }
            else if (currentWindowEntity != null)
            {
                // While a window is active under trackpad or mouse rules, its controls stay
                // selected and currentWindowEntity is kept, so this check runs again every frame.
                if (gameManager.activeWindow != null)
                {
                    if (gameManager.trackpadWindowRules.activeWindow != null ||
                        gameManager.mouseWindowRules.activeWindow != null)
                    {
                        currentWindowEntity.controlWindow.controlWindowUi.SetSelectedButtons();
                        return;
                    }
                }
                // No hover and no active drag, so the controls return to default.
                currentWindowEntity.controlWindow.controlWindowUi.SetDefaultButtons();
                // reset current window entity back to null since there is no window being hovered over
                currentWindowEntity = null;
            }
        }
}
