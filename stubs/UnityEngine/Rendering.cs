// Stands in for the Unity engine's rendering objects (renderers, materials, textures, sprites,
// meshes, lights, canvases): inert holders of what the code sets; nothing is drawn. Every asset
// type can be made blank with new T(), which is how missing art is loaded.
using System;

namespace UnityEngine {
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Renderer : Component {
        public bool enabled { get; set; } = true;
        public Material[] materials { get; set; } = new Material[0];
    }

    public class SkinnedMeshRenderer : Renderer { }

    public class Material : Object { }

    public class Texture : Object {
        public int width { get; set; }
        public int height { get; set; }
        public FilterMode filterMode { get; set; }
    }

    public sealed class Texture2D : Texture {
        public Texture2D() { }
        public Texture2D(int width, int height) {
            this.width = width;
            this.height = height;
        }
        public void Compress(bool highQuality) { }
    }

    public static class ImageConversion {
        /** Takes the size of a PNG or JPEG image; false (and the texture unchanged) for other data. */
        public static bool LoadImage(this Texture2D tex, byte[] data) {
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') {
                tex.width = BigEndian(data, 16, 4);
                tex.height = BigEndian(data, 20, 4);
                return true;
            }
            // JPEG: walk the segments to the frame header (SOF0..SOF15 except DHT, JPG and DAC).
            for (int i = 2; data.Length > 9 && data[0] == 0xFF && data[1] == 0xD8 && i + 9 < data.Length; i += 2 + BigEndian(data, i + 2, 2)) {
                byte marker = data[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC) {
                    tex.height = BigEndian(data, i + 5, 2);
                    tex.width = BigEndian(data, i + 7, 2);
                    return true;
                }
            }
            return false;
        }

        private static int BigEndian(byte[] data, int at, int count) {
            int value = 0;
            for (int i = 0; i < count; i++) value = (value << 8) | data[at + i];
            return value;
        }
    }

    public sealed class Sprite : Object {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite(); }
    }

    public sealed class Mesh : Object {
        public Vector3[] vertices { get; set; }
        public int[] triangles { get; set; }
        public Vector2[] uv { get; set; }
        public void RecalculateNormals() { }
    }

    public sealed class MeshFilter : Component {
        public Mesh mesh { get; set; }
    }

    public sealed class CanvasRenderer : Component {
        public void SetMesh(Mesh mesh) { }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour { }

    public sealed class Light : Behaviour {
        public float intensity { get; set; } = 1;
        public int cullingMask { get; set; } = -1;
    }
}
