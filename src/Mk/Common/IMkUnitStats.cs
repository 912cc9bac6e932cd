using Mk.Common.Gamecore;

namespace Mk.Common {
    /** A hero the player can pick or plays: its character, its stats, and the store product that unlocks it. */
    public interface IMkUnitStats {
        MkCharacter Character { get; }
        /** Changes whenever StatSnapshot or Product change. */
        long StatSnapshotVersion { get; }
        MkUnitSnapshot StatSnapshot { get; }
        /** Null when the hero is not sold. */
        MkDbProduct Product { get; }
    }
}
