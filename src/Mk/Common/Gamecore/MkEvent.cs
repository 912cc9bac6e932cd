using System;

namespace Mk.Common.Gamecore {
    /** Something the game does at a later game time: a hit lands, a hero comes back, an orb appears. */
    public class MkEvent {
        public MkEvent(long t, long sequence, Action run) {
            T = t;
            Sequence = sequence;
            Run = run;
        }

        public long T { get; private set; }

        /** Orders events of the same time as they were added, so every client runs them alike. */
        public long Sequence { get; private set; }

        public Action Run { get; private set; }
    }
}
