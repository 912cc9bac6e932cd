/*
 * Drives the app from one MonoBehaviour that survives scene loads: the first Awake does one-time
 * static setup (logging, locale, physics layers, login authorities, analytics, push
 * notifications), and every Awake rebuilds the per-instance networking, sound, start-game UI and
 * purchase components. Other threads hand work to the Unity main thread through a locked static
 * queue that Update drains each frame, plus a two-list pipeline that holds actions back by a
 * couple of frames. LaunchGame stores the chosen game, loads its map scene and raises a flag;
 * Update waits two frames and then builds the battle zone and starts either a local bot/AI game or
 * a networked one. The class also keeps a stack of back-button handlers, loads prefabs and UI
 * assets from Resources, shows debug text on screen, and holds an editor-only recorder that
 * samples attack animations and writes them out as generated C# source.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Globalization;
using UnityEngine.SceneManagement;
using System.Linq;
using System.Collections;
using System.IO;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mk.Common;
using Mk.Common.Server;
using Mk.Common.Json;
using Mk.Common.Util;
using Mk.Common.Gamecore;
using Mk.Common.Gve;

/** Game controller */
public class GveGameController : MonoBehaviour, IMkGameController {
    private const bool Verbose = false;
    private const bool VerboseNotification = true;

    public const bool DbgDemoMode = false;
    //Unity editor or build
    public const bool EnableDebugUI = true;
    private const bool DbgDisableNotifications = false;
    public const bool DbgDisableIAP = false;
    public const bool DbgDisableSkillTree = false;
    public const bool DbgDisableHeroes = false;
    public const bool DbgDisableStoreProductsBeforeGameLaunch = false;

    public const string SceneLaunch = "SceneLaunch";

    public const bool BatchCaptureMotion = false;
    public const bool AttachPhotonImmediately = true;

    public const int MaxNPlayersPerTeam = 5;
    public const int MaxNTeams = 4;
    private const bool ENABLE_MOVEMENT = false;

    private const bool HIDE_GAME_OBJECT_FACTORY_INSTANCES = true; //Characters, Weapons, Items created in editor
    /// <summary>
    /// True only when debug UI is compiled in and ShowDebugUI is set, which OnAppAwake takes from
    /// MkUtil.IsTestDevice.
    /// </summary>
    public static bool DbgShowDbgStrings { get { return EnableDebugUI && ShowDebugUI; } }
    private static bool DbgShowErrorOnScreen { get { return EnableDebugUI && ShowDebugUI; } }
    private static bool DbgShowDebugCanvas { get { return EnableDebugUI && ShowDebugUI; } }

    private const float INITIAL_BATTLE_DISTANCE = 3.9f;

    private const bool RANDOM_ATTACK = true;

    /** Camera following action */
    private GveCamera trackCamera;

    /** GUI for start game UI */
    private GveUI_StartGame startGameGui;

    /** GameObject with the debug GUI */
    private GameObject debugGuiGameObject;

    /** Game sounds */
    private GveSoundManager SoundManagerGeneral;

    /** By the time GUI is called try to start the game */
    private bool readyToStartGame = false;
    /// <summary>
    /// Counts Update calls since LaunchGame raised readyToStartGame; the game starts once this
    /// reaches 2.
    /// </summary>
    private int readyToStartGameNFrames = 0;

    /** Game information */
    private MkDbGame startGameInfo;

    /** Client user, cached org startGameInfo, null on server */
    private IMkUser startGameClientMe;

    /** Frames per second measure component */
    public readonly MkFps DbgFps = new MkFps(11);

    /// <summary>
    /// Advanced once per frame from Update.
    /// </summary>
    public readonly GveMusic Music = new GveMusic();

    private static readonly MkLog log = new MkLog(typeof(GveGameController));

    public static bool ShowDebugUI = false;

    /// <summary>
    /// Checked and set under its own lock in OnAppAwake, so the one-time setup runs once even if
    /// OnAppAwake is reached from more than one caller.
    /// </summary>
    private static readonly MkAtomicBool isInitDone = new MkAtomicBool(false);

    /// <summary>
    /// Set in Awake and cleared in ReturnToLaunchScene; static helpers and queued actions reach the
    /// live instance through it and must allow for null.
    /// </summary>
    private static GveGameController currentGameController = null;

    /// <summary>
    /// Stays true for the rest of the process, so any later Awake skips the static setup and only
    /// rebuilds the per-instance components.
    /// </summary>
    private static bool isStaticInitDone = false;

    /// <summary>
    /// Shared by the static and instance enqueue methods and drained by Update; access is locked
    /// because producers, such as the sleeping thread in DelayOnMainThread, run off the main
    /// thread.
    /// </summary>
    private static readonly Queue<MkLogin.MkUnityQueuedAction> unityQueuedActions = new Queue<MkLogin.MkUnityQueuedAction>();

    /// <summary>
    /// Two-stage delay: DelayOnMainThread(action) adds here, each Update moves this list into
    /// unityDelay2Actions and the previous contents of unityDelay2Actions into the main queue. Both
    /// lists are guarded by the lock on this list. An action added after frame N's Update reaches
    /// the queue in frame N+2, after that frame's drain, so it runs in frame N+3.
    /// </summary>
    private readonly List<MkLogin.MkUnityQueuedAction> unityDelay1Actions = new List<MkLogin.MkUnityQueuedAction>();
    private readonly List<MkLogin.MkUnityQueuedAction> unityDelay2Actions = new List<MkLogin.MkUnityQueuedAction>();

    /// <summary>
    /// A null sprite name means the league has no badge, so GetLeagueIcon returns null for Iron and
    /// Bronze.
    /// </summary>
    private static readonly Dictionary<MkLeague, string> leagueSpriteNames = new Dictionary<MkLeague, String>(){
        {MkLeague.Iron, null},
        {MkLeague.Bronze, null},
        {MkLeague.Silver, "LevelBadge1"},
        {MkLeague.Gold, "LevelBadge2"},
        {MkLeague.Platinum, "LevelBadge3"}
    };

    //Stuff when the app starts, called once
    public static void OnAppAwake() {
        // The block runs only when GetAndSet reports the flag was not yet set; InitLogger comes
        // first so the calls after it already log through Unity.
        lock (isInitDone) {
            if (!isInitDone.GetAndSet()) {
                InitLogger();
                MkUtil.RegisterUnityMainThread();
                MkUtil.Init();
                MkUtil.Update();

                // Debug UI is shown only on test devices, and only while EnableDebugUI is also
                // true.
                ShowDebugUI = MkUtil.IsTestDevice;
                Mks.UnityEditorInit();

                InitLocale();


            }
        }
    }

    /** Get game controller */
    public static GveGameController GetGameController() {
        // Null before the first Awake and after ReturnToLaunchScene.
        return currentGameController;
    }

    /** Factory for basics units */
    public static GameObject GetCharacterInstance(MkCharacter unit, Vector3 position, Quaternion orientation) {
        // The prefab is looked up in a Resources folder as "Characters/<UnityName>Prefab", e.g.
        // UnityName "Knight" gives "Characters/KnightPrefab"; the caller owns the new instance.
        string path = "Characters/" + unit.UnityName + "Prefab";
        try {
            return UnityEngine.Object.Instantiate(Resources.Load<GameObject>(path), position, orientation);
        } catch (KeyNotFoundException) {
            throw new ArgumentException("GetCharacterFactoryInstance did not find " + path);
        }
    }

    /// <summary>
    /// Narrow means an aspect ratio below about 1.56: 2048x1536 (1.33) is narrow since 2048 &lt;
    /// 2389, while 1920x1080 (1.78) and both ratios noted below are not.
    /// </summary>
    public static bool IsScreenNarrow() {
        //iPhoneX 2.2449
        //iPhone6 1.7059
        return Screen.width < 1.555555f * Screen.height;
    }

    /** Factory for items */
    public static GameObject GetWeaponInstance(String unityName) {
        // Loads "Weapons/<unityName>" and instantiates a new copy; any failure becomes an
        // ArgumentException naming the path.
        string path = "Weapons/" + unityName;
        try {
            return UnityEngine.Object.Instantiate(Resources.Load<GameObject>(path));
        } catch (Exception) {
            throw new ArgumentException("GetWeaponFactoryInstance did not find " + path);
        }
    }

    public static T GetUIAsset<T>(string uiResourcePath) where T : UnityEngine.Object {
        string path = "UI/" + uiResourcePath;
        try {
            // Returns the shared loaded asset, not a copy, so callers should not destroy it.
            T r = Resources.Load<T>(path);
            if (r == null) {
                // This exception is itself caught below and wrapped, so callers see "failed for"
                // with the "could not load" error as its inner exception.
                throw new ArgumentException("GetUIInstance could not load " + path);
            }
            return r;
        } catch (Exception e) {
            throw new ArgumentException("GetUIInstance failed for " + path, e);
        }
    }

    /// <summary>
    /// Unlike GetUIAsset this instantiates, so every call makes a new GameObject that the caller
    /// owns.
    /// </summary>
    public static GameObject GetUIInstance(String uiResourcePath) {
        string path = "UI/" + uiResourcePath;
        try {
            return UnityEngine.Object.Instantiate(Resources.Load<GameObject>(path));
        } catch (Exception e) {
            throw new ArgumentException("GetUIInstance failed for " + path, e);
        }
    }

    public static Sprite GetLeagueIcon(MkLeague league) {
        String icon = null;
        try {
            // A league missing from the table is logged and then treated like a league with no
            // badge.
            icon = leagueSpriteNames[league];
        } catch (KeyNotFoundException) {
            log.Error("GetLeagueIcon TODO ", league);
        }
        // E.g. Silver loads the sprite at "UI/Icons/League/LevelBadge1"; null names skip loading
        // and return null.
        return icon == null ? null : GetUIAsset<Sprite>("Icons/League/" + icon);
    }


    //ICharacter (Game Controller)-------------
    public List<GveCharacter> Characters { get; private set; }

    /** Get the battle zone */
    public GveBattleZone BattleZone { get; private set; }

    //IGameController (Game Controller)-------------

    //----------GveLayers
    public static int LayerDefault { get; private set; }
    /// <summary>
    /// Layer indices are resolved by name in the first Awake and stay 0 until then.
    /// </summary>
    public static int LayerTerrain { get; private set; }
    public static int LayerBattleZoneObstructions { get; private set; }
    public static int LayerDrops { get; private set; }
    public static int LayerUnitsEnemy { get; private set; }
    public static int LayerUnitsTeammate { get; private set; }
    public static int LayerPanelCharacter { get; private set; }
    public static int LayerSkillTree { get; private set; }

    /// <summary>
    /// Single-bit masks built from the layer indices in the same Awake, e.g. layer 8 gives mask
    /// 256, for use in raycasts and collision queries.
    /// </summary>
    public static LayerMask LayerTerrainMask { get; private set; }
    public static LayerMask LayerBattleZoneObstructionsMask { get; private set; }
    public static LayerMask LayerDropsMask { get; private set; }
    public static LayerMask LayerUnitsEnemyMask { get; private set; }
    public static LayerMask LayerUnitsTeammateMask { get; private set; }
    public static LayerMask LayerPanelCharacterMask { get; private set; }
    public static LayerMask LayerSkillTreeMask { get; private set; }
    //------------

    //----------Logger
    private static bool isUnityEditor = false;

    /// <summary>
    /// Routes all MkLog output through UnityWriteLogLine; isUnityEditor is captured first because
    /// the writer reads it.
    /// </summary>
    public static void InitLogger() {
        isUnityEditor = Application.isEditor;
        MkLog.SetLogger(UnityWriteLogLine);
        MkLog.SaveLogPersistentDataPath = Application.persistentDataPath;
    }

    private static void UnityWriteLogLine(MkLog.Level level, string s, bool pause) {
        bool formatStackTrace = true;
        // formatStackTrace is set true here, so every level goes to the Unity console whether or
        // not this is the editor.
        if (formatStackTrace || isUnityEditor) {
            switch (level) {
                case MkLog.Level.DEBUG:
                    UnityEngine.Debug.Log(s);
                    break;
                case MkLog.Level.INFO:
                    UnityEngine.Debug.Log(s);
                    break;
                case MkLog.Level.WARN:
                    UnityEngine.Debug.LogWarning(s);
                    break;
                case MkLog.Level.ERROR:
                    UnityEngine.Debug.LogError(s);

                    //Display on screen any errors
                    if (DbgShowErrorOnScreen) {
                        GveGameController gc = GetGameController();
                        if (!object.ReferenceEquals(gc, null)) {
                            gc.DbgString = s;
                        }
                    }
                    break;
                // Any level not listed above throws instead of being logged.
                default: throw new ArgumentException("TODO level " + level);
            }
        } else {
            Console.WriteLine(s);
        }
    }
    //------------

    //----------Locale
    public static void InitLocale() {
        // Sets culture only on the calling thread, and only when no culture was set yet; values
        // stay null in the error log if the failure comes before they are read.
        String language = null, region = null, languageID = null;
        CultureInfo currentCulture = CultureInfo.CurrentCulture;
        try {
            // A culture other than invariant counts as already chosen by the platform and is left
            // alone.
            if (currentCulture.LCID != CultureInfo.InvariantCulture.LCID) {
                log.Warn("InitLocale CultureInfo.CurrentCulture ", currentCulture, " LCID ", currentCulture.LCID, " is initialized (!= Invariant), do not change");
                return;
            }

            language = PreciseLocale.GetLanguage();
            region = PreciseLocale.GetRegion();
            languageID = PreciseLocale.GetLanguageID();

            if (MkUtil.IsBlank(language) || MkUtil.IsBlank(region)) {
                throw new InvalidOperationException("language/region blank");
            }
            // E.g. language "en" and region "US" give the tag "en-US"; an unknown tag makes the
            // CultureInfo constructor throw, which is logged below and leaves the culture
            // unchanged.
            string languageTag = language + "-" + region;
            CultureInfo localCulture = new CultureInfo(languageTag);

            Thread.CurrentThread.CurrentCulture = localCulture;
            Thread.CurrentThread.CurrentUICulture = localCulture;
            log.Debug("InitLocale cultureInfoTag ", languageTag, " localCulture ", localCulture, " LCID ", localCulture.LCID);


        } catch (Exception e) {
            log.Error("InitLocale language ", language, " region ", region, " languageID ", languageID, "; threw ", e);
        }
    }

    /// <summary>
    /// Callable from any thread; the action runs on the main thread in the next Update drain.
    /// </summary>
    public static void QueueUnityMainThreadActionStatic(MkLogin.MkUnityQueuedAction action) {
        lock (unityQueuedActions) {
            unityQueuedActions.Enqueue(action);
        }
    }

    /// <summary>
    /// The controller is looked up when the action runs, not when it is queued, so if none exists
    /// then the sound is dropped and an error logged.
    /// </summary>
    public static void SoundPlayGeneral(string tag, float delay = 0f) {
        QueueUnityMainThreadActionStatic(() => {
            GveGameController gc = GveGameController.GetGameController();
            if (gc != null && gc.SoundManagerGeneral != null) {
                gc.SoundManagerGeneral.PlayGeneral(tag, delay);
            } else {
                log.Error("SoundPlayGeneral gc is null");
            }
        });
    }

    public static void SoundStopGeneral(string tag) {
        QueueUnityMainThreadActionStatic(() => {
            GveGameController gc = GveGameController.GetGameController();
            if (gc != null && gc.SoundManagerGeneral != null) {
                gc.SoundManagerGeneral.StopGeneral(tag);
            } else {
                log.Error("SoundStopGeneral gc is null");
            }
        });
    }

    // Returns animator state info of the transition destination (if transitioning) else the current state
    public static AnimatorStateInfo GetTargetAnimatorState(Animator animator, int layerIndex) {
        // Lets callers reason about the state the layer is heading to rather than the one it is
        // leaving.
        return animator.IsInTransition(layerIndex) ? animator.GetNextAnimatorStateInfo(layerIndex) : animator.GetCurrentAnimatorStateInfo(layerIndex);
    }

    // Returns blend weight to AnimatorState targetBlendDurationSec not mid-state any prior transition
    // Ensures state blend weights do not exceed 50%.
    public static float ComputeNormalizedBlend(Animator animator, int layerIndex, float targetBlendDurationSec) {
        // Converts a blend time in seconds into a fraction of the target state's length, capped at
        // 0.5: 0.3 s over a 2 s clip gives 0.15, while 0.3 s over a 0.4 s clip gives 0.75, cut to
        // 0.5.
        AnimatorStateInfo targetState = GetTargetAnimatorState(animator, layerIndex);
        float normalizedBlend = targetBlendDurationSec / targetState.length;
        return System.Math.Min(normalizedBlend, 0.5f);
    }

    /// <summary>
    /// Same queue as the static version; kept as an instance method for callers holding the
    /// controller.
    /// </summary>
    public void QueueUnityMainThreadAction(MkLogin.MkUnityQueuedAction action) {
        lock (unityQueuedActions) {
            unityQueuedActions.Enqueue(action);
        }
    }

    public void StartFirstLogin() {
        log.Debug("StartFirstLogin");
        // Deferred to the main thread; if startGameGui is already null when it runs, the exception
        // is caught and logged by Update.
        QueueUnityMainThreadAction(() => startGameGui.PanelLogin.ForceUpdateUserCheckIfReady());
    }

    public void ShowServerError(MkServerStatus errorStatus) {
        log.Debug("ShowServerError ", errorStatus);
        // Runs on the caller's thread without queueing and needs startGameGui to be non-null, i.e.
        // before LaunchGame.
        startGameGui.PanelLogin.ShowServerError(errorStatus);
    }

    /// <summary>
    /// Frame-based delay with no timer: see unityDelay1Actions for how many Updates pass before the
    /// action runs.
    /// </summary>
    public void DelayOnMainThread(MkLogin.MkUnityQueuedAction action) {
        lock (unityDelay1Actions) {
            unityDelay1Actions.Add(action);
        }
    }

    public void DelayOnMainThread(int msDelay, MkLogin.MkUnityQueuedAction action) {
        // Each call starts its own thread, so the action runs no sooner than msDelay and then
        // waits for the next Update drain.
        Thread t = new Thread(() => {
            System.Threading.Thread.Sleep(msDelay);
            QueueUnityMainThreadAction(action);
        });
        t.Start();
    }

    /// <summary>
    /// The lock is held only for the dequeue, so actions run outside it and may enqueue more;
    /// Update's loop keeps draining until this returns null, so those also run in the same frame.
    /// </summary>
    private MkLogin.MkUnityQueuedAction DequeueUnityMainThreadActionOrNull() {
        lock (unityQueuedActions) {
            if (unityQueuedActions.Count == 0) {
                return null;
            }
            return unityQueuedActions.Dequeue();
        }
    }

    public GvePhoton2 Photon { get; private set; }
    public GveIAP IAPController { get; private set; }

    /// <summary>
    /// Pause timestamps from three clocks, kept only to compare them on resume; -1 means no pause
    /// has been recorded yet.
    /// </summary>
    private static readonly MkAtomicBool dbgDeferredPause = new MkAtomicBool();
    private long dbgStartPauseElapsedRealtimeMs = -1;
    private DateTime dbgStartPauseDateTime = new DateTime();
    private float dbgRealtimeSinceStartup = float.NaN;

    //Monobehaviour lifecycle -------------
    private void Awake() {
        //Unity scene instantiation is simpler if parented by main controller
        UnityEngine.Object.DontDestroyOnLoad(this.gameObject);

        // Registered before anything else so static helpers and MkLogin can reach this instance
        // during the rest of Awake.
        currentGameController = this;
        MkLogin.RegisterGameController(this);
        MkUtil.Update();

        bool delayUserCheck = false;
        if (!isStaticInitDone) {//First Awake
            isStaticInitDone = true;

            // OnAppAwake is guarded by its own flag, so this call is harmless if it already ran.
            OnAppAwake();
            log.Debug("Awake isEditor ", isUnityEditor, " isPlaying ", Application.isPlaying);

            InitPushNotifications();

            GveClipEvents.Init();

            // Feeds the motion tables of GveBatchMotion, the class that WriteBatchMotionCapture
            // generates, into MkBatchMotion.
            MkBatchMotion.Init(GveBatchMotion.Fps, GveBatchMotion.Forward, GveBatchMotion.Names, GveBatchMotion.Positions, GveBatchMotion.Rotations);

            //Populate Scriptable objects
            Gve.GveDb.InitBaseItems();

            // Must run before any code that raycasts or assigns layers, since the properties stay
            // 0 until here.
            LayerDefault = 0;
            LayerTerrain = LayerMask.NameToLayer("Terrain");
            LayerBattleZoneObstructions = LayerMask.NameToLayer("BattleZoneObstructions");
            LayerDrops = LayerMask.NameToLayer("Drops");
            LayerUnitsEnemy = LayerMask.NameToLayer("UnitsEnemy");
            LayerUnitsTeammate = LayerMask.NameToLayer("UnitsTeammate");
            LayerPanelCharacter = LayerMask.NameToLayer("PanelCharacter");
            LayerSkillTree = LayerMask.NameToLayer("SkillTree");

            LayerTerrainMask = 1 << LayerTerrain;
            LayerBattleZoneObstructionsMask = 1 << LayerBattleZoneObstructions;
            LayerDropsMask = 1 << LayerDrops;
            LayerUnitsEnemyMask = 1 << LayerUnitsEnemy;
            LayerUnitsTeammateMask = 1 << LayerUnitsTeammate;
            LayerPanelCharacterMask = 1 << LayerPanelCharacter;
            LayerSkillTreeMask = 1 << LayerSkillTree;

            // Login providers follow the platform: Facebook everywhere except the Windows player,
            // Google on Android and iOS, Apple on iOS only.
            bool isAndroid = Application.platform == RuntimePlatform.Android;
            bool isIOS = Application.platform == RuntimePlatform.IPhonePlayer;
            bool isWindowsPlayer = Application.platform == RuntimePlatform.WindowsPlayer;
            bool providesFacebook = !isWindowsPlayer;
            bool providesGoogle = isAndroid || isIOS;
            bool providesApple = isIOS;
            bool providesAmazon = false;
            if (providesAmazon) {
                if (Application.platform == RuntimePlatform.WindowsEditor) {
                    providesFacebook = false;
                }
            }

            // Authorities are registered in the order Facebook, Google, Apple, skipping those the
            // platform does not provide.
            List<MkLoginAuthority> authorities = new List<MkLoginAuthority>();
            if (providesFacebook) {
                authorities.Add(GveFacebook.MkFacebook.Singleton);
            }
            if (providesGoogle) {
                authorities.Add(GveGoogle.MkGoogle.Singleton);
            }
            if (providesApple) {
                authorities.Add(GveApple.MkApple.Singleton);
            }

            // Set only on the first Awake and passed to GveUI_StartGame.Create below; later Awakes
            // pass false.
            delayUserCheck = true;
            MkLogin.RegisterLoginAuthorities(authorities);

            GveUI_Settings.SetNoFPSLimit(false);

            //Analytics
            Mk.Common.Gve.GveAnalytics.RegisterServices(new List<Mk.Common.Gve.GveAnalytics.Service>{
                new GveAnalyticsUnity(),
                new GveAnalyticsFlurry()
            });
        }

        // Input components are added only when this GameObject has no EventSystem, so UI input
        // works without one placed in the scene.
        if (gameObject.GetComponent<UnityEngine.EventSystems.EventSystem>() == null) {
            log.Info("Awake adding EventSystem components");
            gameObject.AddComponent<UnityEngine.EventSystems.EventSystem>();
            gameObject.AddComponent<StandaloneInputModule>();
            gameObject.AddComponent<TouchInputModule>();
        }

        // Created on every Awake, not just the first, because they belong to this instance.
        Photon = gameObject.AddComponent<GvePhoton2>();
        SoundManagerGeneral = GveSoundManager.CreateGeneral(2, gameObject);
        startGameGui = GveUI_StartGame.Create(this, Photon, delayUserCheck);

        // Debug canvas is added only when debug UI is both compiled in and enabled;
        // OnLevelWasLoaded repeats this after each scene load.
        if (DbgShowDebugCanvas) {
            GveDebug debug = GveDebug.AddDebugCanvas();
            debug.SetNetworkListener(dbgOnNetworkChanged);
        }

        IAPController = gameObject.AddComponent<GveIAP>();

    }

    /// <summary>
    /// Runs after each scene load so the debug canvas and its network toggle are present in the new
    /// scene too.
    /// </summary>
    void OnLevelWasLoaded(int level) {
        if (DbgShowDebugCanvas) {
            GveDebug debug = GveDebug.AddDebugCanvas();
            debug.SetNetworkListener(dbgOnNetworkChanged);
        }

    }

    private void dbgOnNetworkChanged(bool isEnabled) {
        if (Photon != null) {
            // The same flag drives both arguments, so the toggle turns both on or both off
            // together.
            Photon.DbgEnableNetwork(isEnabled, isEnabled);
        }
    }

    /** Called by GUI to launchs the game with all values validated and set */
    public void LaunchGame(MkDbGame gameInfo, IMkUser clientMe) {
        // Must receive validated game info; clientMe is later used to find this player's slot.
        log.Info("LaunchGame ", gameInfo);
        startGameInfo = gameInfo;
        startGameClientMe = clientMe;

        // Unity destroys the component at the end of the frame; the field is cleared now so Update
        // stops driving its login panel.
        UnityEngine.Object.Destroy(startGameGui);
        startGameGui = null;

        // Handlers registered by the start UI would otherwise stay on the back stack after it is
        // gone.
        OnBackHandlerClear();

        //Load the game battle zone first
        UnityEngine.SceneManagement.SceneManager.LoadScene(GveUI_PanelCreateGame.MapIdToName(gameInfo.MapId));
        readyToStartGameNFrames = 0;
        readyToStartGame = true;
    }

    /** Initializes battle zone, characters and village. Called when the scene is loaded. */
    private void InitCombatScene() {

        //Initializes battle zone
        BattleZone = new GveBattleZone();
        log.Debug("Awake initialized BattleZone ", BattleZone);
    }

    /// <summary>
    /// This object survives scene loads, so it is destroyed explicitly; the static reference is
    /// cleared so helpers stop using it, and any controller that Awakes later skips the static
    /// setup.
    /// </summary>
    public void ReturnToLaunchScene() {
        log.Info("ReturnToLaunchScene");
        UnityEngine.Object.Destroy(this.gameObject);
        currentGameController = null;
        SceneManager.LoadScene(GveGameController.SceneLaunch);
    }

    //----------Clocking
    //Hold a free-running clock that always advanced during runtime. Does not advance while app is paused or in background.
    private void AdvanceUnityFreeRunClock(float deltaTime) {
        // Seconds accumulate in a double so precision holds over long sessions; e.g. 3600.5 s
        // total gives 3600500 ms. Only Update calls this, so the clock stops while the app is
        // paused.
        unityFreeRunDeltaClock += deltaTime;
        unityFreeRunClockMs.Set((long)(unityFreeRunDeltaClock * 1000.0));
    }

    private double unityFreeRunDeltaClock = 0.0;
    /// <summary>
    /// Atomic so other threads can read UnityTimeMs while the main thread writes it.
    /// </summary>
    private MkAtomicLong unityFreeRunClockMs = new MkAtomicLong(0);
    /** Monotonically increase clock corresponding to application runtime. Does not change when application is paused or in the background. */
    public long UnityTimeMs { get { return unityFreeRunClockMs.V; } }

    void OnApplicationPause(bool pauseStatus) {
        MkUtil.Update();
        if (pauseStatus) {
            dbgStartPauseDateTime = DateTime.UtcNow;
            dbgStartPauseElapsedRealtimeMs = MkUtil.ElapsedRealtimeMs;
            dbgRealtimeSinceStartup = Time.realtimeSinceStartup;

            log.Debug("OnApplicationPause ", pauseStatus, " now: ",
                    " DateTime ", dbgStartPauseDateTime,
                    " ElapsedRealtimeMs ", dbgStartPauseElapsedRealtimeMs,
                    " realtimeSinceStartup ", dbgRealtimeSinceStartup);
        } else if (dbgStartPauseElapsedRealtimeMs != -1) {
            long finishPauseElapsedRealtimeMs = MkUtil.ElapsedRealtimeMs;
            DateTime finishPauseDateTime = DateTime.UtcNow;
            float finishPauseRealtimeSinceStartup = Time.realtimeSinceStartup;

            log.Debug("OnApplicationPause ", pauseStatus, " now: ",
                     " DateTime ", finishPauseDateTime,
                     " ElapsedRealtimeMs ", finishPauseElapsedRealtimeMs,
                     " realtimeSinceStartup ", finishPauseRealtimeSinceStartup);

            //Check start/elapsed times match
            long dElapsedDateTime = (long)(finishPauseDateTime.Subtract(dbgStartPauseDateTime).TotalMilliseconds);
            long dElapsedRealTime = finishPauseElapsedRealtimeMs - dbgStartPauseElapsedRealtimeMs;
            long dRealtimeSinceStartupMs = (long)(1000f * (finishPauseRealtimeSinceStartup - dbgRealtimeSinceStartup));
            log.Debug("OnApplicationPause ", pauseStatus,
                      " dElapsedDateTime ", dElapsedDateTime, "; dElapsedRealTime ", dElapsedRealTime, " error ", dElapsedRealTime - dElapsedDateTime,
                      "; dRealtimeSinceStartupMs ", dRealtimeSinceStartupMs,
                      " error ", dRealtimeSinceStartupMs - dElapsedDateTime);
        }
    }


    private void Update() {
        MkUtil.Update();
        DbgFps.Tick();
        // Advanced before queued actions run so they see this frame's UnityTimeMs.
        AdvanceUnityFreeRunClock(Time.deltaTime);

        Music.Update();

        //Queued actions
        MkLogin.MkUnityQueuedAction queuedAction;
        // Drains until empty, including actions queued by other actions during this loop.
        while ((queuedAction = DequeueUnityMainThreadActionOrNull()) != null) {
            try {
                queuedAction.Invoke();
            } catch (Exception e) {
                log.Error("Queued action threw ", e);
            }
        }

        //Delayed 1 UnityMainThread actions
        lock (unityDelay1Actions) {
            foreach (MkLogin.MkUnityQueuedAction later in unityDelay2Actions) {
                QueueUnityMainThreadAction(later);
            }
            unityDelay2Actions.Clear();
            unityDelay2Actions.AddRange(unityDelay1Actions);
            unityDelay1Actions.Clear();
        }

        if (SoundManagerGeneral != null) {
            SoundManagerGeneral.Update();
        }

        // The login panel is driven only while the start-game UI exists, i.e. until LaunchGame.
        if (startGameGui != null) {
            startGameGui.PanelLogin.Update();
        }

        //Try to start game at first Update unity coroutine that happens after Awake
        if (readyToStartGame) {
            readyToStartGameNFrames++;
            // Frame 1 is the first Update after LaunchGame, while the scene load is still pending;
            // on frame 2 the map scene is in place, so unused start-scene assets are freed and the
            // battle zone built.
            if (readyToStartGameNFrames >= 2) {
                Resources.UnloadUnusedAssets();
                InitCombatScene();

                try {
                    int thisPlayerSlotNumber = startGameInfo.FindSlotNumber(startGameClientMe);
                    // Bot and AI games run locally: the flag passed is true and no Photon
                    // component is given.
                    if (startGameInfo.IsBot || startGameInfo.IsAI) {
                        GveGame game = GveGame.StartGame(this, startGameInfo, startGameClientMe, true, thisPlayerSlotNumber, null);
                    } else {
                        //Photon2 is joining game asynchronously, and uses a cache to clients create the game session.
                        //At some point we were able to join the game, and we cache the MkDbGame so we don't need to look it up.

                        MkDbGame joinedGame = Photon.JoinedGame;
                        // The networked game must be the one Photon already joined; a mismatch
                        // throws and is logged below instead of starting.
                        if (!startGameInfo.IsSameGame(joinedGame)) {
                            throw new InvalidOperationException("Update rTSG but jG " + joinedGame + " != sGI " + startGameInfo);
                        }
                        log.Info("Update starting PvP game, thisPlayerSlotNumber ", thisPlayerSlotNumber);
                        GveGame game = GveGame.StartGame(this, startGameInfo, startGameClientMe, false, thisPlayerSlotNumber, Photon);

                        // Wires the game's real-time messaging into Photon's lockstep once the
                        // game exists.
                        Photon.SetLockstep(game.RealTimeMessaging);
                    }
                } catch (Exception e) {
                    log.Error("Update readyToStartGame failed ", e);
                }

                // Cleared even after a failure, so a failed start is not retried every frame.
                readyToStartGame = false;
            }
        }

        //Warning::Android&iPhone 
        if (Input.GetKeyDown(KeyCode.Escape)) {
            // Unity reports the Android back button as Escape, so this serves both the hardware
            // back button and the keyboard.
            OnBackEscape();
        }

        // Passed to the game each frame as the number of position calculations it may run.
        int nPositionCalcsPerFrame = 10;
        GveGame game2 = GveGame.GetGame();
        if (game2 != null) {
            game2.UpdateGame(nPositionCalcsPerFrame);
        }

        DbgUpdateGui();
    }

    /// <summary>
    /// Runs after all Update calls so the game can act on this frame's final state.
    /// </summary>
    void LateUpdate() {
        GveGame game = GveGame.GetGame();
        if (game != null) {
            game.LateUpdateGame();
        }
    }


    /// <summary>
    /// Returns true when the handler consumed the back press.
    /// </summary>
    public delegate bool OnBackHandler();
    private readonly List<OnBackHandler> onBackHandlers = new List<OnBackHandler>();
    private const int MaxNestedOnBackHandlers = 8;
    /// <summary>
    /// Walks the stack newest first and stops at the first handler returning true; with none, the
    /// press is only logged.
    /// </summary>
    private void OnBackEscape() {
        log.Debug("OnBackEscape");
        lock (onBackHandlers) {
            for (int i = onBackHandlers.Count - 1; i >= 0; i--) {
                if (onBackHandlers[i]()) {
                    return;
                }
            }
            log.Debug("OnBackEscape ignored by ", onBackHandlers.Count, " handlers");
        }
    }
    /// <summary>
    /// Duplicates and stacks deeper than 8 are logged as errors but the handler is still added.
    /// </summary>
    public void OnBackHandlerAdd(OnBackHandler onBackHandler) {
        lock (onBackHandlers) {
            log.Debug("OnBackHandlerAdd ", onBackHandler);
            if (onBackHandlers.Contains(onBackHandler)) {
                log.Error("OnBackHandlerAdd handler already in stack ", onBackHandler);
            }
            onBackHandlers.Add(onBackHandler);
            if (onBackHandlers.Count > MaxNestedOnBackHandlers) {
                log.Error("OnBackHandlerAdd too many handlers ", onBackHandlers.Count, ": ", MkUtil.Join(onBackHandlers, ", ", true));
            }
        }
    }

    /// <summary>
    /// Removes every copy of the handler; exactly one is expected, so a handler added twice logs
    /// nRemoved 2 and an absent one logs 0.
    /// </summary>
    public void OnBackHandlerRemove(OnBackHandler onBackHandler) {
        lock (onBackHandlers) {
            int nRemoved = 0;
            while (onBackHandlers.Remove(onBackHandler)) {
                nRemoved++;
            }
            if (nRemoved != 1) {
                log.Error("OnBackHandlerRemove nRemoved ", nRemoved, " for ", onBackHandler);
            }
        }
    }
    /// <summary>
    /// Called by LaunchGame so handlers from the start UI do not outlive it.
    /// </summary>
    public void OnBackHandlerClear() {
        lock (onBackHandlers) {
            log.Debug("OnBackHandlerClear");
            onBackHandlers.Clear();
        }
    }


    //----------BatchMotionCapture
    //fbx are rotated before import to correct orientation
    private static readonly Vector3 batchCaptureStartForward = new Vector3(1, 0, 0);
    /// <summary>
    /// Recorded by InitBatchMotionCapture and used to put the fighter back between clips.
    /// </summary>
    private static Vector3 batchCaptureStartPosition;

    private const bool batchCaptureFastTest = false;
    private const bool batchCaptureWriteFile = true;
    /// <summary>
    /// Editor-only setup; BattleZone must already exist, so InitCombatScene has to have run. The
    /// first clip starts 5 seconds later.
    /// </summary>
    private void InitBatchMotionCapture() {
        if (!Application.isEditor) {
            throw new InvalidOperationException("InitBatchMotionCapture not Editor");
        }
        batchMotionCaptures = new List<BatchMotionCapture>(50);

        GameObject t0p0 = BattleZone.GetTeamStartPositions(0)[0];

        MkCharacter unit=Gve.GveDb.DbgGetCanonicalUnit();

        //Create character directly, not through game
        GveCharacter character = GveCharacter.Create(null, unit, t0p0.transform.position, t0p0.transform.rotation, "BatchMotion", t0p0.transform.parent, null, GveGameController.LayerUnitsTeammate, false);

        batchMotionCaptureFighter = character.gameObject;
        batchMotionCaptureAnimator = batchMotionCaptureFighter.GetComponent<Animator>();

        batchCaptureStartPosition = batchMotionCaptureFighter.transform.position;
        // Facing is forced to +X so every recorded rotation is relative to this known start.
        batchMotionCaptureFighter.transform.forward = batchCaptureStartForward;

        batchMotionCaptureStates = new List<GveCombatState>();
        batchMotionCaptureStates.AddRange(character.GetAttacks());

        // Slowing the animator to 0.1 means each frame advances clip time little: at 60 fps a
        // frame covers 1/600 s of clip, far below the 1/30 s sample width, so no sample slot is
        // skipped.
        batchMotionCaptureAnimator.speed = batchMotionCapturePlaySpeed;

        tBatchMotionCaptureStartClip = Time.time + 5;
    }
    private List<GveCombatState> batchMotionCaptureStates;
    private Animator batchMotionCaptureAnimator;
    private GameObject batchMotionCaptureFighter;
    private BatchMotionCapture batchMotionCaptureCurrent;
    private List<BatchMotionCapture> batchMotionCaptures;

    private float tBatchMotionCaptureStartClip = float.NaN;
    private const float batchMotionCapturePlaySpeed = .1f;
    private class BatchMotionCapture {
        //At 40fps with .1 speed yields too many samples in addition to not needing finest cadence granularity
        public const int Fps = 30;
        //Max clip length in seconds
        private const int MaxLengthSec = 10;

        //Initial sample
        public readonly GveCombatState State;
        public bool SampleError=false;
        /// <summary>
        /// Capacity 300 is 30 samples per second times 10 seconds; longer clips still work since
        /// the lists grow.
        /// </summary>
        public readonly List<Vector3> Positions = new List<Vector3>(Fps * MaxLengthSec);
        public readonly List<Vector3> Forwards = new List<Vector3>(Fps * MaxLengthSec);

        /// <summary>
        /// Sample 0 is the pose before the clip plays; later samples are relative to it when
        /// written out.
        /// </summary>
        public BatchMotionCapture(GveCombatState State, Vector3 startPosition, Vector3 startForward) {
            this.State = State;
            Positions.Add(startPosition);
            Forwards.Add(startForward);
        }

        public int NSamples { get { return Positions.Count; } }

        //Record the sample corresponding to clip time t in seconds.
        public void UpdateSample(float t, Vector3 position, Vector3 forward) {
            // Sample slot is floor(t * 30): a repeat of the last slot is ignored, the next slot is
            // appended, and a jump past it marks the capture invalid; e.g. with 1 sample, t = 0.05
            // gives slot 1 and appends.
            int sample = (int)(t * Fps);

            if (sample == NSamples - 1) {
                return;
            }
            if (sample == NSamples) {
                Positions.Add(position);
                Forwards.Add(forward);
                return;
            }
            if (sample > NSamples) {
                this.SampleError = true;
                log.Error("UpdateSample missed sample! Invalid data set");
            }
        }

        public override string ToString() {
            return State.StateName + " NSamples " + NSamples;
        }
    }

    private void UpdateBatchCaptureMotion() {
        // State machine per clip: wait for the start time, start the next attack, sample while it
        // plays, then store it and reset the fighter.
        if (Time.time >= tBatchMotionCaptureStartClip) {
            //Start a batch capture
            batchMotionCaptureCurrent = new BatchMotionCapture(batchMotionCaptureStates[0], batchMotionCaptureFighter.transform.position, batchMotionCaptureFighter.transform.forward);
            batchMotionCaptureStates.RemoveAt(0);
            batchMotionCaptureAnimator.Play(batchMotionCaptureCurrent.State.StateName);
            // Infinity keeps the start branch from firing again until the current clip finishes.
            tBatchMotionCaptureStartClip = float.PositiveInfinity;
        } else if (batchMotionCaptureCurrent != null) {
            AnimatorStateInfo stateInfo = batchMotionCaptureAnimator.GetCurrentAnimatorStateInfo(0);
            // Sampling continues only while the clip's state is playing and has not reached its
            // end; either condition failing ends the clip.
            if (stateInfo.normalizedTime < 1 && stateInfo.IsName(batchMotionCaptureCurrent.State.StateName)) {
                DbgString = stateInfo.normalizedTime.ToString("0.000") + " " + batchMotionCaptureCurrent.State.ClipName;
                float lengthSec = stateInfo.length;
                // Clip time in seconds, e.g. a 2 s clip at normalizedTime 0.25 gives t = 0.5,
                // which is sample slot 15.
                float t = lengthSec * stateInfo.normalizedTime;

                batchMotionCaptureCurrent.UpdateSample(t, batchMotionCaptureFighter.transform.position, batchMotionCaptureFighter.transform.forward);
            } else {
                //current clip finished.  
                log.Debug("UpdateBatchCaptureMotion finished ", batchMotionCaptureCurrent);
                batchMotionCaptures.Add(batchMotionCaptureCurrent);
                batchMotionCaptureCurrent = null;

                batchMotionCaptureFighter.transform.position = batchCaptureStartPosition;
                batchMotionCaptureFighter.transform.forward = batchCaptureStartForward;
                // The next attack starts 1 second after the reset; when none remain, the file is
                // written.
                if (batchMotionCaptureStates.Count > 0) {
                    tBatchMotionCaptureStartClip = Time.time + 1f;
                } else {
                    WriteBatchMotionCapture();
                }
            }
        }
    }

    private void WriteBatchMotionCapture() {
        // Any clip with a skipped sample blocks writing the whole file.
        BatchMotionCapture sampleError = batchMotionCaptures.Find(x => x.SampleError);
        if (sampleError != null) {
            throw new ArgumentException("WriteBatchMotionCapture file not written due to sample error");
        }

        string folderRelativePath = "Assets\\Scripts\\";
        string filename = "GveBatchMotion.cs";
        // Overwrites the file at a path relative to the working directory; it declares
        // GveBatchMotion with the Fps, Forward, Names, Positions and Rotations that Awake passes
        // to MkBatchMotion.Init.
        using (StreamWriter writer = new StreamWriter(folderRelativePath + filename, false)) {
            writer.WriteLine("using UnityEngine;");
            writer.WriteLine("using System.Collections;");
            writer.WriteLine();

            writer.WriteLine("\npublic class GveBatchMotion {");
            writer.WriteLine("\tpublic const float Fps = " + BatchMotionCapture.Fps + ";");
            writer.WriteLine("\t// Starting orientation");
            // Only the X and Z of the start facing are stored, as a 2D vector on the ground plane.
            writer.WriteLine("\tpublic static readonly Vector2 Forward = new Vector2(" + batchCaptureStartForward.x + "," + batchCaptureStartForward.z + ");");
            writer.WriteLine();

            writer.WriteLine("\tpublic static readonly string[] Names = {");
            for (int i = 0; i < batchMotionCaptures.Count; i++) {
                BatchMotionCapture batchMotion = batchMotionCaptures[i];
                writer.WriteLine("\t\t/* " + i.ToString().PadLeft(2) + " */ \"" + batchMotion.State.StateName + "\",");
            }
            writer.WriteLine("\t};");

            writer.WriteLine("\t// X,Z relative to initial position (0,0)");
            // Each clip becomes one flat array of X,Z pairs relative to its first sample; e.g. a
            // sample at (1.2, 0, 0.5) with start (1, 0, 0) is written as "0.200f,0.500f,".
            writer.WriteLine("\tpublic static readonly float[][] Positions = {");
            for (int i = 0; i < batchMotionCaptures.Count; i++) {
                BatchMotionCapture batchMotion = batchMotionCaptures[i];

                //Normalize positions
                Vector3 pStart = batchMotion.Positions[0];

                writer.Write("\t\t/* " + i.ToString().PadLeft(2) + " */ new float[] { ");
                foreach (Vector3 pos in batchMotion.Positions) {
                    Vector3 relativePosition = pos - pStart;
                    writer.Write(relativePosition.x.ToString("F3") + "f," + relativePosition.z.ToString("F3") + "f, ");
                }
                writer.WriteLine("},");
            }
            writer.WriteLine("\t};");

            writer.WriteLine("\t// rotation degrees relative to initial orientation on XZ plane");
            // Each entry is MkUtil.rotationXZTo from the first facing to that sample's facing,
            // written with two decimals, one value per sample in the same order as Positions.
            writer.WriteLine("\tpublic static readonly float[][] Rotations = {");
            for (int i = 0; i < batchMotionCaptures.Count; i++) {
                BatchMotionCapture batchMotion = batchMotionCaptures[i];

                Vector3 fStart = batchMotion.Forwards[0];
                writer.Write("\t\t/* " + i.ToString().PadLeft(2) + " */ new float[] { ");
                foreach (Vector3 forward in batchMotion.Forwards) {
                    //Rotation to XZ plane
                    float rotationRadians = MkUtil.rotationXZTo(fStart, forward);
                    writer.Write(rotationRadians.ToString("F2") + "f, ");
                }
                writer.WriteLine("},");
            }
            writer.WriteLine("\t};");

            writer.WriteLine("}");
        }
        log.Debug("WriteBatchMotionCapture done!");
    }
    //----------End BatchMotionCapture



    private string _DbgString;
    private long tDbgStringSet;
    /// <summary>
    /// Publicly write-only; each write stamps the time so DbgUpdateGui can hide the text after 10
    /// seconds.
    /// </summary>
    public string DbgString {
        private get { return _DbgString; }
        set {
            _DbgString = value;
            tDbgStringSet = MkUtil.TimeElapsedMs;
        }
    }

    /// <summary>
    /// Two caller-supplied performance texts, joined by DbgUpdateGui into the top debug label.
    /// </summary>
    public String DbgPerformanceString0 { private get; set; }
    public String DbgPerformanceString1 { private get; set; }

    /// <summary>
    /// Per-frame copy of DbgString made by DbgUpdateGui and read by OnGUI.
    /// </summary>
    private String dbgString;

    private GUIStyle dbgLabelStyle;

    private static readonly MkAtomicInt dbgTestErrorLoggingCount = null;

    private const bool DbgTestErrorLogging = false;

    private static readonly Regex dbgImageFilePattern = new Regex(@"^(.+)\.(png|jpg|jpeg|gif)$");
    private void DbgUpdateGui() {
        if (GveGameController.DbgShowDbgStrings) {
            // Text older than 10 seconds is blanked; e.g. set at 5000 ms, it is still shown at
            // 14000 ms and cleared at 16000 ms.
            if (MkUtil.TimeElapsedMs - tDbgStringSet > 10 * 1000)
                dbgString = "";
            else
                dbgString = DbgString;

            // The builder is reused each frame; the space is added only when the first text is
            // present, so "A" and "B" give "A B" and only "B" gives "B".
            dbgPerformanceStringBuilder.Length = 0;
            if (DbgPerformanceString0 != null) {
                dbgPerformanceStringBuilder.Append(DbgPerformanceString0);
            }
            if (dbgPerformanceStringBuilder.Length > 0) {
                dbgPerformanceStringBuilder.Append(' ');
            }
            if (DbgPerformanceString1 != null) {
                dbgPerformanceStringBuilder.Append(DbgPerformanceString1);
            }
        }
    }

    private GUIStyle dbgPerformanceLabelStyle;
    private readonly StringBuilder dbgPerformanceStringBuilder = new StringBuilder();
    void OnGUI() {
        // OnGUI can run several times a frame, so text is prepared once in Update and only drawn
        // here; drawing is skipped in slow motion or when debug info is hidden.
        if (GveGameController.DbgShowDbgStrings && !MkGame.DbgSlowMo && !MkGame.DbgHideDebugInfo) {
            if (dbgString != null) {
                if (dbgLabelStyle == null) {
                    // Styles are created lazily from named styles that must exist in the active
                    // GUI skin.
                    dbgLabelStyle = new GUIStyle("charStatus");
                    dbgLabelStyle.alignment = TextAnchor.MiddleCenter;
                    dbgLabelStyle.normal.textColor = Color.white;
                }
                // Font size tracks screen height at 3%, e.g. 1080 px gives 32; the label sits in a
                // band from 60% to 80% of the height.
                dbgLabelStyle.fontSize = (int)Math.Round(Screen.height * .03f);
                GUILayout.BeginArea(new Rect(0, 0.6f * Screen.height, Screen.width, 0.2f * Screen.height));
                GUILayout.Label(dbgString, dbgLabelStyle);
                GUILayout.EndArea();
            }

            if (dbgPerformanceLabelStyle == null) {
                dbgPerformanceLabelStyle = new GUIStyle("status");
                dbgPerformanceLabelStyle.alignment = TextAnchor.UpperLeft;
                dbgPerformanceLabelStyle.normal.textColor = Color.white;
            }
            dbgPerformanceLabelStyle.fontSize = (int)Math.Round(Screen.height * .03f);
            // Performance text is drawn in a strip across the top 10% of the screen, starting 40%
            // of the way across.
            GUILayout.BeginArea(new Rect(.4f * Screen.width, 0, .8f * Screen.width, Screen.height * .10f));
            GUILayout.Label(dbgPerformanceStringBuilder.ToString(), dbgPerformanceLabelStyle);
            GUILayout.EndArea();
        }
    }

    private void InitPushNotifications() {
        const int requestedAuthorizationOptions = 0;
        // The event handlers below are attached whether or not initialization succeeded.
        bool success = UTNotifications.Manager.Instance.Initialize(true, requestedAuthorizationOptions, true);
        UTNotifications.Manager.Instance.OnNotificationsReceived += OnNotificationsReceivedHandler;
        UTNotifications.Manager.Instance.OnSendRegistrationId += OnSendRegistrationIdHandler;
        if (!success) {
            // Failure is an error only on iOS and Android; other platforms register a test id
            // built from the device id with an editor or player suffix.
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android) {
                log.Error("InitPushNotifications failed");
            } else {
                //Platforms without push notifications register a test id
                String deviceGuid = "<fakeNotificationId>" + SystemInfo.deviceUniqueIdentifier;
                deviceGuid += Application.platform == RuntimePlatform.WindowsEditor ? "_Editor" : "_Player";
                MkUtil.RegisterPushNotification("TEST", deviceGuid);
            }
        } else {
            log.Debug("InitPushNotifications success ", success);
        }
    }

    /// <summary>
    /// Notifications whose user data yields no message, or a message with id 0, are dropped; the
    /// rest go to the server message service in one batch.
    /// </summary>
    private void OnNotificationsReceivedHandler(IList<UTNotifications.ReceivedNotification> receivedNotifications) {
        log.Debug("OnNotificationsReceivedHandler receivedNotifications ", receivedNotifications.Count);
        List<MkDbMessage> receivedMessages = new List<MkDbMessage>();
        foreach (UTNotifications.ReceivedNotification receivedNotification in receivedNotifications) {
            MkDbMessage message = MkDbMessage.CreateFromNotification(receivedNotification.userData);
            if (message != null) {
                if (message.MessageId != 0) {
                    receivedMessages.Add(message);
                } else {
                    log.Debug("OnNotificationsReceivedHandler ignoring message with InvalidMessageId ", message);
                }
            }
        }
        if (receivedMessages.Count > 0) {
            log.Debug("OnNotificationsReceivedHandler add notification messages ", MkUtil.Join(receivedMessages, ", ", true));
            MkServerMessages.Service.AddNotificationMessages(receivedMessages);
            // A single sound plays if any of the added messages is of a known type.
            if (receivedMessages.FirstOrDefault(x => x.IsKnownType) != null) {
                SoundPlayGeneral("OpponentFound", 0f);
            }
        }
    }

    /// <summary>
    /// Maps the provider name to the service code sent with the id; unknown providers are logged
    /// and their id is not registered.
    /// </summary>
    private void OnSendRegistrationIdHandler(string providerName, string registrationId) {
        log.Info("OnSendRegistrationIdHandler ", providerName, " ", registrationId);
        string service;
        switch (providerName) {
            case "FCM": service = "gcm"; break;
            case "ADM": service = "adm"; break;
            case "APNS": service = "apns"; break;
            default:
                log.Error("OnSendRegistrationIdHandler unknown service ", providerName);
                return;
        }
        MkUtil.RegisterPushNotification(service, registrationId);
    }

    private void DbgValidateAssets() {
    }

    private static void DbgValidateAttackIcons() {
    }

    private static void DbgValidateItemIcons() {
    }

    private static string DbgPathToPlatformSeparatorChar(string path) {
        // Both slash kinds are first unified to '/', then turned into the platform separator, e.g.
        // "UI\\Icons/x" becomes "UI\Icons\x" on Windows.
        return path.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar);
    }

    private static void DbgValidateAttackEffects() {
    }
}
