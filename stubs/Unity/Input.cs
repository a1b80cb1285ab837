// Stand-in for the engine's legacy Input: the pointer position and held keys, as the Player sets them.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    /// <summary>
    /// Only four keys exist here; Unity's KeyCode names every key, mouse and joystick button.
    /// </summary>
    public enum KeyCode
    {
        None,
        UpArrow,
        DownArrow,
        Escape,
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();

        public static Vector3 mousePosition => Mouse.current.position.ReadValue();

        public static bool GetKey(KeyCode key) => held.Contains(key) || (key == KeyCode.Escape && Keyboard.current.escapeKey.isPressed);

        public static void SetKey(KeyCode key, bool isHeld)
        {
            if (isHeld)
                held.Add(key);
            else
                held.Remove(key);
        }

        // The input system's update: what was played since the last frame shows from here on.
        internal static void Update()
        {
            Mouse.current.leftButton.Update();
            Mouse.current.rightButton.Update();
            Keyboard.current.escapeKey.Update();
        }

        internal static void EndFrame()
        {
            Mouse.current.leftButton.EndFrame();
            Mouse.current.rightButton.EndFrame();
            Mouse.current.Scroll(Vector2.zero);
            Keyboard.current.escapeKey.EndFrame();
        }

        internal static void Clear()
        {
            held.Clear();
            Mouse.current.leftButton.Reset();
            Mouse.current.rightButton.Reset();
            Mouse.current.Scroll(Vector2.zero);
            Mouse.current.Move(new Vector2(960f, 540f));
            Keyboard.current.escapeKey.Reset();
            EventSystem.pointerObject = null;
        }
    }
}
