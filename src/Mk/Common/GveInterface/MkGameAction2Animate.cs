namespace Mk.Common.GveInterface {
    /** A unit starts an animation of the model; the client places the unit where the animation puts it. */
    public abstract class MkGameAction2Animate : MkGameAction2 {
        protected MkGameAction2Animate(MkGameAction2Type actionType) : base(actionType) {
        }

        public MkId UnitId { get; private set; }

        public MkAnimation Animation { get; private set; }

        public void Init(long tNow, MkId id, MkAnimation animation) {
            TTrigger = tNow;
            UnitId = id;
            Animation = animation;
        }

        public MkAStarUnitPosition ComputePosition(long tGameNow) {
            return Animation.ComputePosition(tGameNow);
        }
    }
}
