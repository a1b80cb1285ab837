// Stand-in for the engine's UI event system: the pointer over UI, the selection and the pointer handlers.
using System;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        [NonSerialized] private GameObject selected;

        public static EventSystem current { get; set; }

        /// <summary>
        /// The UI element under the Player's pointer; null when the pointer is on none.
        /// </summary>
        public static GameObject pointerObject { get; set; }

        public GameObject currentSelectedGameObject => selected;

        private void OnEnable() => current = this;

        public bool IsPointerOverGameObject() => pointerObject != null;

        public void SetSelectedGameObject(GameObject selected) => this.selected = selected;
    }

    public class PointerEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle,
        }

        public InputButton button;

        public PointerEventData(EventSystem eventSystem)
        {
        }
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
