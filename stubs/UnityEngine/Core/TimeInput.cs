// Stand-in for Unity's Time, Input and KeyCode (Unity can't be had here): a fixed step per frame, keys the host sets.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        private static double _time, _unscaled, _levelLoad;

        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// Every frame advances by fixedDeltaTime times timeScale, unlike Unity, where deltaTime is
        /// the measured length of the last frame.
        /// </summary>
        public static float deltaTime => fixedDeltaTime * timeScale;
        public static float unscaledDeltaTime => fixedDeltaTime;
        public static float time => (float)_time;
        public static double timeAsDouble => _time;
        public static float unscaledTime => (float)_unscaled;
        public static float timeSinceLevelLoad => (float)(_time - _levelLoad);
        public static double timeSinceLevelLoadAsDouble => _time - _levelLoad;
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            _unscaled += fixedDeltaTime;
            _time += deltaTime;
        }

        internal static void LevelLoaded() => _levelLoad = _time;

        internal static void Reset()
        {
            _time = _unscaled = _levelLoad = 0;
            frameCount = 0;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>(), _pressed = new HashSet<KeyCode>();
        private static HashSet<KeyCode> _now = new HashSet<KeyCode>(), _before = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }

        public static bool GetKey(KeyCode key) => _now.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _now.Contains(key) && !_before.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !_now.Contains(key) && _before.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        // Host API: a key held from the next frame on (or released), or held for exactly the next frame.
        public static void SetKey(KeyCode key, bool held)
        {
            if (held) _held.Add(key);
            else _held.Remove(key);
        }
        public static void PressKey(KeyCode key) => _pressed.Add(key);
        public static void SetMouseButton(int button, bool held) => SetKey(KeyCode.Mouse0 + button, held);
        public static void SetMousePosition(Vector3 position) => mousePosition = position;

        internal static void NextFrame()
        {
            _before = _now;
            _now = new HashSet<KeyCode>(_held);
            _now.UnionWith(_pressed);
            _pressed.Clear();
        }

        internal static void Reset()
        {
            _held.Clear();
            _pressed.Clear();
            _now.Clear();
            _before.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }
}
