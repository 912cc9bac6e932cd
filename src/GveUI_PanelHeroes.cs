/*
 * Drives the heroes page: it lists every battle-inventory unit in a chooser, sorted by display
 * name, and shows the picked unit in a stats panel, a 3D unit camera and an unlock panel. Create
 * adds the component and Init wires the child panels, so Init must run before DoShow or DoHide do
 * anything. The unit list is built lazily on first show and rebuilt after the unlock dialog
 * closes. Update polls the store each frame and also rebuilds the list when the store's product
 * snapshot version moves past the one an unowned unit's stats were built from.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Gve;
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.Json;
using Mk.Common.Gve;
using Mk.Common.Server;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>UI-2.0 for Heroes
/// <see cref="GveUI_StartGame"/> for a description
/// <see cref="GveUI_PanelNav"/> for the panel with the group of buttons to navigate to each full page
/// <see cref="GveUI_PanelHome"/> for a similar "home" page for navigation
/// <see cref="GveUI_PanelStats"/> <see cref="GveUI_PanelUnlock"/>
/// </summary>
public class GveUI_PanelHeroes: GveUI_StartGame.MainPanel {
    private static readonly MkLog log = new MkLog(typeof(GveUI_PanelHeroes));

    /// <summary>
    /// Horizontal position handed to the unit camera in Init, so the model sits to one side of the
    /// page.
    /// </summary>
    private const float UnitCameraXPosition = 0.35f;

    /// <summary>
    /// Stays null until the first RefreshAvailableUnits; Update skips its version check while it is
    /// null.
    /// </summary>
    private ReadOnlyCollection<IMkUnitStats> availableUnits;

    /// <summary>
    /// Remembers, per character, the ability last selected in the stats panel, so switching back to
    /// a hero restores it.
    /// </summary>
    private readonly Dictionary<MkCharacter, MkAttack> selectedAbility = new Dictionary<MkCharacter, MkAttack>();
    private GveUI_PanelStats panelStatsRight;
    private GveUI_UnitChooser unitChooser;
    private GveUI_UnitCamera unitCamera;
    private GveUI_PanelUnlock PanelUnlock;

    public static GveUI_PanelHeroes Create(GveUI_StartGame playController, GameObject gameObject) {
        GveUI_PanelHeroes panel = gameObject.AddComponent<GveUI_PanelHeroes>();
        panel.Init(playController);
        return panel;
    }

    public override bool IsSupportedUIMode(GveUI_StartGame.PlayUIMode mode) { return GveUI_StartGame.PlayUIMode.Heroes == mode; }

    /// <summary>
    /// The child panels are looked up by name, the chooser reports picks to OnSelectUnit, and
    /// closing the unlock panel calls OnUnlockDialogClosed.
    /// </summary>
    private void Init(GveUI_StartGame playController) {
        this.playController = playController;

        panelStatsRight = GveUI_PanelStats.Create(GveUtil.FindGameObject(gameObject, "PanelStats"), 4, null);

        unitChooser = GveUI_UnitChooser.Init(GveUtil.FindGameObject(gameObject, "PanelUnitChooser"), OnSelectUnit, null);
        unitCamera = GveUI_UnitCamera.Create(null, gameObject.GetComponent<RectTransform>(), 10);
        unitCamera.unitXPosition = UnitCameraXPosition;

        PanelUnlock = GveUI_PanelUnlock.Init(GveUtil.FindGameObject(gameObject, "PanelUnlock"), null, OnUnlockDialogClosed);
    }

    /// <summary>
    /// Only the first unowned unit in sorted order is compared, so once every unit is owned no
    /// refresh is triggered here. Example: that unit was built at version 3 and the snapshot is now
    /// 4, so the list is rebuilt.
    /// </summary>
    void Update() {
        MkStore.CheckStoreProductsSilent();
        if (availableUnits != null) {
            MkCloudSync<MkDbProduct> productSnapshot = MkStore.GetProductSnapshot();
            IMkUnitStats unownedUnit = availableUnits.FirstOrDefault(x => !x.IsOwned());
            if (productSnapshot != null && unownedUnit != null && unownedUnit.StatSnapshotVersion != productSnapshot.Version) {
                log.Info("Update unownedUnit ", unownedUnit, " currentProductSnapshot.Version ", productSnapshot.Version,
                    " != StatSnapshotVersion ", unownedUnit.StatSnapshotVersion, ", updating...");
                RefreshAvailableUnits();
            }
        }
    }

    protected override void DoShow(GveUI_StartGame.PlayUIMode newMode) {
        // Guards against show or hide before Init has set up the chooser.
        if (unitChooser == null) { return; }
        if (availableUnits == null) {
            RefreshAvailableUnits();
        }

        unitCamera.SetAllActive(true);
    }

    protected override void DoHide() {
        if (unitChooser == null) { return; }

        unitCamera.SetAllActive(false);
    }

    /// <summary>
    /// Looks the unit up by its UnityName; an unknown tag leaves the selection unchanged.
    /// </summary>
    public void SelectUnit(string unitTag) {
        IMkUnitStats unitStats = availableUnits.FirstOrDefault(x => x.Character.UnityName.Equals(unitTag));
        if (unitStats != null) {
            unitChooser.SetUnitListSelection(unitStats);
        }
    }

    /// <summary>
    /// The outgoing unit's ability must be saved before SetUnit replaces panelStatsRight.UnitStats,
    /// or that choice would be lost.
    /// </summary>
    private void OnSelectUnit(IMkUnitStats unit, bool wasAlreadySelected) {
        if (panelStatsRight.UnitStats != null) {
            selectedAbility[panelStatsRight.UnitStats.Character] = panelStatsRight.SelectedAbility;
        }
        panelStatsRight.SetUnit(unit);
        if (selectedAbility.ContainsKey(unit.Character)) {
            panelStatsRight.SetSelectedAbility(selectedAbility[unit.Character]);
        }

        unitCamera.LoadCharacter(unit.Character);
        unitCamera.SetUnitWeapons(unit.StatSnapshot);

        PanelUnlock.SetProduct(unit.Product);
    }

    /// <summary>
    /// Builds fresh unit objects, so the previous selection is captured first and matched again by
    /// Character.Id rather than by reference.
    /// </summary>
    private void RefreshAvailableUnits() {
        IMkUnitStats currentSelection = unitChooser.CurrentUnitListSelection;

        List<IMkUnitStats> units = new List<IMkUnitStats>(GveDb.InitBattleInventory().Values);
        units.Sort((left, right) => left.Character.UIName.CompareTo(right.Character.UIName));
        availableUnits = units.AsReadOnly();

        unitChooser.SetUnits(availableUnits);

        // programmatically select the last selected item or a random one
        IMkUnitStats stats = (currentSelection != null ? availableUnits.FirstOrDefault(x => currentSelection.Character.Id.Equals(x.Character.Id)) : null);
        if (stats != null) {
            unitChooser.SetUnitListSelection(stats);
        } else { // Randomly pick a unit
            unitChooser.SetUnitListSelection(availableUnits.PickRandom());
        }
    }

    /// <summary>
    /// Refreshes whether or not the dialog closed with OK, so ownership changes from an unlock show
    /// at once.
    /// </summary>
    private void OnUnlockDialogClosed(bool isOk) {
        RefreshAvailableUnits();
    }
}
