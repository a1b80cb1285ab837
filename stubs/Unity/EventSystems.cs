// Stand-in for the engine's UI event system: the pointer over UI and the pointer handlers (nothing reads the selection).
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        /// <summary>
        /// The UI element under the Player's pointer; null when the pointer is on none.
        /// </summary>
        public static GameObject pointerObject { get; set; }

        private void OnEnable() => current = this;

        public bool IsPointerOverGameObject() => pointerObject != null;

        public void SetSelectedGameObject(GameObject selected)
        {
        }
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
