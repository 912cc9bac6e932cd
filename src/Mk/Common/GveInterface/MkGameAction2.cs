using System;
using System.Reflection;

namespace Mk.Common.GveInterface {
    /** An action of the game model for the client to play back at TTrigger (game ms). */
    public abstract class MkGameAction2 {
        protected MkGameAction2(MkGameAction2Type actionType) {
            ActionType = actionType;
        }

        public MkGameAction2Type ActionType { get; private set; }

        public long TTrigger { get; set; }

        /** Copies one action into another of the same type, so the client can keep reusing its own instances. */
        public class Copier {
            public void Copy(MkGameAction2 from, MkGameAction2 to) {
                if (from.GetType() != to.GetType()) {
                    throw new ArgumentException("Copier.Copy " + from.GetType().Name + " to " + to.GetType().Name);
                }
                for (Type t = from.GetType(); t != typeof(object); t = t.BaseType) {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        f.SetValue(to, f.GetValue(from));
                    }
                }
            }
        }

        public override string ToString() {
            return ActionType + " t " + TTrigger;
        }
    }
}
