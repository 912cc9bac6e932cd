using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.UI;
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.Gve;

/// <summary>
/// The right-hand panel of the character info page,
/// containing stats display and camera windows.
/// </summary>
public class GveUI_PanelCharacter : MonoBehaviour
{
  /// <summary>Maximum number of abilities displayed in the stats list. Must be kept in sync with the prefab setup.</summary>
  private const int NAbilityTabs = 3;

  public const int NTabs = 4;

  private const bool CameraFullScreen = true;

  private const bool CameraFullPanel = true;

  private GveGame game;

  /// <summary>Panel with all stats of an item.</summary>
  private GveUI_PanelStats panelStatsLeft;

  /// <summary>Panel border.</summary>
  private Image imageBorderBackground;

  private Image imageLeftLarge;

  private GveUI_UnitCamera unitCamera;

  private IMkUnitStats characterStats;
  private long refreshedSnapshotVersion;

  private static readonly MkLog log = new MkLog(typeof(GveUI_PanelCharacter));

  /// <summary>
  /// Create a new instance.
  /// This constructor can be used before <see cref="Awake"/> has run.
  /// </summary>
  public static GveUI_PanelCharacter Init(GameObject gameObject, GveGame game)
  {
    var panel = gameObject.AddComponent<GveUI_PanelCharacter>();
    panel.Init(game);
    return panel;
  }

  public enum Mode
  {
    /// <summary>The character panel is not shown.</summary>
    Hidden = 0,

    /// <summary>Show the unit selection panel with 3D unit stats views.</summary>
    UnitSelect = 1,

    /// <summary>Show the unit info panel.</summary>
    UnitStats = 2,

    /// <summary>Assign items to a unit.</summary>
    ItemAssign = 3,
  }

  /// <summary>Panel with all stats of the selected unit.</summary>
  public GveUI_PanelStats PanelStatsRight { get; private set; }

  public Mode CurrentMode { get; private set; }

  public MkAttack SelectedAbility { get; private set; }

  public MkCharacter SelectedCharacter => characterStats?.Character;

  // List of UI elements that need to be deactivated when this UI is activated.
  private ReadOnlyCollection<GameObject> inactiveWhenShown = new List<GameObject>().AsReadOnly();

  private void Init(GveGame game)
  {
    this.game = game;

    // Border background
    imageBorderBackground = GetComponent<Image>();
    if (imageBorderBackground == null)
    {
      // The border Image must sit on the same GameObject as this component. It starts disabled.
      throw new InvalidOperationException("GveUI_PanelCharacter no Image");
    }
    imageBorderBackground.enabled = false;
    var canvas = GetComponentInParent<Canvas>();

    imageLeftLarge = GveUtil.FindComponent<Image>(this, "ImageLeftLarge");

    // Stats
    PanelStatsRight = GveUI_PanelStats.Create(GveUtil.FindGameObject(gameObject, "PanelStats"), NTabs, game.GameInfo);

    // Item stats
    panelStatsLeft = GveUI_PanelStats.Create(GveUtil.FindGameObject(gameObject, "PanelStatsLeft"), 1/*levels*/, game.GameInfo);

    unitCamera = GveUI_UnitCamera.Create(game, null, 5);
    characterStats = null;
    // -1 marks that no snapshot has been shown yet, so the first shown refresh with stats records
    // a real version and UpdateDialogs can compare against it.
    refreshedSnapshotVersion = -1L;

    SelectedAbility = null;
    // Starts hidden. Refresh deactivates this object and re-enables the game camera. The
    // inactive-when-shown list is still empty at this point.
    Hide();
  }

  /// <summary>
  /// Set the <see cref="GameObject"/>s that should be deactivated when showing this UI.
  /// </summary>
  /// <param name="gameObjects"></param>
  public void SetInactiveWhenShown(IEnumerable<GameObject> gameObjects)
  {
    // Copies the sequence, so later changes to the caller's collection have no effect. The
    // sequence is enumerated once, here.
    inactiveWhenShown = new List<GameObject>(gameObjects).AsReadOnly();
  }

  /// <summary>
  /// Update this UI.
  /// </summary>
  public void UpdateDialogs()
  {
    // Refresh unit stats display if stats have changed.
    if (CurrentMode != Mode.Hidden && characterStats != null && refreshedSnapshotVersion != characterStats.StatSnapshotVersion)
    {
      // Runs only while shown. Stat changes made while hidden are picked up by the Refresh that
      // Show always performs.
      Refresh();
    }
  }

  public void SetCharacterStats(IMkUnitStats stats)
  {
    characterStats = stats;

    PanelStatsRight.SetUnit(stats);

    // 3D character render
    if (characterStats != null)
    {
      unitCamera.LoadCharacter(characterStats.Character);
    }
    else
    {
      unitCamera.DisableCharacter();
    }
  }

  public void SetItemStats(MkGameObject item)
  {
    panelStatsLeft.SetItem(item);
  }

  /// <summary>
  /// Clear the texture downloader cache.
  /// </summary>
  public void ClearCache()
  {
    unitCamera.ClearCache();
  }

  public void SetSelectedAbility(MkAttack attack)
  {
    SelectedAbility = attack;
    PanelStatsRight.SetSelectedAbility(attack);
  }

  /// <summary>
  /// Show this game dialog.
  /// </summary>
  public void Show(Mode mode)
  {
    if (mode == Mode.Hidden)
    {
      // The panel is hidden only through Hide, so CurrentMode is Hidden exactly when the panel is
      // closed.
      throw new ArgumentException("Show mode cannot be " + mode);
    }
    CurrentMode = mode;
    Refresh();
  }

  /// <summary>
  /// Hide this game dialog.
  /// </summary>
  public void Hide()
  {
    CurrentMode = Mode.Hidden;
    Refresh();
  }

  public bool IsVisible => CurrentMode != Mode.Hidden;

  /// <summary>
  /// Update visibility and content of this game dialog.
  /// </summary>
  private void Refresh()
  {
    if (CurrentMode == Mode.Hidden)
    {
      gameObject.SetActive(false);
      unitCamera.SetAllActive(false);
      foreach (var go in inactiveWhenShown)
      {
        // Hiding restores only the objects in the current list. Objects from a list replaced while
        // the panel was shown stay inactive.
        go.SetActive(true);
      }
      game.SetGameCameraEnabled(true);
    }
    else
    {
      gameObject.SetActive(true);
      unitCamera.SetAllActive(true);

      if (CurrentMode == Mode.ItemAssign)
      {
        panelStatsLeft.gameObject.SetActive(true);
        // In item assign mode the 3D view stays active but shows no character. Leaving this mode
        // reloads the character from the current stats.
        unitCamera.DisableCharacter();
      }
      else
      {
        panelStatsLeft.gameObject.SetActive(false);
        if (characterStats != null)
        {
          unitCamera.LoadCharacter(characterStats.Character);
        }
      }
      unitCamera.Update();

      foreach (var go in inactiveWhenShown)
      {
        go.SetActive(false);
      }
      // The game camera and the listed objects are switched off on every shown refresh, including
      // repeated ones from UpdateDialogs.
      game.SetGameCameraEnabled(false);
    }

    // The stats panel is shown or hidden from the stats alone, so this also runs when the whole
    // panel is hidden. The version is left as is when there are no stats.
    if (characterStats == null)
    {
      PanelStatsRight.gameObject.SetActive(false);
      return;
    }

    // Selected unit
    PanelStatsRight.gameObject.SetActive(true);

    // Load unit
    refreshedSnapshotVersion = characterStats.StatSnapshotVersion;
    // The version is recorded before the snapshot is read. A change made in between makes the
    // versions differ, so the next UpdateDialogs refreshes again.
    var stats = characterStats.StatSnapshot;
    PanelStatsRight.Refresh();
    unitCamera.SetUnitWeapons(stats);
  }
}
