using System.Collections.Generic;
using System.Linq;

namespace Mk.Common {

    /** Frame times of the last frames, ticked once a frame. */
    public class MkFps {
        private readonly int nFrames;
        private readonly Queue<int> frameMs = new Queue<int>();
        private int tLastTick = -1;

        public MkFps(int nFrames) {
            this.nFrames = nFrames;
        }

        public void Tick() {
            int tNow = MkUtil.TimeElapsedMs;
            if (tLastTick >= 0) {
                frameMs.Enqueue(tNow - tLastTick);
                if (frameMs.Count > nFrames) {
                    frameMs.Dequeue();
                }
            }
            tLastTick = tNow;
        }

        /** The median frame time of the last frames in ms, so that one slow frame doesn't count; 0 before two ticks. */
        public float GetRecentTypicalFpsMs() {
            if (frameMs.Count == 0) {
                return 0;
            }
            var sorted = frameMs.OrderBy(x => x).ToList();
            int n = sorted.Count;
            return n % 2 == 1 ? sorted[n / 2] : 0.5f * (sorted[n / 2 - 1] + sorted[n / 2]);
        }
    }
}
