/*
 * Keeps a sliding window of the newest integer samples in a queue and computes min, max and
 * average over the whole window on each read.
 */
using System.Collections.Generic;
using System.Linq;

namespace Mk.Common {

    /** The last, min, max and average of the most recent samples. */
    public class MkSamplerInt {
        private readonly int maxSamples;
        private readonly Queue<int> samples = new Queue<int>();

        public MkSamplerInt(int maxSamples) {
            this.maxSamples = maxSamples;
        }

        public int Last { get; private set; }
        /// <summary>
        /// An empty window reports 0 for min, max and average, while Last keeps the most recently
        /// added value.
        /// </summary>
        public int Min { get { return samples.Count == 0 ? 0 : samples.Min(); } }
        public int Max { get { return samples.Count == 0 ? 0 : samples.Max(); } }
        public float Average { get { return samples.Count == 0 ? 0 : (float)samples.Average(); } }

        public void Add(int v) {
            samples.Enqueue(v);
            // Drops the oldest sample once the window exceeds maxSamples; with maxSamples 3,
            // adding 1, 2, 3, 4 leaves 2, 3, 4.
            if (samples.Count > maxSamples) {
                samples.Dequeue();
            }
            Last = v;
        }
    }
}
