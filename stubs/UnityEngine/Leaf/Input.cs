// Stand-in for Unity's Input, KeyCode and Screen (headless): state set by the host and tests, Down/Up seen for one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> _keys = new(), _keysDown = new(), _keysUp = new();
        static readonly bool[] _buttons = new bool[3], _buttonsDown = new bool[3], _buttonsUp = new bool[3];

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static bool anyKey => _keys.Count > 0 || _buttons[0] || _buttons[1] || _buttons[2];
        public static bool anyKeyDown => _keysDown.Count > 0 || _buttonsDown[0] || _buttonsDown[1] || _buttonsDown[2];

        public static bool GetKey(KeyCode key) => _keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _keysDown.Contains(key);
        public static bool GetKeyUp(KeyCode key) => _keysUp.Contains(key);
        public static bool GetMouseButton(int button) => _buttons[button];
        public static bool GetMouseButtonDown(int button) => _buttonsDown[button];
        public static bool GetMouseButtonUp(int button) => _buttonsUp[button];

        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void SetScroll(Vector2 delta) => mouseScrollDelta = delta;
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && _keys.Add(key)) _keysDown.Add(key);
            else if (!pressed && _keys.Remove(key)) _keysUp.Add(key);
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
            _keysUp.Clear();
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

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static void SetResolution(int width, int height, bool fullscreen = false) { Screen.width = width; Screen.height = height; }
    }
}
