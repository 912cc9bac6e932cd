// Stands in for the Unity engine: Resources, the assets shipped with the game. A prefab is read from
// Resources/<path>.layout beside the assembly (see Layout); any other asset, and a prefab with no
// layout, is missing art: a blank object of the type asked for, named after the path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace UnityEngine {

public sealed class Resources {
    private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

    public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

    private static Object Load(string path, Type type) {
        string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".layout");
        bool prefab = File.Exists(file) && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type));
        string key = (prefab ? "" : type.FullName) + ":" + path;
        if (!loaded.TryGetValue(key, out Object asset)) {
            if (prefab) {
                asset = Layout.Build(file, true)[0];
            } else {
                bool was = PlayerLoop.buildingAsset;
                PlayerLoop.buildingAsset = true;
                try {
                    asset = Placeholder(type);
                } finally {
                    PlayerLoop.buildingAsset = was;
                }
                asset.name = Path.GetFileName(path);
            }
            loaded[key] = asset;
        }
        return asset is GameObject go && type != typeof(GameObject) ? go.GetComponent(type) : asset;
    }

    /** A blank object of type: a GameObject (with the component, if a component type is asked for), else the type made with its own parameterless constructor, or none run. */
    private static Object Placeholder(Type type) {
        if (type == typeof(GameObject)) return new GameObject();
        if (typeof(Component).IsAssignableFrom(type)) return new GameObject().AddComponent(type).gameObject;
        return type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? (Object)Activator.CreateInstance(type, true) : (Object)RuntimeHelpers.GetUninitializedObject(type);
    }

    /** The loaded assets of type. */
    public static Object[] FindObjectsOfTypeAll(Type type) {
        var found = new List<Object>();
        foreach (Object o in loaded.Values) if (type.IsInstanceOfType(o) && o) found.Add(o);
        return found.ToArray();
    }

    /** Nothing is held that could be freed: done at once. */
    public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

    internal static void Reset() { loaded.Clear(); }
}

/** A background operation of the engine; here always done. */
public class AsyncOperation : YieldInstruction { }
}
