using System.Collections.Generic;

namespace Mk.Common.GveInterface {
    /** An attack's effect starts: on a unit, from a start to an end position, or along positions. */
    public class MkGameAction2EffectStart : MkGameAction2 {
        public MkGameAction2EffectStart() : base(MkGameAction2Type.EffectStart) {
        }

        public int InstanceId { get; set; }
        public string EffectTag { get; set; }
        public MkEffectMotionType MotionType { get; set; }
        public MkId AttackerUnitId { get; set; } = MkId.NotSet;
        public MkId FollowUnitId { get; set; } = MkId.NotSet;
        public bool IsInvisibleToEnemy { get; set; }
        public bool IsObserver { get; set; }
        public bool IsDetector { get; set; }
        /** World units; -1 leaves the effect at its own size. */
        public float Radius { get; set; }
        public int DurationMs { get; set; }
        public MkVector2 StartPosition { get; set; }
        public MkVector2 EndPosition { get; set; }
        /** World units per second. */
        public MkVector2 Velocity { get; set; }
        public List<MkVector2> Positions { get; set; }
    }
}
