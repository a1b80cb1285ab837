/*
 * Holds the three icon sets for a window's header buttons and records in controlWindowState which
 * set is showing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ControlWindowUi : MonoBehaviour
{
    public Sprite defaultIcon;
    public List<Sprite> selectedIcons;
    public List<Sprite> hoveredIcons;
    public List<Button> buttons;
    public ControlWindowState controlWindowState;
    
    private void Awake() {
        buttons = new List<Button>(GetComponentsInChildren<Button>());
    }

    public void SetDefaultButtons() {
        foreach (var button in buttons) {
            button.image.sprite = defaultIcon;
        }

        controlWindowState = ControlWindowState.Default;
    }

    /// <summary>
    /// hoveredIcons and selectedIcons are indexed like the buttons, so each needs at least as many
    /// entries as there are child buttons; default mode uses one icon for all of them.
    /// </summary>
    public void SetHoverButtons() {
        for(var i = 0; i < buttons.Count; i++) {
            buttons[i].image.sprite = hoveredIcons[i];
        }

        controlWindowState = ControlWindowState.Hovered;
    }

    public void SetSelectedButtons() {
        for(var i = 0; i < buttons.Count; i++) {
            buttons[i].image.sprite = selectedIcons[i];
        }

        controlWindowState = ControlWindowState.Selected;
    }
}
