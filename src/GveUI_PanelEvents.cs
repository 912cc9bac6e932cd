/*
 * Drives the events panel: each frame it finds the earliest event that has not expired, shows its
 * title, a countdown or a play button, and a short list of the following events, then animates a
 * character and spawns battle effects according to how long remains until that event starts.
 * SetEvents stores the events sorted by start time, and Update depends on that order. Init must
 * run before the first Update so that the looked-up text fields and panelHome are set. Update
 * computes tUntilStart once and passes it to UpdateBattleFx and UpdateCharacter, which read and
 * advance their own timing fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.Gve;
using Mk.Common.GveInterface;
using Mk.Common.Json;
using Mk.Common.Server;
using Mk.Common.Util;
using UnityEngine;
using UnityEngine.UI;

public class GveUI_PanelEvents : MonoBehaviour
{
  // -------------------------
  // Instance fields
  // -------------------------

  private const bool Verbose = false;
  private const bool EnableRandomizeCharacter = true;
  private const bool DbgSwitchCharacterOnShow = false;
  private const bool DbgFakeEventAnimation = false;
  private const bool DbgLotsOfEffects = false;
  private const int AnimatorBaseLayerIndex = 0;
  private const float AnimationTransitionDurationSec = 0.5f;
  /// <summary>
  /// Bounds in milliseconds for the random gap between spawned battle effects. They are compared
  /// against MkUtil.TimeElapsedMs, not server time.
  /// </summary>
  private const long BattleEffectIntervalMin = 15*1000L;
  private const long BattleEffectIntervalMax = 25*1000L;

  private static readonly MkLog log = new MkLog(typeof(GveUI_PanelEvents));

  private readonly MkAtomicBool initDone = new MkAtomicBool(false);
  /// <summary>
  /// Kept sorted by TStart (see SetEvents), so the first non-expired entry is the earliest-starting
  /// current or upcoming event.
  /// </summary>
  private readonly List<MkDbQuest> events = new List<MkDbQuest>();
  private readonly StringBuilder sb = new StringBuilder();
  private readonly List<AnimationClip> tmpClips = new List<AnimationClip>();

  private GveUI_PanelHome panelHome;
  private GveUI_3D ui3D;
  private GveUI_Dialog.Context dialogContext;
  private Text TextTitle;
  private Text TextCountdown;
  private GveUI_TextButton TextButtonPlay;
  private Text TextSchedule;
  private GameObject characterParent;
  private Animator characterAnimator;
  private ReadOnlyCollection<AnimationClip> characterClipsBattle;
  private ReadOnlyCollection<AnimationClip> characterClipsWaiting;
  private ReadOnlyCollection<AnimationClip> characterClipsIdle;
  private AnimationClip characterClipIdle;
  private ReadOnlyCollection<GameObject> battleEffects;
  private GameObject battleEffectsInstances;
  /// <summary>
  /// -1 means no effect is scheduled yet. UpdateBattleFx resets it to -1 whenever the event has not
  /// started.
  /// </summary>
  private long tNextBattleEffect = -1;
  private int iLastBattleEffect = -1;
  private long maxWaitingClipLengthMs;
  /// <summary>
  /// Shared by every clip list, so the no-repeat rule also applies across a switch from waiting
  /// clips to battle clips.
  /// </summary>
  private AnimationClip lastRandomClip;
  
  // -------------------------
  // Method groups
  // -------------------------

  public GveUI_PanelEvents()
  {
  }

  public bool IsEventGameAvailable { get; private set; }

  public bool IsEventRecentlyStarted { get; private set; }

  // -------------------------
  // INITIALIZATION
  // -------------------------

  public void Init(GveUI_PanelHome panelHome)
  {
    // Start is called here directly so the child lookups are complete before panelHome is stored.
    // The initDone check keeps the setup body from running again when Unity calls Start itself.
    Start();
    this.panelHome = panelHome;
  }

  private void Start()
  {
    if (initDone.GetAndSet()) {
      return;
    }

    dialogContext = new GveUI_Dialog.Context(gameObject);
    TextTitle = GveUtil.FindChildComponent<UnityEngine.UI.Text>(gameObject, "TextTitle");
    TextCountdown = GveUtil.FindChildComponent<UnityEngine.UI.Text>(gameObject, "TextCountdown");
    TextButtonPlay = GveUI_TextButton.InitInstance(
      GveUtil.FindGameObject(gameObject, "TextButtonPlay"),
      OnClickPlay, null);
    TextSchedule = GveUtil.FindChildComponent<UnityEngine.UI.Text>(gameObject, "TextSchedule");

    ui3D = GetComponent<GveUI_3D>();
    if (ui3D == null) {
      log.Error("GveUI_PanelEvents no GveUI_3D script?");
    }

    ui3D.Init();
    
    InitBattleFx();
    InitCharacter();
  }
  
  private void OnEnable()
  {
    // This is null until InitBattleFx has run. When the panel is shown again, effect clones left
    // from an earlier showing are removed.
    if (battleEffectsInstances != null) {
      GveUtil.DestroyChildren(battleEffectsInstances.transform);
    }
  }
  
  private void InitBattleFx()
  {
    // Collect BattleFX for Event panel
    var fxParent = characterParent = GveUtil.FindChild(ui3D.Model, "BattleFX");

    var list = new List<GameObject>();
    // The children are the effect templates. They are deactivated so only activated clones appear.
    // The Instances container is added after this loop, so it is never taken as a template.
    foreach (Transform child in fxParent.transform) {
      list.Add(child.gameObject);
      child.gameObject.SetActive(false);
    }
    battleEffects = list.AsReadOnly();

    battleEffectsInstances = new GameObject("Instances");
    battleEffectsInstances.transform.SetParent(fxParent.transform, false);
  }

  private void InitCharacter()
  {
    try {
      characterParent = GveUtil.FindChild(ui3D.Model, "Character");
      if (characterParent.transform.childCount > 0) {
        log.Error("Factory Model/Character/ has children; should be removed for production release");
        GveUtil.DestroyChildren(characterParent.transform);
      }

      // A random base character is chosen on each initialisation, so the displayed character can
      // differ from one session to the next.
      var character = MkUtil.PickRandom(Gve.GveDb.BaseCharacters);
      var characterInstance = GveGameController.GetCharacterInstance(character, Vector3.zero, Quaternion.identity);
      characterInstance.name = "Event." + character.UnityName;
      characterInstance.transform.SetParent(characterParent.transform, false);

      if (characterInstance.GetComponent<Animator>() != null) {
        throw new InvalidOperationException("character " + character + " has pre-existing Animator?");
      }
      characterAnimator = characterInstance.AddComponent<Animator>();
      characterAnimator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Characters/Controllers/EventAnimationController");
      characterAnimator.avatar = GveCharacter.GetDefaultAvatar();

      // Clips are sorted into groups by a substring of their name. Battle and Waiting each need at
      // least one clip. Idle needs exactly one clip, because the idle state is recognised later by
      // that single clip's name.
      characterClipsBattle = characterAnimator.runtimeAnimatorController.animationClips.Where(x => x.name.Contains("Battle")).ToList().AsReadOnly();
      characterClipsWaiting = characterAnimator.runtimeAnimatorController.animationClips.Where(x => x.name.Contains("Waiting")).ToList().AsReadOnly();
      characterClipsIdle = characterAnimator.runtimeAnimatorController.animationClips.Where(x => x.name.Contains("Idle")).ToList().AsReadOnly();

      if (characterClipsBattle.Count < 1) {
        throw new InvalidOperationException("characterClipsBattle.Count " + characterClipsBattle.Count + " < 1");
      }
      if (characterClipsWaiting.Count < 1) {
        throw new InvalidOperationException("characterClipsWaiting.Count " + characterClipsWaiting.Count + " < 1");
      }
      if (characterClipsIdle.Count != 1) {
        throw new InvalidOperationException("characterClipsIdle.Count " + characterClipsIdle.Count + " != 1");
      }
      characterClipIdle = characterClipsIdle[0];
      // Example: if the longest waiting clip lasts 3.2 s, this gives 3200 ms. Waiting clips are
      // not started when the time left before the event is shorter than this.
      maxWaitingClipLengthMs = (long) Math.Ceiling(characterClipsWaiting.Max(x => x.length) * 1000);

      log.Debug("Found ", characterClipsBattle.Count, " Battle, ", characterClipsWaiting.Count, " Waiting, maxWaitingClipLengthMs ", maxWaitingClipLengthMs);

      var transformR = GveCharacter.FindRigTransformRecursive(characterInstance.transform, "Weapon_RightHand");
      var transformL = GveCharacter.FindRigTransformRecursive(characterInstance.transform, "Weapon_LeftHand");
      if (transformR == null || transformL == null) {
        throw new InvalidOperationException("Did not find Weapon_RightHand or Weapon_LeftHand");
      }

      var weaponR = character.GetBaseWeapon();
      var weaponL = character.GetBaseShield();
      var characterScale = characterInstance.transform.localScale.y;
      if (weaponR != null) {
        GveCharacter.InstantiateWeapon(characterInstance, transformR, weaponR, characterScale);
      }
      if (weaponL != null) {
        GveCharacter.InstantiateWeapon(characterInstance, transformL, weaponL, characterScale);
      }
    } catch (Exception ex) {
      log.Error("Init character failed: ", ex);

      // A null animator turns UpdateCharacter into a no-op, so the panel still works without a
      // character.
      characterAnimator = null;
    }
  }
  
  public void SetEvents(IEnumerable<MkDbQuest> newEvents)
  {
    // Sorting by start time is what lets Update and OnClickPlay take the first non-expired event
    // as the next one.
    MkUtil.SetList(events, from x in newEvents orderby x.TStart select x);
  }
 
  private void OnClickPlay()
  {
    var tNow = MkLogin.GetServerTNow();
    // The next event is looked up again at click time, using the same rule as Update, instead of
    // relying on what was last displayed.
    var nextEvent = (from x in events where !x.IsExpired(tNow) select x).FirstOrDefault();
    if (nextEvent == null) {
      return;
    }
    if (!panelHome.IsTutorialsComplete) {
      GveUI_Dialog.CreateOk(dialogContext, Mks.TutorialsRequiredBeforeMeetup);
      return;
    }
    LaunchGameMeetup(nextEvent);
  }

  private void LaunchGameMeetup(MkDbQuest nextEvent)
  {
    var localUser = panelHome.PlayController.PanelLogin.CheckIfUserReady();
    if (localUser == null) {
      log.Error("LaunchGameMeetup CheckIfUserReady not ready");
      return;
    }
    
    GveAnalytics.LogEventQuestLaunch(nextEvent);

    var newGame = MkDbGame.CreateQuest(nextEvent, localUser, GvePhoton2.GetPreferredRegion());
    log.Debug("LaunchGameMeetup ", newGame);
    // The UI switches to the create-game mode only when joining the queue succeeds.
    if (MkServerQueue.JoinQueue(newGame, nextEvent)) {
      panelHome.PlayController.SetUIMode(GveUI_StartGame.PlayUIMode.CreateGame);
    }
  }

  private void Update()
  {
    var tNow = MkLogin.GetServerTNow();

    long tUntilStart;
    bool enableButtonPlay = false;
    
    // Pick two events to show
    var nextEvent = (from x in events where !x.IsExpired(tNow) select x).FirstOrDefault();
    if (nextEvent != null) {
      var startTime = MkUtil.FromEpochMs(nextEvent.TStart).ToLocalTime();
      var endTime = MkUtil.FromEpochMs(nextEvent.TExpires).ToLocalTime();
      tUntilStart = nextEvent.TStart - tNow;
      // The play button is offered from the event's start time onward. Before that, a countdown to
      // the start is shown instead.
      enableButtonPlay = tUntilStart <= 0;
      var sTimeRange = startTime.ToShortTimeString() + " - " + endTime.ToShortTimeString();
      TextTitle.text = (enableButtonPlay ? Mks.Event_MeetupTitleNow_1S : Mks.Event_MeetupTitleFuture_1S).Format(sTimeRange);
      TextTitle.gameObject.SetActive(true);
      if (enableButtonPlay) {
        TextCountdown.gameObject.SetActive(false);
        TextButtonPlay.gameObject.SetActive(true);

        var stateQueue = MkServerQueue.QueueState;
        var questQueue = MkServerQueue.QueueInfo.QuestInfo;
        // if quest to match with mystery guest, on button display 'Searching'
        bool isQueued = (stateQueue == MkQueueState.Queuing);
        bool isQuestMatch = isQueued && questQueue != null && questQueue.QuestType == MkDbQuestType.EventMeetup;
        // While any queue is active, the button is disabled. It reads "Searching" only when the
        // queued quest is an event meetup, and otherwise keeps "PlayNow".
        if (isQueued) {
          TextButtonPlay.IsEnabled = false;
          TextButtonPlay.SetText(isQuestMatch ? Mks.Searching : Mks.PlayNow);
        } else {
          TextButtonPlay.IsEnabled = true;
          TextButtonPlay.SetText(Mks.PlayNow);
        }
      } else {
        TextCountdown.text = Mks.TimeSpanToDHMS(tUntilStart, true);
        TextCountdown.gameObject.SetActive(true);
        TextButtonPlay.gameObject.SetActive(false);
      }
    
      sb.Length = 0;
      // Lists up to two events that follow nextEvent in start order. Example: with five events and
      // nextEvent at index 0, indices 1 and 2 are shown.
      for (int i=events.IndexOf(nextEvent)+1, count=0; i < events.Count && count < 2; i++, count++) {
        var evtI = events[i];
        if (sb.Length != 0) {
          sb.Append("\n");
        }
        var si = MkUtil.FromEpochMs(evtI.TStart).ToLocalTime();
        // Day names are indexed by DayOfWeek, where Sunday is 0, using the current culture's
        // abbreviations.
        var dayStrI = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[(int)si.DayOfWeek];
        sb.Append(dayStrI + " " + si.ToShortTimeString());
      }
      TextSchedule.text = sb.ToString();
      TextSchedule.gameObject.SetActive(true);

    } else {
      TextTitle.gameObject.SetActive(false);
      TextCountdown.gameObject.SetActive(false);
      TextButtonPlay.gameObject.SetActive(false);
      TextSchedule.gameObject.SetActive(false);
      // With no upcoming event, the start is treated as one year away (31,536,000,000 ms). This
      // keeps battle effects off and the character in waiting clips.
      tUntilStart = 365L*24*60*60*1000;
    }
    
    IsEventGameAvailable = enableButtonPlay;
    // True only during the first 100 seconds after the start, that is, when -100000 < tUntilStart
    // <= 0.
    IsEventRecentlyStarted = tUntilStart <= 0 && tUntilStart > -100*1000;

    UpdateBattleFx(tUntilStart);
    UpdateCharacter(tUntilStart);
  }
  
  /// <summary>
  /// Updates the "sparkles" effect around the Event character 
  /// </summary>
  /// <param name="tUntilStart"></param>
  private void UpdateBattleFx(long tUntilStart)
  {
    var bEventStarted = tUntilStart <= 0; 
    if (!bEventStarted) {
      tNextBattleEffect = -1;
      return;
    }

    long tNow = MkUtil.TimeElapsedMs;
    // On the first frame after the start, tNextBattleEffect is still -1, so this branch only
    // schedules an effect and spawns nothing.
    if (tNow >= tNextBattleEffect) {
      
      // Skip on first effect so all users don't play together
      if (tNextBattleEffect != -1) {
        
        // Pick a random battle effect different than the last one
        int i; 
        do {
          // Draws again until the index differs from the last one. The Count > 1 check stops the
          // loop from spinning forever when only one effect exists.
          i = MkUtil.RandomInt(battleEffects.Count);
        } 
        while (i == iLastBattleEffect && battleEffects.Count > 1);
        iLastBattleEffect = i;
        var instance = UnityEngine.Object.Instantiate(battleEffects[i], battleEffectsInstances.transform);
        instance.gameObject.SetActive(true);

        // Destroy extra instances
        for (int i2 = battleEffectsInstances.transform.childCount - 4; i2 >= 0; i2--) {
          UnityEngine.Object.Destroy(battleEffectsInstances.transform.GetChild(i2).gameObject);
        }
      }
      
      // Example: a random value of 0.5 gives 15000 + 0.5 × 10000 = 20000 ms until the next effect.
      tNextBattleEffect = tNow + (long) Mathf.Lerp(BattleEffectIntervalMin, BattleEffectIntervalMax, MkUtil.RandomFloat());
    }
  }
  
  private AnimationClip PickWithoutRepeat(IList<AnimationClip> clips)
  {
    // The clip played last is excluded. If that leaves nothing, as with the single idle clip, the
    // full list is used again.
    MkUtil.SetList(tmpClips, clips.Where(x => !ReferenceEquals(x, lastRandomClip)));
    if (tmpClips.Count == 0) {
      MkUtil.SetList(tmpClips, clips);
    }
    lastRandomClip = MkUtil.PickRandom(tmpClips);
    return lastRandomClip;
  }
  
  private void UpdateCharacter(long tUntilStart)
  {
    if (characterAnimator == null) {
      return;
    }

    var bEventStarted = tUntilStart <= 0;
    var curState = GveGameController.GetTargetAnimatorState(characterAnimator, AnimatorBaseLayerIndex);
    
    // Pick a clip to play
    IList<AnimationClip> pick = null;
    // From the idle state, a waiting clip starts only if it cannot run past the event start.
    // Otherwise the character stays idle until the event begins.
    if (curState.IsName(characterClipIdle.name)) {
      if (bEventStarted) {
        pick = characterClipsBattle;
        log.Debug("UpdateCharacter Idle > first battle clip");
      } else if (tUntilStart > maxWaitingClipLengthMs) {
        pick = characterClipsWaiting;
        log.Debug("UpdateCharacter Idle > first waiting clip");
      }
    } else {
      var bInTransition = characterAnimator.IsInTransition(AnimatorBaseLayerIndex);
      // Seconds left in the current clip. Example: a 4 s clip at normalizedTime 0.9 has 0.4 s
      // left, which is within the 0.5 s window, so the next clip is chosen. The transition check
      // stops a new crossfade from being queued while one is already blending.
      var secondsRemaining = (1 - curState.normalizedTime) * curState.length;
      if (!bInTransition && secondsRemaining <= AnimationTransitionDurationSec) {
        if (bEventStarted) {
          pick = characterClipsBattle;
        } else if (tUntilStart > maxWaitingClipLengthMs) {
          pick = characterClipsWaiting;
        } else {
          // Close to the start, when no waiting clip would finish in time, the character returns
          // to the idle clip and then waits there for the event to begin.
          pick = characterClipsIdle;
          log.Debug("UpdateCharacter event starts soon, play ", characterClipIdle.name);
        }
      }
    } 

    if (pick != null) {
      var clip = PickWithoutRepeat(pick);
      var blend = GveGameController.ComputeNormalizedBlend(characterAnimator, AnimatorBaseLayerIndex, AnimationTransitionDurationSec);
      // The blend value is a normalized transition length derived from the 0.5 s duration, and
      // CrossFade takes it in that normalized form.
      characterAnimator.CrossFade(clip.name, blend);
    }
  }
}
