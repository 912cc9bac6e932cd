/*
 * At TTrigger, ends the effect with this InstanceId, the same id that an effect start or play
 * action carries.
 */
namespace Mk.Common.GveInterface {
    public class MkGameAction2EffectEnd : MkGameAction2 {
        public MkGameAction2EffectEnd(long tTrigger, int instanceId) : base(MkGameAction2Type.EffectEnd) {
            TTrigger = tTrigger;
            InstanceId = instanceId;
        }

        public int InstanceId { get; private set; }
    }
}
