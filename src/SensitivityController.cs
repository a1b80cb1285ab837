/*
 * Keeps three invert toggles and three sensitivity sliders, one per axis, in sync with the
 * invertXYZ and sensitivity tuples. Toggle changes update the tuple and queue a workspace update
 * at once. Slider changes update the tuple on every move but queue the update only when the
 * pointer is released. SetUiLoadedValues pushes the stored tuples back into the controls without
 * firing these listeners.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SensitivityController : MonoBehaviour
{
    public HomebarController homebarController;
    public Toggle[] toggles;
    public Slider[] sensitivitySlider;
    public TextMeshProUGUI[] sensitivitySliderText;
    /// <summary>
    /// Tuples are immutable, so each change replaces the whole tuple; the defaults are no inversion
    /// and 50 on every axis.
    /// </summary>
    public Tuple<bool, bool, bool> invertXYZ = new(false, false, false);
    public Tuple<float, float, float> sensitivity = new(50, 50, 50);

    private void Start() {
        SetToggleListener();
        SetSliderListener();
    }

    public async void QueueUpdateWorkspace() {
        await homebarController.gameManager.persistencyManager.queueHttpController.QueueUpdateWorkspace(false);
    }

    public void SetInvertValue() {
        // Indices 0 to 2 map to the X, Y and Z items, so each control array needs at least three
        // entries.
        invertXYZ = new Tuple<bool, bool, bool>(toggles[0].isOn, toggles[1].isOn, toggles[2].isOn);
    }

    public void SetSensitivityValue() {
        sensitivity = new Tuple<float, float, float>(sensitivitySlider[0].value, sensitivitySlider[1].value, sensitivitySlider[2].value);
    }

    public void SetUiLoadedValues() {
        var toggleStatus = new bool[] { invertXYZ.Item1, invertXYZ.Item2, invertXYZ.Item3 };
        for (var i = 0; i< toggleStatus.Length; i++) {
            // The WithoutNotify setters skip the listeners, so loading values queues no workspace
            // update, and the visuals are then set by hand.
            toggles[i].SetIsOnWithoutNotify(toggleStatus[i]);
            SetToggleUi(toggleStatus[i], i);
        }

        var sliderValues = new [] { sensitivity.Item1, sensitivity.Item2, sensitivity.Item3 };
        for (var i = 0; i< sliderValues.Length; i++) {
            sensitivitySlider[i].SetValueWithoutNotify(sliderValues[i]);
            UpdateTextValue(sliderValues[i], i);
        }
    }

    private void SetToggleUi(bool value, int index) {
        // The checkmark graphic shows when the toggle is on, and the first child's image shows
        // when it is off.
        toggles[index].graphic.enabled = value;
        toggles[index].transform.GetChild(0).GetComponent<Image>().enabled = !value;
    }

    private void UpdateTextValue(float value, int index) {
        sensitivitySliderText[index].text = value.ToString();
    }

    private void SetToggleListener() {
        for(var i = 0; i < toggles.Length; i++) {
            // Copies i so each listener keeps its own index instead of the loop's final value.
            var index = i;
            toggles[i].onValueChanged.AddListener((value) =>  {
                SetToggleUi(value, index);
                SetInvertValue();
                QueueUpdateWorkspace();
            });

            SetToggleUi(toggles[i].isOn, index);
        }
    }

    private void SetSliderListener() {
        for (var i = 0; i < sensitivitySlider.Length; i++) {
            var index = i;
            sensitivitySlider[i].onValueChanged.AddListener((value) =>  {
                UpdateTextValue(value, index);
                SetSensitivityValue();
            });
            UpdateTextValue(sensitivitySlider[i].value, index);
         
            // Each slider gets a release listener, so a drag queues one workspace update at the
            // end rather than one per value change.
            sensitivitySlider[i].gameObject.AddComponent<PointerUpListener>().OnPointerUpCallback = () => {
                QueueUpdateWorkspace();
            };
        }
    }
}
