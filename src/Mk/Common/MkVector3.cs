/*
 * Stores an immutable 3D float position with addition and conversion to and from the engine's
 * Vector3.
 */
using UnityEngine;

namespace Mk.Common {

    /** A world position without the engine. */
    public struct MkVector3 {
        public readonly float x, y, z;

        public MkVector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public MkVector3(Vector3 v) : this(v.x, v.y, v.z) { }

        /// <summary>
        /// Builds a new engine vector on each read.
        /// </summary>
        public Vector3 toVector3 { get { return new Vector3(x, y, z); } }

        public static MkVector3 operator +(MkVector3 a, MkVector3 b) { return new MkVector3(a.x + b.x, a.y + b.y, a.z + b.z); }

        public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
    }
}
