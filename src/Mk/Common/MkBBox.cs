using System;
using UnityEngine;

namespace Mk.Common {

    /** The box around all the bounds put in; empty at first. */
    public class MkBBox {
        private Vector3 min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
        private Vector3 max = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);

        public void Encapsulate(Bounds bounds) {
            Vector3 bMin = bounds.min, bMax = bounds.max;
            min = new Vector3(Math.Min(min.x, bMin.x), Math.Min(min.y, bMin.y), Math.Min(min.z, bMin.z));
            max = new Vector3(Math.Max(max.x, bMax.x), Math.Max(max.y, bMax.y), Math.Max(max.z, bMax.z));
        }

        public Vector3 Center { get { return (min + max) * 0.5f; } }

        /** The largest of the box's width, height and depth. */
        public float MaxDimension {
            get {
                Vector3 size = max - min;
                return Math.Max(size.x, Math.Max(size.y, size.z));
            }
        }
    }
}
