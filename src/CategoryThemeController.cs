/*
 * Gives a theme color swatch hover and press feedback by toggling two children of its color
 * container, and applies a chosen color to both the swatch and a skybox shader property.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Color = UnityEngine.Color;

public class CategoryThemeController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    public CategoryPicker categoryPicker;
    public Image colorContainer;
    private Button button;
    private GameObject outline;
    private GameObject panelPressed;

    private void Awake() {
        // Child order is assumed here: child 0 is the hover outline and child 1 is the pressed
        // overlay.
        outline = colorContainer.transform.GetChild(0).gameObject;
        panelPressed = colorContainer.transform.GetChild(1).gameObject;
        button = GetComponent<Button>();
    }

    public void OnPointerEnter(PointerEventData eventData) {
        outline.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData) {
        outline.SetActive(false);
    }

    public void OnPointerDown(PointerEventData eventData) {
        panelPressed.SetActive(true);
    }

    public void OnPointerUp(PointerEventData eventData) {
        panelPressed.SetActive(false);
    }

    public void SetThemeColor(Color color) {
        // The property name is built from the picker's string form, so a value that prints as Top
        // targets _TopColor.
        RenderSettings.skybox.SetColor($"_{categoryPicker}Color", color);
        colorContainer.color = color;
    }
}
