namespace Mk.Common {
    /** A unit's place on the grid (in grid units) and the unit vector it faces. */
    public class MkAStarUnitPosition {
        public static readonly MkAStarUnitPosition NotSet = new MkAStarUnitPosition(MkVector2.NaN, MkVector2.NaN);

        public MkVector2 Grid { get; private set; }
        public MkVector2 Forward { get; private set; }

        public MkAStarUnitPosition(MkVector2 grid, MkVector2 forward) {
            Grid = grid;
            Forward = forward;
        }

        public bool IsSet { get { return !Grid.isNaN(); } }

        public override string ToString() {
            return "Pos " + Grid + " fwd " + Forward;
        }
    }
}
