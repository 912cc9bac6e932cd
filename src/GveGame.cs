using Facebook.Unity;
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.GveInterface;
using Mk.Common.Json;
using Mk.Common.Gve;
using Mk.Common.Server;
using Mk.Common.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public partial class GveGame : IMkAIGameState
{
    // *** FIELDS ***

    // *** Singleton instance and lock ***
    private static readonly MkLog log = MkLog.Get();

    /// <summary>
    /// Lock held while creating a game.
    /// </summary>
    private static readonly object lockCreateGame = new object();

    /// <summary>
    /// The singleton game instance, valid after creating the MkGameInfo.
    /// </summary>
    private static GveGame currentGame;

    /// <summary>
    /// Multiplier on world scale of game, used to debug problems with global scale.
    /// ~1f is correct constant for ship.
    /// </summary>
    public const float DbgGlobalSceneScale = 1f;

    /// <summary>
    /// Tracing full init sequence, character create etc, what is stuck? May 2018
    /// </summary>
    private const bool VerboseInit = false;

    /// <summary>
    /// Tracing times of events that generate complex multi-object graphics such as effects, weather.
    /// </summary>
    private const bool VerboseLatency = false;

    /// <summary>
    /// Tracing the raycast test when clicking on a character. /
    /// Incremental traces to understand why one can not click a character.
    /// </summary> 
    private const bool VerboseHitTest = false;

    /// <summary>
    /// Log performance of game control.
    /// </summary>
    private const bool VerbosePerformance = false;

    /// <summary>
    /// Log updates to unit status, to narrow down the reason why a unit isn't responding (not executing action)
    /// </summary>
    private const bool VerboseDrop = false;

    /// <summary>
    /// Auto pop up ability selection menu on sword-wielding knights. May 5 2020
    /// </summary>
    private const bool DbgAutoTriggerSecondAbility = false; 

    /// <summary>
    /// Test transition from wait to prep, and the die sound when Dark Knight is wounded.
    /// </summary>
    private const bool DbgLongTeamSelect = false;

    /// <summary>
    /// Dbg flags for A-Star visualization.
    /// </summary>
    private const bool ShowAStarDebug = true;
    private const bool UnitButtonsForAllTeams = false; // vs AI used to be true

    private const bool DbgStartCameraSingleUnit = false;

    /// <summary>
    /// First attack. The human is always Team 1 and is attacked by AI-action.
    /// The AI is always team 2 for now.
    /// Control first AI actions while debugging, May 4 2020
    /// If at least one of these is true, then delay AI for Test Lab / attack first.
    /// </summary>
    private const bool DbgAutoInitialAttack = false;

    /// <summary>
    /// Initial action, every becomes hostile
    /// </summary>
    private const bool DbgInitialFreeForAll = false;

    /// <summary>
    /// If (both) DbgAutoInitialAttack and DbgAutoInitialMove are false, AI-team2 plays its turn as usual and attacks team 1. /
    /// If DbgAutoInitialMove is true, then the player must move its 1st unit - 1st unit will attack enemy instead. /
    /// So (both) DbgAutoInitialAttack and DbgAutoInitialMove fully control the first move by the player. May 4 2020
    /// </summary>
    private const bool DbgAutoInitialMove = false;

    /// <summary>
    /// Avoid initial prompt for team, auto-select own team, May 09.
    /// </summary>
    public const bool DbgUnlockAll = false;

    /// <summary>
    /// Debug chasing packets loss on slow network. Detect when the latency is such that all packets for an execute
    /// player action turn do not arrive before that turn needs to execute. Unfinished, May 5 2020.
    /// </summary>
    public const bool DbgNetworkStats = false;

    /// <summary>
    /// MkFpsCounter doesn't sample during automatic move, causes overestimation of fps. /
    /// With Dbg... option it does, and fps estimate remains accurate although slow when human moving a unit. May 6 2020
    /// </summary>
    public const bool DbgForceSlowFPS = false;

    /// <summary>
    /// Unit player 1 currently controls, used for automatic move. May 6 2020
    /// </summary>
    private static readonly int[] DbgMoveUnits = new int[] { 1, 2 };

    public const int DefaultTeamSize = 3;

    /// <summary>
    /// Companion to other #region options /
    /// On client send an initial move before attacking. /
    /// this test case caused server to mis number inputs (commands) until fix
    /// Server numbers inputs / turns sequentially plus the client number, so when this default is used all
    /// users can send their attack causing a race condition. 
    /// </summary>
    private const bool BackwardsUnitPlacement = false;

    /// <summary>
    /// Time in seconds to transition back after the choose (only) 4 units phase, May 09.
    /// </summary>
    private const float CameraBlendTimeLaunchBlend = 3.0f;

    /// <summary>
    /// Time for both submit chant transition and for zooming in, zooming out etc.
    /// Testing May 09
    /// </summary>
    private const float CameraBlendTimeChangeZoom = 0.4f;

    /// <summary>
    /// Time in seconds to transition between one unit and the next, used for time critical communication with AI. 
    /// </summary>
    private const float CameraBlendTimeCharacterToCharacter = 0.4f;

    /// <summary>
    /// May 09 test
    /// </summary>
    private const float CameraBlendTimeStartMiniMapPan = 0.4f;

    private const int InitialMinQueueTimeDepthMs = 100;

    /// <summary>
    /// Evaluate history over last 300ms, if buffer starvations recently then never shrink minTimeBufferMs below the max. /
    /// If buffers did not starve in the last 300ms then consider to shrink the min if no starvation in 150ms.
    /// </summary>
    private const int RenderQueueBufferShrinkHistoryMinMs = 50;

    private const int AbsoluteMinQueueDepthRestartFromPauseMs = 86;

    /// <summary>
    /// Allows user to pinch or drag to change view. /
    /// Save power when model at low performance - disable. /
    /// </summary>
    private const bool EnableManualPanZoom = true;

    /// <summary>
    /// Initial slider value on pinch zoom.
    /// 1f = off, any other value is invalid.
    /// </summary>
    private const float InitialPinchZoomLevel = 1f;

    /// <summary>
    /// Scale down buttons on multi select by 70%, to fit 3 ability buttons e.g. /
    /// Dark Knight with 3 abilities creates one computation unit with 1 base ability and 2 directional abilities,
    /// at May 6 2020 each of these directional abilities generates a separate select button.
    /// </summary>
    private float ScaleMultiSelectAbilityButtons = 0.7f;

    /// <summary>
    /// Team select button graphics and text label are scaled to fit /
    /// Scale is slightly adjusted for 720x480 resolution.
    /// </summary>
    private const float TeamSelectionUnitListButtonScale = 0.7f;

    /// <summary>
    /// Number of audio sources for sound.
    /// </summary>
    private const int SoundManagerNAudioSources = 10;

    private readonly GveGameController gameController;

    /// <summary>
    /// Controls all dialog boxes created from here.
    /// </summary>
    private GveUI_Dialog.Context dialogContext;

    /// <summary>
    /// Participate in tutorial hints from team select & combat.
    /// </summary>
    private GveUI_DialogHint dialogHint;

    // *** TeamSelect GUI ***

    private GveUI_UnitChooser unitChooser;

    private GameObject unitButtonsPanel;

    private GveUI_TextButton selectButtonLockIn;

    /// <summary>
    /// Panel for the timer counting down to beginning of game.
    /// </summary>
    private GameObject PanelSelectCountdown;

    private Text TextMatchStatus;

    private Text selectTextCountdown;

    private bool isThisClientTeamSelectDone;

    private GveUI_Settings Settings;

    private GveUI_DbgClock dbgClockSync;

    // *** THIS Client battle data ***
    /// <summary>
    /// Game info. Converted from/to JSon when sent over the network.
    /// </summary>
    public readonly MkDbGame GameInfo;

    /// <summary>
    /// Zero-based client number, only used to decode client-dependent features.
    /// The player position drives all real-time position and unit assignment code.
    /// </summary>
    public readonly int MyClientNumber;

    /// <summary>
    /// Profile of the local client user.
    /// </summary>
    private readonly IMkUser clientMe;

    private readonly long myUserId;
    private readonly bool vsAi;

    /// <summary>
    /// AI for tutorial only.
    /// </summary>
    private MkAITutorial tutorialAI;

    /// <summary>
    /// Null if not using photon.
    /// </summary>
    private readonly GvePhoton2 photon;

    private readonly GveBattleZone battleZone;

    /// <summary>
    /// Total players, both teams.
    /// </summary>
    private readonly int NPlayers;
    
    /// <summary>
    /// Number of units per player.
    /// </summary>
    private readonly int NUnitsPerTeam;
    private readonly MkTeam myTeam;
    private readonly MkGame game;

    public readonly GveUI_MiniMap.BasePosition MyBasePosition;

    public readonly IMkRealTimeMessaging RealTimeMessaging;

    // Cache for use in update.
    private GveAStar dbgAStar;

    /// <summary>
    /// Owner is My Client thread.
    /// Initialized at game start.
    /// </summary>
    private readonly MkId[] thisTeamUnitIds;

    /// <summary>
    /// Thread-safe (sync) snap-shot of thisTeamUnits for other threads to access my gui choices. /
    /// Updated in lateupdate.
    /// </summary>
    private readonly MkAStarUnitPosition[] thisTeamUnitPositions;

    /// <summary>
    /// PvP Only.
    /// </summary>
    public bool IsGameWon 
    {
        get
        {
            // A match counts as won once any team is recorded as the winner, whichever team it is.
            return TeamThatWon != null;
        }
    }

    public MkTeam TeamThatWon { get; private set; }

    // *** A* navigation. ***
    public MkAStar AStar { get; private set; }

    private bool IsCameraZoomedIn = false;
    public bool CharactersAreReady { get; private set; }
    private const bool DbgEnableResetClock = false;
    private bool resetClockSyncDone;
    private bool initCameraDone;
    private GveCamera trackCamera;
    /// <summary>
    /// Translate camera around 6 units on my team, vs character.
    /// Camera is a child of this.
    /// </summary>
    private GveCamera.GveCameraGroupOrbit teamCam;
    private GveCamera.GveCameraGroupOrbit allUnitsCam;
    private ReadOnlyCollection<IMkUnitStats> availableUnits;
    private readonly MkClockSync clockSync;

    private const bool dbgQueueSpeed = false;
    private long tCharactersReady;
    private const long DelayStartGameMs = 2000L;
    private const bool EnableLongPressAbilityDescription = true;
    private static readonly Dictionary<string, Sprite> UISpriteCache = new Dictionary<string, Sprite>();
    private const string IconImageNameNone = "_None";
    public const float MinTargetingIndicatorZoom = 1f;
    public const float MaxTargetingIndicatorZoom = 2f;
    private const bool AutoChooseCommandEnableFollowFriendly = false;
    private const bool UpdateCameraWhenNewUnitSelected = false;
    private const bool MultiUnitControl = true;
    public const bool DbgTextAttackLabels = false;
    public const bool VerboseTouch = false;
    public const bool EnableClickToCancelCast = true;
    public const int MaxNAbilitiesPerUnitMultiSelect = 3;
    private const bool ShowEmptyAbilitiesMultiSelect = false;
    public const bool MultiTouchUnitSweepSelect = true;
    public const long TDoubleClickMaxMs = 500L;
    public const long LongTouchDurationMs = 300L;

    // *** Game model ***
    /// <summary>
    /// Fully updated in UpdateHandleUserInput(), updated partially in UpdateCharacterAnimation.
    /// </summary>
    public readonly List<GveCharacter> allUnits = new List<GveCharacter>();
    private readonly Dictionary<MkId, GveCharacter> idToCharacter = new Dictionary<MkId, GveCharacter>();
    public readonly List<GveCharacter> thisTeamUnits = new List<GveCharacter>();
    public readonly List<GveCharacter> enemyTeamUnits = new List<GveCharacter>();

    /// <summary>
    /// Model-thread-only used to debug a pause-until-queued.
    /// </summary>
    private readonly List<MkGameAction2Type> dbgQueueActions = null;

    /// <summary>
    /// Cached for the model thread.
    /// </summary>
    private readonly Dictionary<int, MkGameObjectCounter> AIStashes = new Dictionary<int, MkGameObjectCounter>();

    // *** Current UI / rendering state ***

    /// <summary>
    /// Owned by model thread, used to select UI actions when my team is up by UI thread.
    /// </summary>
    private readonly List<GveCharacter> selectedUnits = new List<GveCharacter>();

    private readonly MkAtomicBool gameIsStarted = new MkAtomicBool(false);

    private bool modeSelectTeam = true;

    /// <summary>
    /// Indicator for selected unit(s)
    /// </summary>
    private readonly List<GveCamera.GveCam> unitCams = new List<GveCamera.GveCam>();

    /// <summary>
    /// All unit markers for all units
    /// </summary>
    private readonly List<GveUI_UnitMarkerWorld> unitMarkers = new List<GveUI_UnitMarkerWorld>();

    /// <summary>
    /// my team unit markers
    /// </summary>
    private readonly List<GveUI_UnitButton> unitButtons = new List<GveUI_UnitButton>();

    // *** Profiles and details for all human players. ***
    private List<long> humanOpponentUserIds = new List<long>();

    /// <summary>
    /// For each player according to clientNumber not ClientIndex.
    /// </summary>
    private List<MkUserProfile> opponentProfiles = new List<MkUserProfile>();
    private readonly MkServerUsers.UserService.Monitor usersMonitor = new MkServerUsers.UserService.Monitor();
    private List<IMkUnitStats> CurrentSelectedTeamUnits = new List<IMkUnitStats>();

    // *** UI Panel ***
    private GveUI_PanelCharacter unitStatDialog;
    private UnitButtonCombatHandler unitButtonCombatHandler;
    private ActivityButtonHandler activityButtonHandler;
    private GveUI_MiniMap miniMap;
    private GveUI_Stash stashInventory;
    private GveUI_TextButton buttonCloseStatDialog;
    private GveUI_VictoryDefeat panelVictoryDefeat;
    private GveUI_Announce panelAnnounce;
    private GameObject panelCombatButtons;
    private GveUI_ImageButton settingsButton;


    // *** Opponent Info, real RT PvP only ***
    private GameObject panelOpponentInfo;
    private Image opponentImageLeagueIcon;
    private Text opponentTextName;
    private GveUI_Network networkConnectionMonitor;


    // *** Combat Panel - Ability buttons ***
    private Text textAbilityHint;
    private GameObject panelDeadEnemies;
    private List<GveUI_ButtonDeadUnit> deadEnemyButtons;

    /// <summary>
    /// Temporary object for computation, allocated once for efficiency.
    /// </summary>
    private readonly List<MkAttack> tmpAbilities = new List<MkAttack>(3);
    private List<GveUI_AttackButton> abilityButtons;
    private GveUI_ImageButton buttonSweepSelect;
    private GameObject sweepSelectImage;
    private Button zoomButton;
    private Image zoomButtonImage;
    private Sprite zoomInButtonSprite;
    private Sprite zoomOutButtonSprite;
    private GveUI_Targeting uiTargeting;
    
    private UIMode _currentUIMode;

    /// <summary>
    /// Position where the touch/mouse went down.
    /// </summary>
    private Vector2 startMouseDownPosition;

    /// <summary>
    /// Time the mouse was down where it is considered a click.
    /// </summary>
    private long tStartMouseDown;

    /// <summary>
    /// Pan camera known initialized value. E.g. before the first pan call and after a pinch.
    /// </summary>
    private Vector2 priorMousePositionPan;
    private long tPriorPositionPanFling;
    private readonly Mk.Common.Util.MkVelocitySample mouseVelocitySample = new Mk.Common.Util.MkVelocitySample(10, 0);

    // *** Handle two touches: Pinch zoom & sweep touch in team select phase ***

    /// <summary>
    /// Separation of finger pinch at start of the current pinch zoom.
    /// </summary>
    private float startPinchZoomSeparation;
    
    /// <summary>
    /// Pinch zoom level at start of the current pinch zoom.
    /// </summary>
    private float startPinchZoomZoom;

    // Pan velocity fling
    private Vector2 panDeltaVelocity;
    private const int VelocitySampleMinDurationMs = 20;
    private const int VelocitySamplePreferredDurationMs = 50;

    // Sweep touch: multiSelectTouch
    private Vector2 sweepRectTouch0;
    private Vector2 sweepRectTouch1;

    /// <summary>
    /// Pixel threshold for starting a pinch drag as a function of display DPI.
    /// </summary>
    private const float MinDragThresholdInches = 0.1f;

    /// <summary>
    /// Pixel threshold for upgrading a drag to a fling as a function of display DPI.
    /// </summary>
    private const float MinFlingThresholdInches = 0.3f;

    /// <summary>
    /// Maximum distance from positions at extremes in targeting mode. /
    /// No single touch more than 1/4 way from one side of screen to the other side, /
    /// or not more than 1/4 way from the TargetingOriginT start.
    /// </summary>
    private const float MinDragThresholdTargetingScreenFraction = 0.25f;
    private GveUI_AttackButton targetingAttackButton;

    /// <summary>
    /// Sweep select multiple units in Play Mode.
    /// </summary>
    private bool isModeSweepSelectUnits;

    /// <summary>
    /// Screen hit test for touch/mouse operations. Allow hit within 1/2 inch of actual touch. Mar 2020.
    /// </summary>
    private const float HitTestScreenMaxFraction = 0.02f;
    
    /// <summary>
    /// Conceptual screen hit test for touch/mouse operations. /
    /// Allow hit within 1/4 inch of actual touch.
    /// </summary>
    private const float HitTestScreenTouchErrorInches = 0.2f; // 1/4 inch less than 1/2 inch typical finger width; Mar 17 2020

    // *** Tutorial ***

    public const int TutorialNUnitsPerTeam = 3;

    private const float minDistanceLeaveStartZone = 28.5f;

    private static readonly MkVector2 tutorialGridOutsideBase = new MkVector2(34.5f, 0);

    private static readonly MkVector2 tutorialGridSpecialDropNearBase = new MkVector2(39.6f, 11.8f);
    // Note: tutorial view for 1 enemy: pos 22, 26.5 -- 5 enemy: 22, 18


    private static readonly MkVector2 tutorialGridEnemy0 = new MkVector2(22f + GveMotion.HalfCell, 22f + GveMotion.HalfCell);
    private static readonly MkVector2 tutorialGridViewEnemy1 = new MkVector2(26.5f, 22.0f);
    private static readonly MkVector2 tutorialGridEnemy1 = new MkVector2(26.5f + GveMotion.HalfCell, 22f + GveMotion.HalfCell);
    private static readonly MkVector2 tutorialGridViewEnemy2 = new MkVector2(22f, 18f);
    private static readonly MkVector2 tutorialGridEnemy2 = new MkVector2(22f + GveMotion.HalfCell, 18f + GveMotion.HalfCell);
    private static readonly MkVector2 tutorialGridEnemy3 = new MkVector2(27f + GveMotion.HalfCell, 19.6f + GveMotion.HalfCell);

    private static readonly MkVector2 tutorialGridBridgeCenter = new MkVector2(24.8f, 0f);
    private static readonly MkVector2 tutorialGridEnemyOpenArea = new MkVector2(36.5f + GveMotion.HalfCell, 27.2f + GveMotion.HalfCell);
    private static readonly MkVector2 tutorialGridEnemyEntranceToBase = new MkVector2(24.5f, -1.7f);
    private static readonly MkVector2 tutorialGridEnemyInBase = new MkVector2(24.8f, -8.3f);

    private static readonly ReadOnlyCollection<MkVector2> tutorialBasicEnemyPositions
        = new ReadOnlyCollection<MkVector2>(new MkVector2[]
    {
        tutorialGridEnemy0, tutorialGridEnemy1, tutorialGridEnemy2, tutorialGridEnemy3
	});

    private static readonly MkVector2 tutorialGridOutsideBaseTop = new MkVector2(34.5f + GveMotion.HalfCell, 5f + GveMotion.HalfCell);
    private static readonly MkVector2 tutorialGridOutsideBaseBottom = new MkVector2(34.5f + GveMotion.HalfCell, -5f + GveMotion.HalfCell);

    private const int TutorialFirstHintDelayMs = 3000;

    private bool tutorialInitDone;
    private MkDropLocation tutoralDropLocation = null;

    /// <summary>
    /// Highlight sweep selection box instead of showing hint to drag the box.
    /// </summary>
    private GveUI_TargetSpinner tutorialUITargetIndicator;

    private GveUI_Arrow uiArrow;
    private int tutorialCombatStep;
    private long tutorialTStartCombatStep = -1;
    private int priorTutorialCombatStep = -1;

    private bool baseBoostHintShown;

    private const string TutorialCataclymUnityName = "Cataclysm_Orc";

    private const string TutorialDarkProtectionUnityName = "DarkProtection_DarkKnight";

    private const string TutorialDarkSmashUnityName = "DarkSmash_DarkKnight";

    private const string TutorialWarlockDirectionalAbilityUnityName = "FireStrike_Warlock";
    
    /// <summary>
    /// Time the Story scene stashes were last seen, or -1 if not seen. /  
    /// Used to set-up tutorial hints.
    /// </summary> 
    private long tStashReady = -1;

    public Canvas CanvasScreenCombat { get; private set; }

    public IMkUnitStats CurrentUnitListSelection { get; private set; }

    public GveUI_PanelUnlock PanelUnlock { get; private set; }

    public Mk.Common.Gve.GveSoundManager SoundManagerGame { get; private set; }

    public GveFOW FOW { get; private set; }

    /// <summary>
    /// Give-ing up from panel.
    /// </summary>
    public bool IsThisClientTeamPlacementDone { get; private set; }

    // *** CONSTRUCTOR ***

    private GveGame(GveGameController gameController, MkDbGame gameInfo, IMkUser clientMe, bool vsAi, GvePhoton2 photon, int myClientNumber)
    {
        this.gameController = gameController;
        this.vsAi = vsAi;
        this.photon = photon;
        this.battleZone = gameController.BattleZone;
        GameInfo = gameInfo;
        NPlayers = gameInfo.NPlayers;
        NUnitsPerTeam = gameInfo.NUnitsPerTeam;
        this.clientMe = clientMe;
        myUserId = clientMe.UserId;
        MyClientNumber = myClientNumber;

        CharactersAreReady = false;
        // The slot chosen by myClientNumber must belong to the local user, otherwise this client
        // would control another player's team and units.
        if (gameInfo.Slots[myClientNumber].UserId != myUserId)
            throw new ArgumentException("GveGame my slot " + gameInfo.Slots[myClientNumber] + " != myUserId " + myUserId);

        AStar = GveAStar.CreateAStar(debugVisible: true && Application.isEditor, enableEditorGizmoRouting: false);

        dbgAStar = UnityEngine.Object.FindObjectOfType<GveAStar>();

        FOW = new GveFOW();
        // Clock sync frame rate is held between 30 and 60 whatever target frame rate is set,
        // including the -1 meaning platform default.
        clockSync = new MkClockSync(5f, Mathf.Clamp(Application.targetFrameRate, 30, 60));
        // The base side comes from the x position of this client's first start point: negative x
        // is the left side of the minimap.
        MyBasePosition = battleZone.GetTeamStartPositions(MyClientNumber)[0].transform.position.x < 0 ? GveUI_MiniMap.BasePosition.Left : GveUI_MiniMap.BasePosition.Right;

        // A game id of zero is rejected; it is checked after the A* grid, fog of war and clock
        // sync have already been created.
        if (gameInfo.GameId == 0L)
            throw new ArgumentException("GveGame InvalidGameId " + gameInfo);
        
        // **** MkGame and associated state, independent of game play model ****
        game = new MkGame(gameInfo, MyClientNumber, AStar, battleZone.DropLocations,
            battleZone.CastlePositions, battleZone.CastleObserverPositions, vsAi, GetGameTime,
            photon != null ? (Action)photon.SendFlush : null,
            photon != null ? (MkGame.SendMessageToOthers)photon.SendMessageToOthers : null,
            this);
        RealTimeMessaging = game.RealTimeMessaging;

        InitCombatUI();
        InitTrackCamera(game.ClientNumber);
        // The track camera renders no layers until the characters are ready, so nothing shows
        // before the match is set up.
        GetTrackCamera().UnityCamera.cullingMask = 0;
        
        // *** Option: Show AStar Debug ***
        myTeam = game.Battle.Teams[game.ClientNumber];
        thisTeamUnitPositions = new MkAStarUnitPosition[NUnitsPerTeam];
        thisTeamUnitIds = new MkId[NUnitsPerTeam];

        if (dbgAStar != null)
        {
            game.debugUpdateUnitMovement = (List<DbgUnitMovement> debugUnitMovement) => { dbgAStar.DbgUnitMovements = debugUnitMovement; };
        }
        
        // **** No more changes to game state model. *** 

        if (gameInfo.IsPvP)
        {
            // Matchmaking state, this is how the server knows we started
            MkServerGames.AdvanceSelfMatchState(gameInfo, MkMatchState.InPlay, null);
        }
        MkServerGames.GameService.Service.AddLocalGameToRecentlyPlayed(gameInfo);

        IndicatorParent = new GameObject("IndicatorParent");

        // Analytics
        GveAnalytics.LogScreenGame(GameInfo, "/TeamSelect");
        GveAnalytics.LogEventGame(GameInfo, "TeamSelect");

        gameController.Music.SetMode(GveMusic.ThemeMode.TeamSelect);
       
        // CurrentSelectedTeamUnits is a fresh empty list at this point, so this branch only skips
        // team select when NUnitsPerPlayer is zero.
        if (CurrentSelectedTeamUnits.Count == GameInfo.NUnitsPerPlayer)
        {
            log.Debug("Team was preselected, skip team select");
            OnThisClientTeamSelectionDone();
            CheckAllClientsTeamSelectDone();
            // Returning here skips the team-select hints below, since there is nothing left to
            // choose.
            return;
        }
        if (GameInfo.IsTutorial)
        {
            dialogHint.TriggerHint(GveHint.TutorialTeamSelect_FinishSelect, () => CurrentSelectedTeamUnits.Count == NUnitsPerTeam, null);
            dialogHint.TriggerHint(GveHint.TutorialTeamSelect_ShowTeamSlots, this.unitButtonsPanel, null, null);
        }
        dialogHint.TriggerHint(GveHint.TutorialTeamSelect_ChooseFirstUnit, this.unitChooser, () => CurrentSelectedTeamUnits.Count > 0, null);
    }

    // *** AI game play ***

    /// <summary>
    /// Called from the main (UI) thread.
    /// </summary>
    public static GveGame StartGame(GveGameController gameController, MkDbGame gameInfo, IMkUser clientMe, bool vsAi, int ThisPlayerIndex, GvePhoton2 photon)
    {
        if (ThisPlayerIndex < 0)
            throw new ArgumentException("StartGame invalid ThisPlayerIndex " + ThisPlayerIndex);

        // The lock and the null check together keep the instance a singleton: a second StartGame
        // before EndMultiplayerGame throws instead of replacing the running game.
        lock (lockCreateGame)
        {
            if (currentGame != null)
                throw new InvalidOperationException("StartMultiplayerGame game already created");
            
            log.Debug("StartMultiplayerGame NPlayers ", gameInfo.NPlayers, " ThisPlayerIndex ", ThisPlayerIndex);
            // currentGame is assigned only after the constructor finishes, so a constructor
            // exception leaves no half-built game behind and StartGame can be called again.
            GveGame theGame = new GveGame(gameController, gameInfo, clientMe, vsAi, photon, ThisPlayerIndex);
            currentGame = theGame;
            return theGame;
        }
    }

    /// <summary>
    /// Called from the main (UI) thread.
    /// End the singleton game instance.
    /// </summary>
    public static void EndMultiplayerGame()
    {
        // Shares the creation lock, so ending a game cannot interleave with creating one.
        lock (lockCreateGame)
        {
            if (currentGame != null)
            {
                log.Info("EndMultiplayerGame start");
                
                // The game is destroyed before the shared effect and drop resources are released
                // and the scene changes, so nothing in it still refers to them.
                currentGame.Destroy();

                // Release accessed shared static resources to make it easier to avoid generation issues
                GveEffect.ReleaseResources();
                GveDrop.ReleaseResources();

                // Change the scene in the final UI call
                GveGameController gameController = GveGameController.GetGameController();
                if (!object.ReferenceEquals(gameController, null))
                {
                    gameController.ReturnToLaunchScene();
                }
                else
                {
                    log.Error("EndMultiplayerGame null game controller");
                }

                // Make it easier to detect a coherent null state
                currentGame = null;
                log.Info("EndMultiplayerGame done, currentGame = null");
            }
        }
    }

    public static GveGame GetGame()
    {
        return currentGame;
    }

    public static bool GetTerrainY(Vector3 position, out float terrainY)
    {
        // The ray starts 100 units above the position and points down, so terrain up to 100 units
        // higher than the given point is still hit; only the terrain layer is tested.
        Ray groundRay = new Ray(position + new Vector3(0, 100, 0), Vector3.down);
        if (Physics.Raycast(groundRay, out RaycastHit hitInfo, float.PositiveInfinity, GveGameController.LayerTerrainMask))
        {
            terrainY = hitInfo.point.y;
            return true;
        }
        else
        {
            // NaN marks a miss, so a caller that ignores the return value cannot silently use a
            // height of zero.
            terrainY = float.NaN;
            return false;
        }
    }

    /// <summary>
    /// Picks up to five random units, at most maxNPlayers.
    /// </summary>
    public static List<MkCharacter> PickRandomTeam(ICollection<MkCharacter> units, int maxNPlayers)
    {
        // Caps the team at five, at maxNPlayers and at the number of units available; e.g. 8 units
        // with maxNPlayers 3 gives 3, and 2 units with maxNPlayers 4 gives 2.
        int N = Math.Min(Math.Min(maxNPlayers, GveBattleZone.MaxNUnitsPerTeam), units.Count);
        List<MkCharacter> list = new List<MkCharacter>(units);
        MkUtil.Shuffle(list);
        // Shuffled before trimming, so the kept units are a random subset and not simply the first
        // ones; a negative maxNPlayers makes this throw.
        list.RemoveRange(N, list.Count - N);
        return list;
    }
    
    /// <summary>
    /// @return Game time in ms for our model
    /// </summary>
    private long GetGameTime()
    {
        // Model time is Unity time in ms, so model and render clocks run at the same rate.
        return gameController.UnityTimeMs;
    }

    /// <summary>
    /// Snapshots the positions of this team's units.
    /// </summary>
    public void LateUpdateGame()
    {
        // Before the characters exist, thisTeamUnits may hold fewer entries than the snapshot
        // array, and the index below would fail.
        if (!CharactersAreReady)
            return;
        
        // Other threads read this array under the same lock, so they never see a half-copied set
        // of positions.
        lock (thisTeamUnitPositions)
        {
            for (int i = 0; i < thisTeamUnitPositions.Length; i++)
            {
                // Relies on thisTeamUnits holding at least NUnitsPerTeam characters once
                // CharactersAreReady is true.
                thisTeamUnitPositions[i] = thisTeamUnits[i].UnitPosition;
            }
        }
    }

    // Called on update from main (UI) thread.
    public void UpdateGame(int executeGameCommandsMaxMs)
    {
        long tMsToStartUpdateGame = MkUtil.TimeElapsedMs;
        DbgCharacterStartUpdate();

        // Against the AI there is no network to wait for, so the messaging layer is ticked here
        // each frame to keep the match moving.
        if (vsAi)
        {
            // Allow AI-vs-AI to proceed rapidly
            RealTimeMessaging.TickConnected();
        }
        // Not started, waiting for delivery of packets
        if (!game.ActionReader.IsStarted)
            return;

        // The fog of war shader is set up lazily on the first started frame and only once, guarded
        // by IsInitShaderDone.
        if (!FOW.IsInitShaderDone)
            FOW.InitFowShader();

        // Handle Player Actions
        UpdateHandleUserInput(executeGameCommandsMaxMs);

        // Heartbeat
        networkConnectionMonitor.UpdateConnectionStatus();

        // Analytics, GViewer
        GveAnalytics.Heartbeat();

        // ***** Queue management by the model thread public interface, to render by this thread ****

        // *** Move actions from queue when delay time reached ***
        long tUnity = gameController.UnityTimeMs;
        // Always false here, so the clock sync never switches to a fixed game time on restart from
        // this call.
        bool useFixedTGameNowOnRestart = false;

        // During restart, animate for a duration that drains/goes through the queue to get time-in-sync with
        // the fixed game model time that resulted in the smallest network peak. When done tGameNow will be the same
        // between multiple devices.
        long tGameNow;
        long tLastModelUpdate = game.ActionReader.TTurnEnd;
        // The render clock is held between 100 ms behind the last model turn end and the turn end
        // itself, so playback stays inside the range of actions the model has already produced.
        tGameNow = clockSync.Update(tUnity, tLastModelUpdate - 100, tLastModelUpdate, useFixedTGameNowOnRestart);
        if (dbgClockSync != null)
            dbgClockSync.Set(game, clockSync, game.TLastExecuteTurn);

        // Turns a typical frame time in ms into frames per second, e.g. 20 ms gives 50 fps.
        float renderFps = 1000f / gameController.DbgFps.GetRecentTypicalFpsMs();

        if (GveGameController.DbgShowDbgStrings)
            gameController.DbgPerformanceString0 = "FPS " + renderFps.ToString("0.0");

        long tMsToStartExecuteRemoteCommandQueue = MkUtil.TimeElapsedMs;
        int n = 0;

        // While actions to render...
        MkGameAction2 action;
        // Every action whose playback time has been reached is drained in this one frame, however
        // many there are; n counts them for this update.
        while ((action = game.ActionReader.DequeueActionForPlayback(tGameNow)) != null)
        {
            n++;
            switch (action.ActionType)
            {
                // None actions are serialization padding and are skipped without effect.
                case MkGameAction2Type.None: // Padding for serialization
                    break; 
                case MkGameAction2Type.AddUnit:
                    ExecuteAddUnit((MkGameAction2AddUnit)action);
                    break;
                case MkGameAction2Type.UnitSnapshot:
                    ExecuteUnitSnapshot((MkGameAction2UnitSnapshot)action);
                    break;
                case MkGameAction2Type.AnimateIdle:
                    {
                        MkGameAction2AnimateIdle idle = (MkGameAction2AnimateIdle)action;
                        // IdToCharacter throws for an unknown id, so an animation action for a
                        // unit not yet added stops the queue drain for this frame.
                        IdToCharacter(idle.UnitId).ExecuteAction(idle);
                        break;
                    }
                case MkGameAction2Type.AnimateBatchMotion:
                    {
                        MkGameAction2AnimateBatchMotion mvt = (MkGameAction2AnimateBatchMotion)action;
                        IdToCharacter(mvt.UnitId).ExecuteAction(mvt);
                        break;
                    }
                case MkGameAction2Type.AnimateMovePath:
                    {
                        MkGameAction2AnimateMovePath mvt = (MkGameAction2AnimateMovePath)action;
                        IdToCharacter(mvt.UnitId).ExecuteAction(mvt);
                        break;
                    }
                case MkGameAction2Type.EffectStart:
                    ExecuteEffectStart((MkGameAction2EffectStart)action);
                    break;
                case MkGameAction2Type.EffectEnd:
                    ExecuteEffectEnd((MkGameAction2EffectEnd)action);
                    break;
                case MkGameAction2Type.EffectPlay:
                    ExecuteEffectPlay((MkGameAction2EffectPlay)action);
                    break;
                case MkGameAction2Type.TeamInfo:
                    ExecuteTeamInfo((MkGameAction2TeamInfo)action);
                    break;
                case MkGameAction2Type.Drops:
                    ExecuteDrops((MkGameAction2Drops)action);
                    break;
                case MkGameAction2Type.Victory:
                    ExecuteVictory((MkGameAction2Victory)action);
                    break;
                default:
                    // Unknown action types are logged and skipped, so one unexpected entry does
                    // not stop the remaining queue.
                    log.Error("TODO action type ", action.ActionType);
                    break;
            }
        }
        long tMsDoneExecuteRemoteCommandQueue = MkUtil.TimeElapsedMs;

        /**** Update presentation of model state ***/
        UpdateCharacterAnimations(tGameNow);

        // Fast-move effects follow this character for its duration.
        GveEffect.UpdateRefreshAll(tGameNow);

        UpdateFOW(tGameNow);

        // Targeting, AI and sound all depend on the characters existing, so they wait for
        // CharactersAreReady.
        if (CharactersAreReady)
            uiTargeting.Update(tGameNow);

        UpdateCameras(tGameNow);

        // Before updating monitor values, e.g. attack history
        UpdateRefreshUI(tGameNow);

        // Update Panels for pinned characters
        unitStatDialog.UpdateDialogs();
        
        if (CharactersAreReady)
        {
            // AI thinks about its move after the human's move is finished (if any)
            game.UpdateAIs(tGameNow);
            SoundManagerGame.Update();
        }
        
        UpdateHintsAndTutorial(tGameNow);

        // Driving music 
        int totalCoinsInHand = 0;
        bool isAnyEnemyVisibleToUs = false;
        bool isAnyUnderAttack = false;
        int deadUnits = 0;
        int deadEnemyUnits = 0;

        foreach (var unit in thisTeamUnits)
        {
            if (unit.StatSnapshot.IsUnderAttack)
                isAnyUnderAttack = true;
            if (unit.IsDead)
                deadUnits++;
            // Drops carried by both teams are summed, so the music follows all coins on the field
            // and not only our own.
            totalCoinsInHand += unit.StatSnapshot.NDropsCarried;
        }
        foreach (var enemyUnit in enemyTeamUnits)
        {
            if (enemyUnit.StatSnapshot.IsVisibleToEnemy)
                isAnyEnemyVisibleToUs = true;
            if (enemyUnit.StatSnapshot.IsUnderAttack)
                isAnyUnderAttack = true;
            if (enemyUnit.IsDead)
                deadEnemyUnits++;
            totalCoinsInHand += enemyUnit.StatSnapshot.NDropsCarried;
        }
        // Death counts become fractions of team size, e.g. 1 dead of 3 gives about 0.33; this
        // assumes NUnitsPerTeam is not zero.
        GveMusic.MkBattleStatus battle = new GveMusic.MkBattleStatus(totalCoinsInHand, (float)deadUnits / NUnitsPerTeam, (float)deadEnemyUnits / NUnitsPerTeam, isAnyEnemyVisibleToUs, isAnyUnderAttack); 
        gameController.Music.SetBattleStatus(battle);
    }

    public GveCharacter IdToCharacter(MkId id)
    {
        try
        {
            // Wraps a missing key as ArgumentException with the map size, so the log shows how
            // many units were known when the lookup failed.
            return idToCharacter[id];
        }
        catch (KeyNotFoundException)
        {
	        throw new ArgumentException("IdToCharacter " + id + " not found, list size " + idToCharacter.Count);
        }
    }

    private void DbgCharacterStartUpdate()
    {
        if (CharactersAreReady)
        {
            foreach (GveCharacter unit in allUnits)
    	    {
        		unit.DbgStartUpdate();
    	    }
        }
    }

    private void UpdateCharacterAnimations(long tGameNow)
    {
        if (CharactersAreReady)
        {
            foreach (GveCharacter unit in allUnits)
        	    unit.UpdateAnimate(tGameNow);
        }
    }

    private void UpdateFOW(long tRender)
    {
        // Observers are rebuilt from scratch every frame, so dead units or units that left the map
        // stop revealing area right away.
        FOW.ClearObservers();
        foreach (GveCharacter thisTeamUnit in thisTeamUnits)
        {
            // Only live units on the map give vision; the super-awake condition is passed to fog
            // of war as a separate flag.
            if (thisTeamUnit.IsAlive && thisTeamUnit.StatSnapshot.IsOnMap)
            {
                bool isSuperAwake = thisTeamUnit.StatSnapshot.IsConditionSet(MkSpecialConditionFlags.IsSuperAwake);
                FOW.AddObserver(thisTeamUnit.transform.position,  thisTeamUnit.StatSnapshot.ObservationRange, isSuperAwake);
            }
        }
        // Own castle
        FOW.AddObserver(battleZone.CastleObserverPositions[MyClientNumber].toVector3, 31f, false);
        
        // Run astar.GridUpdateVertexVisibilityColor.
        GveEffect.UpdateFOWAll(tRender, FOW);

        // Apply enemy layer.
        FOW.UpdateFowShaders();

        // Apply invisibility layer, and team alliance disguise
        foreach (GveCharacter unit in allUnits)
            unit.UpdateFOW(tRender);
    }
}
