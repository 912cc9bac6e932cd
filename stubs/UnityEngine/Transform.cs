// Stands in for the Unity engine: Transform, an object's place in the hierarchy with its position,
// rotation and scale, local to its parent and in the world (real math).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {

public class Transform : Component, IEnumerable {
    internal readonly List<Transform> children = new List<Transform>();
    private Transform parentT;

    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;

    internal Transform() { }

    public Transform parent { get { return parentT; } set { SetParent(value); } }
    public Transform root { get { return parentT == null ? this : parentT.root; } }
    public int childCount { get { return children.Count; } }
    public Transform GetChild(int index) { return children[index]; }
    public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

    public Vector3 position {
        get { return parentT == null ? localPosition : parentT.TransformPoint(localPosition); }
        set { localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
    }

    public Quaternion rotation {
        get { return parentT == null ? localRotation : parentT.rotation * localRotation; }
        set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
    }

    /// <summary>
    /// Scales are multiplied axis by axis, ignoring rotation, in this stub, unlike Unity, which
    /// derives lossyScale from the world matrix, so results differ under a rotated parent with
    /// uneven scale.
    /// </summary>
    public Vector3 lossyScale { get { return parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale); } }

    public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value, Vector3.up); } }
    public Vector3 up { get { return rotation * Vector3.up; } }
    public Vector3 right { get { return rotation * Vector3.right; } }

    public Vector3 TransformPoint(Vector3 p) {
        Vector3 q = localPosition + localRotation * Vector3.Scale(localScale, p);
        return parentT == null ? q : parentT.TransformPoint(q);
    }

    public Vector3 InverseTransformPoint(Vector3 p) {
        if (parentT != null) p = parentT.InverseTransformPoint(p);
        Vector3 q = Quaternion.Inverse(localRotation) * (p - localPosition);
        return new Vector3(Div(q.x, localScale.x), Div(q.y, localScale.y), Div(q.z, localScale.z));
    }

    private static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

    public void Translate(float x, float y, float z) { position += rotation * new Vector3(x, y, z); }
    public void Rotate(Vector3 axis, float angle) { localRotation = localRotation * Quaternion.AngleAxis(angle, axis); }
    public void LookAt(Vector3 worldPosition) { rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up); }
    public void LookAt(Transform target) { LookAt(target.position); }

    public void SetParent(Transform p) { SetParent(p, true); }

    /** Moves this under p (null: to the root); worldPositionStays keeps its place in the world. */
    public void SetParent(Transform p, bool worldPositionStays) {
        if (p == parentT) return;
        Vector3 pos = position, scale = lossyScale;
        Quaternion rot = rotation;
        bool wasActive = gameObject.activeInHierarchy;
        parentT?.children.Remove(this);
        parentT = p;
        p?.children.Add(this);
        if (worldPositionStays) {
            position = pos;
            rotation = rot;
            Vector3 ps = p == null ? Vector3.one : p.lossyScale;
            localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
        }
        if (wasActive != gameObject.activeInHierarchy) PlayerLoop.ActiveChanged(gameObject, !wasActive);
    }

    public bool IsChildOf(Transform p) {
        for (Transform t = this; t != null; t = t.parentT) if (t == p) return true;
        return false;
    }

    /// <summary>
    /// A root object reads index 0 and ignores SetSiblingIndex in this stub, unlike Unity, which
    /// orders root objects within their scene.
    /// </summary>
    public int GetSiblingIndex() { return parentT == null ? 0 : parentT.children.IndexOf(this); }
    public void SetSiblingIndex(int index) {
        if (parentT == null) return;
        parentT.children.Remove(this);
        parentT.children.Insert(Mathf.Clamp(index, 0, parentT.children.Count), this);
    }
    public void SetAsFirstSibling() { SetSiblingIndex(0); }
    public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

    /** The descendant at path "a/b/c" below this, each step a child's name; null if there is none. */
    public Transform Find(string path) {
        Transform t = this;
        foreach (string part in path.Split('/')) {
            Transform next = null;
            foreach (Transform c in t.children) if (c.name == part) { next = c; break; }
            if (next == null) return null;
            t = next;
        }
        return t;
    }

    public Transform FindChild(string path) { return Find(path); }

    /** Hands place, hierarchy and values over to t, which takes this one's place (a RectTransform). */
    internal void MoveTo(Transform t) {
        t.localPosition = localPosition;
        t.localRotation = localRotation;
        t.localScale = localScale;
        t.parentT = parentT;
        if (parentT != null) parentT.children[parentT.children.IndexOf(this)] = t;
        t.children.AddRange(children);
        foreach (Transform c in children) c.parentT = t;
        children.Clear();
        parentT = null;
    }
}
}
