using System.Collections.Generic;
using UnityEngine;

namespace Mk.Common.Gve {

    /** GveUtil's lookups in extension form (go.FindChild("Name")), and transform.AsRectTransform().
     * They live apart from GveUtil because files that import GveUtil with "using static" call its
     * plain forms by name, which C# does not allow for extension methods. */
    public static class GveUtilExtensions {
        public static GameObject FindChild(this GameObject root, string name) {
            return GveUtil.FindChild(root, name);
        }

        public static GameObject FindGameObject(this GameObject root, string name) {
            return GveUtil.FindChild(root, name);
        }

        public static T FindComponent<T>(this GameObject root, string name) {
            return GveUtil.FindComponent<T>(root, name);
        }

        public static T FindChildComponent<T>(this GameObject root, string name) {
            return GveUtil.FindComponent<T>(root, name);
        }

        /** A UI object's transform as the RectTransform it is. */
        public static RectTransform AsRectTransform(this Transform transform) {
            return (RectTransform)transform;
        }

        public static Rect CornersToRect(this IEnumerable<Vector3> corners) {
            return GveUtil.CornersToRect(corners);
        }
    }
}
