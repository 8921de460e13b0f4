// Stand-in for UnityEngine.Input: touches, mouse and keys report what the host feeds before each frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    /// <summary>
    /// Input holds only what the host feeds: touches, keys and axis values. Mouse state is taken
    /// from touches alone, and EndFrame clears the per-frame key sets and moves surviving touches
    /// to Stationary.
    /// </summary>
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>
    /// The host sets the touches and keys of the coming frame. Mouse button 0 follows the first touch, as
    /// Unity's touch-to-mouse simulation does on a phone.
    /// </summary>
    public static class Input {
        static Touch[] currentTouches = new Touch[0];
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Vector3 mouse;

        /// <summary>
        /// This flag and simulateMouseWithTouches are stored but never read, so turning either off
        /// changes nothing here, unlike Unity.
        /// </summary>
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static bool touchSupported => true;

        public static int touchCount => currentTouches.Length;
        public static Touch[] touches => currentTouches.ToArray();
        public static Touch GetTouch(int index) => currentTouches[index];
        public static Vector3 mousePosition => mouse;
        public static bool anyKey => held.Count > 0 || currentTouches.Length > 0;
        public static bool anyKeyDown => down.Count > 0 || currentTouches.Any(t => t.phase == TouchPhase.Began);

        public static bool GetMouseButton(int button) =>
            button == 0 && currentTouches.Any(t => t.fingerId == 0 && t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled);

        public static bool GetMouseButtonDown(int button) => button == 0 && currentTouches.Any(t => t.fingerId == 0 && t.phase == TouchPhase.Began);

        public static bool GetMouseButtonUp(int button) => button == 0 && currentTouches.Any(t => t.fingerId == 0 && t.phase == TouchPhase.Ended);

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        /// <summary>
        /// An axis the host never set reads 0 here, unlike Unity, which throws for an axis that is
        /// not set up.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
        /// <summary>
        /// This returns the same fed value as GetAxis, with none of the smoothing Unity applies to
        /// GetAxis.
        /// </summary>
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);

        //======================================================================
        // Host feed
        //======================================================================

        /// <summary>The touches of the coming frame.</summary>
        public static void SetTouches(params Touch[] frameTouches) {
            currentTouches = frameTouches.ToArray();
            if (currentTouches.Length > 0) mouse = currentTouches[0].position;
        }

        public static void SetKey(KeyCode key, bool pressed) {
            if (pressed && held.Add(key)) down.Add(key);
            if (!pressed && held.Remove(key)) up.Add(key);
        }

        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        internal static void EndFrame() {
            down.Clear();
            up.Clear();
            currentTouches = currentTouches.Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
                .Select(t => { t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; return t; }).ToArray();
        }

        internal static void Reset() {
            currentTouches = new Touch[0];
            held.Clear();
            down.Clear();
            up.Clear();
            axes.Clear();
            mouse = Vector3.zero;
        }
    }

    public enum KeyCode {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Quote = 39, Comma = 44, Minus = 45,
        Period = 46, Slash = 47, Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }
}
