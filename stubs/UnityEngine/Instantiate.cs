// Stands in for the Unity engine: the deep copy behind Object.Instantiate. A GameObject is copied with
// its children and components; a component's fields are copied as the engine serializes them (a
// script's public fields, every field of an engine component), arrays and lists element by element,
// references into the copied hierarchy pointing to the copies; a script's fields typed object or an
// interface are not copied. Other objects are copied field by field.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

internal static class Instantiator {
    private static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

    /** The copy of original under parent (local values kept); holdWake leaves its scripts asleep for Wake. */
    internal static Object Clone(Object original, Transform parent, bool holdWake) {
        if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
        if (!(original is GameObject) && !(original is Component)) {
            var copy = (Object)memberwiseClone.Invoke(original, null);
            copy.name = original.name + "(Clone)";
            return copy;
        }
        GameObject source = original as GameObject ?? ((Component)original).gameObject;
        var map = new Dictionary<object, Object>(ReferenceEqualityComparer.Instance);
        var pairs = new List<KeyValuePair<Component, Component>>();
        GameObject root = CopyTree(source, null, map, pairs);
        root.name = source.name + "(Clone)";
        foreach (KeyValuePair<Component, Component> p in pairs) CopyFields(p.Key, p.Value, map, 0);
        if (parent != null) root.transform.SetParent(parent, false);
        root.activeFlag = source.activeFlag;
        if (!holdWake) Wake(root);
        return map[original];
    }

    /** Sends Awake and OnEnable to the scripts of a fresh copy, if it is active. */
    internal static void Wake(GameObject root) {
        if (root.activeInHierarchy) PlayerLoop.ActiveChanged(root, true);
    }

    private static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, Object> map, List<KeyValuePair<Component, Component>> pairs) {
        var go = new GameObject(src.name);
        go.activeFlag = parent != null && src.activeFlag;
        go.tag = src.tag;
        go.layer = src.layer;
        map[src] = go;
        go.transform.SetParent(parent, false);
        foreach (Component c in src.components) {
            Component copy = c is Transform ? (c is RectTransform ? go.AddComponent(typeof(RectTransform)) : go.transform) : go.AddComponent(c.GetType(), false);
            map[c] = copy;
            pairs.Add(new KeyValuePair<Component, Component>(c, copy));
        }
        go.transform.localPosition = src.transform.localPosition;
        go.transform.localRotation = src.transform.localRotation;
        go.transform.localScale = src.transform.localScale;
        foreach (Transform child in src.transform.children) CopyTree(child.gameObject, go.transform, map, pairs);
        return go;
    }

    private static void CopyFields(object src, object dst, Dictionary<object, Object> map, int depth) {
        for (Type t = src.GetType(); t != typeof(Object) && t != typeof(object); t = t.BaseType) {
            if (t == typeof(Component) || t == typeof(Transform) || t == typeof(MonoBehaviour)) continue;
            bool engine = t.Assembly == typeof(Object).Assembly;
            foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                if (!engine && (!f.IsPublic || f.FieldType == typeof(object) || f.FieldType.IsInterface)) continue;
                object v;
                if (CopyValue(f.GetValue(src), map, depth, out v)) f.SetValue(dst, v);
            }
        }
    }

    /** The value a copy gets; false where the engine would not copy it (the copy keeps its own). */
    private static bool CopyValue(object v, Dictionary<object, Object> map, int depth, out object result) {
        result = v;
        if (v == null || v is string || v.GetType().IsValueType) return true;
        if (v is Object o) {
            if (map.TryGetValue(o, out Object copy)) result = copy;
            return true;
        }
        Type t = v.GetType();
        if (depth > 10 || v is Delegate) return false;
        if (t.IsArray && t.GetArrayRank() == 1) {
            var a = (Array)v;
            Array na = Array.CreateInstance(t.GetElementType(), a.Length);
            for (int i = 0; i < a.Length; i++) {
                if (!CopyValue(a.GetValue(i), map, depth + 1, out object e)) return false;
                na.SetValue(e, i);
            }
            result = na;
            return true;
        }
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
            var nl = (IList)Activator.CreateInstance(t);
            foreach (object item in (IList)v) {
                if (!CopyValue(item, map, depth + 1, out object e)) return false;
                nl.Add(e);
            }
            result = nl;
            return true;
        }
        if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) {
            result = Activator.CreateInstance(t, true);
            CopyFields(v, result, map, depth + 1);
            return true;
        }
        return false;
    }
}
}
