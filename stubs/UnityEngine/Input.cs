// Stand-in for the Unity engine (UnityEngine core): Input fed by the host or tests (set* methods are not Unity API), KeyCode.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly bool[] s_held = new bool[3], s_down = new bool[3], s_up = new bool[3];
        static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>(), s_keysUp = new HashSet<KeyCode>(), s_keysHeld = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }
        public static bool multiTouchEnabled { get; set; }
        /// <summary>
        /// Touches are fixed at none here, whatever the device, while Unity reports the touches
        /// that are currently present.
        /// </summary>
        public static int touchCount => 0;
        public static bool touchSupported => false;
        public static bool anyKey => s_keysHeld.Count > 0 || s_held[0] || s_held[1] || s_held[2];
        public static bool anyKeyDown => s_keysDown.Count > 0 || s_down[0] || s_down[1] || s_down[2];

        /// <summary>Presses a mouse button for the next frame (GetMouseButtonDown true during it, GetMouseButton until released).</summary>
        public static void SetMouseButtonDown(int button) { s_down[button] = true; s_held[button] = true; }
        /// <summary>Releases a mouse button for the next frame (GetMouseButtonUp true during it).</summary>
        public static void SetMouseButtonUp(int button) { s_up[button] = true; s_held[button] = false; }
        /// <summary>Presses and releases a key during the next frame.</summary>
        public static void SetKeyDown(KeyCode key) { s_keysDown.Add(key); s_keysHeld.Add(key); s_keysUp.Add(key); }

        public static bool GetMouseButton(int button) => button >= 0 && button < 3 && s_held[button];
        public static bool GetMouseButtonDown(int button) => button >= 0 && button < 3 && s_down[button];
        public static bool GetMouseButtonUp(int button) => button >= 0 && button < 3 && s_up[button];
        public static bool GetKey(KeyCode key) => s_keysHeld.Contains(key) || (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2 && GetMouseButton(key - KeyCode.Mouse0));
        public static bool GetKeyDown(KeyCode key) => s_keysDown.Contains(key) || (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2 && GetMouseButtonDown(key - KeyCode.Mouse0));
        public static bool GetKeyUp(KeyCode key) => s_keysUp.Contains(key) || (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2 && GetMouseButtonUp(key - KeyCode.Mouse0));
        /// <summary>
        /// This stub ignores the axis name and always returns 0, while Unity reads the configured
        /// axis and throws an ArgumentException for a name that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => 0f;
        public static float GetAxisRaw(string axisName) => 0f;

        internal static void EndFrame()
        {
            for (int i = 0; i < 3; i++) s_down[i] = s_up[i] = false;
            foreach (var k in s_keysUp) s_keysHeld.Remove(k);
            s_keysDown.Clear(); s_keysUp.Clear();
        }
        internal static void ResetAll() { EndFrame(); for (int i = 0; i < 3; i++) s_held[i] = false; s_keysHeld.Clear(); mousePosition = Vector3.zero; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2,
    }
}
