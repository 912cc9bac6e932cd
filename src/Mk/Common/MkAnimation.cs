/*
 * Base of a unit's timed motions: each subclass says where the unit stands at a given game
 * millisecond, and the base keeps the start time, clip kind and length in seconds. Given a queue,
 * construction registers the animation, which drops queued ones starting at or after it.
 */
using System;

namespace Mk.Common {
    /** One timed motion of a unit, from TStart for Duration seconds; times are game milliseconds. */
    public abstract class MkAnimation {
        public static class MkClipType {
            public const int Idle = 0;
            public const int MoveForward = 1;
            public const int BatchMotion = 2;
        }

        protected MkAnimation(MkAnimationQueue animationQueue, long tStart, MkAStarUnitPosition pStart, int clipType, float duration) {
            TStart = tStart;
            PStart = pStart;
            ClipType = clipType;
            Duration = duration;
            // This runs before the subclass constructor body, so the queue holds the animation
            // before the subclass fields are set.
            if (animationQueue != null) {
                animationQueue.Add(this);
            }
        }

        public int ClipType { get; private set; }
        public long TStart { get; private set; }
        /** Seconds. */
        public float Duration { get; private set; }
        /// <summary>
        /// For example, TStart 1000 and Duration 0.25 give TEnd 1250.
        /// </summary>
        public long TEnd { get { return TStart + (long)Math.Round(Duration * 1000); } }
        public MkAStarUnitPosition PStart { get; private set; }
        public MkAStarUnitPosition PEnd { get { return ComputePosition(TEnd); } }

        public abstract MkAStarUnitPosition ComputePosition(long tNow);

        public override string ToString() {
            return GetType().Name + " t " + TStart + "-" + TEnd + " from " + PStart;
        }
    }
}
