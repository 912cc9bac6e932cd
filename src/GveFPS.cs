/*
 * Measures frame timing from a shared static stopwatch. Each Update records the milliseconds since
 * the previous call into a 15-slot ring buffer. Once the buffer has filled once, each call
 * publishes the average frame rate and the largest delta. All state is static, so every GveFPS
 * instance feeds the same history.
 */
using System.Diagnostics;
using UnityEngine;

public class GveFPS : MonoBehaviour
{
	private const bool ENABLE_FPS = true;
	private const int FPS_HISTORY_LENGTH = 15; // 30fps => 0.5 avg per 0.5 sec
	
	private static Stopwatch stopWatch = null;
	private static long stopWatchTLast = 0; // Characterize inter-render times

	private static int[] FpsDeltaTimeMsHistory = new int[FPS_HISTORY_LENGTH];
	private static int FpsDeltaTimeIndex = 0;
	private static bool FpsDeltaTimeReady = false;
	
	public static float Fps { get; private set; }
	
	public static int FpsMaxMs { get; private set; }
	private void Update()
    {
		if (stopWatch == null)
		{
			// Created lazily on the first Update, which therefore records a delta of 0.
			stopWatch = new Stopwatch();
			stopWatch.Start();
			stopWatchTLast = stopWatch.ElapsedMilliseconds;
		}
        long tNow = stopWatch.ElapsedMilliseconds;
		long deltaTime = tNow - stopWatchTLast;
		stopWatchTLast = tNow;

        // Moving average of last 15 render deltaTimes
        FpsDeltaTimeMsHistory[FpsDeltaTimeIndex] = (int)deltaTime;
        // Wraps the ring index back to 0. Ready stays true from then on.
        if (FpsDeltaTimeIndex == FPS_HISTORY_LENGTH - 1)
        {
            FpsDeltaTimeReady = true;
            FpsDeltaTimeIndex = 0;
        }
        else
        {
            FpsDeltaTimeIndex += 1;
        }

        // Once the history is full, compute average and maximum
        if (FpsDeltaTimeReady)
        {
            int s = 0;
			int tMaxMs = 0;
            foreach (int x in FpsDeltaTimeMsHistory)
            {
                s += x;
				if (x > tMaxMs)
				{
					tMaxMs = x;
				}
            }
            float avg = ((float)s) / FPS_HISTORY_LENGTH;
			// Example: 15 deltas summing to 500 ms give avg 33.3 ms, so Fps = 1 / 0.0333 ≈ 30.
			Fps = 1.0f / (avg * 0.001f);
			FpsMaxMs = tMaxMs;
        }
	}
}
