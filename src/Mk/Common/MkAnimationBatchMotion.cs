/*
 * Fixes the unit's pose once at construction and reports it for any time, while the base gets the
 * clip length scaled by speed and repeats.
 */
namespace Mk.Common {
    /** Plays a recorded motion (an attack) in place, turned toward the target when one is set. */
    public class MkAnimationBatchMotion : MkAnimation {
        private readonly MkAStarUnitPosition position;

        /// <summary>
        /// For example, a 2 s motion at speedRatio 0.5 with nRepeats 1 lasts 2 / 0.5 * 2 = 8 s.
        /// </summary>
        public MkAnimationBatchMotion(MkAnimationQueue animationQueue, long tNow, MkAStarUnitPosition pStart, MkBatchMotion batchMotion,
                float poseBlendInDuration, float speedRatio, MkAStarUnitPosition target, int nRepeats)
                : base(animationQueue, tNow, pStart, MkClipType.BatchMotion, batchMotion.Duration / speedRatio * (1 + nRepeats)) {
            BatchMotion = batchMotion;
            PoseBlendInDuration = poseBlendInDuration;
            InvPlaySpeed = 1 / speedRatio;
            MkVector2 toTarget = target.IsSet ? target.Grid - pStart.Grid : MkVector2.zero;
            // No target, or one on the unit's own grid point, gives zero distance and keeps
            // pStart's facing, since there is no direction to normalize.
            position = toTarget.magnitude > 0 ? new MkAStarUnitPosition(pStart.Grid, toTarget.normalized) : pStart;
        }

        public MkBatchMotion BatchMotion { get; private set; }
        public float PoseBlendInDuration { get; private set; }
        public float InvPlaySpeed { get; private set; }

        public override MkAStarUnitPosition ComputePosition(long tNow) {
            return position;
        }
    }
}
