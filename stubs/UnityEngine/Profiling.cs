// Stands in for the Unity engine's UnityEngine.Profiling, UnityEngine.Playables and
// UnityEngine.Assertions (the last two are only imported by the code).
namespace UnityEngine.Profiling {
    public sealed class Profiler {
        /** The native memory the engine holds for the object: none, headless. */
        public static int GetRuntimeMemorySize(Object o) { return 0; }
    }
}

namespace UnityEngine.Playables {
    public struct PlayableGraph { }
}

namespace UnityEngine.Assertions {
    public class AssertionException : System.Exception { }
}
