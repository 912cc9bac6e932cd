/*
 * Reads an attack's clip name and play speed from its animation.
 */
namespace Mk.Common.GveInterface {
    /** A unit plays a recorded motion, an attack. */
    public class MkGameAction2AnimateBatchMotion : MkGameAction2Animate {
        public MkGameAction2AnimateBatchMotion() : base(MkGameAction2Type.AnimateBatchMotion) {
        }

        public string ClipName { get { return ((MkAnimationBatchMotion)Animation).BatchMotion.Name; } }

        /// <summary>
        /// Inverts the stored inverse speed, so an InvPlaySpeed of 0.5 gives a speed of 2.
        /// </summary>
        public float PlaySpeed { get { return 1f / ((MkAnimationBatchMotion)Animation).InvPlaySpeed; } }
    }
}
