/*
 * Holds a read-only view of one orb for an AI: its number, drop time, grid position, the carrying
 * unit's id and its carry state.
 */
namespace Mk.Common.Gamecore {
    /** An orb as an AI sees it. */
    public class MkAIDropSnapshot {
        public MkAIDropSnapshot(int dropNumber, long tDrop, MkVector2 grid, MkId unitCarryingId, MkDropCarryState state) {
            DropNumber = dropNumber;
            TDrop = tDrop;
            Grid = grid;
            UnitCarryingId = unitCarryingId;
            State = state;
        }

        public int DropNumber { get; private set; }
        public long TDrop { get; private set; }
        public MkVector2 Grid { get; private set; }
        public MkId UnitCarryingId { get; private set; }
        public MkDropCarryState State { get; private set; }
    }
}
