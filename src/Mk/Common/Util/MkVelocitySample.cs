using UnityEngine;

namespace Mk.Common.Util {

    /** The recent positions of a pointer with their times, and the velocity they show. */
    public class MkVelocitySample {
        private readonly Vector2[] positions;
        private readonly int[] times;
        /** Index of the next sample written, in a ring over the arrays. */
        private int next;
        private int count;

        public MkVelocitySample(int maxSamples, int initialSample) {
            positions = new Vector2[maxSamples];
            times = new int[maxSamples];
            next = initialSample;
        }

        public void Clear() {
            count = 0;
        }

        public void AddSample(Vector2 position, int timeMs) {
            positions[next] = position;
            times[next] = timeMs;
            next = (next + 1) % positions.Length;
            if (count < positions.Length) {
                count++;
            }
        }

        /** Units per second from the oldest sample within preferredDurationMs before tNow (or the oldest
         * there is) to tNow at the newest position; zero when the samples span less than minDurationMs. */
        public Vector2 GetVelocity(int tNowMs, int minDurationMs, int preferredDurationMs) {
            if (count == 0) {
                return Vector2.zero;
            }
            int newest = (next - 1 + positions.Length) % positions.Length;
            int oldest = newest;
            for (int i = 1; i < count; i++) {
                int j = (newest - i + positions.Length) % positions.Length;
                oldest = j;
                if (tNowMs - times[j] >= preferredDurationMs) {
                    break;
                }
            }
            int dt = tNowMs - times[oldest];
            if (dt < minDurationMs || dt <= 0) {
                return Vector2.zero;
            }
            return (positions[newest] - positions[oldest]) * (1000f / dt);
        }
    }
}
