// Stands in for the Unity engine: GameObject, a named, tagged, layered object in the scene holding components.
using System;
using System.Collections.Generic;

namespace UnityEngine {

public sealed class GameObject : Object {
    internal readonly List<Component> components = new List<Component>();
    internal bool activeFlag = true, kept;
    /** A prefab loaded from Resources: not in the scene, its scripts get no messages. */
    internal readonly bool isAsset;

    public string tag { get; set; } = "Untagged";
    public int layer { get; set; }
    public Transform transform { get; private set; }
    public GameObject gameObject { get { return this; } }

    public GameObject() : this("New Game Object") { }

    public GameObject(string name) {
        this.name = name;
        isAsset = PlayerLoop.buildingAsset;
        transform = (Transform)Attach(new Transform());
        if (!isAsset) PlayerLoop.Register(this);
    }

    public bool activeSelf { get { return activeFlag; } }
    public bool activeInHierarchy { get { return activeFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

    public void SetActive(bool value) {
        if (activeFlag == value) return;
        bool was = activeInHierarchy;
        activeFlag = value;
        if (was != activeInHierarchy) PlayerLoop.ActiveChanged(this, !was);
    }

    public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

    /** Adds the components that type requires, then type; a RectTransform takes the place of the Transform. */
    internal Component AddComponent(Type type, bool withRequired = true) {
        if (withRequired) {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true)) {
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            }
        }
        if (type == typeof(RectTransform) && !(transform is RectTransform)) {
            var rt = new RectTransform();
            components.Remove(transform);
            Attach(rt);
            components.Remove(rt);
            components.Insert(0, rt);
            transform.MoveTo(rt);
            transform = rt;
            return rt;
        }
        // Unlike Unity, this stub ignores DisallowMultipleComponent, so a second such component is
        // always added here, where Unity logs an error and returns null.
        Component c = Attach((Component)Activator.CreateInstance(type, true));
        if (!isAsset) PlayerLoop.Added(c);
        return c;
    }

    private Component Attach(Component c) {
        c.gameObject = this;
        components.Add(c);
        return c;
    }

    internal Component GetComponent(Type type) {
        foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
        return null;
    }

    public T GetComponent<T>() {
        foreach (Component c in components) if (c is T t) return t;
        return default(T);
    }

    public T[] GetComponents<T>() {
        var found = new List<T>();
        foreach (Component c in components) if (c is T t) found.Add(t);
        return found.ToArray();
    }

    /** The first T on this object or the nearest parent, among active objects. */
    public T GetComponentInParent<T>() {
        for (Transform t = transform; t != null; t = t.parent) {
            if (!t.gameObject.activeInHierarchy) continue;
            T found = t.gameObject.GetComponent<T>();
            if (found != null) return found;
        }
        return default(T);
    }

    /** The Ts on this object and all below it that are active. */
    public T[] GetComponentsInChildren<T>() {
        var found = new List<T>();
        GetComponentsInChildren(found);
        return found.ToArray();
    }

    public void GetComponentsInChildren<T>(List<T> results) {
        results.Clear();
        CollectInChildren(results);
    }

    private void CollectInChildren<T>(List<T> results) {
        if (!activeInHierarchy) return;
        foreach (Component c in components) if (c is T t) results.Add(t);
        foreach (Transform child in transform.children) child.gameObject.CollectInChildren(results);
    }

    /** The active object named name, or at a path "root/child/…" from a root. */
    public static GameObject Find(string name) {
        int slash = name.IndexOf('/', 1);
        string rootName = (slash < 0 ? name : name.Substring(0, slash)).TrimStart('/');
        foreach (GameObject go in PlayerLoop.SceneObjects()) {
            if (slash < 0) {
                if (go.name == name && go.activeInHierarchy) return go;
            } else if (go.transform.parent == null && go.name == rootName) {
                Transform t = go.transform.Find(name.Substring(slash + 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
        }
        return null;
    }

    public static GameObject FindGameObjectWithTag(string tag) {
        GameObject[] all = FindGameObjectsWithTag(tag);
        return all.Length > 0 ? all[0] : null;
    }

    /// <summary>
    /// A tag that is not defined gives an empty array here (and null from FindGameObjectWithTag),
    /// unlike Unity, which throws a UnityException for a tag missing from the tag manager.
    /// </summary>
    public static GameObject[] FindGameObjectsWithTag(string tag) {
        var found = new List<GameObject>();
        foreach (GameObject go in PlayerLoop.SceneObjects()) if (go.tag == tag && go.activeInHierarchy) found.Add(go);
        return found.ToArray();
    }
}
}
