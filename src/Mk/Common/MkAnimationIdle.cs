/*
 * Keeps a unit still at its start position for a set duration while a named clip plays.
 */
namespace Mk.Common {
    /** Stands in place playing a clip. */
    public class MkAnimationIdle : MkAnimation {
        public MkAnimationIdle(MkAnimationQueue animationQueue, long tNow, MkAStarUnitPosition position, string clipName,
                float clipDuration, float poseBlendInDuration, float poseBlendOutDuration, float duration)
                : base(animationQueue, tNow, position, MkClipType.Idle, duration) {
            ClipName = clipName;
            PoseBlendInDuration = poseBlendInDuration;
        }

        public string ClipName { get; private set; }
        public float PoseBlendInDuration { get; private set; }

        /// <summary>
        /// Ignores tNow, so PStart is returned before, during and after the animation.
        /// </summary>
        public override MkAStarUnitPosition ComputePosition(long tNow) {
            return PStart;
        }
    }
}
