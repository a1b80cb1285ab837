// Stand-in for the input system package: the mouse, the keyboard's escape key and actions bound by path.
namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        private bool? played;

        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }
        public bool wasReleasedThisFrame { get; private set; }

        public bool IsPressed() => isPressed;

        /// <summary>
        /// Holds the button from the next frame's input update (after its fixed steps, before its Update);
        /// wasPressedThisFrame holds until the end of that frame.
        /// </summary>
        public void Press() => played = true;

        public void Release() => played = false;

        internal void Update()
        {
            if (played == null)
                return;
            isPressed = played.Value;
            wasPressedThisFrame = played.Value;
            wasReleasedThisFrame = !played.Value;
            played = null;
        }

        internal void EndFrame() => wasPressedThisFrame = wasReleasedThisFrame = false;

        internal void Reset()
        {
            played = null;
            isPressed = wasPressedThisFrame = wasReleasedThisFrame = false;
        }
    }

    public class Vector2Control
    {
        internal Vector2 value;

        public Vector2 ReadValue() => value;
    }

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();

        /// <summary>Pixels, origin bottom left.</summary>
        public Vector2Control position { get; } = new Vector2Control { value = new Vector2(960f, 540f) };
        public Vector2Control scroll { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();

        public void Move(Vector2 pixels) => position.value = pixels;

        /// <summary>
        /// Scroll reads this value until the end of the next frame, then zero.
        /// </summary>
        public void Scroll(Vector2 delta) => scroll.value = delta;
    }

    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();

        public ButtonControl escapeKey { get; } = new ButtonControl();
    }

    public class InputAction
    {
        private readonly string binding;
        private bool enabled;

        public InputAction(string name = null, string binding = null)
        {
            this.binding = binding;
        }

        public TValue ReadValue<TValue>() where TValue : struct =>
            enabled && binding == "<Mouse>/scroll" && Mouse.current.scroll.ReadValue() is TValue value ? value : default;

        public void Enable() => enabled = true;

        public void Disable() => enabled = false;
    }
}
