// Stands in for the Unity engine's Input: the mouse, touches, axes and keys as the Player and the
// tests set them. What they press or release is seen during the next frame only, as an edge
// (GetMouseButtonDown/Up, GetKeyDown) or as that frame's axis value; mousePosition and
// touchCount stay as set.
using System.Collections.Generic;

namespace UnityEngine {
    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input {
        private static readonly Dictionary<string, int> edges = new Dictionary<string, int>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        static Input() { PlayerLoop.Resetting += edges.Clear; }

        /** In screen pixels, (0, 0) at the bottom left. */
        public static Vector3 mousePosition { get; set; }
        public static int touchCount { get; set; }

        /** The button goes down (or up) during the next frame. */
        public static void SetMouseButton(int button, bool down) { edges[(down ? "down" : "up") + button] = Time.frameCount + 1; }
        /** The key goes down during the next frame. */
        public static void PressKey(KeyCode key) { edges[key.ToString()] = Time.frameCount + 1; }
        /** The axis (e.g. "Mouse ScrollWheel") has this value during the next frame, 0 after. */
        public static void SetAxis(string axisName, float value) {
            axes[axisName] = value;
            edges[axisName] = Time.frameCount + 1;
        }

        public static bool GetMouseButtonDown(int button) { return IsThisFrame("down" + button); }
        public static bool GetMouseButtonUp(int button) { return IsThisFrame("up" + button); }
        public static bool GetKeyDown(KeyCode key) { return IsThisFrame(key.ToString()); }
        public static float GetAxis(string axisName) { return IsThisFrame(axisName) ? axes[axisName] : 0; }

        private static bool IsThisFrame(string edge) {
            return edges.TryGetValue(edge, out int frame) && frame == Time.frameCount;
        }
    }
}
