using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mk.Common.Gve {

    /** Helpers over the engine: finding objects and components by name in a view's hierarchy, layers,
     * clearing children, screen rects, and handing mail, SMS and tweets to the platform. The extension
     * forms (go.FindChild(…), corners.CornersToRect()) are in GveUtilExtensions. */
    public static class GveUtil {
        /** The "no position" value: every coordinate NaN (MkUtil.isNaN tells it). */
        public static readonly Vector3 Vector3NaN = new Vector3(float.NaN, float.NaN, float.NaN);

        /** The object called name in root's hierarchy, inactive ones included: root itself, else the
         * nearest one below it (children before grandchildren, in child order). A name "a/b" is b looked
         * up below a. Throws ArgumentException when there is none; callers catch it for optional parts. */
        public static GameObject FindChild(GameObject root, string name) {
            Transform found = root.transform;
            foreach (string part in name.Split('/')) {
                found = FindNearest(found, part);
                if (found == null) {
                    throw new ArgumentException("GveUtil did not find " + name + " in " + root.name);
                }
            }
            return found.gameObject;
        }

        private static Transform FindNearest(Transform root, string name) {
            Queue<Transform> next = new Queue<Transform>();
            next.Enqueue(root);
            while (next.Count > 0) {
                Transform t = next.Dequeue();
                if (t.name == name) {
                    return t;
                }
                foreach (Transform child in t) {
                    next.Enqueue(child);
                }
            }
            return null;
        }

        public static GameObject FindGameObject(GameObject root, string name) {
            return FindChild(root, name);
        }

        /** The T on the object FindChild finds; null when that object has no T. */
        public static T FindComponent<T>(GameObject root, string name) {
            return FindChild(root, name).GetComponent<T>();
        }

        public static T FindComponent<T>(Component root, string name) {
            return FindComponent<T>(root.gameObject, name);
        }

        public static T FindChildComponent<T>(GameObject root, string name) {
            return FindComponent<T>(root, name);
        }

        /** The active Ts on root and below it, in hierarchy order. */
        public static List<T> GetComponentsInChildren<T>(GameObject root) {
            return new List<T>(root.GetComponentsInChildren<T>());
        }

        /** A copy of the object beside it, under the same parent. */
        public static GameObject CloneGraphic(GameObject graphic) {
            return UnityEngine.Object.Instantiate(graphic, graphic.transform.parent);
        }

        public static void SetLayerRecursive(Transform transform, int layer) {
            transform.gameObject.layer = layer;
            foreach (Transform child in transform) {
                SetLayerRecursive(child, layer);
            }
        }

        /** Destroys every child (at the end of the frame, as Destroy does). */
        public static void DestroyChildren(Transform transform) {
            foreach (Transform child in transform) {
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }

        /** The rect spanned by the corners' x and y (as from RectTransform.GetWorldCorners). */
        public static Rect CornersToRect(IEnumerable<Vector3> corners) {
            float xMin = corners.Min(c => c.x), yMin = corners.Min(c => c.y);
            return new Rect(xMin, yMin, corners.Max(c => c.x) - xMin, corners.Max(c => c.y) - yMin);
        }

        /** Opens a new mail; a null address leaves the recipient to the user, a null part is left out. */
        public static void LaunchMailTo(string to, string subject, string body) {
            Application.OpenURL("mailto:" + to + Query("subject", subject, "body", body));
        }

        /** Opens a new text message; a null number leaves the recipient to the user. */
        public static void LaunchSMS(string number, string body) {
            Application.OpenURL("sms:" + number + Query("body", body));
        }

        public static void LaunchTwitter(string text, string url) {
            Application.OpenURL("https://twitter.com/intent/tweet" + Query("text", text, "url", url));
        }

        /** "?name=value&…" of the pairs whose value is not null, values escaped; "" when none. */
        private static string Query(params string[] namesAndValues) {
            List<string> parts = new List<string>();
            for (int i = 0; i < namesAndValues.Length; i += 2) {
                if (namesAndValues[i + 1] != null) {
                    parts.Add(namesAndValues[i] + "=" + Uri.EscapeDataString(namesAndValues[i + 1]));
                }
            }
            return parts.Count > 0 ? "?" + string.Join("&", parts) : "";
        }
    }
}
