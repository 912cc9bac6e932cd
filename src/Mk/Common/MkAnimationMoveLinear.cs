using System;

namespace Mk.Common {
    /** Runs along a path at a speed in grid units per second, from one distance on it to another, for at most maxDurationSec. */
    public class MkAnimationMoveLinear : MkAnimation {
        private readonly float startDistance;
        private readonly float endDistance;

        public MkAnimationMoveLinear(MkAnimationQueue animationQueue, long tNow, MkAStarUnitPosition unitPosition, float speed,
                float startDistance, float endDistance, MkMovePathLinear path, float maxDurationSec)
                : base(animationQueue, tNow, unitPosition, MkClipType.MoveForward, Math.Min((endDistance - startDistance) / speed, maxDurationSec)) {
            Speed = speed;
            Path = path;
            this.startDistance = startDistance;
            this.endDistance = endDistance;
        }

        public float Speed { get; private set; }
        public MkMovePathLinear Path { get; private set; }

        public override MkAStarUnitPosition ComputePosition(long tNow) {
            float seconds = Math.Min(Math.Max(tNow - TStart, 0), TEnd - TStart) * 0.001f;
            return Path.ComputePosition(Math.Min(startDistance + Speed * seconds, endDistance));
        }
    }
}
