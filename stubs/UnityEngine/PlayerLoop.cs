// Stands in for the Unity engine's player loop: the frame loop that sends the scripts their messages,
// runs coroutines and destroys objects at the end of a frame. The Player and the tests drive it:
//   PlayerLoop.RunFrame()                   one frame (a pending scene load, Start, Update, coroutines,
//                                           LateUpdate, OnGUI, the destroys that are due, FrameEnded)
//   PlayerLoop.Run(float seconds)           frames for that many seconds of real time, FrameRate a second
//   PlayerLoop.ApplicationPause(bool)       OnApplicationPause(paused) to every running script
//   PlayerLoop.Reset()                      destroys every object, forgets loaded assets, coroutines and
//                                           the clock (between tests), then raises Resetting
// FrameEnded and Resetting let other stand-ins clear what lasts one frame (input) or one run.
// Messages are found by name on the script's runtime type and its bases, private ones too; the
// most derived declaration wins. An exception in one is logged and the frame goes on, as in the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine {

public static class PlayerLoop {
    public const int FrameRate = 30;

    public static event Action FrameEnded;
    public static event Action Resetting;

    private static readonly List<GameObject> objects = new List<GameObject>();
    private static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
    private static readonly List<Coroutine> coroutines = new List<Coroutine>();
    private static readonly List<KeyValuePair<Object, float>> toDestroy = new List<KeyValuePair<Object, float>>();
    private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
    internal static bool buildingAsset;
    internal static Action pendingLoad;

    public static void RunFrame() {
        Time.BeginFrame(1f / FrameRate);
        Action load = pendingLoad;
        pendingLoad = null;
        load?.Invoke();
        MonoBehaviour[] now = scripts.ToArray();
        foreach (MonoBehaviour b in now) if (Running(b) && !b.started) { b.started = true; Send(b, "Start"); }
        foreach (MonoBehaviour b in now) if (Running(b) && b.started) Send(b, "Update");
        foreach (Coroutine c in coroutines.ToArray()) {
            if (!c.done && c.lastFrame != Time.frameCount && Time.time >= c.resumeAt && (c.waitFor == null || c.waitFor.done)) Step(c);
        }
        coroutines.RemoveAll(c => c.done);
        now = scripts.ToArray();
        foreach (MonoBehaviour b in now) if (Running(b) && b.started) Send(b, "LateUpdate");
        foreach (MonoBehaviour b in now) if (Running(b) && b.started) Send(b, "OnGUI");
        foreach (KeyValuePair<Object, float> d in toDestroy.ToArray()) {
            if (d.Value <= Time.time) { toDestroy.Remove(d); DestroyNow(d.Key); }
        }
        FrameEnded?.Invoke();
    }

    public static void Run(float seconds) {
        Stopwatch clock = Stopwatch.StartNew();
        int frames = Math.Max(1, (int)Math.Round(seconds * FrameRate));
        for (int i = 1; i <= frames; i++) {
            RunFrame();
            double wait = (double)i / FrameRate - clock.Elapsed.TotalSeconds;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
        }
    }

    public static void ApplicationPause(bool paused) { Broadcast("OnApplicationPause", paused); }

    public static void Reset() {
        foreach (GameObject go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
        objects.Clear();
        scripts.Clear();
        coroutines.Clear();
        toDestroy.Clear();
        pendingLoad = null;
        Time.Reset();
        Resources.Reset();
        Resetting?.Invoke();
    }

    internal static List<GameObject> SceneObjects() { return objects; }
    internal static void Register(GameObject go) { objects.Add(go); }

    internal static void Broadcast(string message, params object[] args) {
        foreach (MonoBehaviour b in scripts.ToArray()) if (Running(b)) Send(b, message, args);
    }

    private static bool Running(MonoBehaviour b) { return !b.destroyed && b.awoken && b.isActiveAndEnabled; }

    private static void Send(MonoBehaviour b, string message, params object[] args) {
        MethodInfo m;
        if (!messages.TryGetValue((b.GetType(), message), out m)) {
            for (Type t = b.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType) {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                    if (mi.Name == message && mi.GetParameters().Length == args.Length) { m = mi; break; }
                }
            }
            messages[(b.GetType(), message)] = m;
        }
        if (m == null) return;
        try {
            if (m.Invoke(b, args) is IEnumerator routine) StartCoroutine(b, routine);
        } catch (TargetInvocationException e) {
            Debug.LogException(e.InnerException);
        }
    }

    /** A component was added to a scene object: a script on an active object wakes. */
    internal static void Added(Component c) {
        if (c is MonoBehaviour b) {
            scripts.Add(b);
            Wake(b);
        }
    }

    /** Awake once, then OnEnable if enabled, while the object is active. */
    private static void Wake(MonoBehaviour b) {
        if (!b.gameObject.activeInHierarchy || b.destroyed) return;
        if (!b.awoken) {
            b.awoken = true;
            Send(b, "Awake");
        }
        if (b.enabled && b.gameObject.activeInHierarchy) Send(b, "OnEnable");
    }

    /** go and the objects under it that follow it became active or inactive in the hierarchy. */
    internal static void ActiveChanged(GameObject go, bool nowActive) {
        if (go.isAsset) return;
        foreach (Component c in go.components.ToArray()) {
            if (!(c is MonoBehaviour b)) continue;
            if (nowActive) {
                Wake(b);
            } else {
                if (b.awoken && b.enabled) Send(b, "OnDisable");
                StopCoroutines(b);
            }
        }
        foreach (Transform child in go.transform.children.ToArray()) if (child.gameObject.activeFlag) ActiveChanged(child.gameObject, nowActive);
    }

    internal static void EnabledChanged(Behaviour bh) {
        if (!(bh is MonoBehaviour b) || b.gameObject.isAsset || !b.gameObject.activeInHierarchy) return;
        if (b.enabled) Wake(b);
        else if (b.awoken) Send(b, "OnDisable");
    }

    internal static void DestroyLater(Object obj, float at) { toDestroy.Add(new KeyValuePair<Object, float>(obj, at)); }

    /** OnDisable and OnDestroy to the scripts concerned, then obj (with all below it) is gone. */
    internal static void DestroyNow(Object obj) {
        if (obj.destroyed) return;
        if (obj is GameObject go) {
            bool active = go.activeInHierarchy;
            go.transform.parent?.children.Remove(go.transform);
            DestroyTree(go, active);
        } else if (obj is Component c) {
            if (c is Transform) return;
            if (c is MonoBehaviour b) Finish(b, c.gameObject.activeInHierarchy);
            c.gameObject.components.Remove(c);
            c.destroyed = true;
        } else {
            obj.destroyed = true;
        }
    }

    private static void DestroyTree(GameObject go, bool active) {
        foreach (Component c in go.components.ToArray()) {
            if (c is MonoBehaviour b) Finish(b, active);
            c.destroyed = true;
        }
        foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject, active && child.gameObject.activeFlag);
        go.destroyed = true;
        if (!go.isAsset) objects.Remove(go);
    }

    private static void Finish(MonoBehaviour b, bool active) {
        if (b.awoken && active && b.enabled) Send(b, "OnDisable");
        if (b.awoken) Send(b, "OnDestroy");
        StopCoroutines(b);
        scripts.Remove(b);
    }

    internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
        var c = new Coroutine(owner, routine);
        Step(c);
        if (!c.done) coroutines.Add(c);
        return c;
    }

    private static void StopCoroutines(MonoBehaviour b) {
        foreach (Coroutine c in coroutines) if (c.owner == (object)b) c.done = true;
    }

    /** Runs c to its next yield: null waits a frame, WaitForSeconds its time, an IEnumerator runs nested, a Coroutine is awaited. */
    private static void Step(Coroutine c) {
        c.lastFrame = Time.frameCount;
        c.waitFor = null;
        while (c.stack.Count > 0) {
            IEnumerator e = c.stack.Peek();
            bool more;
            try {
                more = e.MoveNext();
            } catch (Exception ex) {
                Debug.LogException(ex);
                break;
            }
            if (!more) { c.stack.Pop(); continue; }
            if (e.Current is IEnumerator nested) { c.stack.Push(nested); continue; }
            if (e.Current is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
            c.waitFor = e.Current as Coroutine;
            return;
        }
        c.done = true;
    }
}
}
