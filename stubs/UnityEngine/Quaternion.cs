// Stands in for the Unity engine: Quaternion, rotations (real math, angles in degrees).
using System;

namespace UnityEngine {

public struct Quaternion {
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

    public static Quaternion AngleAxis(float angle, Vector3 axis) {
        axis = axis.normalized;
        float h = angle * Mathf.Deg2Rad / 2, s = Mathf.Sin(h);
        return new Quaternion(axis.x * s, axis.y * s, axis.z * s, Mathf.Cos(h));
    }

    /** Rotation by z, then x, then y degrees, as the engine applies Euler angles. */
    public static Quaternion Euler(float x, float y, float z) {
        return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
    }

    public static Quaternion Inverse(Quaternion q) {
        float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
        return n > 0 ? new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n) : identity;
    }

    /** Rotation that turns forward (z) to look along forward, with its up toward upwards. */
    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) {
        Vector3 f = forward.normalized;
        // A zero forward gives identity silently in this stub, unlike Unity, which also logs that
        // the viewing vector is zero.
        if (f.sqrMagnitude == 0) return identity;
        Vector3 r = Vector3.Cross(upwards, f).normalized;
        if (r.sqrMagnitude == 0) r = Vector3.Cross(Mathf.Abs(f.y) < 0.9f ? Vector3.up : Vector3.right, f).normalized;
        Vector3 u = Vector3.Cross(f, r);
        // rotation matrix columns r, u, f to quaternion
        float m00 = r.x, m01 = u.x, m02 = f.x, m10 = r.y, m11 = u.y, m12 = f.y, m20 = r.z, m21 = u.z, m22 = f.z;
        float t = m00 + m11 + m22;
        Quaternion q;
        if (t > 0) {
            float s = Mathf.Sqrt(t + 1) * 2;
            q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, s / 4);
        } else if (m00 > m11 && m00 > m22) {
            float s = Mathf.Sqrt(1 + m00 - m11 - m22) * 2;
            q = new Quaternion(s / 4, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
        } else if (m11 > m22) {
            float s = Mathf.Sqrt(1 + m11 - m00 - m22) * 2;
            q = new Quaternion((m01 + m10) / s, s / 4, (m12 + m21) / s, (m02 - m20) / s);
        } else {
            float s = Mathf.Sqrt(1 + m22 - m00 - m11) * 2;
            q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, s / 4, (m10 - m01) / s);
        }
        return q;
    }

    public void SetLookRotation(Vector3 view, Vector3 up) { this = LookRotation(view, up); }

    public static Quaternion Slerp(Quaternion a, Quaternion b, float t) {
        t = Mathf.Clamp01(t);
        float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        if (dot < 0) { dot = -dot; b = new Quaternion(-b.x, -b.y, -b.z, -b.w); }
        float ka = 1 - t, kb = t;
        if (dot < 0.9995f) {
            float th = (float)Math.Acos(dot), s = Mathf.Sin(th);
            ka = Mathf.Sin((1 - t) * th) / s; kb = Mathf.Sin(t * th) / s;
        }
        Quaternion q = new Quaternion(a.x * ka + b.x * kb, a.y * ka + b.y * kb, a.z * ka + b.z * kb, a.w * ka + b.w * kb);
        float n = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
        return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
    }

    public static Quaternion operator *(Quaternion a, Quaternion b) {
        return new Quaternion(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                              a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                              a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                              a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    }

    public static Vector3 operator *(Quaternion q, Vector3 v) {
        Vector3 u = new Vector3(q.x, q.y, q.z);
        Vector3 t = 2 * Vector3.Cross(u, v);
        return v + q.w * t + Vector3.Cross(u, t);
    }

    public override string ToString() { return "(" + x.ToString("F3") + ", " + y.ToString("F3") + ", " + z.ToString("F3") + ", " + w.ToString("F3") + ")"; }
}
}
