using System.Collections.Generic;

namespace Mk.Common {
    /** A unit's animations in start order; a new animation replaces those that start at or after it. */
    public class MkAnimationQueue {
        private readonly List<MkAnimation> animations = new List<MkAnimation>();
        private readonly MkAStarUnitPosition initialPosition;

        public MkAnimationQueue(MkAStar aStar, MkAStarUnitPosition initialPosition) {
            AStar = aStar;
            this.initialPosition = initialPosition;
        }

        public MkAStar AStar { get; private set; }

        public void Add(MkAnimation animation) {
            animations.RemoveAll(x => x.TStart >= animation.TStart);
            animations.Add(animation);
        }

        /** The animation playing at tNow (the last one started), or null before the first. */
        public MkAnimation Find(long tNow) {
            for (int i = animations.Count - 1; i >= 0; i--) {
                if (animations[i].TStart <= tNow) {
                    return animations[i];
                }
            }
            return null;
        }

        public MkAStarUnitPosition ComputePosition(long tNow) {
            MkAnimation animation = Find(tNow);
            return animation != null ? animation.ComputePosition(tNow) : initialPosition;
        }
    }
}
