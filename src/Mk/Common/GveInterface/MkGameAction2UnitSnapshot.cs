/*
 * Carries the unit states a turn leaves as a UnitSnapshot action, stamped with the game time that
 * triggers it.
 */
using Mk.Common.Gamecore;

namespace Mk.Common.GveInterface {
    /** The state of units after a turn. */
    public class MkGameAction2UnitSnapshot : MkGameAction2 {
        public MkGameAction2UnitSnapshot(long tTrigger, MkUnitSnapshot[] snapshots) : base(MkGameAction2Type.UnitSnapshot) {
            TTrigger = tTrigger;
            Snapshots = snapshots;
        }

        /// <summary>
        /// Reads the array's length, so a null Snapshots array makes this throw.
        /// </summary>
        public int NSnapshots { get { return Snapshots.Length; } }

        public MkUnitSnapshot[] Snapshots { get; private set; }
    }
}
