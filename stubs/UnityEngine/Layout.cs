// Stands in for the Unity engine's scene and prefab files: reads the plain layout files that hold
// the scenes (Scenes/<name>.layout) and the prefabs (Resources/<path>.layout), beside the assembly.
//
// Format: one object a line, indented two spaces a level under the object above it; blank lines and
// lines starting with '#' are skipped.
//   Name [Component, Component] key=value key=value …
// Name      the object's name (it may hold spaces; it ends at '[' or at the first key).
// [ … ]     components, by type name (Outer.Inner for a nested type), from any loaded assembly, the
//           project's own scripts included; RectTransform makes the object a UI object.
// Keys      tag=Name  layer=N (or its name)  inactive  position=x,y,z  rotation=x,y,z (Euler degrees)  scale=x,y,z
//           (all local to the parent). Any other key sets the field or property of that name on the
//           first component that has one (Component.key=value names the component, e.g.
//           BoxCollider.size=4,1,4): numbers, true/false, enum names, x,y[,z] vectors, r,g,b[,a]
//           colours, text ("in quotes" when it holds spaces; \n is a new line), or @a/b/c: the object at
//           that path in the same file (first step a top-level object), or its component of the
//           member's type.
// Values are set before the scripts wake; then the top-level objects are activated.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine {

internal static class Layout {
    private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

    /** The top-level objects of file, built as prefab assets (asset) or into the scene, awake. */
    internal static List<GameObject> Build(string file, bool asset) {
        var roots = new List<GameObject>();
        var stack = new List<GameObject>();
        var references = new List<Action>();
        var inactive = new HashSet<GameObject>();
        bool was = PlayerLoop.buildingAsset;
        PlayerLoop.buildingAsset = asset;
        try {
            int number = 0;
            foreach (string line in File.ReadLines(file)) {
                number++;
                string text = line.TrimStart(' ');
                if (text.Length == 0 || text[0] == '#') continue;
                int level = (line.Length - text.Length) / 2;
                if (level > stack.Count) throw new InvalidDataException(file + ":" + number + ": indented too far");
                stack.RemoveRange(level, stack.Count - level);
                try {
                    GameObject go = BuildObject(text, level == 0 ? null : stack[level - 1], roots, references, inactive);
                    if (level == 0) roots.Add(go);
                    stack.Add(go);
                } catch (Exception e) when (!(e is InvalidDataException)) {
                    throw new InvalidDataException(file + ":" + number + ": " + e.Message, e);
                }
            }
            foreach (Action resolve in references) resolve();
        } finally {
            PlayerLoop.buildingAsset = was;
        }
        foreach (GameObject root in roots) {
            root.activeFlag = !inactive.Contains(root);
            if (!asset) Instantiator.Wake(root);
        }
        return roots;
    }

    private static GameObject BuildObject(string text, GameObject parent, List<GameObject> roots, List<Action> references, HashSet<GameObject> inactive) {
        Match m = Regex.Match(text, @"^(?<name>[^\[]*?)\s*(\[(?<components>[^\]]*)\])?(?<rest>(\s+(\S+=|inactive\b).*)?)$");
        if (!m.Success) throw new ArgumentException("not an object line");
        string name = m.Groups["name"].Value;
        string[] components = m.Groups["components"].Value.Split(',').Select(c => c.Trim()).Where(c => c.Length > 0).ToArray();
        var go = new GameObject(name);
        go.activeFlag = false;
        go.transform.SetParent(parent?.transform, false);
        foreach (string c in components) {
            Type type = FindType(c);
            if (type != typeof(Transform)) go.AddComponent(type);
        }
        bool active = true;
        foreach (string token in Tokens(m.Groups["rest"].Value)) {
            int eq = token.IndexOf('=');
            string key = eq < 0 ? token : token.Substring(0, eq), value = eq < 0 ? "" : token.Substring(eq + 1);
            switch (key) {
                case "inactive": active = false; break;
                case "tag": go.tag = value; break;
                case "layer": go.layer = int.TryParse(value, out int n) ? n : LayerMask.NameToLayer(value); break;
                case "position": go.transform.localPosition = (Vector3)Parse(value, typeof(Vector3)); break;
                case "rotation":
                    Vector3 e = (Vector3)Parse(value, typeof(Vector3));
                    go.transform.localRotation = Quaternion.Euler(e.x, e.y, e.z);
                    break;
                case "scale": go.transform.localScale = (Vector3)Parse(value, typeof(Vector3)); break;
                default: SetMember(go, key, value, roots, references); break;
            }
        }
        if (parent != null) go.activeFlag = active;
        else if (!active) inactive.Add(go);
        return go;
    }

    /** Sets the member key (or Component.member) on the first of go's components that has it. */
    private static void SetMember(GameObject go, string key, string value, List<GameObject> roots, List<Action> references) {
        int dot = key.LastIndexOf('.');
        string typeName = dot < 0 ? null : key.Substring(0, dot), member = key.Substring(dot + 1);
        foreach (Component c in go.components) {
            if (typeName != null && !FindType(typeName).IsInstanceOfType(c)) continue;
            for (Type t = c.GetType(); t != null; t = t.BaseType) {
                const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                PropertyInfo p = t.GetProperty(member, flags);
                FieldInfo f = t.GetField(member, flags);
                if ((p == null || !p.CanWrite) && f == null) continue;
                Type memberType = p != null && p.CanWrite ? p.PropertyType : f.FieldType;
                Action<object> set = v => { if (p != null && p.CanWrite) p.SetValue(c, v); else f.SetValue(c, v); };
                if (value.StartsWith("@")) references.Add(() => set(Reference(roots, value.Substring(1), memberType)));
                else set(Parse(value, memberType));
                return;
            }
        }
        throw new ArgumentException("no component of " + go.name + " has " + key);
    }

    private static object Reference(List<GameObject> roots, string path, Type type) {
        int slash = path.IndexOf('/');
        GameObject root = roots.FirstOrDefault(r => r.name == (slash < 0 ? path : path.Substring(0, slash)));
        Transform t = root == null ? null : slash < 0 ? root.transform : root.transform.Find(path.Substring(slash + 1));
        if (t == null) throw new ArgumentException("no object at @" + path);
        return type == typeof(GameObject) ? t.gameObject : (object)t.gameObject.GetComponent(type);
    }

    private static object Parse(string value, Type type) {
        float[] n = type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Color)
            ? value.Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray() : null;
        if (type == typeof(string)) return value.Replace("\\n", "\n");
        if (type == typeof(Vector2)) return new Vector2(n[0], n[1]);
        if (type == typeof(Vector3)) return new Vector3(n[0], n[1], n.Length > 2 ? n[2] : 0);
        if (type == typeof(Color)) return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1);
        if (type.IsEnum) return Enum.Parse(type, value);
        return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    /** Words split at spaces, "quoted" words kept whole (without their quotes). */
    private static List<string> Tokens(string text) {
        var words = new List<string>();
        var word = new System.Text.StringBuilder();
        bool quoted = false, any = false;
        foreach (char ch in text + " ") {
            if (ch == '"') { quoted = !quoted; any = true; continue; }
            if (ch == ' ' && !quoted) {
                if (any || word.Length > 0) words.Add(word.ToString());
                word.Clear();
                any = false;
                continue;
            }
            word.Append(ch);
        }
        return words;
    }

    /** The component type of that name (or Outer.Inner) in the assemblies that use the engine, loading those beside this one if need be. */
    internal static Type FindType(string name) {
        if (types.TryGetValue(name, out Type found)) return found;
        for (int pass = 0; pass < 2 && found == null; pass++) {
            if (pass == 1) {
                foreach (string dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll")) {
                    try { Assembly.Load(AssemblyName.GetAssemblyName(dll)); } catch (Exception) { }
                }
            }
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
                if (a != typeof(Component).Assembly && !a.GetReferencedAssemblies().Any(r => r.Name == "Stubs")) continue;
                found = a.GetTypes().FirstOrDefault(t => typeof(Component).IsAssignableFrom(t) && (t.Name == name || (t.FullName.Replace('+', '.') is string full && (full == name || full.EndsWith("." + name)))));
                if (found != null) break;
            }
        }
        if (found == null) throw new ArgumentException("no component type " + name);
        return types[name] = found;
    }
}
}
