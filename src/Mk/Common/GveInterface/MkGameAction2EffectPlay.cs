namespace Mk.Common.GveInterface {
    /** A one-shot effect on a unit, or at a position when UnitId is not set. */
    public class MkGameAction2EffectPlay : MkGameAction2 {
        public MkGameAction2EffectPlay(long tTrigger, string effectTag, MkId unitId, MkVector2 position, float radius, int instanceId) : base(MkGameAction2Type.EffectPlay) {
            TTrigger = tTrigger;
            EffectTag = effectTag;
            UnitId = unitId;
            Position = position;
            Radius = radius;
            InstanceId = instanceId;
        }

        public string EffectTag { get; private set; }
        public MkId UnitId { get; private set; }
        public MkVector2 Position { get; private set; }
        public float Radius { get; private set; }
        public int InstanceId { get; private set; }
    }
}
