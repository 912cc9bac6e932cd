// Stands in for the Unity engine's physics queries: colliders are boxes in the world (a capsule by
// its enclosing box), and rays are cast against those boxes, filtered by layer mask.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public abstract class Collider : Component {
        public bool enabled { get; set; } = true;
        /** The box around the collider in world space. */
        public abstract Bounds bounds { get; }

        /** Where the ray enters the world box within maxDistance; a ray starting inside hits nothing, as in Unity. */
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
            hitInfo = default(RaycastHit);
            Bounds b = bounds;
            float enter = float.NegativeInfinity, exit = maxDistance;
            if (!Slab(ray.origin.x, ray.direction.x, b.min.x, b.max.x, ref enter, ref exit)
                || !Slab(ray.origin.y, ray.direction.y, b.min.y, b.max.y, ref enter, ref exit)
                || !Slab(ray.origin.z, ray.direction.z, b.min.z, b.max.z, ref enter, ref exit)
                || enter < 0) {
                return false;
            }
            hitInfo = new RaycastHit(this, ray.GetPoint(enter), enter);
            return true;
        }

        private static bool Slab(float origin, float direction, float min, float max, ref float enter, ref float exit) {
            if (direction == 0) return origin >= min && origin <= max;
            float t1 = (min - origin) / direction, t2 = (max - origin) / direction;
            enter = Math.Max(enter, Math.Min(t1, t2));
            exit = Math.Min(exit, Math.Max(t1, t2));
            return enter <= exit;
        }

        /** The world box around the local box at center with size, through this transform. */
        protected Bounds WorldBox(Vector3 center, Vector3 size) {
            Vector3 min = Vector3.one * float.MaxValue, max = Vector3.one * float.MinValue;
            for (int i = 0; i < 8; i++) {
                Vector3 corner = transform.TransformPoint(center + new Vector3(
                    ((i & 1) - 0.5f) * size.x, (((i >> 1) & 1) - 0.5f) * size.y, (((i >> 2) & 1) - 0.5f) * size.z));
                min = Vector3.Min(min, corner);
                max = Vector3.Max(max, corner);
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public sealed class BoxCollider : Collider {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds { get { return WorldBox(center, size); } }
    }

    public sealed class CapsuleCollider : Collider {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2;
        /** The axis the capsule lies along: 0 x, 1 y, 2 z. */
        public int direction { get; set; } = 1;

        public override Bounds bounds {
            get {
                float length = Math.Max(height, 2 * radius), width = 2 * radius;
                return WorldBox(center, new Vector3(direction == 0 ? length : width, direction == 1 ? length : width, direction == 2 ? length : width));
            }
        }
    }

    public struct RaycastHit {
        internal RaycastHit(Collider collider, Vector3 point, float distance) {
            this.collider = collider;
            this.point = point;
            this.distance = distance;
        }
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public class Physics {
        /** The nearest hit among the enabled colliders on active objects whose layer is in layerMask. */
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        /** Every hit, in no particular order (as in Unity). */
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider collider in Object.FindObjectsOfType<Collider>()) {
                if (collider.enabled && collider.gameObject.activeInHierarchy && (layerMask & (1 << collider.gameObject.layer)) != 0
                    && collider.Raycast(ray, out RaycastHit hit, maxDistance)) {
                    hits.Add(hit);
                }
            }
            return hits.ToArray();
        }
    }

    public struct LayerMask {
        /** The layers the project defines, by the names the code asks for (Unity's built-in UI is 5). */
        private static readonly Dictionary<string, int> Layers = new Dictionary<string, int> {
            { "UI", 5 }, { "Terrain", 8 }, { "BattleZoneObstructions", 9 }, { "Drops", 10 },
            { "UnitsEnemy", 11 }, { "UnitsTeammate", 12 }, { "PanelCharacter", 13 }, { "SkillTree", 14 },
        };
        private int mask;

        public static implicit operator int(LayerMask mask) { return mask.mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { mask = intVal }; }

        /** The layer's index, or -1 for a name that is not defined. */
        public static int NameToLayer(string layerName) {
            return Layers.TryGetValue(layerName, out int layer) ? layer : -1;
        }
    }
}
