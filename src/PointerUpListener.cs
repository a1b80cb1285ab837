/*
 * Runs an assignable callback when a left-button press on this object is released; other pointer
 * buttons are ignored.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class PointerUpListener : MonoBehaviour, IPointerUpHandler
{
    public Action OnPointerUpCallback;

    public void OnPointerUp(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            OnPointerUpCallback?.Invoke();
        }
    }
}
