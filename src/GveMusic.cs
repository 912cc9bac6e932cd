/*
 * Drives psai adaptive music from the game's mode and battle state, and is meant to be polled
 * through Update. Init loads the soundtrack once psai is ready, and nothing plays until 2 s later.
 * Each Update then sends menu-like modes to UpdateModeMain and all other modes to
 * UpdateModeBattle. Both pick a theme and a minimum intensity, clear the one-shot trigger flags
 * and call PlayMusicTheme. PlayMusicTheme re-triggers a theme only when needed and eases the
 * volume toward the user's setting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Json = Mk.Common.Json;
using Mk.Common;
using Photon;
using psai.net;
using UnityEngine;

public class GveMusic {
	static readonly MkLog log = new MkLog( typeof( GveMusic ) );
  const bool Verbose = false;

  /// <summary>
  /// The int value of each member is passed to TriggerMusicTheme as the psai theme id, so the
  /// numbering has to match the soundtrack's theme ids.
  /// </summary>
  enum HeroicAnthemTheme : int {
    NotSet,
    Action,
    BasicMood,
    Dramatic,
    MainTheme,    // NB ThemeInfo.name was Heroic, ThemeInfo.bankName gave "Main"
    Shock
  }
  
  const string PsaiSoundtrackPath = "Psai_HeroicAnthem/HeroicAnthem";
  /// <summary>
  /// Milliseconds: after one Shock, another can play only 40 s later; the same limit applies to
  /// Dramatic.
  /// </summary>
  const long TMinBetweenSpecialTrigger = 40000;
  
  /// <summary>
  /// Seconds; each battle theme rotation is scheduled at a random point in this range.
  /// </summary>
  const float  BattleThemeSecMin = 40;
  const float  BattleThemeSecMax = 80;
  
  static readonly float VolumeGame = MkUtil.dB2Linear( 0 );
  /// <summary>
  /// The menu modes play 10 dB below the battle level.
  /// </summary>
  static readonly float VolumeMain = MkUtil.dB2Linear( -10 );
  
  const long TStartMusicDelayMs = 2000;

  
  /// <summary>
  /// Left at NotSet (0) so that the first Update that plays music sees the constructor's Main as a
  /// new mode.
  /// </summary>
  ThemeMode priorMode;
  
  
  public GveMusic() {
    SetMode( ThemeMode.Main );
  }
  
  public enum ThemeMode {
    NotSet = 0,
    Main,
    InQueue,
    TeamSelect,
    Battle,
    VictoryDefeat
  }

  
  public struct MkBattleStatus {
    public readonly int NDropsCarried;
    public readonly float TeamDeadFraction;
    public readonly float EnemyDeadFraction;
    public readonly bool IsEnemyVisible;
    public readonly bool IsUnderAttack;
    public MkBattleStatus( int NDropsCarried, float TeamDeadFraction, float EnemyDeadFraction
      , bool IsEnemyVisible, bool IsUnderAttack )
    {
      this.NDropsCarried = NDropsCarried;
      this.TeamDeadFraction = TeamDeadFraction;
      this.EnemyDeadFraction = EnemyDeadFraction;
      this.IsEnemyVisible = IsEnemyVisible;
      this.IsUnderAttack = IsUnderAttack;
    }
    
    public override string ToString() {
      return "nDrops " + NDropsCarried + " dead team " + TeamDeadFraction + " " + EnemyDeadFraction
        + " enemy visible " + IsEnemyVisible + " attacking " + IsUnderAttack;
    }
  }

  public ThemeMode Mode { get; private set; }
  public MkBattleStatus BattleStatus { get; private set; }
  
  bool initDone;
  long tInitDone = -1;
  
  ReadOnlyCollection<ThemeInfo> allThemes;
  
  /// <summary>
  /// Returns false until the psai instance exists, so Update keeps retrying. initDone is set before
  /// the load, so a failed load is logged once and not retried.
  /// </summary>
  bool Init() {
    if (!initDone) {
      if (PsaiCore.IsInstanceInitialized()) {
        initDone = true;

        PsaiResult psaiResult = PsaiCore.Instance.LoadSoundtrackFromProjectFile( PsaiSoundtrackPath );
        if (psaiResult != PsaiResult.OK)
          log.Error( "Init LoadSoundtrackFromProjectFile ", PsaiSoundtrackPath, " failed: ", psaiResult );

        var themeInfoes = new List<ThemeInfo>();
        SoundtrackInfo soundtrackInfo = PsaiCore.Instance.GetSoundtrackInfo();  // NB should call after loading
        foreach (int themeId in soundtrackInfo.themeIds) {
          themeInfoes.Add( PsaiCore.Instance.GetThemeInfo( themeId ) );
        }
        allThemes = themeInfoes.AsReadOnly();

        // Marks the start of the TStartMusicDelayMs wait in Update.
        tInitDone = MkUtil.TimeElapsedMs;
      }
    }
    return initDone;
  }
  
  /// <summary>
  /// Trigger flags only record the event; the next music Update reads them and always clears them.
  /// </summary>
  public void TriggerBattleKill() { triggerKill = true; }
  public void TriggerDropClaim() { triggerDropClaim = true; }
  public void TriggerMainMenu() { triggerMainMenu = true; }
  
  public void SetMode( ThemeMode Mode ) {
    this.Mode = Mode;
  }
  
  public void SetBattleStatus( MkBattleStatus BattleStatus ) {
    this.BattleStatus = BattleStatus;
    tBattleStatusSet = MkUtil.TimeElapsedMs;
  }
  
  
  
  long tBattleStatusSet = -1;
  /// <summary>
  /// NaN never equals anything, so the first PlayMusicTheme always sees a settings change and sets
  /// the volume directly.
  /// </summary>
  float priorSettingsVolume = float.NaN;
  
  bool isVolumeSet;

  /// <summary>
  /// -1 means no Shock or Dramatic has played yet, so the first one is allowed immediately.
  /// </summary>
  long tLastShock = -1;
  long tLastDramatic = -1;
  HeroicAnthemTheme lastTheme;
  
  public void Update() {
    try {
    if (! Init()) {
      return;
    }
    
    if (MkUtil.TimeElapsedMs - tInitDone < TStartMusicDelayMs) {
      return; // "Start a MusicTheme immediately after LoadSoundtrackFromProjectFile gives noisy glitch."
    }
    
    bool isNewMode = priorMode != Mode;
    if (isNewMode)
      priorMode = Mode;
    
    // TeamSelect, Battle and NotSet all use the battle logic.
    if (Mode == ThemeMode.Main || Mode == ThemeMode.InQueue || Mode == ThemeMode.VictoryDefeat)
      UpdateModeMain( isNewMode );
    else
      UpdateModeBattle( isNewMode );
    
    // psai is only ticked after init and the start delay; the early returns skip it.
    PsaiCore.Instance.Update();

    } catch (Exception ex) { log.Error( "Update threw ", ex ); }
  }

  void UpdateModeMain( bool isNewMode ) {
    float intensity;
    switch( Mode) {
      // Example: newly entering InQueue gives .25 + .75 = 1.0, and staying in Main gives 0.
      case ThemeMode.Main: intensity = 0; break;
      case ThemeMode.InQueue: intensity = .25f; break;
      case ThemeMode.VictoryDefeat: intensity = 0; break;
      default: log.Error( "UpdateModeMain TODO ", Mode ); intensity = 0; break;
    }
    if (isNewMode)
      intensity += .75f;
    
    // A main-menu trigger raises intensity to at least .4.
    if (triggerMainMenu && intensity < .4f)
      intensity = .4f;
    
    // Clearing triggers and timestamps here stops menu-time events from carrying into a battle,
    // and lets the next battle's first Shock or Dramatic play at once.
    triggerKill = triggerDropClaim = triggerMainMenu = false;
    tLastDramatic = tLastShock = tBattleStatusSet = -1;

    // VictoryDefeat stops the music once on entry and then triggers no theme while the mode lasts.
    if (Mode == ThemeMode.VictoryDefeat) {
      if (isNewMode) {
        PsaiCore.Instance.StopMusic( true, 2 );
      }
    } else {
      PlayMusicTheme( HeroicAnthemTheme.BasicMood, intensity, VolumeMain );
    }
  }


  HeroicAnthemTheme currentBattleTheme = HeroicAnthemTheme.NotSet;
  
  long tNextThemeRotation = -1;
  
  /// <summary>
  /// Alternates MainTheme and BasicMood, starting with MainTheme. Mathf.Lerp clamps its factor, so
  /// the interval always stays between 40 and 80 s; for example a random 0.5 gives 60000 ms.
  /// </summary>
  HeroicAnthemTheme GetBattleMainTheme( long tNow ) {
    if (currentBattleTheme == HeroicAnthemTheme.NotSet || tNow >= tNextThemeRotation) {
      // As Intro precedes MainTheme, it seems wrong to choose Intro for battle.
      
      currentBattleTheme = currentBattleTheme == HeroicAnthemTheme.MainTheme ?
        HeroicAnthemTheme.BasicMood : HeroicAnthemTheme.MainTheme;
      
      tNextThemeRotation = tNow + (long) ( 1000 *
        Mathf.Lerp( BattleThemeSecMin, BattleThemeSecMax, MkUtil.RandomFloat() ) );
    }
    return currentBattleTheme;
  }
  
  void UpdateModeBattle( bool isNewMode ) {
    long tNow = MkUtil.TimeElapsedMs;
    // Being under attack, or either side being more than 49% dead, switches the music to Action.
    bool doShock = BattleStatus.IsUnderAttack || BattleStatus.TeamDeadFraction > .49f
      || BattleStatus.EnemyDeadFraction > .49f;
    HeroicAnthemTheme theme = doShock ? HeroicAnthemTheme.Action : GetBattleMainTheme( tNow );
    
    if (doShock) {
      // A kill upgrades Action to Shock only if at least 40 s have passed since the last Shock.
      if (triggerKill) {
        if (tLastShock == -1 || tNow - tLastShock >= TMinBetweenSpecialTrigger) {
          tLastShock = tNow;
          theme = HeroicAnthemTheme.Shock;
        }
      }
    } else {
      if (triggerDropClaim) {
        if (tLastDramatic == -1 || tNow - tLastDramatic >= TMinBetweenSpecialTrigger) {
          tLastDramatic = tNow;
          theme = HeroicAnthemTheme.Dramatic;
        }
      }
    }
    // Triggers are cleared even when the rate limit blocked them, so they are dropped rather than
    // deferred.
    triggerKill = triggerDropClaim = triggerMainMenu = false;
    
    float vol = VolumeGame;
    
    // Example: enemy visible, under attack, 5 drops carried and a team 50% dead gives .01 + .1 +
    // .4 + .3 + .1 = .91. The maximum of 1.01 is clamped in PlayMusicTheme.
    float intensity = .01f;
    intensity += BattleStatus.IsEnemyVisible ? .1f : 0;
    intensity += BattleStatus.IsUnderAttack ? .4f : 0;
    intensity += Mathf.Min( BattleStatus.NDropsCarried, 3 ) * .1f;
    intensity += Mathf.Max( BattleStatus.TeamDeadFraction, BattleStatus.EnemyDeadFraction ) * .2f;
    
    PlayMusicTheme( theme, intensity, vol );
  }
  
  void PlayMusicTheme( HeroicAnthemTheme theme, float minIntensity, float normalizedVolume ) {
    float currentIntensity = PsaiCore.Instance.GetCurrentIntensity();
    // The theme is re-triggered only when it changes or when the requested minimum is above psai's
    // current intensity; otherwise psai keeps its own intensity.
    if (lastTheme != theme || minIntensity > currentIntensity) {
      lastTheme = theme;
      PsaiCore.Instance.TriggerMusicTheme( (int) theme, Mathf.Clamp01( minIntensity ) );
    }
    
    // With music switched off in settings, the target volume becomes 0.
    float settingsVolume = Json.MkSettings.Music ? Json.MkSettings.MusicVolume : 0;
    if (priorSettingsVolume != settingsVolume) {
      // User tweaked settings
      isVolumeSet = false;
      priorSettingsVolume = settingsVolume;
    }
    
    float vol = settingsVolume * normalizedVolume;
    
    float currentVol = PsaiCore.Instance.GetVolume();
    if (currentVol == vol)
      return;
              
    // After a settings change or on first use the volume jumps straight to the target; after that
    // it is eased.
    if (isVolumeSet == false) {
      PsaiCore.Instance.SetVolume( vol ); // Init
      isVolumeSet = true;
      
    } else if (isVolumeSet == true) {
      
      // Ease the volume change:
      float curr_db = Mathf.Max( currentVol.linear2dB(), -100 );
      float vol_db = Mathf.Max( vol.linear2dB(), -100 );
      float next_db = Mathf.Lerp( curr_db, vol_db, Time.unscaledDeltaTime * .5f );
      
      if (Mathf.Abs( next_db - vol_db ) < 1)
        PsaiCore.Instance.SetVolume( vol );
      else {
        PsaiCore.Instance.SetVolume( next_db.dB2Linear() );
      }
    }
  }

  bool triggerKill; bool triggerDropClaim;
  bool triggerMainMenu;
  float dbgLastIntensity;
  HeroicAnthemTheme dbgLastTheme;
}
