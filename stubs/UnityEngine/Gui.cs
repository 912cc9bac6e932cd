// Stands in for the Unity engine's immediate-mode GUI and gizmos: styles keep what the code sets,
// and drawing draws nothing.
namespace UnityEngine {
    public enum TextAnchor { UpperLeft = 0, MiddleCenter = 4 }
    public enum FontStyle { Normal, Bold, Italic }

    public sealed class GUILayoutOption { }

    public class GUILayout {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
    }

    public sealed class GUIStyleState {
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) {
            fontSize = other.fontSize;
            alignment = other.alignment;
            normal.textColor = other.normal.textColor;
        }
        /** A named style of the skin; headless every skin style starts blank. */
        public static implicit operator GUIStyle(string str) { return new GUIStyle(); }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public sealed class Gizmos {
        public static Color color { get; set; }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
