/*
 * Provides an immutable 2D float vector for grid math with length, normalization, componentwise
 * min and max and arithmetic operators, plus a NaN value meaning no position. It can be built from
 * the engine's Vector2 but does all its arithmetic itself.
 */
using System;
using UnityEngine;

namespace Mk.Common {

    /** A point or direction on the game grid (x across, y along the world's z), without the engine. */
    public struct MkVector2 {
        public static readonly MkVector2 zero = new MkVector2(0, 0);
        /** No position. */
        public static readonly MkVector2 NaN = new MkVector2(float.NaN, float.NaN);

        public readonly float x, y;

        public MkVector2(float x, float y) {
            this.x = x;
            this.y = y;
        }

        public MkVector2(Vector2 v) : this(v.x, v.y) { }

        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }

        /** This direction with length 1; zero stays zero. */
        public MkVector2 normalized {
            get {
                float m = magnitude;
                // A zero vector returns zero instead of dividing by 0; for example (3, 4) has
                // magnitude 5 and gives (0.6, 0.8).
                return m > 0 ? new MkVector2(x / m, y / m) : zero;
            }
        }

        /// <summary>
        /// True if either coordinate is NaN; since NaN never equals itself, use this rather than
        /// comparing against NaN.
        /// </summary>
        public bool isNaN() { return float.IsNaN(x) || float.IsNaN(y); }

        /// <summary>
        /// Componentwise, so Min((1, 5), (3, 2)) is (1, 2) and Max gives (3, 5).
        /// </summary>
        public static MkVector2 Min(MkVector2 a, MkVector2 b) { return new MkVector2(Math.Min(a.x, b.x), Math.Min(a.y, b.y)); }
        public static MkVector2 Max(MkVector2 a, MkVector2 b) { return new MkVector2(Math.Max(a.x, b.x), Math.Max(a.y, b.y)); }

        public static MkVector2 operator +(MkVector2 a, MkVector2 b) { return new MkVector2(a.x + b.x, a.y + b.y); }
        public static MkVector2 operator -(MkVector2 a, MkVector2 b) { return new MkVector2(a.x - b.x, a.y - b.y); }
        public static MkVector2 operator *(MkVector2 a, float d) { return new MkVector2(a.x * d, a.y * d); }
        public static MkVector2 operator *(float d, MkVector2 a) { return a * d; }

        public override string ToString() { return "(" + x + ", " + y + ")"; }
    }
}
