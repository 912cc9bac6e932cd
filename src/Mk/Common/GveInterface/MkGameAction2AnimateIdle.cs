/*
 * An idle animation action that takes its clip name from its MkAnimationIdle.
 */
namespace Mk.Common.GveInterface {
    public class MkGameAction2AnimateIdle : MkGameAction2Animate {
        public MkGameAction2AnimateIdle() : base(MkGameAction2Type.AnimateIdle) {
        }

        public string ClipName { get { return ((MkAnimationIdle)Animation).ClipName; } }
    }
}
