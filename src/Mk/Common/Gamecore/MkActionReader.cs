using System.Collections.Generic;
using System.Linq;
using Mk.Common.GveInterface;

namespace Mk.Common.Gamecore {
    /** The actions the model produced, in trigger order, for the client to play back as its clock reaches them. */
    public class MkActionReader {
        private readonly Queue<MkGameAction2> actions = new Queue<MkGameAction2>();
        private readonly object lockActions = new object();

        /** A turn was executed. */
        public bool IsStarted { get; private set; }

        /** The game time the last executed turn ended. */
        public long TTurnEnd { get; private set; }

        /** Adds a turn's actions; they are sorted by trigger time, keeping their order otherwise. */
        public void EnqueueTurn(List<MkGameAction2> turnActions, long tTurnEnd) {
            lock (lockActions) {
                foreach (MkGameAction2 action in turnActions.OrderBy(x => x.TTrigger)) {
                    actions.Enqueue(action);
                }
                TTurnEnd = tTurnEnd;
                IsStarted = true;
            }
        }

        /** The next action due by tGameNow, or null. */
        public MkGameAction2 DequeueActionForPlayback(long tGameNow) {
            lock (lockActions) {
                return actions.Count > 0 && actions.Peek().TTrigger <= tGameNow ? actions.Dequeue() : null;
            }
        }
    }
}
