// Stands in for the Unity engine: Rect, Bounds, Ray and Plane (real geometry).
namespace UnityEngine {

public struct Rect {
    public float x, y, width, height;

    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

    public float xMin { get { return x; } }
    public float yMin { get { return y; } }
    public float xMax { get { return x + width; } }
    public float yMax { get { return y + height; } }
    public Vector2 center { get { return new Vector2(x + width / 2, y + height / 2); } }

    /// <summary>
    /// Numbers print in their default format in this stub, unlike Unity, which gives each with two
    /// decimals.
    /// </summary>
    public override string ToString() { return "(x:" + x + ", y:" + y + ", width:" + width + ", height:" + height + ")"; }
}

public struct Bounds {
    public Vector3 center, extents;

    public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size / 2; }

    public Vector3 size { get { return extents * 2; } }
    public Vector3 min { get { return center - extents; } }
    public Vector3 max { get { return center + extents; } }
}

public struct Ray {
    public Vector3 origin, direction;

    public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }

    public Vector3 GetPoint(float distance) { return origin + direction * distance; }
}

public struct Plane {
    public Vector3 normal;
    public float distance;

    public Plane(Vector3 inNormal, float d) { normal = inNormal.normalized; distance = d; }
    public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }

    /** True when the ray meets the plane in front of its origin; enter is the distance along it (0 if parallel). */
    public bool Raycast(Ray ray, out float enter) {
        float vd = Vector3.Dot(ray.direction, normal);
        float dist = -Vector3.Dot(ray.origin, normal) - distance;
        if (Mathf.Abs(vd) < 1e-6f) { enter = 0; return false; }
        enter = dist / vd;
        return enter > 0;
    }
}
}
