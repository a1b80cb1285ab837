/*
 * Hides every color picker when the left mouse button is pressed somewhere other than a UI
 * element; this class only ever hides the pickers, never shows them.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class ThemesController : MonoBehaviour
{
    public GameObject[] buttons;
    public GameObject[] colorPicker;

    private void Awake() {
    }

    private void Update() {
        var mouse = Mouse.current;
        // Mouse.current is null when no mouse is attached.
        if (mouse != null && mouse.leftButton.wasPressedThisFrame && !EventSystem.current.IsPointerOverGameObject()) {
            // Clicks on UI elements, including the pickers themselves, leave the pickers open.
            EnableColorPicker(false);
        }
    }

    private void EnableColorPicker(bool status) {
        foreach (var picker in colorPicker) {
            picker.SetActive(status);
        }
    }
}
