// Stand-in for Unity's Input, KeyCode and Screen (headless): state set by the host and tests, Down/Up seen for one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Return = 13, Escape = 27, Space = 32, A = 97, D = 100, S = 115, W = 119,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> _keys = new(), _keysDown = new();
        static readonly bool[] _buttons = new bool[3], _buttonsDown = new bool[3], _buttonsUp = new bool[3];

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static void SetScroll(Vector2 delta) => mouseScrollDelta = delta;
        public static bool anyKeyDown => _keysDown.Count > 0 || _buttonsDown[0] || _buttonsDown[1] || _buttonsDown[2];

        public static bool GetKey(KeyCode key) => _keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _keysDown.Contains(key);
        public static bool GetMouseButton(int button) => _buttons[button];
        public static bool GetMouseButtonDown(int button) => _buttonsDown[button];
        public static bool GetMouseButtonUp(int button) => _buttonsUp[button];

        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && _keys.Add(key)) _keysDown.Add(key);
            else if (!pressed) _keys.Remove(key);
        }
        public static void SetMouseButton(int button, bool pressed)
        {
            if (_buttons[button] == pressed) return;
            _buttons[button] = pressed;
            (pressed ? _buttonsDown : _buttonsUp)[button] = true;
        }

        internal static void EndFrame()
        {
            _keysDown.Clear();
            System.Array.Clear(_buttonsDown);
            System.Array.Clear(_buttonsUp);
            mouseScrollDelta = Vector2.zero;
        }

        internal static void Reset()
        {
            EndFrame();
            _keys.Clear();
            System.Array.Clear(_buttons);
            mousePosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Fixed at 1920 by 1080 in this stub, unlike Unity, which reports the current window or
    /// display size.
    /// </summary>
    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }
}
