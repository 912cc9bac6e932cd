using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.Gve;
using UnityEngine;

/// <summary>
/// Pooled visual effect: one inactive template per resource name is cloned per play, positioned by
/// elevation and motion type, tracked by instance id, and faded out over FadeOutDurationSec before
/// the clone is destroyed.
/// </summary>
public class GveEffect : MonoBehaviour
{
	//////
	//////	PUBLIC FACTORY METHODS
	//////

	private static readonly MkLog log = new MkLog(typeof(GveEffect));

	// Pool/factory methods support a growing collection.
	//   Resource name -> instance with active=false under parent hierarchy.
	private static readonly Dictionary<string, GameObject> factoryEffectsByUnityName = new Dictionary<string, GameObject>();

	private const bool Verbose = false;
	private const bool VerboseEffectStart = true;

	// Names required by conventions, to permit automatic elevation positioning and destroy-time fade-out
	private const string GroundPlaneNamePrefix = "GroundPlane";

	private const string TrailNamePrefix = "Trail";

	private const string FadeOutNamePrefix = "FadeOut";

	private const float ElevationOffset_Ground = 0.0f;
	private const float ElevationOffset_Halo = 0.1f;

	private const float ElevationFractionOfUnit_Hips = 0.5f;

	private const float ElevationFractionOfUnit_Chest = 0.75f;

	private const float ElevationFractionOfUnit_Halo = 1.0f;

	private const float FadeOutDurationSec = 0.5f;

	// Effect duration where use is ad hoc e.g. client does not know end of effect.
	private const int PlayEffectDurationMs = 3000;



	public static readonly ReadOnlyCollection<string> IndicatorUIUnityNames = new List<string>(new[] {
		IndicatorUIMoveConfirm, IndicatorUIAttackConfirm, IndicatorUIDropPickupConfirm,
		IndicatorDropBall, IndicatorDropBeacon
		}).AsReadOnly();

	public const string IndicatorUIMoveConfirm = "MoveConfirm";
	public const string IndicatorUIAttackConfirm = "AttackConfirm";
	public const string IndicatorUIDropPickupConfirm = "DropPickupConfirm";
	public const string IndicatorDropBall = "DropBall";
	public const string IndicatorDropBeacon = "DropBeacon";
	private static readonly Dictionary<string, GameObject> factoryIndicatorUIByUnityName = new Dictionary<string, GameObject>();

	// Track effects for destroy.
	private static readonly Dictionary<int, GveEffect> activeEffectsByInstanceId = new Dictionary<int, GveEffect>();

	// Parent GameObject, mainly to un-clutter the Unity UI tree
	private static GameObject EffectParent;  // NOTE: static vs const doesn't work for Unity

	// Offset above the target unit position for effects tracking toward it.
	private static readonly Vector3 TargetOffset = new Vector3(0, 1.5f, 0);

	// Summon...Confirm - how long to linger on indicators, default = 1s
	private const float MoveAttackConfirmDestroyDelay = 1.0f;

	// Summon...Confirm - Indicators are drawn above floor by this amount to prevent half of indicator hidden under floor
	private const float VerticalOffsetFromFloor = 1.5f;

	//////
	//////	INSTANCE DATA
	//////

	// For tracking of description of this instance: most effects do not track it
	private MkEffectMotionType MotionType;

	// Destroy after time (always true except Effect<...>Track)
	private bool IsAutoDestroy;
	private int InstanceId;
	private Vector3 StartPosition;
	private Vector3 EndPosition;
	private List<Vector3> ShapePositions;
	private int iShape;                    // used for shape motion

	// Velocity as derived from skill parameters.
	private Vector3 Velocity;

	private long TStart;
	private long TEnd;

	// NULL target/position, to target unit
	private GveCharacter targetUnit;

	private MkEffectElevation Elevation;
	private float ElevationYAdjust = 0; // adjust vertical position to match elevation type

	// Values for destroy-time fade-out
	private bool IsDestroyInProgress;
	private float tSinceDestroyed;
	private float tFinalDestroy;

	private List<FadeLight> fadeLights;
	private List<ParticleSystem> fadeParticleSystems;
	private bool IsDestroyComplete;
	private bool IsFollowUnitFoward;

	// FOW
	private GveFOW.FOWRenderer fowRenderer;
	private bool IsObserver;
	private bool IsDetector;
	private float ObserverRange;

	public static GameObject Init(IEnumerable<string> allEffectTags)
	{
		// Create internal hierarchy
		EffectParent = new GameObject();
		EffectParent.name = "Effects";
		foreach (string unityName in allEffectTags)
		{
			AddEffectInstanceFactory(unityName);
		}

		// Indicators
		foreach (string indicatorUIUnityName in IndicatorUIUnityNames)
		{
			string indicatorUnityNamePath = "UI/Indicators/" + indicatorUIUnityName;
			try
			{
				// A missing prefab makes Instantiate throw, which is logged so the remaining
				// indicators still load.
				GameObject loadedObj = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(indicatorUnityNamePath));
				loadedObj.name = "Indicator_" + indicatorUIUnityName;
				loadedObj.SetActive(false);
				loadedObj.transform.SetParent(EffectParent.transform, false);
				factoryIndicatorUIByUnityName[indicatorUIUnityName] = loadedObj;
			}
			catch (Exception e)
			{
				log.Error("Init failed to load ", indicatorUnityNamePath, ": ", e);
			}
		}
		return EffectParent;
	}

	private static GameObject AddEffectInstanceFactory(string unityName)
	{
		// A repeated name is only logged; the new clone replaces the entry and the earlier one
		// stays under the parent.
		if (factoryEffectsByUnityName.ContainsKey(unityName))
		{
			log.Error("AddEffectInstanceFactory already loaded ", unityName);
		}
		GameObject effect = LoadEffectInstanceFromResource(unityName);
		if (effect != null)
		{
			effect.name = unityName;
			effect.SetActive(false);
			effect.transform.SetParent(EffectParent.transform, false);
		}
		factoryEffectsByUnityName[unityName] = effect;
		return effect;
	}

	public static void ReleaseResources()
	{
		// Explicitly destroy any effect gameobjects that are still active.
		foreach (GveEffect instance in activeEffectsByInstanceId.Values)
		{
			if (instance == null)
			{
				continue;
			}
			UnityEngine.Object.Destroy(instance.gameObject);
		}
		// Clear stores for new game.
		activeEffectsByInstanceId.Clear();
		factoryEffectsByUnityName.Clear();
		factoryIndicatorUIByUnityName.Clear();

		if (EffectParent != null)
		{
			// Also destroys all factory objects under hierarchy
			UnityEngine.Object.Destroy(EffectParent);
		}
	}

	// Return null if resource not found - log and carry on
	private static GameObject LoadEffectInstanceFromResource(string unityName)
	{
		string resourcePath = "Effects/" + unityName;  // Resources.Load includes ".prefab"
		try
		{
			return UnityEngine.Object.Instantiate(Resources.Load<GameObject>(resourcePath));
		}
		catch (Exception e)
		{
			log.Error("LoadEffectInstanceFromResource could not load assetPath ", resourcePath, ": ", e);
			return null;
		}
	}

	public static void StartTrackedEffectInstance(long TTrigger, string EffectTag, bool IsInvisible, bool IsObserver, bool IsDetector, MkEffectMotionType MotionType, float Radius, int DurationMs, int InstanceId, 
		GveCharacter attacker, GveCharacter followUnit, Vector3 pStart, Vector3 pEnd, Vector3 velocity)
	{
		CreateEffectInstance(EffectTag, TTrigger, false, attacker, followUnit, IsInvisible, IsObserver, IsDetector, MotionType, pStart, pEnd, null, velocity, Radius, DurationMs, InstanceId);
	}
	
	public static void StartTrackedEffectInstanceShape(long TTrigger, string EffectTag, bool IsInvisible, bool IsObserver, bool IsDetector, MkEffectMotionType MotionType, float Radius, int DurationMs, int InstanceId, GveCharacter attacker, List<Vector3> ShapePositions)
	{
		CreateEffectInstance(EffectTag, TTrigger, false, attacker, null, IsInvisible, IsObserver, IsDetector, MotionType, GveUtil.Vector3NaN, GveUtil.Vector3NaN, ShapePositions, GveUtil.Vector3NaN, Radius, DurationMs, InstanceId);
	}

	public static void PlayEffectInstance(string unityName, long tStart, GveCharacter targetUnit, bool isInvisible, Vector3 position, float radius, int instanceId)
	{
		CreateEffectInstance(unityName, tStart, true, null, targetUnit, isInvisible, false, false,
			targetUnit != null ? MkEffectMotionType.Link : MkEffectMotionType.Arc /* uses target if != null */,
			position, position, null, Vector3.zero, radius, PlayEffectDurationMs, instanceId);
	}

	public static void StopTrackedEffectInstance(int instanceId)
	{
		try
		{
			GveEffect effect = activeEffectsByInstanceId[instanceId];
			if (effect != null)
			{
				effect.StartDestroy();
			}
			else
			{
				log.Warn("StopTrackedEffectInstance instantId ", instanceId, " references missing effect, nothing to destroy");
				activeEffectsByInstanceId.Remove(instanceId);
			}
		}
		catch (KeyNotFoundException)
		{
			log.Error("StopTrackedEffectInstance not an active instanceId: ", instanceId);
		}
	}

	private static void CreateEffectInstance(string unityName, long tStart, bool isAutoDestroy, GveCharacter attacker, GveCharacter targetUnit, bool isInvisible, bool isObserver, bool isDetector, MkEffectMotionType MotionType, 
		Vector3 pStart, Vector3 pEnd, List<Vector3> ShapePositions, Vector3 velocity, float radius, int durationMs, int instanceId)
	{
		// Effect must be configured ahead of time
		GameObject effect;
		try
		{
			effect = factoryEffectsByUnityName[unityName];
		}
		catch (KeyNotFoundException)
		{
			// Slow one-time asset load could cause a lag spike
			long lagStart = MkUtil.TimeElapsedMs;
			effect = AddEffectInstanceFactory(unityName);
			long lagEnd = MkUtil.TimeElapsedMs;
			log.Warn("CreateEffectInstance missing ", unityName, " MotionType ", MotionType, " loaded on-the-fly in ", lagEnd - lagStart, " ms");
		}
		if (effect == null)
		{
			log.Warn("CreateEffectInstance no effect for ", unityName);
			// A null entry marks the id as known, so a later StopTrackedEffectInstance takes the
			// warning path and removes it instead of hitting KeyNotFoundException; both update
			// loops skip null entries.
			activeEffectsByInstanceId[instanceId] = null;  // avoid error logging if Start method called
			return;
		}

		// Set up
		log.Debug("CreateEffectInstance ", unityName);

		// Create and set up instance
		GameObject go = UnityEngine.Object.Instantiate(effect);

		// Set up instance data
		GveEffect ge = go.AddComponent<GveEffect>();
		ge.InstanceId = instanceId;
		ge.IsAutoDestroy = isAutoDestroy;
		ge.targetUnit = targetUnit;
		ge.MotionType = MotionType;
		ge.Velocity = velocity;
		ge.IsObserver = isObserver;
		ge.IsDetector = isDetector;
		ge.ObserverRange = isObserver ? radius : 0f;
		ge.IsFollowUnitFoward = MkAttack.IsRotY(unityName);

		// Set up temporal properties
		ge.TStart = tStart;
		ge.TEnd = tStart + durationMs;

		// Set up vertical position adjustment
		float unitHeight = MotionType == MkEffectMotionType.Link ? targetUnit.UnitHeightWorld : (attacker != null ? attacker.UnitHeightWorld : 0.0f);
		ge.Elevation = MkAttack.GetEffectElevation(unityName);
		if (ge.Elevation != MkEffectElevation.Ground && unitHeight == 0)
		{
			log.Error("CreateEffectInstance ", unityName, " elevation ", ge.Elevation, " no target/attacker, using height 0"); ;
		}
		switch (ge.Elevation)
		{
			case MkEffectElevation.Ground:
				ge.ElevationYAdjust = ElevationOffset_Ground;
				break;
			case MkEffectElevation.Hips:
				ge.ElevationYAdjust = ElevationFractionOfUnit_Hips * unitHeight;
				break;
			case MkEffectElevation.Chest:
				ge.ElevationYAdjust = ElevationFractionOfUnit_Chest * unitHeight;
				break;
			case MkEffectElevation.Halo:
				// Halo sits a small fixed distance above the unit top, e.g. height 2.0 gives 2.1.
				ge.ElevationYAdjust = ElevationFractionOfUnit_Halo * unitHeight + ElevationOffset_Halo;
				break;
			default:
				log.Error("CreateEffectInstance ", unityName, " TODO elevation ", ge.Elevation);
				ge.ElevationYAdjust = 0;
				break;
		}

		// Set up position
		Vector3 elevationFix = new Vector3(0, ge.ElevationYAdjust, 0);
		ge.EndPosition = pEnd + elevationFix;
		ge.ShapePositions = ShapePositions;

		// Set as child of parent to clean up Unity hierarchy view
		go.transform.SetParent(EffectParent.transform, false);
		
		switch (MotionType)
		{
			case MkEffectMotionType.Blast:
				ge.StartPosition = targetUnit.transform.position + elevationFix;
				go.transform.position = ge.StartPosition;
				break;

			case MkEffectMotionType.Link:
				ge.StartPosition = targetUnit.transform.position + elevationFix;
				go.transform.position = ge.StartPosition;
				go.transform.rotation = targetUnit.transform.rotation;
				ge.fowRenderer = GveFOW.FOWRenderer.CreateSecondary(targetUnit, go);
				break;

			case MkEffectMotionType.Arc:
			case MkEffectMotionType.Beam:
			case MkEffectMotionType.Track:
				if (MkUtil.isNaN(pStart))
				{
					log.Error("CreateEffectInstance ", unityName, " bad pStart ", pStart);
				}
				ge.StartPosition = pStart + elevationFix;   // NOTE: ignore target, since may be off target unit with slop
				go.transform.position = ge.StartPosition;
				if (MotionType == MkEffectMotionType.Beam || MotionType == MkEffectMotionType.Arc)
				{
					if (!Vector3.zero.Equals(velocity))
					{
						Vector3 v = new Vector3(velocity.x, 0f, velocity.z).normalized;
						// A purely vertical velocity normalizes to zero on the ground plane and
						// gives no usable forward direction.
						if (Vector3.zero.Equals(v))
						{
							log.Error("CreateEffectInstance ", unityName, " zero forward, MotionType ", MotionType, " velocity ", velocity);
						}
						go.transform.forward = v;
					}
				}
				if (isInvisible)
				{
					ge.fowRenderer = GveFOW.FOWRenderer.CreatePrimaryObject(GveGame.GetGame().FOW, true, go, true);
				}
				break;

			case MkEffectMotionType.ShapeRoute:
				ge.StartPosition = ShapePositions[0] + elevationFix;
				ge.iShape = 0;
				go.transform.position = ge.StartPosition;
				break;

			default:
				log.Error("CreateEffectInstance TODO MotionType ", MotionType);
				break;
		}

		// Scale effects carrying a scaling component to the requested radius.
		if (radius != -1f)
		{
			if (float.IsNaN(radius) || radius == 0.0f)
			{
				log.Error("CreateEffectInstance ", unityName, " MotionType ", MotionType, " invalid radius ", radius);
			}

			ApplyScale(go, radius);
			for (int ci = 0; ci < go.transform.childCount; ci++)
			{
				ApplyScale(go.transform.GetChild(ci).gameObject, radius);
			}
		}
		
		// Track, activate, and init instance.
		go.SetActive(true);
		if (activeEffectsByInstanceId.ContainsKey(instanceId))
		{
			log.Error("CreateEffectInstance instanceId ", instanceId, " already present");
		}
		// A duplicate id overwrites the earlier entry, leaving that effect untracked by the update
		// loops and by stop.
		activeEffectsByInstanceId[instanceId] = ge;

		GveGame g = GveGame.GetGame();
		if (g != null)
		{
			g.SoundManagerGame.PlayEffectTracking(unityName, go, 0);
		}
	}

    private static void ApplyScale(GameObject go, float radius)
    {
		GveScaleEffect gse = go.GetComponent<GveScaleEffect>();
		if (gse != null)
		{
			gse.Scale = radius / gse.DefaultRadius;
		}
    }

	private static void DestroyEffectInstance(GveEffect effect)
	{
		// Monad post-conditions: not in dictionary of tracked effects
		try
		{
			// Removed from tracking before the object is destroyed so the update loops never see a
			// destroyed effect.
			activeEffectsByInstanceId.Remove(effect.InstanceId);

			// Destroy game object
			UnityEngine.Object.Destroy(effect.gameObject);
		}
		catch (KeyNotFoundException)
		{
			log.Error("DestroyEffectInstance not an active instanceId: ", effect.InstanceId);
		}
	}


	//////
	//////	public Animation Impl
	//////

	// Monad pre-conditions: no target or position => clean up effect
	public static void UpdateRefreshAll(long tRender)
	{
		// deleting/nulling while iterating a dictionary throws InvalidOperationException
		foreach (GveEffect effect in activeEffectsByInstanceId.Values)
		{
			if (effect == null)
			{
				continue;
			}
			effect.UpdateRefresh(tRender);
		}
	}

	// FOW observed effects add their position to FOW on each rendering loop.
	// Auto-destroyed effects self-delete, so no need to mess with it here.
	public static void UpdateFOWAll(long tRender, GveFOW FOW)
	{
		// deleting/nulling while iterating a dictionary throws InvalidOperationException
		foreach (GveEffect effect in activeEffectsByInstanceId.Values)
		{
			if (effect == null)
			{
				continue;
			}
			effect.UpdateFOW(tRender);
			if (effect.IsObserver && !effect.IsDestroyInProgress)
			{
				FOW.AddObserver(effect.transform.position, effect.ObserverRange, effect.IsDetector);
			}
		}
	}


	//////
	//////	public Indicator Impl
	//////

	// caller must destroy and free to prevent leaks
	public static GameObject CreateIndicatorInstance(string unityName)
	{
		try
		{
			GameObject go = factoryIndicatorUIByUnityName[unityName];
			GameObject cloned = UnityEngine.Object.Instantiate(go);
			cloned.SetActive(true);
			return cloned;
		}
		catch (KeyNotFoundException)
		{
			// Both failures are reported as ArgumentException, so the caller gets one exception
			// type for an unknown or failed indicator.
			throw new ArgumentException("CreateIndicatorInstance did not find " + unityName);
		}
		catch (Exception)
		{
			throw new ArgumentException("CreateIndicatorInstance failed for " + unityName);
		}
	}
	
	// UI indicators are effectively mouse pointers, to guide-in user actions.
	// - They can be seen even if the target is otherwise hidden by FOW.
	// - They do not cast a light on the FOW.
	// These factory methods return a MoveIndicatorUI which must be destroyed.
	private static GveUI_Indicator CreateIndicatorUIInstance(string unityName, Vector3 position, Vector3 forward, 
		bool IsHiddenByUntargetableInvisibleFOW, bool IsScaledByGlobalScale, float AdjustGlobalScale, GveCharacter UnitToFollow)
	{
		// Create
		GameObject go = CreateIndicatorInstance(unityName);

		// Anchor
		go.transform.SetParent(EffectParent.transform, false);
		go.transform.position = position;
		// Indicators are kept upright by flattening the facing onto the ground plane.
		forward.y = 0;
		forward.Normalize();
		go.transform.forward = forward;

		GveUI_Indicator indicator = go.AddComponent<GveUI_Indicator>();
		indicator.Init(IsHiddenByUntargetableInvisibleFOW, IsScaledByGlobalScale, AdjustGlobalScale, UnitToFollow);
		go.SetActive(true);
		return indicator;
	}
	
	// Indicate that tapping Mouse/TouchButton1 will start move
	public static void ShowMoveConfirm(Vector3 moveToPosition, GveCharacter targetUnit = null)
	{
		GveUI_Indicator ui_indic = CreateIndicatorUIInstance(IndicatorUIMoveConfirm,
			moveToPosition + new Vector3(0, ElevationOffset_Halo, 0), Vector3.forward, false, true, 1, targetUnit);
		// Confirm indicators remove themselves after MoveAttackConfirmDestroyDelay, so callers
		// hold no reference.
		UnityEngine.Object.Destroy(ui_indic.gameObject, MoveAttackConfirmDestroyDelay);
	}
	
	// Indicate position where a dropped item will go
	public static void ShowDropPickupConfirm(Vector3 dropPosition)
	{
		GveUI_Indicator ui = CreateIndicatorUIInstance(IndicatorUIDropPickupConfirm,
			dropPosition + new Vector3(0, ElevationOffset_Halo, 0), Vector3.forward, false, true, 1, null);
		UnityEngine.Object.Destroy(ui.gameObject, MoveAttackConfirmDestroyDelay);
	}

	// Indicate that tapping Mouse/TouchButton1 will start attack
	public static void ShowAttackConfirm(Vector3 attackPosition, GveCharacter targetUnit = null)
	{
		GveUI_Indicator ui_indic = CreateIndicatorUIInstance(IndicatorUIAttackConfirm,
			attackPosition + new Vector3(0, ElevationOffset_Halo, 0), Vector3.forward, false, true, 1, targetUnit);
		UnityEngine.Object.Destroy(ui_indic.gameObject, MoveAttackConfirmDestroyDelay);
	}
	
	//////
	//////	MonoBehaviour
	//////
	
	private void Start()
	{
		// Adjust ground planes to consistent elevation
		StartRecursive(this.transform);
		
		// Recreate any renderers
		if (fowRenderer != null)
		{
			fowRenderer.UpdateRenderers();
		}
	}
	
	private void StartRecursive(Transform t)
	{
		foreach (Transform c in t)
		{
			StartRecursive(c);
		}

		// Adjust ground plane positions
		if (t.name.StartsWith(GroundPlaneNamePrefix))
		{
			Vector3 groundPosition = t.position;
			// Plane is above standing unit, so move below ground height
			groundPosition.y = StartPosition.y - ElevationYAdjust;
			if (MkUtil.isNaN(groundPosition))
			{
				log.Error("StartRecursive groundPosition ", groundPosition, " ElevationYAdjust ", ElevationYAdjust, " StartPosition ", StartPosition, " ", this);
			}
			t.position = groundPosition;
		}
	}

	//////
	//////	Updates
	//////

	private void UpdateRefresh(long tRender)
	{
		// Destroy when effect duration ends
		if (IsAutoDestroy && !IsDestroyInProgress && tRender >= TEnd)
		{
			// Begin gradual destroy phase with light effects, particle systems
			StartDestroy();
		}

		switch (MotionType)
		{
			case MkEffectMotionType.Arc:
				// Interpolate position by time
				float tElapseWArc = MkUtil.ComputeEffectW(tRender, TStart, TEnd);
				transform.position = Vector3.Lerp(StartPosition, EndPosition, tElapseWArc);
				if (MkUtil.isNaN(transform.position))
		        {
					log.Error("UpdateRefresh ", this, " position IsNaN ", transform.position);
		        }
				break;

			case MkEffectMotionType.Link:
			case MkEffectMotionType.Blast:
				transform.position = targetUnit.transform.position + new Vector3(0, ElevationYAdjust, 0);
				if (IsFollowUnitFoward)
				{
					// Weapon origin remains attached to gesticulating unit, whose targets may move
					transform.forward = targetUnit.transform.forward;
				}
				break;
				
			case MkEffectMotionType.Beam:
				// Use elapsed actual time, which will miss time locale updates, but beam duration proxies this.
				if (!IsDestroyInProgress)
				{
					// Beam position is frozen once destroy starts, and time is clamped to TEnd so
					// the beam never overshoots the distance velocity times duration; the 0.001
					// factor turns ms into seconds.
					float tElapsedSec = (Math.Min(tRender, TEnd) - TStart) * 0.001f;
					transform.position = StartPosition + tElapsedSec * Velocity;
				}
				break;
				
			case MkEffectMotionType.Track:
				float tElapseWTrack = MkUtil.ComputeEffectW(tRender, TStart, TEnd);

				// Destination tracking effects follow designated weapon track on target
				Vector3 trackTargetPosition = targetUnit.transform.position + TargetOffset;
				transform.position = Vector3.Lerp(StartPosition, trackTargetPosition, tElapseWTrack);

				// Face target
				Vector3 vTarget = trackTargetPosition - transform.position;
				// Once within 0.1 units of the target the direction is unstable, so the last
				// facing is kept.
				if (vTarget.sqrMagnitude > 0.01f)
				{
					transform.forward = vTarget.normalized;
				}
				break;

			case MkEffectMotionType.ShapeRoute:
				if (iShape < ShapePositions.Count)
				{
					// One shape point per render update, not per unit of time, so route speed
					// follows frame rate; the last point is held after the list ends.
					this.transform.position = ShapePositions[iShape++] + new Vector3(0, ElevationYAdjust, 0);
				}
				break;

			default:
				log.Error("UpdateRefresh TODO MotionType ", MotionType);
				break;
		}
	}

	private void UpdateFOW(long tRender)
	{
		if (fowRenderer != null)
		{
			fowRenderer.UpdateRefresh(tRender);
		}
	}

	// Monad pre-condition:
	private void StartDestroy()
	{
		// A second call would restart the fade timer and add the same lights and particle systems
		// to the fade lists again.
		if (IsDestroyInProgress)
		{
			log.Error("StartDestroy already called ", this);
			return;
		}

		// Destroy light effects
		int nDestroyed = StartDestroyRecursive(this.transform);

		// Start delay to full destroy
		tSinceDestroyed = 0;
		tFinalDestroy = FadeOutDurationSec;

		IsDestroyInProgress = true;
	}

	private int StartDestroyRecursive(Transform t)
	{
		int nDestroyed = 1;

		foreach (Transform c in t)
		{
			// Grandchildren first
			nDestroyed += StartDestroyRecursive(c);
		}

		// Dispose of non-particle effects, seeds for particle systems
		GameObject go = t.gameObject;
		// Only children named by convention fade: Trail particle systems stop emitting and have
		// their alpha driven down, FadeOut lights dim; other parts disappear at final destroy.
		if (go.name.StartsWith(TrailNamePrefix))
		{
			// Stop emitting particles => fade out of existing particles
			ParticleSystem particleSystem = go.GetComponent<ParticleSystem>();
			if (particleSystem != null)
			{
				particleSystem.enableEmission = false;

				// Monad post-condition: Start existing particles fading out, cannot destroy particle systems until they've died out
				if (fadeParticleSystems == null)
				{
					fadeParticleSystems = new List<ParticleSystem>();
				}
				fadeParticleSystems.Add(particleSystem);
			}
		}
		else if (go.name.StartsWith(FadeOutNamePrefix))
		{
			Light light = go.GetComponent<Light>();
			if (light != null)
			{
				if (fadeLights == null)
				{
					fadeLights = new List<FadeLight>(1);
				}
				fadeLights.Add(new FadeLight(light));
			}
		}

		return nDestroyed;
	}

	private class FadeLight
	{
		private readonly float StartIntensity;
		private readonly Light light;
		public FadeLight(Light light)
		{
			this.light = light;
			this.StartIntensity = light.intensity;
		}
		public void DoFade(float w)
		{
			if (w > 0)
				light.intensity = w * StartIntensity;
			else
				light.gameObject.SetActive(false);
		}
	}

	private void Update()
	{
		if (IsDestroyInProgress && !IsDestroyComplete)
		{
			tSinceDestroyed += Time.deltaTime;
			if (fadeLights != null)
			{
				// Light fade runs at twice the elapsed time, so with FadeOutDurationSec 0.5 the
				// weight reaches 0 exactly when the final destroy fires; changing the duration
				// without this factor leaves lights lit or dark too early.
				float w = 1.0f - tSinceDestroyed * 2;
				foreach (FadeLight fl in fadeLights)
				{
					fl.DoFade(w);
				}
			}
			if (tSinceDestroyed >= tFinalDestroy)
			{
				// Destroy in Update() or LateUpdate() works, but Awake() does not, destroying gameObject itself.
				DestroyEffectInstance(this);
				IsDestroyComplete = true;
			}
		}
	}

	private static ParticleSystem.Particle[] TmpParticles = new ParticleSystem.Particle[200];

	private void LateUpdate()
	{
		if (IsDestroyInProgress && !IsDestroyComplete && fadeParticleSystems != null)
		{
			// Alpha drop per frame scaled so the full 0..255 range clears in FadeOutDurationSec;
			// at 60 fps deltaTime is about 0.0167, giving ceil(0.0167 * 512) = 9 per frame.
			int alphaDropPerFrame = Mathf.CeilToInt(Time.deltaTime * (256 / FadeOutDurationSec));  // full alpha range over the fade-out duration
			foreach (ParticleSystem ps in fadeParticleSystems)
			{
				// Linear fade out to transparent over 0.5s from existing SpriteA alpha
				int n = ps.particleCount; // Total may be large, and monad post-conitions mean always calc
				// The shared buffer only grows, with 100 spare slots so a slowly growing particle
				// count does not reallocate every frame.
				if (n > TmpParticles.Length)
				{
					TmpParticles = new ParticleSystem.Particle[n + 100];
				}
				n = ps.GetParticles(TmpParticles);
				for (int i = 0; i < n; i++)
				{
					Color32 c = TmpParticles[i].color;
					// Subtracting in int and clamping at 0 before the byte cast keeps a nearly
					// transparent particle from wrapping back to opaque.
					c.a = (byte)Math.Max(c.a - alphaDropPerFrame, 0); // Don't wrap when alpha < alphaDropPerFrame
					TmpParticles[i].color = c;
				}
				ps.SetParticles(TmpParticles, n);
			}
		}
	}
}
