using System;
using System.Collections.Generic;

namespace Mk.Common.Gamecore {
    /** The game's pending events, run in time order. */
    public class MkEventQueue {
        private readonly SortedSet<MkEvent> events = new SortedSet<MkEvent>(Comparer<MkEvent>.Create((a, b) => a.T != b.T ? a.T.CompareTo(b.T) : a.Sequence.CompareTo(b.Sequence)));
        private long nextSequence;

        public void Add(long t, Action run) {
            events.Add(new MkEvent(t, nextSequence++, run));
        }

        /** Runs the events due by t, those they add too. */
        public void RunUntil(long t) {
            while (events.Count > 0 && events.Min.T <= t) {
                MkEvent e = events.Min;
                events.Remove(e);
                e.Run();
            }
        }
    }
}
