// Stands in for the Unity engine: Time, the frame clock that PlayerLoop advances.
using System.Diagnostics;

namespace UnityEngine {

public class Time {
    private static readonly Stopwatch sinceStartup = Stopwatch.StartNew();

    /** Seconds of this frame, scaled by timeScale. */
    public static float deltaTime { get; private set; }
    public static float unscaledDeltaTime { get; private set; }
    /** Scaled seconds since the loop started (or was reset), at the start of this frame. */
    public static float time { get; private set; }
    public static int frameCount { get; private set; }
    public static float timeScale { get; set; } = 1;
    public static float realtimeSinceStartup { get { return (float)sinceStartup.Elapsed.TotalSeconds; } }

    internal static void BeginFrame(float seconds) {
        frameCount++;
        unscaledDeltaTime = seconds;
        deltaTime = seconds * timeScale;
        time += deltaTime;
    }

    internal static void Reset() {
        deltaTime = unscaledDeltaTime = time = 0;
        frameCount = 0;
        timeScale = 1;
    }
}
}
