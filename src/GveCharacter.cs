/*
 * Drives one character's model in a Unity scene from game-side stat snapshots and animation
 * actions. Create builds the GameObject and gives it a fresh Animator with a controller loaded
 * from Resources. InitGveCharacterInstance then sets scale, materials, the FOW renderer and an
 * empty snapshot. GveStart adds the collider, builds the combat state tables (combat mode only),
 * finds rig bones and collects particle systems. Each ExecuteAction copies an action into a reused
 * field and queues a target state, which the next UpdateAnimate plays before placing the transform
 * and firing clip-event sounds. SetSnapshot pushes stat changes into death state, translucency,
 * mounted weapons and ability UI slots.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.Json;
using Mk.Common.Util;
using Mk.Common.Gve;
using UnityEngine;

using Mk.Common.GveInterface;

/// <summary>
/// Abstract: subclasses supply SuppressRootMotion and the Animator state names. When the prefab
/// carries no subclass component, Create adds GveCharacterPreview or GveHumanMale.
/// </summary>
public abstract class GveCharacter : MonoBehaviour, GveFOW.IFOWRenderer, IMkUnitStats
{
    private static MkLog log = new MkLog(typeof(GveCharacter));

    /// <summary>
    /// Divisor for the run play speed in ExecuteAction(MovePath). For example, MoveSpeed 6.449781
    /// with UnitScale 2 gives 6.449781 / 3.2248905 = 2.0, then 2.0 / 2 = 1.0 animator speed.
    /// </summary>
    private const float NominalRunForwardClipSpeed = 3.2248905f;

    #region Debugging State
    private const bool Verbose = false;
	private const bool VerbosePath = false;
	private const bool VerboseInit = false;
	private const bool VerboseTargeting = false;
    #endregion

    #region Unit State
    public abstract bool SuppressRootMotion { get; }

    /// <summary>
    /// In combat, UnitScale is UnitScaleNormalized times this factor. Previews use
    /// UnitScaleNormalized unchanged.
    /// </summary>
    public const float DefaultScaleCombat = 2;
	private const bool ForceFollowTerrain = false;
	private const bool ForceAnimationSpeed = false;
	private const float ForcedAnimationSpeedValue = 1.0f;
    private const bool DbgDisableBlending = false;
    private const bool DbgDisableErrorCorrection = false;
    private const bool MoveWithPUP = true;
    private const bool MoveWithoutUnityRootMotion = true;
	private const bool DbgLimitAnimationSpeed = true;
    private const bool EnableDiscontinuityBlends = false;
    #endregion Unit State

    #region Movement State
    enum MoveState { Idle, TurnInPlace, Run };

    protected const string TurnInPlaceLeftStateName = "Base Layer.Move_L_P1_TurnInPlace";

	protected const string TurnInPlaceRightStateName = "Base Layer.Move_R_P1_TurnInPlace";

	/// <summary>
	/// Compared against GveCombatState.StateName within the Move list, so it must include the "Base
	/// Layer." prefix. With no match, FindMatch logs and returns null, and UpdateAnimate then plays
	/// no new state.
	/// </summary>
	protected const string RunInPlaceStateName = "Base Layer.Move_F_P1_RunInPlace";

    protected const string RunInPlaceWithShieldStateName = "Base Layer.Move_F_P1_RunShield";

	protected const string TurnSpinLeftStateName = "Base Layer.Move_L_P1_TurnSpin";

	protected const string TurnSpinRightStateName = "Base Layer.Move_R_P1_TurnSpin";

    /** Animation parameter - speed. */
    public static readonly int PARAM_SPEED_HASH = Animator.StringToHash("Speed");

    /** Animation parameter - strafe left. */
    public static readonly int PARAM_STRAFE_LEFT_HASH = Animator.StringToHash("StrafeLeft");

    /** Animation parameter - strafe right. */
    public static readonly int PARAM_STRAFE_RIGHT_HASH = Animator.StringToHash("StrafeRight");

    /** Base-layer index - used to set models to reverse mode */
    public const int BaseLayerIndex = 0;

    #endregion Movement State

    #region Rig State
    private const string TRANSFORM_PATH_PELVIS = "Hips";

    /// <summary>
    /// Slash paths are resolved from the root by FindChild. The TRANSFORM_NAME_ constants below are
    /// bare names, searched depth-first anywhere in the rig.
    /// </summary>
    private const string TRANSFORM_PATH_CAM1 = "Hips/CAM_1";

    private const string TRANSFORM_PATH_CAM2 = "Hips/CAM_2";

    private const string TRANSFORM_PATH_CAM3 = "Hips/CAM_3";

    public const string TRANSFORM_NAME_WEAPON_BONE = "Weapon_RightHand";

    public const string TRANSFORM_NAME_SHIELD_BONE = "Weapon_LeftHand";

    public const string TRANSFORM_NAME_CENTER_OF_MASS = "Spine1";

    private CapsuleCollider unitCollider;
    /// <summary>
    /// Base capsule radius in local units. LateUpdate adds the scaled touch error on top of it.
    /// </summary>
    private float colliderInitialRadius;
    /// <summary>
    /// Last GlobalHitTestTouchErrorRadius applied to the collider. It starts at 0, so the first
    /// non-zero global value triggers a resize in LateUpdate.
    /// </summary>
    private float colliderTouchErrorRadius;
    #endregion

    #region Behavior 
    private const float FORCED_BATTLE_IDLE_RETURN_BLEND_DURATION = 0.1f;
    /// <summary>
    /// Set once at init from whether the character has a base shield. It selects the shield run
    /// state for move paths.
    /// </summary>
    private bool IsUsingShield;

    public GveUI_ButtonDeadUnit DeadUnitButton;
    
    class ScheduledAnimation
    {
        public readonly long TTrigger;
        public readonly GveCombatState State;
        public ScheduledAnimation(long TTrigger, GveCombatState State) {
            this.TTrigger = TTrigger;
            this.State = State;
        }
        public override string ToString() { return State.StateName + " @" + TTrigger; }
    }
    private readonly List<ScheduledAnimation> scheduledAnimation = new List<ScheduledAnimation>();
    #endregion Behavior

    #region Component State
    private int audioSourceNext;
    private Transform cam1Transform;
    private Transform cam2Transform;
    private Transform cam3Transform;
    private Transform weaponRightHand;
    private Transform weaponLeftHand;
    private Transform centerOfMassBone;

    /// <summary>
    /// One weapon per mount point. A missing key means the slot was never set, while a stored null
    /// means it was set empty. GetMountedWeapon returns null in both cases.
    /// </summary>
    private readonly Dictionary<MkMountPoint, MkWeapon> mountedWeapons = new Dictionary<MkMountPoint, MkWeapon>();
    #endregion Component State

    #region Outlet

    GveGame game;
    bool isCharacterPreview;

    #endregion Outlet

    #region States
    /// <summary>
    /// Holds one list per StateType, filled only by InitStates. Previews never call InitStates, so
    /// the Get* accessors throw KeyNotFoundException for them.
    /// </summary>
    private readonly Dictionary<GveCombatState.StateType, List<GveCombatState>> stateMap = new Dictionary<GveCombatState.StateType, List<GveCombatState>>();

    /// <summary>
    /// Lookup by hash and by name, filled together by AddState. If two states share a name, the
    /// later one replaces the earlier one here.
    /// </summary>
    private readonly Dictionary<int, GveCombatState> statesByStateNameHash = new Dictionary<int, GveCombatState>();
    private readonly Dictionary<string, GveCombatState> statesByStateName = new Dictionary<string, GveCombatState>();
    #endregion States

    #region FOW
    #endregion FOW

    #region Animation Events
    private readonly List<MkClipEvent> tmpFindEvents = new List<MkClipEvent>();
    /// <summary>
    /// Normalized clip position reached by the previous TriggerAnimationEvents call. The next event
    /// search starts from this value.
    /// </summary>
    private float triggerEventsAnimationLastW;
    private MkGameAction2Animate triggerEventsAnimationLastAnimation;
    #endregion Animation Events

    #region Ability UI State
    /// <summary>
    /// Per-slot ticket for an ability cast. StateCount is taken from the shared counter, and the
    /// slot counts as locked until the snapshot's UIStateCount catches up with it.
    /// </summary>
    private class AbilityUIState
    {
        public MkAttack Attack;

        public int StateCount;

        public AbilityUIState() {}

        public override string ToString()
        {
            return "A " + Attack + " SC " + StateCount;
        }
    }
    /// <summary>
    /// Slots are indexed by ability position in the snapshot. Because SetSnapshot indexes this
    /// array by position, the snapshot must hold no more than three abilities.
    /// </summary>
    private readonly AbilityUIState[] abilityUIStates = new AbilityUIState[3];
    /// <summary>
    /// Shared by all slots of this character, so each lock stores a fresh counter value as its
    /// ticket.
    /// </summary>
    private readonly MkAtomicInt abilityUIStateCount = new MkAtomicInt(0);
    #endregion

    #region Proximity Log State
    public readonly Dictionary<GveCharacter, long> RelevantUnitTimestamps = new Dictionary<GveCharacter, long>();
    #endregion Proximity Log State

    #region Scaling
    /// <summary>
    /// World height is this value times UnitScale. For example, a combat unit with localScale.y 1
    /// gets UnitScale 2, so its height is 2.05 * 2 = 4.1.
    /// </summary>
    public const float DefaultUnitHeight = 2.05f;
    private float _UnitScale;
    #endregion Scaling

    #region Targeting State
    public GveUI_AttackPanel AttackPanel;

    #endregion Targeting State

    #region Motion Smoothing
    private GveMotionSmootherAttractor motionSmoother;
    #endregion Motion Smoothing

    #region Track Translucency
    private const bool TranslucentCopyTexture = false;
    private bool isTranslucent = false;
    /// <summary>
    /// Materials read from the renderer at init. translucentMaterials holds one translucent copy
    /// per slot, so the two arrays can be swapped wholesale.
    /// </summary>
    private ReadOnlyCollection<Material> originalMaterials;
    private ReadOnlyCollection<Material> translucentMaterials;
    #endregion Track Translucency

    #region Weapon Particle System
    /// <summary>
    /// Last emission state sent to the particle systems. It lets UpdateParticleSystemEmission
    /// signal only on change.
    /// </summary>
    private bool isParticleEmissionEnabled;
    /// <summary>
    /// Set on the first call that wants emission. That call still sends "off", and emission turns
    /// on the following call.
    /// </summary>
    private bool delayedParticleSystemEmission;
    private readonly List<ParticleSystem> particleSystems = new List<ParticleSystem>();
    #endregion Weapon Particle System

    #region No-Animator-Update hack
    /// <summary>
    /// The first direct child with a SkinnedMeshRenderer. When it is null, all translucency
    /// handling is skipped.
    /// </summary>
    private Renderer characterRenderer;
    #endregion

    /// <summary>
    /// Loads the shared rig avatar once and caches it in a static field. Throws ArgumentException
    /// if the resource is missing.
    /// </summary>
    public static Avatar GetDefaultAvatar() {
        if (defaultAvatar == null)
        {
            defaultAvatar = Resources.Load<Avatar>("Characters/Controllers/DefaultRig");
            if (defaultAvatar == null)
            {
                throw new ArgumentException("GetDefaultAvatar failed to load");
            }
        }
        return defaultAvatar;
    }

    static Avatar defaultAvatar = null;
    static Material _translucentMaterial = null;
    /// <summary>
    /// The template material is loaded once. Each call returns a new instance, so a character can
    /// destroy its own copies without touching the template.
    /// </summary>
    private static Material InstantiateTranslucentMaterial()
    {
        if (_translucentMaterial == null)
        {
            string materialPath = "Characters/Materials/InvisibilityTranslucent";
            _translucentMaterial = Resources.Load<Material>(materialPath);
            if (_translucentMaterial == null)
            {
                throw new InvalidOperationException("InstantiateTranslucentMaterial could not load " + materialPath);
            }
        }
        return Material.Instantiate(_translucentMaterial);
    }

    #region Instantiation
    /// <summary>
    /// Order matters here: instance, then component, then a new Animator, then avatar, then team
    /// and layer checks. After that, InitGveCharacterInstance must run before GveStart, because
    /// GveStart reads UnitScale and StatSnapshot, which init sets.
    /// </summary>
    public static GveCharacter Create(GveGame game, MkCharacter character, Vector3 position, Quaternion orientation, String name, Transform parent, MkTeam team, int layer, bool isCharacterPreview)
    {
        GameObject instance = GveGameController.GetCharacterInstance(character, position, orientation);
		instance.name = name;
        instance.transform.parent = parent;
        GveUtil.SetLayerRecursive(instance.transform, layer);

        GveCharacter result = instance.GetComponent<GveCharacter>();
        if (result == null)
        {
            result = isCharacterPreview ? (GveCharacter)GveCharacterPreview.Create(game, instance) : (GveCharacter)instance.AddComponent<GveHumanMale>();
        }

        Animator animator = instance.GetComponent<Animator>();
        if (animator != null)
        {
            // The prefab must arrive without an Animator. Create adds one and configures its
            // controller and avatar itself.
            throw new InvalidOperationException("GveCharacter.Create new instance has Animator, there should be none: " + character.UnityName);
        }

        animator = instance.AddComponent<Animator>();
        // For example, a female preview loads
        // "Characters/Controllers/SelectAnimatorControllerFemale", and any combat unit loads
        // "Characters/Controllers/CombatAnimatorController".
        string controllerPath = "Characters/" + (isCharacterPreview ? character.IsFemale ? "Controllers/SelectAnimatorControllerFemale" : "Controllers/SelectAnimatorControllerMale" : "Controllers/CombatAnimatorController");
        animator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(controllerPath);
        if(animator.runtimeAnimatorController == null)
        {
            throw new InvalidOperationException("Create failed to load Animator: " + controllerPath);
        }
        animator.avatar = GetDefaultAvatar();
        // Root motion is off because UpdateAnimate sets position and facing from the action's
        // computed path.
        animator.applyRootMotion = false;

        bool IsThisTeam;
        // In combat the layer must match the team: teammate layer for this client's team, enemy
        // layer otherwise, or else an exception is thrown. Previews, or a null game, count as this
        // team and leave Team unset.
        if (!isCharacterPreview && game != null) {
            IsThisTeam = game.IsThisTeam(team.ClientNumber);
            if (layer != (IsThisTeam ? GveGameController.LayerUnitsTeammate : GveGameController.LayerUnitsEnemy)) {
                throw new System.ArgumentException("Create wrong layer " + layer);
            }
            result.Team = team;
        } else {
            IsThisTeam = true;
        }

        result.InitGveCharacterInstance(game, character, IsThisTeam, isCharacterPreview);
        result.GveStart();

        return result;
    }

    private void InitGveCharacterInstance(GveGame game, MkCharacter character, bool IsThisTeam, bool isCharacterPreview)
    {
        this.game = game;
        this.isCharacterPreview = isCharacterPreview;
        // localScale is read here, before the UnitScale setter overwrites it. For example, a
        // preview with localScale.y 0.5 gives normalized 1.0 and scale 1.0, while a combat unit
        // with localScale.y 1 gives normalized 1 and scale 2.
        UnitScaleNormalized = isCharacterPreview ? 2.0f * transform.localScale.y : transform.localScale.y;
        UnitScale = isCharacterPreview ? UnitScaleNormalized : UnitScaleNormalized * DefaultScaleCombat;
        UnitHeightWorld = DefaultUnitHeight * UnitScale;
        Character = character;
        // Slots start with a null Attack. SetSnapshot assigns attacks to them by position.
        for (int i = 0; i < abilityUIStates.Length; i++)
        {
            abilityUIStates[i] = new AbilityUIState();
        }
        this.IsThisTeam = IsThisTeam;
        IsDead = false;

        characterRenderer = FindCharacterRenderer();
        // Without a renderer, both material lists stay null and SetTranslucent returns early.
        if (characterRenderer != null)
        {
            originalMaterials = new ReadOnlyCollection<Material>(characterRenderer.materials);
            List<Material> translucentMaterialList = new List<Material>(originalMaterials.Count);
            foreach (Material originalMaterial in originalMaterials)
            {
                Material translucentMaterial = InstantiateTranslucentMaterial();
                translucentMaterialList.Add(translucentMaterial);
            }
            translucentMaterials = translucentMaterialList.AsReadOnly();
        }
        else
        {
            log.Error("InitGveCharacterInstance did not find character Renderer");
            originalMaterials = null;
            translucentMaterials = null;
        }

        // Character must already be assigned before this line, since the shield check reads it.
        IsUsingShield = Character.GetBaseShield() != null;
        FOWRenderer = GveFOW.FOWRenderer.CreateSecondary(this, gameObject);
        if (game != null)
        {
            // The targeting spinner exists only when a game is present, and it starts hidden.
            TargetingUIUnit = GveUI_Indicator.CreateUnitTargetSpinner(game.IndicatorParent, "TargetingUnit", this, 2.0f);
            TargetingUIUnit.gameObject.SetActive(false);
        }
        motionSmoother = new GveMotionSmootherAttractor();
        // Starts as an empty snapshot. SetSnapshot copies each new snapshot into this same
        // instance through Set.
        StatSnapshot = new MkUnitSnapshot();
    }

    /**
     * I exist solely for debugging initialization order issues.
     */
    void GveStart() {
        // Extirpate auto-generated colliders
        foreach (Collider preExistingCollider in GetComponents<Collider>())
        {
            // Any collider already on the prefab is logged and destroyed, so hit tests use the
            // capsule added below. Unity's Destroy takes effect at the end of the frame.
            log.Error("GveStart destroying pre-existing collider ", preExistingCollider, " on ", this);
            Destroy(preExistingCollider);
        }
        colliderInitialRadius = 0.5f;
        unitCollider = gameObject.AddComponent<CapsuleCollider>();
        unitCollider.height = 2.5f;
        unitCollider.radius = colliderInitialRadius;
        // CapsuleCollider.center is the capsule midpoint.  Capsule should be
        // below head, to make projectile targeting more natural
        unitCollider.center = new Vector3(0, 0.9f, 0);

        // This is the Animator that Create added.
        UnitAnimator = GetComponent<Animator>();

        // Previews skip state tables, so state-based calls such as FindMatch(string), PlayState
        // and the Get* accessors have nothing to work with there.
        if (!isCharacterPreview)
            InitStates();
        InitRigTransforms();
        FindParticleSystems();
        // LateUpdate is called directly so UnitCenter and the collider radius are set before the
        // first frame.
        LateUpdate();
    }

	private void Start()
	{
        // Refreshes the FOW renderer list on Unity's Start callback, which runs after Create has
        // returned.
        if (FOWRenderer != null) {
            FOWRenderer.UpdateRenderers();
        }
    }

    #endregion Instantiation

    #region Model
    public Mk.Common.Gamecore.MkUnitSnapshot StatSnapshot { get; private set; }

    /// <summary>
    /// Incremented on every SetSnapshot, so readers can tell whether the stats changed since they
    /// last looked.
    /// </summary>
    public long StatSnapshotVersion { get; private set; }

    public MkDbProduct Product { get { return null; } }

    public MkDbProduct.Price Price { get { return null; } }
    #endregion Model

    #region Behavior
    /// <summary>
    /// Snaps the unit onto the terrain surface at its current XZ. The miss path logs grid
    /// coordinates through game.AStar, so it needs a game.
    /// </summary>
    void SetYToTerrainHeight() {
        Vector3 worldPos = transform.position;
        float terrainY;
        if (GveGame.GetTerrainY(worldPos, out terrainY)) {
            worldPos.y = terrainY;
            transform.position = worldPos;
		} else {
            log.Error("SetYToTerrainHeight did not hit terrain ", worldPos, " grid ", game.AStar.WorldToGrid(worldPos));
		}
    }

    #region Ability UI State
    /// <summary>
    /// First throws InvalidOperationException if no slot holds this attack. Otherwise the slot's
    /// ticket becomes the counter's new value, which is returned.
    /// </summary>
    public int SetAbilityLockedForCast(MkAttack abilityAttack) {
        AbilityUIState abilityUIState = abilityUIStates.First((AbilityUIState x) => x.Attack == abilityAttack);
        abilityUIState.StateCount = abilityUIStateCount.Increment();
        return abilityUIState.StateCount;
    }

    /// <summary>
    /// Locked while the snapshot's UIStateCount is below the slot's ticket. For example, ticket 5
    /// with UIStateCount 4 is locked, and UIStateCount 5 unlocks it. Throws if the attack is in
    /// neither the slots nor the snapshot.
    /// </summary>
    public bool IsAbilityLockedForCast(MkAttack abilityAttack) {
        AbilityUIState abilityUIState = abilityUIStates.First((AbilityUIState x) => x.Attack == abilityAttack);
        int abilityIndex = StatSnapshot.FindAbilityIndexOrThrow(abilityAttack);
        return StatSnapshot.Abilities[abilityIndex].UIStateCount < abilityUIState.StateCount;
    }
    #endregion Ability UI State

    public static string GetAbilityUIDescription(IMkUnitStats characterStats, MkAbilitySnapshot abilitySnapshot) {
        MkAttack attack = abilitySnapshot.Attack;
        MkUIString description = attack.UIDescription;
        if (description == null) {
            return "<TODO UI description " + attack.UIName + ">";
        }
        return description.Format(
            characterStats.Character.UIName,
            attack.UIName,
            GveUI_StatRow.StatFloatToString(abilitySnapshot.AttackDuration),
            GveUI_StatRow.StatFloatToString(abilitySnapshot.Range),
            GveUI_StatRow.StatFloatToString(abilitySnapshot.AttackDamageInstant),
            GveUI_StatRow.StatFloatToString(abilitySnapshot.AttackDamageContinuous * 10.0f),
            GveUI_StatRow.StatFloatToString(abilitySnapshot.TriggerDuration));
    }

    /// <summary>
    /// Linear search of the snapshot's abilities. A miss returns MkAbilitySnapshot.NotSet, and it
    /// logs only when abilityAttack is non-null.
    /// </summary>
    public MkAbilitySnapshot GetAbilitySnapshot(MkAttack abilityAttack) {
        for (int i = 0; i < StatSnapshot.Abilities.Count; i++ ) {
            if (StatSnapshot.Abilities[i].Attack == abilityAttack) {
                return StatSnapshot.Abilities[i];
            }
        }
        if (abilityAttack != null) {
            log.Error("GetAbilitySnapshot ", this, " not found ", abilityAttack);
        }
        return MkAbilitySnapshot.NotSet;
    }

    public void PlaySoundHit(float delay) {
        GveGame.SoundPlayCombatOrCharacterTracking("MeleeHit", gameObject, delay);
    }

    public void PlaySoundBlock(float delay) {
        GveGame.SoundPlayCombatOrCharacterTracking("Block", gameObject, delay);
    }

    public void PlaySoundWhip(float delay) {
        GveGame.SoundPlayCombatOrCharacterTracking("Whip", gameObject, delay);
    }

    public void PlaySoundEffort(float delay) {
    }

    /// <summary>
    /// Copies into the reused idle instance and queues its state, prefixed with "Base Layer.". The
    /// state is played by the next UpdateAnimate. An unknown clip throws ArgumentException here.
    /// </summary>
    public void ExecuteAction(MkGameAction2AnimateIdle newAction)
    {
        animationCopier.Copy(newAction, currentAnimateIdle);
        currentAnimation2 = currentAnimateIdle;
        nextAnimateTargetState = FindMatch("Base Layer." + currentAnimateIdle.ClipName);
        nextAnimateBlendInDuration = 0.25f;
        nextAnimatePlaySpeed = 1;
    }

    private readonly MkGameAction2.Copier animationCopier = new MkGameAction2.Copier();
    private readonly MkGameAction2AnimateIdle currentAnimateIdle = new MkGameAction2AnimateIdle();
    /// <summary>
    /// The batch motion ClipName is used as a full state name with no prefix. Clearing the last
    /// event animation restarts the event window even though the same reused instance is passed
    /// again.
    /// </summary>
    public void ExecuteAction(MkGameAction2AnimateBatchMotion newAction) {
        animationCopier.Copy(newAction, currentAnimateBatchMotion);
        currentAnimation2 = currentAnimateBatchMotion;
        triggerEventsAnimationLastAnimation = null;
        nextAnimateTargetState = FindMatch(currentAnimateBatchMotion.ClipName);
        nextAnimateBlendInDuration = 0.25f;
        nextAnimatePlaySpeed = currentAnimateBatchMotion.PlaySpeed;
    }

    private readonly MkGameAction2AnimateBatchMotion currentAnimateBatchMotion = new MkGameAction2AnimateBatchMotion();
    /// <summary>
    /// Queues the shield or plain run state and derives the play speed from path speed and unit
    /// scale, using the worked example at NominalRunForwardClipSpeed. A larger unit plays the cycle
    /// slower for the same ground speed.
    /// </summary>
    public void ExecuteAction(MkGameAction2AnimateMovePath newAction) {
        animationCopier.Copy(newAction, currentAnimateMovePath);
        currentAnimation2 = currentAnimateMovePath;
        nextAnimateTargetState = FindMatch(IsUsingShield ? RunInPlaceWithShieldStateName : RunInPlaceStateName, GetMoves());
        nextAnimateBlendInDuration = 0.2f;
        float desiredForwardClipSpeed = currentAnimateMovePath.MoveSpeed * (1.0f / NominalRunForwardClipSpeed);
        nextAnimatePlaySpeed = desiredForwardClipSpeed / UnitScale;
    }
    private readonly MkGameAction2AnimateMovePath currentAnimateMovePath = new MkGameAction2AnimateMovePath();
    #endregion Behavior

    #region Outlet
    #region Unit State
    public Animator UnitAnimator { get; private set; }

    public Collider UnityCollider { get { return unitCollider; } }

    /// <summary>
    /// Assigned in FinishInit: the forward power-1 block if present, otherwise the first block.
    /// </summary>
    public GveCombatState DefaultBlock { get; private set; }

    public GveCombatState DefaultGetHit { get; private set; }

    public GveCombatState DefaultRecoil { get; private set; }
    #endregion Unit State

    #region RIG State
    #endregion Rig State

    public MkTeam Team { get; set; }

    #region Camera State
    public GveCamera.GveCam UnitCamera { get; set; }
    #endregion Camera State

    #region MkUnit Interface
    public MkCharacter Character { get; private set; }

	public bool IsDead { get; private set; }

    public bool IsAlive { get { return !IsDead; } }
    #endregion MkUnit Interface

    #region Scaling
    public float UnitHeightWorld { get; private set; }

    /// <summary>
    /// Updated in LateUpdate to the transform position raised by half the world height.
    /// </summary>
    public Vector3 UnitCenter { get; private set; }

    public float UnitScaleNormalized { get; private set; }

    /// <summary>
    /// The setter writes a uniform localScale, so assigning UnitScale resizes the whole model at
    /// once.
    /// </summary>
    public float UnitScale {
        get { return _UnitScale; }
        set {
            _UnitScale = value;
            transform.localScale = new Vector3(_UnitScale, _UnitScale, _UnitScale); 
        }
    }
	#endregion Scaling

	#region Targeting State
    public GveUI_TargetSpinner TargetingUIUnit { get; private set; }

	#endregion Targeting State

    #region Weapon Particle System

    /// <summary>
    /// Only the two hand mounts are supported. Any other mount point throws ArgumentException.
    /// </summary>
    private UnityEngine.Transform GetMountPointTransform(MkMountPoint mountPoint) {
		if (mountPoint == MkMountPoint.RightHand) {
			return weaponRightHand;
		}
		if (mountPoint == MkMountPoint.LeftHand) {
			return weaponLeftHand;
		}
		throw new System.ArgumentException("GetMountPointTransform TODO " + mountPoint);
	}

    public MkWeapon GetMountedWeapon(MkMountPoint mountPoint) {
		try {
			return mountedWeapons[mountPoint];
		} catch (KeyNotFoundException) {
			return null;
		}
	}

	/// <summary>
	/// Assigning the weapon already stored returns at once, with no FOW or particle refresh.
	/// Otherwise all children of the mount bone are destroyed when the key already exists, and the
	/// new weapon, if any, is instantiated. FOW renderers and particle systems are then
	/// re-collected so they include or drop the weapon's parts.
	/// </summary>
	public void SetMountedWeapon(MkMountPoint mountPoint, MkWeapon weapon) {
		UnityEngine.Transform mountTransform = GetMountPointTransform(mountPoint);
		
		// Remove current weapon
		try {
			MkWeapon currentWeapon = mountedWeapons[mountPoint];
			if (currentWeapon == weapon) {
				return;
			}
			GveUtil.DestroyChildren(mountTransform);
		} catch (KeyNotFoundException) {
		}
		mountedWeapons[mountPoint] = weapon;
		if (weapon != null) {
		    InstantiateWeapon(gameObject, mountTransform, weapon, UnitScaleNormalized);
		}

        if (FOWRenderer != null) {
            FOWRenderer.UpdateRenderers();
        }
        FindParticleSystems();
	}

    /// <summary>
    /// The weapon is parented at the bone origin with identity rotation. Its local scale is the
    /// inverse of the character's normalized scale: normalized 1 gives scale 1, and normalized 0.5
    /// gives scale 2. It takes the character's layer so it renders and hit-tests with the unit.
    /// </summary>
    public static UnityEngine.GameObject InstantiateWeapon(GameObject characterGameObject, Transform mountPointTransform, MkWeapon weapon, float characterUnitScaleNormalized) {
        GameObject weaponGameObject = GveGameController.GetWeaponInstance(weapon.UnityName);
		weaponGameObject.name = weapon.UnityName + "_x";
        weaponGameObject.transform.parent = mountPointTransform.transform;
        weaponGameObject.transform.localPosition = Vector3.zero;
        weaponGameObject.transform.localRotation = Quaternion.identity;
        // Inverting characterUnitScale cancels the character's parent container scale
        float weaponScale = 1.0f / characterUnitScaleNormalized;
        weaponGameObject.transform.localScale = new Vector3(weaponScale, weaponScale, weaponScale);
        GveUtil.SetLayerRecursive(weaponGameObject.transform, characterGameObject.layer);
        weaponGameObject.SetActive(true);
        return weaponGameObject;
	}

	/// <summary>
	/// Re-collects every ParticleSystem under the character, weapons included, and forces the
	/// current emission state onto all of them.
	/// </summary>
	private void FindParticleSystems() {
		gameObject.GetComponentsInChildren<ParticleSystem>(particleSystems);
		UpdateParticleSystemEmission(true);
	}

	/// <summary>
	/// Trace for a unit appearing on the map. In call 1, mayEmit is true and delayed is false, so
	/// delayed becomes true and "off" is kept. In call 2, delayed is true, so emission turns on.
	/// Leaving the map, or dying, sets mayEmit false, clears delayed and turns emission off at
	/// once. forceUpdate skips the delay and resends the state to all systems.
	/// </summary>
	private void UpdateParticleSystemEmission(bool forceUpdate = false) {
		// Previews may always emit. Combat units need to be on the map and alive.
		bool mayEmit = isCharacterPreview || (StatSnapshot.IsOnMap && !IsDead);

		// Delay emission (turn off) for 1 frame so that particles don't pop
		if (!forceUpdate && mayEmit && !delayedParticleSystemEmission) {
			delayedParticleSystemEmission = true;
			mayEmit = false;
		} else if (!mayEmit) {
			delayedParticleSystemEmission = false;
		}

		// Don't signal unless state is different
		if (forceUpdate || isParticleEmissionEnabled != mayEmit) {
			isParticleEmissionEnabled = mayEmit;
			
			// Signal particles on/off
			foreach (ParticleSystem particleSystem in particleSystems) {
				particleSystem.enableEmission = mayEmit;
			}
		}
	}
    #endregion Weapon Particle System

    /// <summary>
    /// Swaps the whole material array on the renderer. It does nothing when there is no renderer or
    /// when the state is unchanged.
    /// </summary>
    private void SetTranslucent(bool translucent) {
		if (characterRenderer == null) {
			return;
		}
        if (translucent == isTranslucent) {
            return;
        }

        isTranslucent = translucent;
        if (isTranslucent)
        {
            characterRenderer.materials = translucentMaterials.ToArray();
        } else
        {
            characterRenderer.materials = originalMaterials.ToArray();
        }
    }

    /// <summary>
    /// Destroys whichever material set is not currently on the renderer, then drops the renderer
    /// reference so later SetTranslucent calls do nothing.
    /// </summary>
    private void DestroyTranslucencyMaterials()
    {
        ICollection<Material> materialsToDestroy = isTranslucent ? originalMaterials : translucentMaterials;
        if(materialsToDestroy != null)
        {
            foreach(Material material in materialsToDestroy)
            {
                Destroy(material);
            }
        }
        characterRenderer = null;
    }

    /// <summary>
    /// Searches direct children only and returns the first SkinnedMeshRenderer found, or null.
    /// </summary>
    private Renderer FindCharacterRenderer()
    {
        foreach (Transform childTransform in transform)
        {
            SkinnedMeshRenderer renderer = childTransform.GetComponent<SkinnedMeshRenderer>();
            if (renderer != null)
            {
                return renderer;
            }
        }
        return null;
    }
    #endregion Outlet

    #region Authority
    #endregion Authority

    #region States
    #region Accessors
    /// <summary>
    /// These accessors return the live lists, not copies. They throw KeyNotFoundException when
    /// InitStates has not run.
    /// </summary>
    public List<GveCombatState> GetBattleIdles()
    {
        return stateMap[GveCombatState.StateType.BattleIdle];
    }

    public List<GveCombatState> GetAttacks()
    {
        return stateMap[GveCombatState.StateType.Attack];
    }

    public List<GveCombatState> GetBlocks()
    {
        return stateMap[GveCombatState.StateType.Block];
    }

    public List<GveCombatState> GetGetHits()
    {
        return stateMap[GveCombatState.StateType.GetHit];
    }

    public List<GveCombatState> GetRecoils()
    {
        return stateMap[GveCombatState.StateType.Recoil];
    }

    public List<GveCombatState> GetDefeats()
    {
        return stateMap[GveCombatState.StateType.Defeat];
    }

    public List<GveCombatState> GetMoves() {
        return stateMap[GveCombatState.StateType.Move];
    }
    
    /// <summary>
    /// Throws KeyNotFoundException for an unknown hash.
    /// </summary>
    private GveCombatState FindState(Int32 stateNameHash)
    {
        return statesByStateNameHash[stateNameHash];
    }

    /// <summary>
    /// Returns the last state matching direction and power, logging when more than one matches. It
    /// returns null without logging when none match.
    /// </summary>
    private static GveCombatState FindMatch(GveAttackDirection direction, Int32 power, List<GveCombatState> states)
    {
        GveCombatState result = null;
        foreach(GveCombatState state in states) {
			if(state.IsMatch(direction, power)) {
                if (result != null) {
					log.Error("FindMatch " + direction + ", P" + power + " has multiple matches");
				}
                result = state;
            }
        }
        return result;
    }

    /// <summary>
    /// Compares full state names within the given list. It logs on duplicates (the last match wins)
    /// and on no match (returns null).
    /// </summary>
    public static GveCombatState FindMatch(string stateName, List<GveCombatState> states) {
        GveCombatState result = null;
        foreach(GveCombatState state in states) {
			if(state.StateName == stateName) {
                if (result != null) {
					log.Error("FindMatch " + stateName + " has multiple matches");
				}
                result = state;
            }
        }
        if (result == null) {
			log.Error("FindMatch no match for ", stateName, " in ", MkUtil.Join(states, ", "));
        }
        return result;
    }

    /// <summary>
    /// Dictionary lookup across all states. A miss is rethrown as ArgumentException listing every
    /// known name.
    /// </summary>
    public GveCombatState FindMatch(string stateName)
    {
        try {
            return statesByStateName[stateName];
        } catch (KeyNotFoundException) {
            throw new System.ArgumentException("FindMatch no match for " + stateName + " in " + MkUtil.Join(statesByStateName.Keys, ", "));
        }
    }
    #endregion Accessors

    #region Init
    /// <summary>
    /// Full Animator state paths for this character type. Each is passed to GveCombatState.Create.
    /// </summary>
    protected abstract string[] GetStateNames();

    /// <summary>
    /// Creates a list for every StateType first, so each accessor finds a list even when empty.
    /// FinishInit then checks that the required types are present.
    /// </summary>
    private void InitStates()
    {
        foreach (GveCombatState.StateType stateType in Enum.GetValues(typeof(GveCombatState.StateType)))
        {
            stateMap[stateType] = new List<GveCombatState>();
        }

        foreach (String stateName in GetStateNames())
        {
            AddState(stateName);
        }

        FinishInit();
    }

    /// <summary>
    /// Names for which GveCombatState.Create returns null are skipped. Duplicate names are appended
    /// to the list twice but overwrite each other in the dictionaries.
    /// </summary>
    private void AddState(String stateName)
    {
        GveCombatState state = GveCombatState.Create(stateName);
        if (state != null)
        {
            stateMap[state.Type].Add(state);
            statesByStateNameHash[state.StateNameHash] = state;
            statesByStateName[state.StateName] = state;
        }
    }
    #endregion Init
    #endregion States

    #region RigTransforms
    /// <summary>
    /// Missing bones are reported through the log assertions below. Mounting to a missing hand bone
    /// would then fail in SetMountedWeapon.
    /// </summary>
    private void InitRigTransforms() {
        cam1Transform = FindRigTransform(TRANSFORM_PATH_CAM1);
        cam2Transform = FindRigTransform(TRANSFORM_PATH_CAM2);
        cam3Transform = FindRigTransform(TRANSFORM_PATH_CAM3);
        weaponRightHand = FindRigTransformRecursive(TRANSFORM_NAME_WEAPON_BONE);
        weaponLeftHand = FindRigTransformRecursive(TRANSFORM_NAME_SHIELD_BONE);
        centerOfMassBone = FindRigTransformRecursive(TRANSFORM_NAME_CENTER_OF_MASS);

        log.AssertNotNull(cam1Transform, this, " missing ", TRANSFORM_PATH_CAM1);
        log.AssertNotNull(cam2Transform, this, " missing ", TRANSFORM_PATH_CAM2);
        log.AssertNotNull(cam3Transform, this, " missing ", TRANSFORM_PATH_CAM3);
        log.AssertNotNull(weaponRightHand, this, " missing ", TRANSFORM_NAME_WEAPON_BONE);
        log.AssertNotNull(weaponLeftHand, this, " missing ", TRANSFORM_NAME_SHIELD_BONE);
        log.AssertNotNull(centerOfMassBone, this, " missing ", TRANSFORM_NAME_CENTER_OF_MASS);
    }

    /// <summary>
    /// FindChild resolves a slash-separated path from the root, unlike the recursive search below.
    /// </summary>
    private Transform FindRigTransform(String path) {
        Transform result = gameObject.transform.FindChild(path);
        log.AssertNotNull(result, "FindRigTransform no match for ", path);
        return result;
    }
    
    private Transform FindRigTransformRecursive(String name) {
        return FindRigTransformRecursive(gameObject.transform, name);
    }

    /**
     * Find is find-first (depth first search).  Mecanim apparently guarantees unique child names, at least for mecanim-created transforms.
     */
    public static Transform FindRigTransformRecursive(Transform transform, String name) {
        if (transform.name == name) {
            return transform;
        }
        foreach (Transform childTransform in transform) {
            Transform result = FindRigTransformRecursive(childTransform, name);
            if (result != null) {
                return result;
            }
        }
        return null;
    }
    #endregion RigTransforms

    #region FinishInit
    /// <summary>
    /// Throws when there is no block, get-hit or recoil state. The block and get-hit defaults
    /// prefer the forward power-1 match and otherwise take the first in the list. The recoil
    /// default is always the first.
    /// </summary>
    private void FinishInit()
    {
        // Validate that a block was found
        if(GetBlocks().Count == 0)
        {
            throw new Exception("FinishInit No block found");
        }
        DefaultBlock = FindMatch(GveAttackDirection.Forward, 1, GetBlocks());
        if(DefaultBlock == null)
        {
            DefaultBlock = GetBlocks()[0];
        }

        // Validate that a getHit was found
        if(GetGetHits().Count == 0)
        {
            throw new Exception("FinishInit No getHit found");
        }
        DefaultGetHit = FindMatch(GveAttackDirection.Forward, 1, GetGetHits());
        if(DefaultGetHit == null)
        {
            DefaultGetHit = GetGetHits()[0];
        }

        // Validate that a recoil was found
        if(GetRecoils().Count == 0)
        {
            throw new Exception("FinishInit No recoil found");
        }
        DefaultRecoil = GetRecoils()[0];
        
        foreach (var state in GetAttacks())
        {
            GveCombatState blockState = FindMatch(state.Direction, state.Power, GetBlocks());
            GveCombatState getHitState = FindMatch(state.Direction, state.Power, GetGetHits());
        }
    }
    #endregion FinishInit

	#region Unit Scaling
	#endregion Unit Scaling

	#region Translucency
	#endregion Translucency

	#region FOW

    /// <summary>
    /// Passes the render time to the FOW renderer. Does nothing when there is none.
    /// </summary>
    public void UpdateFOW(long tRender) {
        if (FOWRenderer != null) {
            FOWRenderer.UpdateRefresh(tRender);
        }
    }

    /// <summary>
    /// Requires being on the map. Own-team units are rendered whenever on the map, while enemies
    /// also need IsVisibleToEnemy set.
    /// </summary>
    public bool IsRendered { get { return (IsThisTeam || StatSnapshot.IsVisibleToEnemy) && StatSnapshot.IsOnMap; } }

	#endregion FOW

	#region Hit Test
	#endregion Hit Test

	/// <summary>
	/// Recomputed from the game at the start of each UpdateAnimate. It is never set when the game
	/// is null.
	/// </summary>
	public MkAStarUnitPosition UnitPosition { get; private set; }

    public bool IsThisTeam { get; private set; }

    public GveFOW.FOWRenderer FOWRenderer { get; private set; }

    #region FOW
	#endregion


	#region Animate Callbacks

	public void DbgStartUpdate() {
        DbgUpdateCheckPlayState();
    }

    /// <summary>
    /// Order per call: refresh UnitPosition, play any queued state once and then set its speed,
    /// compute and smooth the action's position, place the transform, fire clip events, update
    /// particles. Without a game, grid x,y map directly to world x,z at height 0. Particles are
    /// updated on every call because the one-call emission delay depends on it.
    /// </summary>
    public void UpdateAnimate(long tGameNow)
    {
        if (game != null) {
            UnitPosition = game.ComputeUnitPosition(this);
        }
        if (currentAnimation2 != null) {
            if (nextAnimateTargetState != null) {
                PlayState(nextAnimateTargetState, nextAnimateBlendInDuration);
                UnitAnimator.speed = nextAnimatePlaySpeed;
                nextAnimateTargetState = null;
            }

            MkAStarUnitPosition updatePosition = currentAnimation2.ComputePosition(tGameNow);
            MkAStarUnitPosition updatePositionSmoothed = motionSmoother.GetSmoothed(tGameNow, currentAnimation2, updatePosition);

            // The smoothed grid position, not the raw one, drives the transform, so corrections
            // blend instead of snapping.
            Vector3 smoothedPosition = (game != null) ? game.AStar.GridToWorld(updatePositionSmoothed.Grid) : new Vector3(updatePositionSmoothed.Grid.x, 0, updatePositionSmoothed.Grid.y);
            Vector3 smoothedForward = new Vector3(updatePositionSmoothed.Forward.x, 0, updatePositionSmoothed.Forward.y);
            transform.position = smoothedPosition;
            transform.forward = smoothedForward;

            TriggerAnimationEvents(tGameNow, currentAnimation2);
        }

		UpdateParticleSystemEmission();
	}

	private void TriggerAnimationEvents(long tRender, MkGameAction2Animate eventsAnimation) {
        // A new action object restarts the event window at 0. Actions are copied into reused
        // fields, so the same instance would never count as new. ExecuteAction for a batch
        // motion clears the last instance, so each new batch motion also resets the window.
        if (triggerEventsAnimationLastAnimation != eventsAnimation) {
            triggerEventsAnimationLastW = 0;
            triggerEventsAnimationLastAnimation = eventsAnimation;
        }
        // Other action types only reset the window. Only batch motions carry clip events here.
        if (!(eventsAnimation is MkGameAction2AnimateBatchMotion)) {
            return;
        }
        MkGameAction2AnimateBatchMotion animationBatchMotion = (MkGameAction2AnimateBatchMotion)eventsAnimation;
        MkBatchMotion clip = MkBatchMotion.FindMotion(animationBatchMotion.ClipName);
        if (clip == null) {
            log.Error("PlayAnimationSounds no batch motion for ", animationBatchMotion.ClipName);
            return;
        }

        // This is the number of seconds that have elapsed in the realtime world since the point the animation was told to start playing
        float elapsedWorldTime = (tRender - eventsAnimation.TTrigger) * 0.001f;
        // Since GvE delays its event trigger update by 1/10th a second, add that virtual offset
        float elapsedPlayheadTime = (elapsedWorldTime + 0.1f) * animationBatchMotion.PlaySpeed;
        // For example, 500 ms since the trigger gives 0.5 s, plus 0.1 gives 0.6, and at PlaySpeed
        // 2 the playhead is at 1.2 s. With a 2.4 s clip, clipW is 0.5, and events between the
        // previous W and 0.5 are collected.
        float clipW = elapsedPlayheadTime / clip.Duration;

        clip.FindAllEvents(triggerEventsAnimationLastW, clipW, tmpFindEvents);
        triggerEventsAnimationLastW = clipW;

        foreach (MkClipEvent clipEvent in tmpFindEvents) {
            // The event time is divided by play speed to get world seconds. In the example above,
            // an event at T 1.2 gives 0.6, so the delay is 0.6 - 0.5 = 0.1 s.
            float clipTime = clipEvent.T / animationBatchMotion.PlaySpeed;

            // dT is the number of seconds before the current world time that the sound should play
            // If a sound fires late for some reason (such as first-trigger StateMachineBehavior idle-pose sampling), 
            // we don't want a large negative delay.  If we know a sound will play 50ms late, we don't want it to instantly
            // start playing, we want it to start at the correct elapsedWorldTime.
            float delaySeconds = Math.Max(clipTime - elapsedWorldTime, 0);

            // Hit, Block, Whip and Effort map to sounds. HitStart and Projectile play nothing
            // here, and any other type is logged.
            switch (clipEvent.EventType) {
            case MkClipEvent.ClipEventType.Hit:
                PlaySoundHit(delaySeconds);
                break;
            case MkClipEvent.ClipEventType.HitStart:
                break;
            case MkClipEvent.ClipEventType.Block:
                PlaySoundBlock(delaySeconds);
                break;
            case MkClipEvent.ClipEventType.Whip:
                PlaySoundWhip(delaySeconds);
                break;
            case MkClipEvent.ClipEventType.Effort:
                PlaySoundEffort(delaySeconds);
                break;
            case MkClipEvent.ClipEventType.Projectile:
                // Don't play sound, play expensive projectile(s)
                break;
            default:
                log.Error("UpdateAnimate TODO EventType ", clipEvent.EventType);
                break;
            }
        }
    }

    #endregion Animate Callbacks

    #region Animate Mecanim


    /// <summary>
    /// The animator speed is the reciprocal of InvPlaySpeed. For example, InvPlaySpeed 0.5 gives
    /// speed 2.
    /// </summary>
    public void PlayBatchMotion(MkAnimationBatchMotion clip) {
        GveCombatState state = FindMatch(clip.BatchMotion.Name);
        
        PlayState(state, clip.PoseBlendInDuration);
        UnitAnimator.speed = 1.0f / clip.InvPlaySpeed;
    }

    /// <summary>
    /// Idle clip names receive the "Base Layer." prefix and always play at speed 1.
    /// </summary>
    public void PlayBattleIdle(MkAnimationIdle clip) {
        float blendInDuration = clip.PoseBlendInDuration;
        GveCombatState state = FindMatch("Base Layer." + clip.ClipName);

        PlayState(state, blendInDuration);
        UnitAnimator.speed = 1.0f;
    }

    /// <summary>
    /// During a transition, the destination state is checked rather than the source. Once a
    /// non-looping state has been seen settled, later mismatches are not logged, since finished
    /// clips may hold on another state.
    /// </summary>
    private void DbgUpdateCheckPlayState(){
        if (currentAnimationState != null) {
            AnimatorStateInfo animatorCurrentStateInfo = UnitAnimator.GetCurrentAnimatorStateInfo(BaseLayerIndex);
            AnimatorStateInfo animatorNextStateInfo = UnitAnimator.GetNextAnimatorStateInfo(BaseLayerIndex);
            bool inTransition = UnitAnimator.IsInTransition(BaseLayerIndex);
            AnimatorStateInfo animatorStateInfo = inTransition ? animatorNextStateInfo : animatorCurrentStateInfo;
            if (!animatorStateInfo.IsName(currentAnimationState.StateName)) {
                // This is expected to fail for non-looping animations that have completed and are holding
                if (!dbgCurrentAnimationStateHasBeenReached) {
                    log.Error("PlayState ", Time.time, " ", this, " state ", currentAnimationState, " != Animator target state hash ", animatorStateInfo.nameHash, ", animatorCurrentStateInfo ", animatorCurrentStateInfo.nameHash, ", animatorNextStateInfo ", animatorNextStateInfo.nameHash);
                }
            } else {
                if (!currentAnimationState.IsLoop && !inTransition) {
                    dbgCurrentAnimationStateHasBeenReached = true;
                }
            }
        }
    }

    /// <summary>
    /// A looping state already current is not restarted, while a non-looping one replays every
    /// call. The blend time is normalized by the current clip's length: 0.25 s over a 1 s clip
    /// gives 0.25, and over a 2 s clip gives 0.125. With length 0, the seconds value is passed
    /// unchanged. The target starts from its beginning.
    /// </summary>
    private void PlayState(GveCombatState targetState, float blendInDuration) {
        if (targetState.IsLoop) {
            if (targetState == currentAnimationState) {
                return;
            }
        }

        float animationDuration = UnitAnimator.GetCurrentAnimatorStateInfo(BaseLayerIndex).length;
        float normalizedFadeDuration = (animationDuration > 0) ? (blendInDuration / animationDuration) : blendInDuration;
        UnitAnimator.CrossFade(targetState.StateName, normalizedFadeDuration, BaseLayerIndex, /*normalizedOffsetTime*/0);
        currentAnimationState = targetState;
        dbgCurrentAnimationStateHasBeenReached = false;
    }
    #endregion Animate Mecanim

    #region Track Target
	#endregion Track Target

    #region IGameActor Implementation
    /// <summary>
    /// Death is Hp exactly 0. Music and the death sound fire only on the alive-to-dead transition
    /// with a game present. A later snapshot with Hp above 0 clears IsDead silently.
    /// </summary>
    public void SetSnapshot(MkUnitSnapshot newSnapshot) {
        StatSnapshot.Set(newSnapshot);
        StatSnapshotVersion++;

        bool wasDead = IsDead;
        IsDead = StatSnapshot.Hp == 0;
        if (IsDead && !wasDead && game != null) {
            GveGameController.GetGameController().Music.TriggerBattleKill();
            GveGame.SoundPlayCombatOrCharacterTracking(Character.IsMale ? "DeathMale" : "DeathFemale", gameObject, 0.0f);
        }
        if (DeadUnitButton != null) {
            DeadUnitButton.Show(IsDead);
        }

        #region visibility
        // Only own-team units turn translucent when invisible. Hiding enemies is handled through
        // IsRendered instead.
        bool newIsTranslucent = IsThisTeam && StatSnapshot.IsConditionSet(MkSpecialConditionFlags.Invisible);
        SetTranslucent(newIsTranslucent);
        if(newIsTranslucent) {
            // No weapons while invisible
            SetMountedWeapon(MkMountPoint.LeftHand, null);
            SetMountedWeapon(MkMountPoint.RightHand, null);
        } else {
            // Unchanged weapons return early inside SetMountedWeapon, so resending the same
            // snapshot does not rebuild them.
            SetMountedWeapon(MkMountPoint.LeftHand, StatSnapshot.WeaponMountPointLeft);   
            SetMountedWeapon(MkMountPoint.RightHand, StatSnapshot.WeaponMountPointRight);
        }
        #endregion visibility

        #region Ability StateUpdate
        // Slots are matched by ability position. Reassigning a slot to a different attack keeps
        // its old ticket, and the change is logged when the slot already held an attack.
        for (int i = 0; i < StatSnapshot.Abilities.Count; i++) {
            MkAttack attack = StatSnapshot.Abilities[i].Attack;
            AbilityUIState abilityUIState = abilityUIStates[i];
            if (abilityUIState.Attack != attack) {
                if (abilityUIState.Attack != null)
                {
                    log.Error("SetSnapshot TODO verify UIStateCount reset when ability re-assigned");
                }
                abilityUIState.Attack = attack;
            }
        }
        #endregion Ability StateUpdate
    }

    /// <summary>
    /// Clears the caller's list, then fills it with the snapshot's attacks in slot order.
    /// </summary>
    public void GetAbilities(List<MkAttack> abilitiesOut) {
        abilitiesOut.Clear();
        for(int i = 0; i < StatSnapshot.Abilities.Count; i++) {
            abilitiesOut.Add(StatSnapshot.Abilities[i].Attack);
        }
    }

    /// <summary>
    /// For example, with 3 buttons, 2 abilities, maxNVisible 3 and showEmptySlots false, buttons 0
    /// and 1 show their attacks and button 2 is cleared and hidden. AttackPanel must already be
    /// assigned.
    /// </summary>
    public void UpdateAttackPanel(int maxNVisible, bool showEmptySlots)
    {
        // Update existing buttons
        for (int i = 0; i < AttackPanel.buttons.Count; i++)
        {
            GveUI_AttackButton abilityButton = AttackPanel.buttons[i];
            
            if (i < StatSnapshot.Abilities.Count)
            {
                MkAttack attack = StatSnapshot.Abilities[i].Attack;
                abilityButton.SetAttack(this, attack);
                abilityButton.gameObject.SetActive(i < maxNVisible);
            }
            else
            {
                abilityButton.SetAttack(this, null);
                abilityButton.gameObject.SetActive(i < maxNVisible && showEmptySlots);
            }
        }
    }
    #endregion IGameActor Implementation

    #region MonoBehaviour Callbacks
    void LateUpdate () {
        // Update attributes that follow animated movement

        // Keep up with unit's world center
        UnitCenter = transform.position + new Vector3(0, UnitHeightWorld * 0.5f, 0);

        // Update unit collider radius with stat change
        float unitTouchError = GveGame.GlobalHitTestTouchErrorRadius;
        if (unitTouchError != colliderTouchErrorRadius) {
            float colliderTouchErrorRadiusScaled = unitTouchError / UnitScale;
            unitCollider.radius = colliderInitialRadius + colliderTouchErrorRadiusScaled;
            colliderTouchErrorRadius = unitTouchError;
        }
    }

    public const float IndicatorPlaneHeight = 0.1f;

    /// <summary>
    /// Returns a point slightly above the unit's feet, where ground indicators are drawn.
    /// </summary>
    public Vector3 GetIndicatorPlanePoint() {
        return transform.position + new Vector3(0, IndicatorPlaneHeight, 0);
    }

    private void OnDestroy() {
       DestroyTranslucencyMaterials();
    }
    #endregion MonoBehaviour Callbacks

    #region Find Effect
    #endregion Find Effect

	#region Animation Stuff
    /// <summary>
    /// The last state sent to CrossFade. PlayState uses it to avoid restarting a looping state, and
    /// the debug check compares it against the Animator.
    /// </summary>
    GveCombatState currentAnimationState;
    bool dbgCurrentAnimationStateHasBeenReached = false;
    MkGameAction2Animate currentAnimation2;
    /// <summary>
    /// Queued by ExecuteAction and consumed by the next UpdateAnimate. Null means no state change
    /// is pending.
    /// </summary>
    GveCombatState nextAnimateTargetState;
    float nextAnimateBlendInDuration;
    float nextAnimatePlaySpeed;
    #endregion Animation Stuff

    /// <summary>
    /// Reads Character, so it assumes init has already run.
    /// </summary>
    public override string ToString() {
        return "GvE " + Character.UnityName + " " + name;
    }
}
