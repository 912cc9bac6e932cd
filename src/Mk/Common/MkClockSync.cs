using System;

namespace Mk.Common {
    /**
     * The render clock of a game: it runs with Unity time, but stays between a minimum and the end
     * of the last turn the model executed. Behind the minimum it catches up by at most
     * maxCatchUpRatio frames per frame; past the end it waits.
     */
    public class MkClockSync {
        private readonly float maxCatchUpRatio;
        private readonly long frameMs;
        private bool isSet;
        private long offset;
        private long tPriorUnity;

        public MkClockSync(float maxCatchUpRatio, int fps) {
            this.maxCatchUpRatio = maxCatchUpRatio;
            frameMs = 1000 / fps;
            MinBufferMs = long.MaxValue;
        }

        /** How far the render clock is behind the last executed turn. */
        public int BufferMs { get; private set; }

        /** The least BufferMs seen. */
        public long MinBufferMs { get; private set; }

        /** Returns the game time to render at Unity time tUnity; with useFixedTGameNow the clock restarts at tMin. */
        public long Update(long tUnity, long tMin, long tMax, bool useFixedTGameNow) {
            if (!isSet || useFixedTGameNow) {
                offset = tMin - tUnity;
                isSet = true;
            } else {
                long t = tUnity + offset;
                if (t < tMin) {
                    long frame = Math.Max(tUnity - tPriorUnity, frameMs);
                    offset += Math.Min(tMin - t, (long)(frame * maxCatchUpRatio));
                }
            }
            if (tUnity + offset > tMax) {
                offset = tMax - tUnity;
            }
            tPriorUnity = tUnity;
            long tGameNow = tUnity + offset;
            BufferMs = (int)(tMax - tGameNow);
            MinBufferMs = Math.Min(MinBufferMs, BufferMs);
            return tGameNow;
        }
    }
}
