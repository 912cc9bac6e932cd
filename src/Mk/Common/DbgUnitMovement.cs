using System.Collections.Generic;

namespace Mk.Common {
    /** What the game planned for a unit's move, for the editor's A* gizmos (GveAStar). */
    public class DbgUnitMovement {
        public class UnitObstruction {
            /** The nodes the unit stands on. */
            public List<MkAStarPoint> CurrentObstruction { get; } = new List<MkAStarPoint>();
            /** The nodes the unit is about to enter. */
            public List<MkAStarPoint> VelocityObstruction { get; } = new List<MkAStarPoint>();
            /** The nodes beside its way on the right, where it steps aside. */
            public List<MkAStarPoint> RightSideAdjacent { get; } = new List<MkAStarPoint>();
            /** The nodes of units standing still. */
            public List<MkAStarPoint> StationaryObstruction { get; } = new List<MkAStarPoint>();
        }

        public DbgUnitMovement(MkAStarPath path, MkAnimation moveAnimationLinear) {
            Path = path;
            MoveAnimationLinear = moveAnimationLinear;
        }

        public UnitObstruction Obstruction { get; } = new UnitObstruction();
        public MkAStarPath Path { get; private set; }
        /** Null when the unit does not move. */
        public MkAnimation MoveAnimationLinear { get; private set; }
    }
}
