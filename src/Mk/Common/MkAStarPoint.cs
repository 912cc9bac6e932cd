namespace Mk.Common {
    /** A node of the A* grid, by column X and row Y. */
    public class MkAStarPoint {
        public int X { get; private set; }
        public int Y { get; private set; }

        public MkAStarPoint(int x, int y) {
            X = x;
            Y = y;
        }

        public override bool Equals(object obj) {
            MkAStarPoint p = obj as MkAStarPoint;
            return p != null && p.X == X && p.Y == Y;
        }

        public override int GetHashCode() {
            return X * 7919 + Y;
        }

        public override string ToString() {
            return "[" + X + "," + Y + "]";
        }
    }
}
