// Stand-in for UnityEngine.Input (+KeyCode, Touch, TouchPhase) and UnityEngine.Cursor: no input device is connected,
// so buttons read false and axes 0; the mouse position is a stored value, and tests can hold keys down with SetKey
// (the mouse buttons as Mouse0, Mouse1).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Tab = 9, A = 97, D = 100, E = 101, Q = 113, S = 115, W = 119, Z = 122, F2 = 283, F3 = 284, Mouse0 = 323, Mouse1 = 324
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public Vector2 deltaPosition { get; set; }
        public int fingerId { get; set; }
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();

        // Stand-in only: holds a key down (true) or releases it (false) for GetKey.
        public static void SetKey(KeyCode key, bool held) { if (held) heldKeys.Add(key); else heldKeys.Remove(key); }

        public static Vector3 mousePosition { get; set; }
        public static bool mousePresent => false;
        public static bool anyKey => heldKeys.Count > 0;
        public static bool anyKeyDown => false;
        public static Touch[] touches => new Touch[0];

        public static float GetAxis(string axisName) => 0f;
        public static float GetAxisRaw(string axisName) => 0f;
        public static bool GetKey(KeyCode key) => heldKeys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKeyDown(string name) => false;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetMouseButton(int button) => heldKeys.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
    }

    public enum CursorLockMode { None = 0, Locked = 1 }

    public enum CursorMode { Auto = 0 }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
}
