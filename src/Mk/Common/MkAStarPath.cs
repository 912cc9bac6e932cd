using System.Collections.Generic;

namespace Mk.Common {
    /** The nodes MkAStar.PathToGoal found, start first; when the goal is not reached it ends at the node nearest the goal. */
    public class MkAStarPath {
        public readonly MkAStar AStar;
        private readonly List<MkAStarPoint> path = new List<MkAStarPoint>();

        public MkAStarPath(MkAStar aStar) {
            AStar = aStar;
        }

        public List<MkAStarPoint> Path { get { return path; } }

        public bool IsGoalReached { get; set; }

        public MkAStarPath Clone() {
            MkAStarPath clone = new MkAStarPath(AStar);
            clone.path.AddRange(path);
            clone.IsGoalReached = IsGoalReached;
            return clone;
        }

        public override string ToString() {
            return "MkAStarPath " + (IsGoalReached ? "reached " : "not reached ") + string.Join(" ", path);
        }
    }
}
