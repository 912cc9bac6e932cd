// Stands in for the Unity engine: Object, the base of everything the engine keeps. A destroyed
// object compares equal to null and is false as a bool, as in the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine {

public class Object {
    internal bool destroyed;
    private string objectName = "";

    public virtual string name { get { return objectName; } set { objectName = value; } }

    private static bool IsDead(Object o) { return (object)o == null || o.destroyed; }

    public static bool operator ==(Object x, Object y) {
        if ((object)x == null) return IsDead(y);
        if ((object)y == null) return IsDead(x);
        return ReferenceEquals(x, y);
    }
    public static bool operator !=(Object x, Object y) { return !(x == y); }
    public static implicit operator bool(Object o) { return !IsDead(o); }
    public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
    public override int GetHashCode() { return base.GetHashCode(); }
    public override string ToString() { return name + " (" + GetType().FullName + ")"; }

    /** Destroys obj at the end of the frame. */
    public static void Destroy(Object obj) { Destroy(obj, 0); }
    /** Destroys obj at the end of the first frame t seconds from now. */
    public static void Destroy(Object obj, float t) { if ((object)obj != null) PlayerLoop.DestroyLater(obj, Time.time + t); }
    public static void DestroyImmediate(Object obj) { if (!IsDead(obj)) PlayerLoop.DestroyNow(obj); }

    /** Keeps target's root object through scene loads. */
    public static void DontDestroyOnLoad(Object target) {
        GameObject go = target as GameObject ?? (target as Component)?.gameObject;
        if (go != null) go.transform.root.gameObject.kept = true;
    }

    public static T FindObjectOfType<T>() where T : Object {
        T[] all = FindObjectsOfType<T>();
        return all.Length > 0 ? all[0] : null;
    }

    /** The live objects of type T on active GameObjects of the scene. */
    public static T[] FindObjectsOfType<T>() where T : Object {
        var found = new List<T>();
        foreach (GameObject go in PlayerLoop.SceneObjects()) {
            if (!go.activeInHierarchy) continue;
            if (go is T t) found.Add(t);
            foreach (Component c in go.components) if (c is T tc) found.Add(tc);
        }
        return found.ToArray();
    }

    public static T Instantiate<T>(T original) where T : Object { return (T)Instantiator.Clone(original, null, false); }

    /** A copy placed under parent, keeping its local position, rotation and scale. */
    public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiator.Clone(original, parent, false); }

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
        T copy = (T)Instantiator.Clone(original, null, true);
        Transform t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
        t.position = position;
        t.rotation = rotation;
        Instantiator.Wake(t.gameObject);
        return copy;
    }
}
}
