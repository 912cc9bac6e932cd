using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mk.Common {
    /**
     * The A* grid over the battle floor. World (x,z) becomes grid (x,y); one grid unit is one node,
     * GridSize world units wide, and node (X,Y) covers grid [X,X+1) x [Y,Y+1).
     * Each node holds an obstruction mask: the permanent masks (floor obstacles) take bits 4-7,
     * other bits are dynamic obstructions that only PathToGoal(dynamicObstructions: true) avoids.
     */
    public class MkAStar {
        private static readonly MkLog log = new MkLog(typeof(MkAStar));

        public const int PermanentObstructionMasks = 0xF0;
        private const int FirstPermanentObstructionMask = 0x10;
        private static readonly float Sqrt2 = (float)Math.Sqrt(2);

        private readonly int[] obstructions;

        public MkAStar(Vector3 worldGridMinXZ, Vector3 worldGridMaxXZ, float gridSize) {
            WorldGridMinXZ = worldGridMinXZ;
            WorldGridMaxXZ = worldGridMaxXZ;
            GridSize = gridSize;
            Width = Math.Max(1, (int)Math.Ceiling((worldGridMaxXZ.x - worldGridMinXZ.x) / gridSize));
            Height = Math.Max(1, (int)Math.Ceiling((worldGridMaxXZ.z - worldGridMinXZ.z) / gridSize));
            obstructions = new int[Width * Height];
            WorldPlane = new Plane(Vector3.up, worldGridMinXZ);
        }

        public Vector3 WorldGridMinXZ { get; private set; }
        public Vector3 WorldGridMaxXZ { get; private set; }
        /** World units per grid unit. */
        public float GridSize { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        /** Grid units per node. */
        public int GridUnitSize { get { return 1; } }
        public float ScaleGridToUnits { get { return 1; } }
        /** The horizontal plane the grid lies in. */
        public Plane WorldPlane { get; private set; }

        #region Coordinates
        /** Throws ArgumentException for a point off the grid, or clips it when throwIfOffGrid is false. */
        public MkVector2 WorldToGrid(Vector3 worldPos, bool throwIfOffGrid = true) {
            MkVector2 grid = WorldToGridNoClip(worldPos);
            if (grid.x < 0 || grid.y < 0 || grid.x > Width || grid.y > Height) {
                if (throwIfOffGrid) {
                    throw new ArgumentException("WorldToGrid off grid " + worldPos);
                }
                return ClipGridPoint(grid);
            }
            return grid;
        }

        public MkVector2 WorldToGridNoClip(Vector3 worldPos) {
            return new MkVector2((worldPos.x - WorldGridMinXZ.x) / GridSize, (worldPos.z - WorldGridMinXZ.z) / GridSize);
        }

        public MkVector2 ClipGridPoint(MkVector2 grid) {
            return new MkVector2(Math.Min(Math.Max(grid.x, 0), Width), Math.Min(Math.Max(grid.y, 0), Height));
        }

        /** Clips to the grid first. */
        public Vector3 GridToWorld(MkVector2 grid) {
            return GridToWorldNoCheck(ClipGridPoint(grid));
        }

        public Vector3 GridToWorldNoCheck(MkVector2 grid) {
            return UnitToWorld(grid.x, grid.y);
        }

        public Vector3 UnitToWorld(float xUnit, float yUnit) {
            return new Vector3(WorldGridMinXZ.x + xUnit * GridSize, WorldGridMinXZ.y, WorldGridMinXZ.z + yUnit * GridSize);
        }

        /** The node holding a grid position, clipped to the grid. */
        public MkAStarPoint GetGridPoint(MkVector2 grid) {
            int x = Math.Min(Math.Max((int)Math.Floor(grid.x), 0), Width - 1);
            int y = Math.Min(Math.Max((int)Math.Floor(grid.y), 0), Height - 1);
            return new MkAStarPoint(x, y);
        }

        public MkVector2 GetPointCenter(MkAStarPoint point) {
            return new MkVector2(point.X + 0.5f, point.Y + 0.5f);
        }
        #endregion Coordinates

        #region Obstructions
        /** The mask of the index-th permanent obstruction kind (0 to 3). */
        public int CreatePermanentObstructionMask(int index) {
            return FirstPermanentObstructionMask << index;
        }

        public void SetObstructions(int gridX, int gridY, int mask) {
            obstructions[gridY * Width + gridX] |= mask;
        }

        public bool IsObstructed(int gridX, int gridY, bool dynamicObstructions) {
            if (gridX < 0 || gridY < 0 || gridX >= Width || gridY >= Height) {
                return true;
            }
            int mask = obstructions[gridY * Width + gridX];
            return (dynamicObstructions ? mask : mask & PermanentObstructionMasks) != 0;
        }

        /** Every node with any bit of mask set. */
        public List<MkAStarPoint> FindAllObstructedNodes(int mask) {
            List<MkAStarPoint> result = new List<MkAStarPoint>();
            for (int i = 0; i < obstructions.Length; i++) {
                if ((obstructions[i] & mask) != 0) {
                    result.Add(new MkAStarPoint(i % Width, i / Width));
                }
            }
            return result;
        }
        #endregion Obstructions

        #region Path
        public static Func<MkAStarPoint, MkAStarPoint, float> ComputeH_Euclidian { get; } =
            (a, b) => (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

        private static readonly int[] StepX = { 1, 1, 0, -1, -1, -1, 0, 1 };
        private static readonly int[] StepY = { 0, 1, 1, 1, 0, -1, -1, -1 };

        /**
         * Fills findPath with the cheapest 8-way route from start to goal that crosses no obstructed
         * node and cuts no obstructed corner; a step costs movingCost per grid unit, plus turnCost
         * when it changes direction. Routes longer than maxLength steps are not followed. When the
         * goal can't be reached the path leads to the reached node nearest the goal. Returns
         * whether the goal was reached.
         */
        public bool PathToGoal(MkAStarPoint start, MkAStarPoint goal, Func<MkAStarPoint, MkAStarPoint, float> computeH,
                float movingCost, float turnCost, bool dynamicObstructions, MkAStarPath findPath, int maxLength) {
            int n = Width * Height;
            float[] cost = new float[n];
            int[] from = new int[n];
            int[] steps = new int[n];
            int[] direction = new int[n];
            bool[] closed = new bool[n];
            for (int i = 0; i < n; i++) {
                cost[i] = float.PositiveInfinity;
                from[i] = -1;
            }
            int iStart = start.Y * Width + start.X;
            int iGoal = goal.Y * Width + goal.X;
            cost[iStart] = 0;
            direction[iStart] = -1;
            int iBest = iStart;
            float hBest = computeH(start, goal);
            PriorityQueue<int, float> open = new PriorityQueue<int, float>();
            open.Enqueue(iStart, hBest * movingCost);
            while (open.Count > 0) {
                int i = open.Dequeue();
                if (closed[i]) {
                    continue;
                }
                closed[i] = true;
                int x = i % Width, y = i / Width;
                float h = computeH(new MkAStarPoint(x, y), goal);
                if (h < hBest) {
                    hBest = h;
                    iBest = i;
                }
                if (i == iGoal) {
                    break;
                }
                if (steps[i] >= maxLength) {
                    continue;
                }
                for (int d = 0; d < 8; d++) {
                    int nx = x + StepX[d], ny = y + StepY[d];
                    if (IsObstructed(nx, ny, dynamicObstructions)) {
                        continue;
                    }
                    bool diagonal = StepX[d] != 0 && StepY[d] != 0;
                    if (diagonal && (IsObstructed(x + StepX[d], y, dynamicObstructions) || IsObstructed(x, y + StepY[d], dynamicObstructions))) {
                        continue;
                    }
                    int j = ny * Width + nx;
                    float c = cost[i] + movingCost * (diagonal ? Sqrt2 : 1f) + (direction[i] >= 0 && direction[i] != d ? turnCost : 0f);
                    if (c < cost[j]) {
                        cost[j] = c;
                        from[j] = i;
                        steps[j] = steps[i] + 1;
                        direction[j] = d;
                        open.Enqueue(j, c + computeH(new MkAStarPoint(nx, ny), goal) * movingCost);
                    }
                }
            }
            List<MkAStarPoint> path = findPath.Path;
            path.Clear();
            for (int i = iBest; i >= 0; i = from[i]) {
                path.Add(new MkAStarPoint(i % Width, i / Width));
            }
            path.Reverse();
            findPath.IsGoalReached = iBest == iGoal;
            if (!findPath.IsGoalReached) {
                log.Debug("PathToGoal goal ", goal, " not reached from ", start, ", nearest ", path[path.Count - 1]);
            }
            return findPath.IsGoalReached;
        }
        #endregion Path
    }
}
