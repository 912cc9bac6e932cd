// Stands in for the Unity engine's Camera: a perspective camera whose projection between the
// world, the viewport (0..1) and the screen (pixels, Screen 1920x1080) is real; it renders nothing.
// Also RectTransformUtility, screen points onto UI rects.
using System;

namespace UnityEngine {
    public enum TransparencySortMode { Default, Perspective, Orthographic }

    public sealed class Camera : Behaviour {
        public float fieldOfView { get; set; } = 60;
        public float nearClipPlane { get; set; } = 0.3f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        /** The part of the screen drawn into, in viewport units. */
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public TransparencySortMode transparencySortMode { get; set; }

        /** The first enabled camera on an active object tagged MainCamera. */
        public static Camera main {
            get {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera")) {
                    Camera camera = go.GetComponent<Camera>();
                    if (camera != null && camera.isActiveAndEnabled) return camera;
                }
                return null;
            }
        }

        /** rect in screen pixels. */
        public Rect pixelRect {
            get { return new Rect(rect.xMin * Screen.width, rect.yMin * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
            set { rect = new Rect(value.xMin / Screen.width, value.yMin / Screen.height, value.width / Screen.width, value.height / Screen.height); }
        }

        public float aspect { get { Rect r = pixelRect; return r.width / r.height; } }

        /** Half the view's height at distance 1. */
        private float TanHalfFov { get { return (float)Math.Tan(fieldOfView * Math.PI / 360); } }

        /** x and y in viewport units (0..1 across the view), z the distance in front of the camera. */
        public Vector3 WorldToViewportPoint(Vector3 position) {
            Vector3 d = position - transform.position, forward = transform.forward, up = transform.up;
            float z = Vector3.Dot(d, forward), h = TanHalfFov * z;
            return new Vector3(Vector3.Dot(d, Vector3.Cross(up, forward)) / (h * aspect) * 0.5f + 0.5f, Vector3.Dot(d, up) / h * 0.5f + 0.5f, z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) {
            Vector3 v = WorldToViewportPoint(position);
            Rect r = pixelRect;
            return new Vector3(r.xMin + v.x * r.width, r.yMin + v.y * r.height, v.z);
        }

        /** The ray from the near plane through the viewport point. */
        public Ray ViewportPointToRay(Vector3 pos) {
            Vector3 forward = transform.forward, up = transform.up;
            float h = TanHalfFov;
            Vector3 direction = forward + Vector3.Cross(up, forward) * ((pos.x - 0.5f) * 2 * h * aspect) + up * ((pos.y - 0.5f) * 2 * h);
            return new Ray(transform.position + direction * nearClipPlane, direction.normalized);
        }

        public Ray ScreenPointToRay(Vector3 pos) {
            Rect r = pixelRect;
            return ViewportPointToRay(new Vector3((pos.x - r.xMin) / r.width, (pos.y - r.yMin) / r.height, 0));
        }
    }

    public sealed class RectTransformUtility {
        /** Where the screen point meets rect's plane, in rect's local space; false if it misses. A null cam
         * is an overlay canvas, whose world units are screen pixels (as in Unity, looking along +z). */
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint) {
            Ray ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100), Vector3.forward);
            localPoint = Vector2.zero;
            if (!new Plane(rect.forward, rect.position).Raycast(ray, out float enter)) return false;
            localPoint = rect.InverseTransformPoint(ray.GetPoint(enter));
            return true;
        }
    }
}
