/*
 * Builds a grid pathfinder over the single tagged battle floor and marks as permanently obstructed
 * every grid node where a downward ray hits a collider on the obstruction layer. It can also
 * attach a debug GameObject that carries this component so the grid can be seen in the editor.
 * CreateAStar is static: it sizes the grid from the floor collider bounds, scans the obstacles,
 * and destroys the objects of all active GveAStar components. When debugVisible is set, it then
 * fills a new instance's fields with the grid, the obstructed nodes and the routing flag.
 * OnDrawGizmos uses those fields to draw grid lines, obstructed cells, the paths and the unit
 * movements, and it returns early while aStar is still null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Mk.Common;
using Mk.Common.Gamecore;

/// <summary>
/// ExecuteInEditMode makes Unity call this component's callbacks in the editor too, so the gizmos
/// draw without entering play mode.
/// </summary>
[ExecuteInEditMode]
public class GveAStar : MonoBehaviour {
    static readonly MkLog log = new MkLog(typeof(GveAStar));
    private class GveObstruction {
        public GameObject gameObject;
        public Vector3 worldMin;
        public Vector3 worldMax;
        public Vector3 floorMin;
        public Vector3 floorMax;
    }

    const bool Verbose = false;
    public GameObject battleFloor;
	public Collider aStarCollider;
	public MkAStar aStar;
	public bool enableEditorGizmoRouting;

	// DbgObstructions rasters are created from collider meshes. Affects placement.
	// Expensive to regenerate; on level up, generate new callbacks rather than having the AStar regenerate.
	List<GveObstruction> obstructions;

    /// <summary>
    /// Side length of one grid node in world units, passed to the MkAStar constructor along with
    /// the floor corners.
    /// </summary>
    public const float AStarGridSize = 2;
    private const string RayCastLayerName = "UI";
    private const bool useRayCast = true;
    /// <summary>
    /// Rays start this far above each sample point and travel straight down, so geometry lower than
    /// this height is hit from above.
    /// </summary>
    private const float ObstructionRayCastOriginElevation = 1000f;
    /// <summary>
    /// Sample count per node edge. The sampling loops run from 0 to this value inclusive, so a node
    /// gets up to 5 x 5 = 25 ray positions, including points on the edges it shares with its
    /// neighbours.
    /// </summary>
    private const int RaySuperSample = 4;

    private const bool DrawObstructorTestRays = false;
	private const bool DbgAddShortTermObstruction = false;
    private const bool DbgDrawObstructions = true;
    private const bool DbgDrawPath = true;
    private const bool DbgDrawMoveLinear = true;

	// Corner indices of a bounds rectangle in the XZ plane
	private const int Corner00 = 0;
	private const int Corner01 = 1;
	private const int Corner11 = 2;
	private const int Corner10 = 3;

	private List<MkAStarPoint> permanetObstructedNodes;
	private List<MkAStarPoint> shortTermObstructedNodes;
	public MkAStarPath currentPath;
	public IEnumerable<DbgUnitMovement> DbgUnitMovements = new List<DbgUnitMovement>();

	/// <summary>
	/// Returns the four corners of an XZ rectangle at height y, converted from the transform's
	/// local space to world space. The order 00, 01, 11, 10 walks around the rectangle, so
	/// consecutive entries form its edges.
	/// </summary>
	private static Vector3[] TransformBoundsXZToWorldCorners(Vector3 boundsMin, Vector3 boundsMax, float y, Transform transform) {
		Vector3[] corners = new Vector3[4];
		corners[Corner00] = transform.TransformPoint(new Vector3(boundsMin.x, y, boundsMin.z));
		corners[Corner01] = transform.TransformPoint(new Vector3(boundsMin.x, y, boundsMax.z));
		corners[Corner11] = transform.TransformPoint(new Vector3(boundsMax.x, y, boundsMax.z));
		corners[Corner10] = transform.TransformPoint(new Vector3(boundsMax.x, y, boundsMin.z));
		return corners;
	}

	/// <summary>
	/// Exactly one object must carry the GveBattleZoneFloor tag; with none or several, it throws
	/// InvalidOperationException before building anything. enableEditorGizmoRouting is only copied
	/// onto the debug instance.
	/// </summary>
	public static MkAStar CreateAStar(bool debugVisible, bool enableEditorGizmoRouting) {
		GameObject[] battleFloors = GameObject.FindGameObjectsWithTag("GveBattleZoneFloor");
		if (battleFloors.Length == 0) {
			throw new System.InvalidOperationException("No battle floor with tag GveBattleZoneFloor");
		} else if (1 < battleFloors.Length) {
			throw new System.InvalidOperationException(">1 battle floor with tag GveBattleZoneFloor");
		}
		GameObject battleFloor = battleFloors[0];

		// Handed to the debug instance as TestLines, which OnDrawGizmos reads as pairs of line
		// endpoints.
		List<Vector3> newLines = new List<Vector3>();

		Collider battleCollider = battleFloor.GetComponent<Collider>();
		if (battleCollider == null) {
            log.Error("CreateAStar to Collider on battleFloor ", battleFloor);
		}
		// The grid extent comes from the collider's world-space axis-aligned bounds, so a rotated
		// floor is covered by its enclosing box.
		Bounds battleBounds = battleCollider.bounds;
		long ms1 = MkUtil.TimeElapsedMs;

		// Get a floor y value to scan down to get collider heights
		float floorElevationBelow = 0f;
		// With floorElevationBelow at zero, the grid plane lies on the top face of the floor
		// bounds.
		float battleY = battleBounds.max.y + floorElevationBelow;

		// The normal convention is for (x,z) in world become (x,y) in node array
		MkAStar mAStar = new MkAStar(
			new Vector3(battleBounds.min.x, battleY, battleBounds.min.z),
			new Vector3(battleBounds.max.x, battleY, battleBounds.max.z),
			AStarGridSize
        );

		// The difference from ms1 is logged as the grid build time, and the time from here to
		// tFind as the obstruction time.
		long tAStar = MkUtil.TimeElapsedMs;

        List<MkAStarPoint> newPermanentlyObstructedNodes = null;
		// Stays null, so the debug instance's shortTermObstructedNodes is null and OnDrawGizmos
		// skips the yellow fill for it.
		List<MkAStarPoint> newDebugOnlyList = null;
		List<GveObstruction> newDebugObstructions = null;

        // When placing obstructions, we're doing a mesh collision with likely pretty simple meshes, so maybe rays ok.
        // With ray casts, we'd replace this with a super sample trace, and vote.
		newDebugObstructions = new List<GveObstruction>();
        // This value is written into every node a ray hits; FindAllObstructedNodes later collects
        // the nodes by PermanentObstructionMasks.
        int obstructionMask = mAStar.CreatePermanentObstructionMask(0);

        // Null turns the name filter off. When it is set, Equals requires an exact name match, not
        // a substring.
        string onlyIncludingNameContaining = null;
		List<GameObject> potentialRayCasteeObstacles = new List<GameObject>();
		int obstructionLayer = GveGameController.LayerBattleZoneObstructions;
		// This walks every active GameObject in the scene, not only roots; only objects on the
		// obstruction layer that carry a Collider are kept.
		foreach (GameObject sceneObject in GameObject.FindObjectsOfType<GameObject>()) {
            if (sceneObject.layer == obstructionLayer) {
				if (onlyIncludingNameContaining == null || onlyIncludingNameContaining.Equals(sceneObject.name)) {
					if (sceneObject.GetComponent<Collider>() != null) {
						potentialRayCasteeObstacles.Add(sceneObject);
					}
				}
            }
        }

        foreach (GameObject obstacleObject in potentialRayCasteeObstacles) {
			Collider rayCasteeCollider = obstacleObject.GetComponent<Collider>();

			// The obstruction rectangle, in node coordinates
			// Get all the nodes in the rectangle by casting rays,
			// and assigning the obstruction mask to its obstructed nodes
			MkVector2 colliderMinInNodeGrid = mAStar.WorldToGrid(rayCasteeCollider.bounds.min) * mAStar.ScaleGridToUnits;
			MkVector2 colliderMaxInNodeGrid = mAStar.WorldToGrid(rayCasteeCollider.bounds.max) * mAStar.ScaleGridToUnits;

			// For example, a min of 3.4 and a max of 5.2 give node indices 3 through 6 inclusive.
			int nodeMinX = (int)Math.Floor(colliderMinInNodeGrid.x);
			int nodeMaxX = (int)Math.Ceiling(colliderMaxInNodeGrid.x);
			int nodeMinY = (int)Math.Floor(colliderMinInNodeGrid.y);
			int nodeMaxY = (int)Math.Ceiling(colliderMaxInNodeGrid.y);

			// Collider max of exactly 1.0 causes nodeMaxX to be 1.0 (x index overrun)
			if (nodeMaxX == mAStar.Width) {
				nodeMaxX = mAStar.Width-1;
			}
			if (nodeMaxY == mAStar.Height) {
				nodeMaxY = mAStar.Height-1;
			}

			// The mask holds only this object's own layer, so rays hit any collider on that layer,
			// not just obstacleObject; overlapping obstacles mark the same nodes, which does no
			// harm.
			int rayCastExpectedLayerMask = 1 << obstacleObject.layer;

			// Spacing of the samples in node units: 0.25 when RaySuperSample is 4.
			float RayNodeSubSamples = 1f/RaySuperSample;
			// Added to each sample's world point to lift the ray origin 1000 units above it.
			Vector3 aboveGroundRaySource = new Vector3(0f, ObstructionRayCastOriginElevation, 0f);
			Vector3 downRayDirection = new Vector3(0f, -1f, 0f);

			// if any dimension is 1f, one column/row includes all samples
			// this loop might not be precise enough for complex obstruction geometry chaecks
			for (int gridY = nodeMinY; gridY <= nodeMaxY; gridY++) {
				for (int gridX = nodeMinX; gridX <= nodeMaxX; gridX++) {

					bool madeObstruction = false;
					// The loops stop at the first hit, so a node costs between 1 and 25 rays
					// depending on how soon one lands on the obstacle.
					for (int xSuper = 0; xSuper <= RaySuperSample && !madeObstruction; xSuper++) {
						for (int ySuper = 0; ySuper <= RaySuperSample && !madeObstruction; ySuper++) {

							// Example: gridX 3 with xSuper 2 gives (12 + 2) * 0.25 = 3.5, the
							// middle of node 3; xSuper 4 gives 4.0, the edge shared with node 4.
							float xUnitSample = (gridX*RaySuperSample + xSuper) * RayNodeSubSamples;
							float yUnitSample = (gridY*RaySuperSample + ySuper) * RayNodeSubSamples;
							Vector3 rayWorldOrigin = mAStar.UnitToWorld(xUnitSample, yUnitSample);
							Ray ray = new Ray(rayWorldOrigin + aboveGroundRaySource, downRayDirection);
							RaycastHit rayCastHit;
							// The distance is unlimited, and only the layer mask limits which
							// colliders count as a hit.
							if (Physics.Raycast(ray, out rayCastHit, Mathf.Infinity, rayCastExpectedLayerMask)) {
								mAStar.SetObstructions(gridX, gridY, obstructionMask);
								madeObstruction = true;
							} else {
							}
						}
					}
				}
			}
		}

		// Runs once after all obstacles are rasterized, so the list holds every node marked by any
		// obstacle.
		newPermanentlyObstructedNodes = mAStar.FindAllObstructedNodes(MkAStar.PermanentObstructionMasks);
		long tFind = MkUtil.TimeElapsedMs;

        // Runs even when debugVisible is false, so calling CreateAStar always removes earlier
        // debug objects from the scene.
        DestroyAllDebugAStar();

        if (debugVisible) {
            GameObject debugAStarObject = new GameObject("AStar " + battleFloor.name);

            // Parented under the floor, with its position set to the grid centre between the world
            // min and max XZ corners.
            debugAStarObject.transform.parent = battleFloor.transform;
            debugAStarObject.transform.localRotation = Quaternion.identity;
            debugAStarObject.transform.position = (mAStar.WorldGridMinXZ + mAStar.WorldGridMaxXZ) * 0.5f;
            // localScale defaults to 1,1,1
            int rayLayer = LayerMask.NameToLayer(RayCastLayerName);
            debugAStarObject.layer = rayLayer;

            // A zero-height box covering the floor's XZ extent on the UI layer, stored as the
            // instance's aStarCollider.
            BoxCollider gridCollider = debugAStarObject.AddComponent<BoxCollider>();
            gridCollider.size = new Vector3(battleBounds.size.x, 0, battleBounds.size.z);
            GveAStar debugGveAStar = debugAStarObject.AddComponent<GveAStar>();

			// Be careful to pass circular references to the AStar after village parenting performed so that
			// script instances are not copied.
            debugGveAStar.battleFloor = battleFloor;
            debugGveAStar.aStarCollider = gridCollider;
			debugGveAStar.aStar = mAStar;
			debugGveAStar.enableEditorGizmoRouting = enableEditorGizmoRouting;
			debugGveAStar.obstructions = newDebugObstructions;
			debugGveAStar.permanetObstructedNodes = newPermanentlyObstructedNodes;
			debugGveAStar.shortTermObstructedNodes = newDebugOnlyList;
			debugGveAStar.TestLines = newLines;
        }
        // Logs the grid build time and the obstruction scan time in milliseconds.
        log.Debug("CreateAStar build ", (tAStar - ms1), " ms, add obstructions ", (tFind - tAStar), " ms");
        return mAStar;
    }

    /// <summary>
    /// Destroys the whole GameObject of each active GveAStar, not only the component.
    /// DestroyImmediate also works in edit mode, where Destroy is not allowed.
    /// </summary>
    public static void DestroyAllDebugAStar() {
        GveAStar[] otherGves = GameObject.FindObjectsOfType<GveAStar>();
        foreach (GveAStar gve in otherGves) {
            DestroyImmediate(gve.gameObject);
        }
    }
    // Use this for initialization
    void Start () {
    }
    /// <summary>
    /// Thickness of the gizmo cubes that fill obstructed cells.
    /// </summary>
    const float gizmoBlockFillHeight = 0.08f;

    /// <summary>
    /// Grid coordinates set through SetPathStart and SetPathGoal and used by the editor route drawn
    /// in OnDrawGizmos.
    /// </summary>
    MkVector2 PathStart;
    MkVector2 PathGoal;
    /// <summary>
    /// Replaced by ShowPaths; the empty default makes the paths loop in OnDrawGizmos draw nothing.
    /// </summary>
    IEnumerable<MkAStarPath> paths = new List<MkAStarPath>();
    /// <summary>
    /// Lines sit 0.15 above the grid plane. Cubes are centred at 0.04 with a height of 0.08, so
    /// their tops at 0.08 stay below the lines.
    /// </summary>
    readonly Vector3 gizmoDrawOffset = new Vector3(0f, 0.15f, 0f);
    readonly Vector3 gizmoBlockDrawOffset = new Vector3(0f, 0.04f, 0f);
    public List<Vector3> TestLines;

	/// <summary>
	/// Searches with a Euclidean heuristic, a move cost of 3, no turn cost, dynamic obstructions on
	/// and no length cap. It stores the result in currentPath even when the goal is not reached and
	/// returns the found flag.
	/// </summary>
	bool FindPath(MkVector2 start, MkVector2 goal) {
		log.AssertTrue(enableEditorGizmoRouting, "FindPath with aStarEditorRouting false");
		MkAStarPath findPath = new MkAStarPath(aStar);
		bool dynamicObstructions = true;
		int maxLength = Int32.MaxValue;
		float movingCost = 3.0f;
		float turnCost = 0.0f;
        bool foundPath = aStar.PathToGoal(
            aStar.GetGridPoint(start),
            aStar.GetGridPoint(goal),
            MkAStar.ComputeH_Euclidian,
            movingCost,
            turnCost,
            dynamicObstructions,
            findPath,
            maxLength);

		currentPath = findPath;
		return foundPath;
	}

	public void ShowPaths(IEnumerable<MkAStarPath> newPaths) {
		// The LINQ query is deferred, so newPaths is read and each path cloned again every time
		// paths is enumerated, which is on every gizmo redraw.
		paths = from x in newPaths select x.Clone();
	}

	public void SetPathStart(Vector2 pathStart) {
		PathStart = new MkVector2(pathStart);
	}

	public void SetPathGoal(Vector2 pathGoal) {
		PathGoal = new MkVector2(pathGoal);
	}

	// Draw gizmos for named list of nodes
	void FillNodes(IEnumerable<MkAStarPoint> nodes) {
		// Each node covers the unit cell from (X, Y) to (X+1, Y+1). The cube centre is the
		// midpoint of opposite corners, and its size comes from the cell's edge lengths in world
		// space; the caller sets the colour.
		foreach(MkAStarPoint obstructed in nodes) {
			// This world line is a rough estimate. A world point in the center might measure to 0.992
			Vector3 p00 = aStar.UnitToWorld(obstructed.X + 0, obstructed.Y + 0);
			Vector3 p10 = aStar.UnitToWorld(obstructed.X + 1, obstructed.Y + 0);
			Vector3 p01 = aStar.UnitToWorld(obstructed.X + 0, obstructed.Y + 1);
			Vector3 p11 = aStar.UnitToWorld(obstructed.X + 1, obstructed.Y + 1);
			Vector3 blockCenter = Vector3.Lerp(p00, p11, 0.5f);
			Vector3 blockSize = new Vector3(Math.Abs(p10.x - p00.x), gizmoBlockFillHeight, Math.Abs(p01.z - p00.z));
			Gizmos.DrawCube(blockCenter + gizmoBlockDrawOffset, blockSize);
		}
	}

    void OnDrawGizmos() {
        // Set up the logger before any drawing code can log.
        GveGameController.InitLogger();

		if (aStar == null) {
			return;
		}

		// Looks bright on terrain
        Vector3 topLeft = aStar.UnitToWorld(0, 0);
        Vector3 topRight = aStar.UnitToWorld(aStar.Width, 0);
        Vector3 botLeft = aStar.UnitToWorld(0, aStar.Height);
        Vector3 botRight = aStar.UnitToWorld(aStar.Width, aStar.Height);

        Gizmos.color = Color.blue;
        // Running to Width inclusive draws Width+1 lines: Width 10 gives 11 lines at fractions 0,
        // 0.1, up to 1.
        for (int x = 0; x <= aStar.Width; x++) {
            float fractionX = ((float)x) / aStar.Width;
            Vector3 columnLineStart = Vector3.Lerp(topLeft, topRight, fractionX);
            Vector3 columnLineEnd = Vector3.Lerp(botLeft, botRight, fractionX);
            Gizmos.DrawLine(columnLineStart + gizmoDrawOffset, columnLineEnd + gizmoDrawOffset);
        }
        for (int y = 0; y <= aStar.Height; y++) {
            float fractionY = ((float)y) / aStar.Height;
            Vector3 rowLineStart = Vector3.Lerp(topLeft, botLeft, fractionY);
            Vector3 rowLineEnd = Vector3.Lerp(topRight, botRight, fractionY);
            Gizmos.DrawLine(rowLineStart + gizmoDrawOffset, rowLineEnd + gizmoDrawOffset);
        }

		// Permanent obstructions are filled dark red and short-term ones yellow.
		if (permanetObstructedNodes != null) {
            Gizmos.color = new Color(0.6f, 0.0f, 0.0f);
			FillNodes(permanetObstructedNodes);
		}
		if (shortTermObstructedNodes != null) {
            Gizmos.color = Color.yellow;
			FillNodes(shortTermObstructedNodes);
		}

		if (this.enableEditorGizmoRouting) {
			if (!this.PathStart.Equals(Vector3.zero)) {
				Vector3 startWorld = aStar.GridToWorld(this.PathStart);
				Vector3 goalWorld = aStar.GridToWorld(this.PathGoal);

                Gizmos.color = Color.grey;
				Gizmos.DrawLine(startWorld + gizmoDrawOffset, goalWorld + gizmoDrawOffset);

				// Debug draw the path that was found
				FindPath(this.PathStart, this.PathGoal);
				MkAStarPath lPath = this.currentPath;
				if (lPath != null && lPath.Path.Count > 0) {
                    Gizmos.color = (lPath.IsGoalReached) ? Color.green : new Color(1f, 0.5f, 0f);
					MkAStarPoint last = lPath.Path[0];
					// Adding 0.5 moves from the node's corner to its centre.
					Vector3 lastNodeWorld = aStar.UnitToWorld(last.X + 0.5f, last.Y + 0.5f);
					for (int i = 1; i < lPath.Path.Count; i++) {
						MkAStarPoint node = lPath.Path[i];
						Vector3 nodeWorld = aStar.UnitToWorld(node.X + 0.5f, node.Y + 0.5f);
						Gizmos.DrawLine(lastNodeWorld + gizmoDrawOffset, nodeWorld + gizmoDrawOffset);
						last = node;
						lastNodeWorld = nodeWorld;
					}
				}

				// Debug draw other lines
				List<Vector3> lines = this.TestLines;
				if (lines != null) {
                    Gizmos.color = Color.yellow;
					// The entries are used as consecutive endpoint pairs: 0-1, then 2-3, and so
					// on.
					for (int i = 0; i < lines.Count; i += 2) {
						Gizmos.DrawLine(lines[i], lines[i+1]);
					}
				}
			}
		}
		// Paths handed in through ShowPaths are drawn whether or not editor routing is enabled.
		foreach (MkAStarPath p in this.paths) {
			if (p.Path.Count > 0) {
                Gizmos.color = (p.IsGoalReached) ? Color.green : new Color(1f, 0.5f, 0f);
				MkAStarPoint last = p.Path[0];
				Vector3 lastNodeWorld = aStar.UnitToWorld(last.X + 0.5f, last.Y + 0.5f);
				for (int i = 1; i < p.Path.Count; i++) {
					MkAStarPoint node = p.Path[i];
					Vector3 nodeWorld = aStar.UnitToWorld(node.X + 0.5f, node.Y + 0.5f);
					Gizmos.DrawLine(lastNodeWorld + gizmoDrawOffset, nodeWorld + gizmoDrawOffset);
					last = node;
					lastNodeWorld = nodeWorld;
				}
			}
		}

		// For each unit: velocity and current obstructions in yellow, right-side adjacent nodes in
		// blue, stationary obstructions in orange.
		foreach (DbgUnitMovement moveInfo in this.DbgUnitMovements) {
			// Draw the obstructions
			Gizmos.color = Color.yellow;
			this.FillNodes(moveInfo.Obstruction.VelocityObstruction);
			this.FillNodes(moveInfo.Obstruction.CurrentObstruction);
            Gizmos.color = Color.blue;
            this.FillNodes(moveInfo.Obstruction.RightSideAdjacent);

            Gizmos.color = new Color(1f, 0.5f, 0f);
			this.FillNodes(moveInfo.Obstruction.StationaryObstruction);

			MkAStarPath movePath = moveInfo.Path;

			// Draw the animation, if there is one.
			if (moveInfo.MoveAnimationLinear != null) {
				MkAnimation aMove = moveInfo.MoveAnimationLinear;
	            // Green when the path reached the goal, red when it did not, and yellow when there
	            // is no path.
	            Gizmos.color = (movePath != null) ? ((movePath.IsGoalReached) ? Color.green : new Color(1f, 0.0f, 0f)) : Color.yellow;
				log.AssertTrue(aMove.ClipType == MkAnimation.MkClipType.MoveForward, "moveForward wrong clip type ", aMove.ClipType);
				// Two segments per grid unit of travel, so a length of 3.2 gives 7 segments.
				// Positions are sampled at equal time fractions, with Duration in seconds
				// converted to the millisecond clock of TStart.
				float pathLength = (aMove.PEnd.Grid - aMove.PStart.Grid).magnitude;
				int segments = (int)System.Math.Ceiling(pathLength*2);
				Vector3 startNow = aStar.GridToWorld(aMove.ComputePosition(aMove.TStart).Grid);
				float durationSeconds = aMove.Duration;
				for (int seg = 1; seg <= segments; seg++) {
					float durationNowSeconds = durationSeconds*seg/segments;
					long tNow = aMove.TStart + (int)Math.Round(durationNowSeconds*1000);
					MkAStarUnitPosition positionNow = aMove.ComputePosition(tNow);
					Vector3 endNow = aStar.GridToWorld(positionNow.Grid);
					Gizmos.DrawLine(startNow + gizmoDrawOffset, endNow + gizmoDrawOffset);
					startNow = endNow;
				}
			}

			// Draw the path
			if (movePath != null && movePath.Path.Count > 0) {
                Gizmos.color = (movePath.IsGoalReached) ? Color.green : new Color(1f, 0.5f, 0f);
				MkAStarPoint lastPosition = movePath.Path[0];
				// GetPointCenter gives the node centre here, where the other loops add 0.5 to the
				// node indices.
				Vector3 lastNodeWorld = aStar.GridToWorld(aStar.GetPointCenter(lastPosition));
				for (int i = 1; i < movePath.Path.Count; i++) {
					MkAStarPoint position = movePath.Path[i];
					Vector3 nodeWorld = aStar.GridToWorld(aStar.GetPointCenter(position));
					Gizmos.DrawLine(lastNodeWorld + gizmoDrawOffset, nodeWorld + gizmoDrawOffset);
					lastPosition = position;
					lastNodeWorld = nodeWorld;
				}
			}
		}
    }

    void Update() {
		if (this.aStar == null) {
			return;
		}
    }

    void OnGui() {
    }

}
