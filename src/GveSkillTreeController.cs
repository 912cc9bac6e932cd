/*
 * Embeds a separately loaded skill-tree prefab in a UI panel and draws it through its own camera,
 * limited to the panel's normalized screen area. Pointer events on the panel pan that camera,
 * start fling scrolling, and select skills. Create loads the prefab, computes the viewport and
 * calls Init, which sets up the camera, layers and lights and clears the selection through the
 * callback. Drag events project pointer positions onto the tree's drag plane and move the camera
 * by the difference from the drag start, clamped to the skill bounds. When a drag ends, a sampled
 * velocity may start a fling that Update slows each frame. Clicks select the nearest skill, and
 * repeated clicks on the selected skill spawn short-lived running units that Update animates and
 * removes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;
using Mk.Common;
using Mk.Common.Util;
using Mk.Common.Gamecore;
using Mk.Common.Gve;
using Mk.Common.GveInterface;
using Gve;

public class GveSkillTreeController
    : MonoBehaviour
    , IPointerDownHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, ICancelHandler
{
	static readonly MkLog log = new MkLog(typeof(GveSkillTreeController));

	public static readonly string FirstSkillProductId = MkSkill.GetProductId(63);

	const bool Verbose = false;
	const bool VerboseViewport = false;
	const bool DbgEnableDoubleClickUnlock = false;
	const bool DbgEnableUnitEasterEgg = true;
	/// <summary>
	/// With the easter egg on, a unit spawns on every fifth click on the already selected skill,
	/// because OnPointerClick tests the running count modulo this value.
	/// </summary>
	const int DbgUnitEasterEggNClicks = 5;
	const bool DbgUnitEasterEggRandomAttack = false;
	
	static MkAtomicBool dbgWriteSkillsCSVDone = new MkAtomicBool(false);

	// Constants

	const int VelocitySampleMinDurationMs = 20;
	/// <summary>
	/// Minimum and preferred spans, in milliseconds, of recent samples that UIEndTouchIsFling
	/// passes to GetVelocity.
	/// </summary>
	const int VelocitySamplePreferredDurationMs = 50;

	// Inspector references

	GameObject skillTreeRoot;
	GveSkillTree skillTree;
	/// <summary>
	/// Panel area in normalized 0..1 screen units, used as the skill-tree camera's rect.
	/// </summary>
	Rect viewport;

	GameObject Tech;
	Camera SKillTreeCamera;
	OnSelectSkill onSelectSkill;

	/// <summary>
	/// UpdateDrag acts only in Dragging or Fling. In any other mode it logs an error and returns
	/// true.
	/// </summary>
	Mode UIMode = Mode.Idle;
	/// <summary>
	/// Drag-plane point under the pointer when the drag began. Each camera move uses the difference
	/// from this point, so the grabbed point stays under the pointer unless the camera is clamped
	/// at an edge.
	/// </summary>
	Vector3 dragInterceptStart;
	/// <summary>
	/// Screen position that Update moves along by flingMouseVelocity during a fling.
	/// </summary>
	Vector2 flingMousePosition;
	Vector2 flingMouseVelocity;

	/// <summary>
	/// Holds at most ten position/time samples of the pointer.
	/// </summary>
	readonly MkVelocitySample mouseVelocitySample = new MkVelocitySample(/*maxSamples*/ 10, /*initialSample*/ 0);

	/// <summary>
	/// Units spawned by the click easter egg. UpdateUnits drives them and removes each one after 30
	/// seconds.
	/// </summary>
	readonly List<UnitAnimator> Units = new List<UnitAnimator>();
	int dbgEasterEggNClicks = 0;

	public delegate void OnSelectSkill(GveSkillTree.GveSkill skill);

	/// <summary>
	/// Throws ArgumentException when the prefab at the resource path cannot be loaded or
	/// instantiated.
	/// </summary>
	public static GveSkillTreeController Create(Canvas canvas, GameObject panelSkillTree, OnSelectSkill onSelectSkill)
	{
		RectTransform rt = panelSkillTree.GetComponent<RectTransform>();

		// Order corners are in: http://docs.unity3d.com/ScriptReference/RectTransform.GetWorldCorners.html
		Vector3[] corners = new Vector3[4];
		// The world corners are divided by the screen size below, so they are used as pixel
		// positions. For example, a corner at (480, 270) on a 1920x1080 screen becomes (0.25,
		// 0.25).
		rt.GetWorldCorners(corners);

		Camera uiCamera = GveUtil.FindChild(canvas.gameObject, "UI Camera").GetComponent<Camera>();

		// Convert the corners from screen pixels to normalized (viewport) coordinates
		Rect viewport = GveUtil.CornersToRect(corners.Select(x => new Vector3(x.x / Screen.width, x.y / Screen.height)).ToList());

		// For the UI camera, exclude the SkillTree layer, so that when the skill tree is overlaid on the UI camera, the two will not both try to render the skill tree.
		uiCamera.cullingMask &= ~(int)GveGameController.LayerSkillTreeMask;

		// Instantiate the skill tree

		GameObject skillTreeRoot;
		string path = "SkillTree/SkillTree";
		try
		{
			skillTreeRoot = Instantiate(Resources.Load<GameObject>(path));
		}
		catch (Exception x)
		{
			throw new ArgumentException("GveSkillTreeController.Create failed to load " + path + "; " + x);
		}
		skillTreeRoot.name = "SkillTree";

		// Attach the component to the UI panel
		GveSkillTreeController skillTreeController = panelSkillTree.AddComponent<GveSkillTreeController>();
		// Init runs immediately after AddComponent, so the fields are set before any Unity
		// callback reaches the component.
		skillTreeController.Init(skillTreeRoot, viewport, onSelectSkill);
		return skillTreeController;
	}

	void Start()
	{
	}

	void Init(GameObject skillTreeRoot, Rect viewport, OnSelectSkill onSelectSkill)
	{
		this.skillTreeRoot = skillTreeRoot;
		this.viewport = viewport;
		this.onSelectSkill = onSelectSkill;

		Tech = GveUtil.FindChild(skillTreeRoot, "Tech");
		SKillTreeCamera = GveUtil.FindComponent<Camera>(Tech, "Main Camera");

		skillTree = GveUtil.FindChild(skillTreeRoot, "SkillTreeController").GetComponent<GveSkillTree>();
		if (skillTree == null)
		{
			log.Error("Init SkillTreeController does not have GveSkillTree script; please add it in the editor");
			// Returns before any camera or layer setup, so the component is not left
			// half-configured.
			Destroy(this);
			return;
		}
		skillTree.EnableTestUI = false;

		// Render the skill tree into the panel's viewport
		SKillTreeCamera.rect = viewport;
		// Depth 1 draws this camera after cameras of lower depth. With the mask below, it renders
		// only the skill-tree layer, inside the panel rect.
		SKillTreeCamera.depth = 1;
		SKillTreeCamera.cullingMask = GveGameController.LayerSkillTreeMask;
		SKillTreeCamera.transparencySortMode = TransparencySortMode.Orthographic;

		// Everything under the prefab is moved to the skill-tree layer so the camera mask and the
		// light masks below both match it.
		GveUtil.SetLayerRecursive(skillTreeRoot.transform, GveGameController.LayerSkillTree);

		foreach (Light light in Tech.GetComponentsInChildren<Light>())
		{
			light.cullingMask = GveGameController.LayerSkillTreeMask;
		}

		// Clear the UI initially
		onSelectSkill(null);
	}

	public void Show()
	{
		SKillTreeCamera.enabled = true;
	}

	public void Hide()
	{
		SKillTreeCamera.enabled = false;
	}

	void Update()
	{
		switch (UIMode)
		{
			case Mode.Fling:
				flingMousePosition += flingMouseVelocity * Time.deltaTime;
				// Slows by 10 inches per second each second. At 160 dpi that is 1600 px/s², so a
				// fling at 800 px/s stops after about 0.5 s.
				float decelerate = (10 * Screen.dpi) * Time.deltaTime;
				float mag = flingMouseVelocity.magnitude;
				float newMag = Mathf.Max(mag - decelerate, 0);
				flingMouseVelocity *= newMag / mag;
				// The step is applied before the stop check, so the final decayed movement still
				// moves the camera. Hitting a bounds edge also ends the fling.
				if (UpdateDrag(flingMousePosition) || newMag == 0)
				{
					// Stop when the fling velocity has decayed or hit the edge
					UIMode = Mode.Idle;
				}
				break;
		}

		// Units are updated every frame whatever the drag mode.
		UpdateUnits();
	}

	Vector3 InterceptDragPlane(Vector2 eventPosition)
	{
		Ray ray = SKillTreeCamera.ScreenPointToRay(eventPosition);

		float hit;
		// Throws when the ray from the camera misses the plane, so every caller depends on the
		// pointer ray crossing it.
		if (!skillTree.DragPlane.Raycast(ray, out hit)) throw new ArgumentException("InterceptDragPlane no intercept " + ray + " to " + skillTree.DragPlane);
		return ray.GetPoint(hit);
	}

	void UIStartMouseVelocitySample(Vector2 eventPosition)
	{
		mouseVelocitySample.Clear();
		UIAddMouseVelocitySample(eventPosition);
	}

	void UIAddMouseVelocitySample(Vector2 eventPosition)
	{
		mouseVelocitySample.AddSample(eventPosition, MkUtil.TimeElapsedMs);
	}

	bool UIEndTouchIsFling()
	{
		Vector2 v = mouseVelocitySample.GetVelocity(MkUtil.TimeElapsedMs, VelocitySampleMinDurationMs, VelocitySamplePreferredDurationMs);

		// The threshold is one inch per second of screen travel, for example 160 px/s at 160 dpi.
		// Slower releases clear the stored velocity and give no fling.
		float minVelocity = 1 * Screen.dpi;
		if (v.magnitude < minVelocity)
		{
			flingMouseVelocity = Vector2.zero;
			return false;
		}

		flingMouseVelocity = v;
		return true;
	}

	bool UpdateDrag(Vector2 eventPosition)
	{
		if (UIMode == Mode.Dragging || UIMode == Mode.Fling)
		{
			Vector3 dragPosition = InterceptDragPlane(eventPosition);
			// Both points lie on the drag plane, so the offset is parallel to it.
			Vector3 cameraOffset = dragInterceptStart - dragPosition;		// move camera relative to the grid, so dx = start - new

			// Move only the camera, so objects retain the same position
			return AddCameraOffset(cameraOffset);
		}

		log.Error("UpdateDrag wrong mode " + UIMode);
		return true;
	}

	/// <summary>
	/// Clamps x and z separately to the skill bounds and leaves y as it is. For example, with a
	/// minimum x of -10, a camera at x -8 and an offset of -5, the camera lands at -10 and the
	/// method returns true.
	/// </summary>
	bool AddCameraOffset(Vector3 offset)
	{
		Vector3 newLocalPosition = SKillTreeCamera.transform.localPosition + offset;

		bool hitEdge = false;

		if (newLocalPosition.x < skillTree.SkillTreeData.SkillsBoundsMin.x)
		{
			newLocalPosition.x = skillTree.SkillTreeData.SkillsBoundsMin.x;
			hitEdge = true;
		}

		if (newLocalPosition.z < skillTree.SkillTreeData.SkillsBoundsMin.z)
		{
			newLocalPosition.z = skillTree.SkillTreeData.SkillsBoundsMin.z;
			hitEdge = true;
		}

		if (newLocalPosition.x > skillTree.SkillTreeData.SkillsBoundsMax.x)
		{
			newLocalPosition.x = skillTree.SkillTreeData.SkillsBoundsMax.x;
			hitEdge = true;
		}

		if (newLocalPosition.z > skillTree.SkillTreeData.SkillsBoundsMax.z)
		{
			newLocalPosition.z = skillTree.SkillTreeData.SkillsBoundsMax.z;
			hitEdge = true;
		}

		SKillTreeCamera.transform.localPosition = newLocalPosition;
		return hitEdge;
	}

	/// <summary>
	/// Places the unit 20 units back from the clicked drag-plane point along a random direction.
	/// Its grid position takes the world x and z.
	/// </summary>
	void CreateUnit(MkCharacter character, Vector2 position2D)
	{
		bool startWithShield = false;

		// Create a unit behind the click point
		Vector3 dragPlanePoint = InterceptDragPlane(position2D);

		MkVector2 forward = new MkVector2(MkUtil.RandomDirection());

		Vector3 position = dragPlanePoint - (20 * new Vector3(forward.x, 0, forward.y));
		GveCharacter unit = GveCharacter.Create(null/*ControllerAI*/,
			character,
			position,
			Quaternion.identity,
			"TestDude", skillTreeRoot.transform, null/*Material*/, GveGameController.LayerSkillTree, startWithShield);

		// Create its animation queue
		MkAStarUnitPosition gridPosition = new MkAStarUnitPosition(new MkVector2(position.x, position.z), forward);
		UnitAnimator unitAnimator = new UnitAnimator(unit, gridPosition);

		Units.Add(unitAnimator);
	}

	void UpdateUnits()
	{
		long tNow = MkUtil.TimeElapsedMs;

		// Keep idle units running, animate them, and destroy them after 30 seconds
		for (int i = Units.Count - 1; i >= 0; --i)
		{
			UnitAnimator u = Units[i];

			if (u.Animation == null)
			{
				// The shown methods only assign new animations, so this starts, on the unit's
				// first update, a run of 100 meters along its facing.
				u.PlayRun(tNow, 100/*meters*/ * u.AnimationQueue.ComputePosition(tNow).Forward);
			}

			u.Unit.UpdateAnimate(tNow);

			// 30000 ms is 30 seconds after the unit was created.
			if (tNow - u.TCreate > 30000)
			{
				u.Destroy();
				Units.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Holds one spawned character together with its animation queue and the animation currently
	/// playing on it.
	/// </summary>
	class UnitAnimator
	{
		public readonly long TCreate;
		public readonly GveCharacter Unit;
		public MkAnimation Animation { get; private set; }
		public readonly MkAnimationQueue AnimationQueue;
		List<MkAttack> attacksWithMotion;

		public UnitAnimator(GveCharacter Unit, MkAStarUnitPosition gridPosition)
		{
			this.TCreate = MkUtil.TimeElapsedMs;

			this.Unit = Unit;
			AnimationQueue = new MkAnimationQueue((MkAStar)null, gridPosition);
			// Only attacks that have a motion can be played by PlayRandomAttack. An empty list is
			// logged here and later makes PlayRandomAttack do nothing.
			attacksWithMotion = Unit.Character.GetAllAttacks().Where(x => x.AttackMotion != null).ToList();
			if (attacksWithMotion.Count == 0)
			{
				log.Error("UnitAnimator zero motion clips for " + Unit.Character);
			}
		}

		/// <summary>
		/// Channel in-place
		/// </summary>
		public void PlayChanneling(long tNow, float duration)
		{
			const float easeIn = 0.5f;
			const float easeOut = 0.5f;
			Animation = new MkAnimationIdle(AnimationQueue, tNow, AnimationQueue.ComputePosition(tNow), "Channel_X_F_P1_1", duration, easeIn, easeOut, duration);
			StartAnimation(tNow);
		}

		public void PlayRandomAttack(long tNow)
		{
			// Starts a new attack only when there is no animation or the previous one has ended.
			if (Animation == null || Animation.TEnd < tNow)
			{
				if (attacksWithMotion.Count > 0)
				{
					// Shuffles in place and takes the first entry, which picks a random attack.
					MkUtil.Shuffle(attacksWithMotion);
					Animation = new MkAnimationBatchMotion(AnimationQueue, tNow, AnimationQueue.ComputePosition(tNow), 
						attacksWithMotion[0].AttackMotion,
						/*easeIn*/ 0.5f, /*speedRatio*/ 1, MkAStarUnitPosition.NotSet, 0);
					StartAnimation(tNow);
				}
			}
		}

		/// <summary>
		/// Move by an offset in meters
		/// </summary>
		public void PlayRun(long tNow, MkVector2 moveOffset)
		{
			MkAStarUnitPosition unitPosition = AnimationQueue.ComputePosition(tNow);

			MkMovePathLinear Path = new MkMovePathLinear();
			Path.Create(unitPosition.Grid, unitPosition.Grid + moveOffset);
			float distance = Path.EndDistance;

			// For example, a 100 m path gives 20 m/s, so the run always takes five seconds
			// whatever its length.
			float speed = distance / 5/*sec*/;			// Just travel in 5 seconds

			Animation = new MkAnimationMoveLinear(AnimationQueue, tNow,
				unitPosition,
				speed,
				/*startDistance*/ 0,
				/*endDistance*/ distance,
				Path,
				5/*sec*/);

			StartAnimation(tNow);
		}

		void StartAnimation(long tNow)
		{
			MkGameAction2AnimateMovePath animate = new MkGameAction2AnimateMovePath();
			animate.Init(tNow, Unit.Character.Id, Animation);
			// The animation reaches the unit as a game action rather than being set on it
			// directly.
			Unit.ExecuteAction(animate);
		}

		public void Destroy()
		{
			GameObject.Destroy(Unit.gameObject);
		}

		public override string ToString()
		{
			return Unit.ToString();
		}
	}

	enum Mode
	{
		Idle = 0,
		Dragging,
		Fling
	}

	public void SetSelectedSkill(GveSkillTree.GveSkill skill)
	{
		skillTree.SetSelected(skill);
	}

	#region IPointerDown, IPointerClick, IDrag, IEndDrag


	public void OnPointerDown(PointerEventData eventData)
	{
		if (IsMultiTouch(eventData)) return;

		// A new touch resets the mode, which stops any fling in progress.
		UIMode = Mode.Idle;
		UIStartMouseVelocitySample(eventData.position);
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		if (IsMultiTouch(eventData)) return;

		dragInterceptStart = InterceptDragPlane(eventData.position);
		UIMode = Mode.Dragging;

		UIAddMouseVelocitySample(eventData.position);
		// Clears the samples and seeds them with this position, so the release velocity is
		// measured from the start of the drag.
		UIStartMouseVelocitySample(eventData.position);
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (IsMultiTouch(eventData)) return;

		UIAddMouseVelocitySample(eventData.position);
		UpdateDrag(eventData.position);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (IsMultiTouch(eventData)) return;
		// A pointer-up that ends a drag is not treated as a click.
		if (eventData.dragging) return;

		Vector3 clickPosition = InterceptDragPlane(eventData.position);

		// Find the closest skill on the Grid
		// Clear selection if none, or the same skill clicked twice

		GveSkillTree.GveSkill nearestSkill = MkUtil.FindMinimum(skillTree.SkillTreeData.AllSkills, x => (x.SkillTransform.position - clickPosition).sqrMagnitude);



		// Tight tolerance for ending the multi-click sequence
		if ((nearestSkill.SkillTransform.position - clickPosition).magnitude > 2)
		{
			// Clicks more than 2 units from the nearest skill clear the selection and reset the
			// multi-click count.
			skillTree.ClearSelected();
			dbgEasterEggNClicks = 0;
		}
		// Easter egg - multi-click on a selection, spawn units
		else if (skillTree.CurrentSelection == nearestSkill)
		{
			if (DbgEnableUnitEasterEgg)
			{
				// Clicks on the selected skill are counted, and the 5th, 10th and later multiples
				// each spawn a random base character.
				if (++dbgEasterEggNClicks % DbgUnitEasterEggNClicks == 0)
				{
					CreateUnit(MkUtil.PickRandom(GveDb.BaseCharacters), eventData.position);
				}
			}
		}
		else
		{
			// Selecting a different skill restarts the multi-click count.
			SetSelectedSkill(nearestSkill);
			dbgEasterEggNClicks = 0;
		}

		// The callback always receives the current selection, which is null after a clear.
		onSelectSkill(skillTree.CurrentSelection);
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (IsMultiTouch(eventData)) return;

		UIAddMouseVelocitySample(eventData.position);
		// Applies the final pointer position before deciding on a fling.
		UpdateDrag(eventData.position);

		if (UIEndTouchIsFling())
		{
			// The fling keeps the original dragInterceptStart, so it continues the same drag with
			// a moving screen position.
			flingMousePosition = eventData.position;
			UIMode = Mode.Fling;
		}
		else
		{
			UIMode = Mode.Idle;
		}
	}

	static bool IsMultiTouch(PointerEventData eventData)
	{
		// Pointer id -1 is the left mouse button and 0 is the first touch. Any other pointer is
		// ignored by the handlers.
		return (eventData.pointerId != -1 && eventData.pointerId != 0);
	}

	#endregion

	public void OnCancel(BaseEventData eventData)
	{
		// Ends a drag or fling without applying further camera movement.
		UIMode = Mode.Idle;
	}

	public void UpdateGraph()
	{
		skillTree.UpdateGraph();
	}

	public GveSkillTree.GveSkill CurrentSelection
	{
		get { return skillTree.CurrentSelection; }
	}

	public ReadOnlyCollection<GveSkillTree.GveSkill> AllSkills
	{
		get { return skillTree.SkillTreeData.AllSkills; }
	}

	void DbgWriteSkillsAsCSV()
	{
	}
}
