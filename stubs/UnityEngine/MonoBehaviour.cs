// Stands in for the Unity engine: MonoBehaviour (a script, whose messages PlayerLoop sends), its
// coroutines, and ScriptableObject.
using System.Collections;

namespace UnityEngine {

public class MonoBehaviour : Behaviour {
    internal bool awoken, started;

    /** Runs routine up to its first yield now, and on from there in the frames to come. */
    public Coroutine StartCoroutine(IEnumerator routine) { return PlayerLoop.StartCoroutine(this, routine); }
}

/** A running coroutine; yielding one waits until it has finished. */
public sealed class Coroutine : YieldInstruction {
    internal readonly MonoBehaviour owner;
    internal readonly System.Collections.Generic.Stack<IEnumerator> stack = new System.Collections.Generic.Stack<IEnumerator>();
    internal float resumeAt;
    internal int lastFrame;
    internal Coroutine waitFor;
    internal bool done;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
}

public class YieldInstruction { }

/** Yielded by a coroutine: resume after the given seconds of game time. */
public sealed class WaitForSeconds : YieldInstruction {
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}

public class ScriptableObject : Object { }
}
