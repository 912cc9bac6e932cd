/*
 * For one moment of the game, carries the state of each orb that appeared or changed, as one
 * ActionDropState per orb, with its type, where it sits, when it appeared and who carries it.
 */
using System.Collections.Generic;

namespace Mk.Common.GveInterface {
    /** Orbs that appeared or changed state in a turn. */
    public class MkGameAction2Drops : MkGameAction2 {
        /// <summary>
        /// Stores the caller's list itself rather than a copy, so later changes to that list show
        /// in DropStates.
        /// </summary>
        public MkGameAction2Drops(long tTrigger, List<ActionDropState> dropStates) : base(MkGameAction2Type.Drops) {
            TTrigger = tTrigger;
            DropStates = dropStates;
        }

        public List<ActionDropState> DropStates { get; private set; }

        public class ActionDropState {
            /// <summary>
            /// One orb's state. All seven values come from this constructor, and every property has
            /// a private setter.
            /// </summary>
            public ActionDropState(int dropNumber, MkDropType dropType, bool isPillar, long tDrop, MkDropCarryState state, MkId unitCarryingId, MkVector2 gridPosition) {
                DropNumber = dropNumber;
                DropType = dropType;
                IsPillar = isPillar;
                TDrop = tDrop;
                State = state;
                UnitCarryingId = unitCarryingId;
                GridPosition = gridPosition;
            }

            public int DropNumber { get; private set; }
            public MkDropType DropType { get; private set; }
            /** Appeared at a primary location. */
            public bool IsPillar { get; private set; }
            /** When the orb appeared. */
            public long TDrop { get; private set; }
            public MkDropCarryState State { get; private set; }
            /** The carrier, or the unit that returned it. */
            public MkId UnitCarryingId { get; private set; }
            public MkVector2 GridPosition { get; private set; }

            /// <summary>
            /// Gives the number, type, state and grid position, and leaves out IsPillar, TDrop and
            /// the carrying unit.
            /// </summary>
            public override string ToString() {
                return "Drop #" + DropNumber + " " + DropType + " " + State + " at " + GridPosition;
            }
        }
    }
}
