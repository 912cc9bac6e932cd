namespace Mk.Common.GveInterface {
    /** A unit runs along a path. */
    public class MkGameAction2AnimateMovePath : MkGameAction2Animate {
        public MkGameAction2AnimateMovePath() : base(MkGameAction2Type.AnimateMovePath) {
        }

        /** Grid units per second. */
        public float MoveSpeed { get { return ((MkAnimationMoveLinear)Animation).Speed; } }
    }
}
