// Stands in for the Unity engine: RectTransform, the transform of a UI object: a rectangle set by
// anchors (fractions of the parent's rectangle), a size beyond them and a pivot. A RectTransform with
// no RectTransform above it is a canvas and spans the screen.
using System;

namespace UnityEngine {

public class RectTransform : Transform {
    public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }
    public enum Axis { Horizontal = 0, Vertical = 1 }

    private Vector2 min = new Vector2(0.5f, 0.5f), max = new Vector2(0.5f, 0.5f), pivotV = new Vector2(0.5f, 0.5f), sizeDelta = new Vector2(100, 100);

    internal RectTransform() { }

    public Rect rect {
        get {
            if (!(parent is RectTransform p)) return new Rect(-Screen.width / 2f, -Screen.height / 2f, Screen.width, Screen.height);
            Rect pr = p.rect;
            float w = sizeDelta.x + (max.x - min.x) * pr.width, h = sizeDelta.y + (max.y - min.y) * pr.height;
            return new Rect(-pivotV.x * w, -pivotV.y * h, w, h);
        }
    }

    /** Where the pivot would be with anchoredPosition zero, in the parent's space. */
    private Vector2 AnchorReference() {
        if (!(parent is RectTransform p)) return Vector2.zero;
        Rect pr = p.rect;
        return new Vector2(pr.x + pr.width * (min.x + (max.x - min.x) * pivotV.x), pr.y + pr.height * (min.y + (max.y - min.y) * pivotV.y));
    }

    public Vector2 anchoredPosition {
        get { return (Vector2)localPosition - AnchorReference(); }
        set { Vector2 r = AnchorReference(); localPosition = new Vector3(r.x + value.x, r.y + value.y, localPosition.z); }
    }

    public Vector3 anchoredPosition3D {
        set { anchoredPosition = value; localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
    }

    /** Changes the rectangle's settings keeping anchoredPosition, as the engine keeps it. */
    private void Keep(Action change) {
        Vector2 ap = anchoredPosition;
        change();
        anchoredPosition = ap;
    }

    public Vector2 anchorMin { set { Keep(() => min = value); } }
    public Vector2 anchorMax { set { Keep(() => max = value); } }
    public Vector2 pivot { set { Keep(() => pivotV = value); } }

    public Vector2 offsetMin {
        set {
            Vector2 ap = anchoredPosition, d = value - new Vector2(ap.x - sizeDelta.x * pivotV.x, ap.y - sizeDelta.y * pivotV.y);
            sizeDelta = sizeDelta - d;
            anchoredPosition = ap + new Vector2(d.x * (1 - pivotV.x), d.y * (1 - pivotV.y));
        }
    }

    public Vector2 offsetMax {
        set {
            Vector2 ap = anchoredPosition, d = value - new Vector2(ap.x + sizeDelta.x * (1 - pivotV.x), ap.y + sizeDelta.y * (1 - pivotV.y));
            sizeDelta = sizeDelta + d;
            anchoredPosition = ap + new Vector2(d.x * pivotV.x, d.y * pivotV.y);
        }
    }

    /** Anchors this to one edge of the parent, inset from it, with the given size across that edge. */
    public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size) {
        int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
        bool end = edge == Edge.Top || edge == Edge.Right;
        float a = end ? 1 : 0, pv = axis == 0 ? pivotV.x : pivotV.y;
        float pos = end ? -inset - size * (1 - pv) : inset + size * pv;
        Vector2 ap = anchoredPosition;
        if (axis == 0) { min.x = max.x = a; sizeDelta.x = size; ap.x = pos; } else { min.y = max.y = a; sizeDelta.y = size; ap.y = pos; }
        anchoredPosition = ap;
    }

    public void SetSizeWithCurrentAnchors(Axis axis, float size) {
        Rect pr = parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);
        Keep(() => {
            if (axis == Axis.Horizontal) sizeDelta.x = size - pr.width * (max.x - min.x);
            else sizeDelta.y = size - pr.height * (max.y - min.y);
        });
    }

    /** The rectangle's corners in the world: bottom left, top left, top right, bottom right. */
    public void GetWorldCorners(Vector3[] corners) {
        Rect r = rect;
        corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
        corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
        corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
        corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
    }
}
}
