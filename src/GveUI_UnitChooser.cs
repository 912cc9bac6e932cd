/*
 * Shows a scrollable column of unit buttons and reports which unit the player picks. SetUnits
 * rebuilds one button per unit, applies the disabled set, and hands the buttons to a
 * GveUI_ScrollList that calls back on click. A click goes through SetUnitListSelection, which
 * records the selection, moves the highlight and then calls the OnSelectUnit delegate. Update
 * polls the screen width every frame and switches between a normal layout and a narrow,
 * scaled-down layout.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.Gve;
using Mk.Common.Json;
using UnityEngine;
using UnityEngine.UI;

/// Unit chooser in the left panel.
public class GveUI_UnitChooser:MonoBehaviour {

	private static readonly MkLog log = new MkLog(typeof(GveUI_UnitChooser));

	/// <summary>
	/// Applied to the x and y scale of the scroll content in narrow mode, so 100-pixel icons appear
	/// at 75 pixels.
	/// </summary>
	private const float NarrowIconScale = 0.75f;

	private const int PanelScrollContentIconSize = 100; // Width and height.
	private const int PanelUnitChooserDefaultWidth = 216;
	private readonly int PanelUnitChooserNarrowWidth = 166;

	/// <summary>
	/// The unit is null when the requested unit has no matching button. The flag is true only when
	/// the same non-null unit was already the current selection.
	/// </summary>
	public delegate void OnSelectUnit(IMkUnitStats unit, bool wasAlreadySelected);
	private GameObject panelScrollContent;
	private ScrollRect scrollRect;
	/// <summary>
	/// Holds the same units in the same order as _units, because SetUnits adds one button per unit
	/// in turn.
	/// </summary>
	private readonly List<GveUI_UnitButton> unitButtons = new List<GveUI_UnitButton>();

	private GveUI_ScrollList unitListController;
	public IMkUnitStats CurrentUnitListSelection {
		get;
		private set;
	}

	private readonly List<IMkUnitStats> _units = new List<IMkUnitStats>();

	/// Public read only access to this.units.
	public ReadOnlyCollection<IMkUnitStats> Units { get; private set;}

	private OnSelectUnit onSelectUnit;

	/// Units in this unordered set will be disabled when builing the UI here.
	private readonly HashSet<string> unitNamesToDisable = new HashSet<string>();
	private MkDbGame gameInfo;

	/// <summary>
	/// Adds this component to the panel and initializes it. Callers must use this method, because
	/// Units stays null until the private Init runs.
	/// </summary>
	public static GveUI_UnitChooser Init(GameObject panel, OnSelectUnit onSelectUnit, MkDbGame gameInfo) {
		var self = panel.AddComponent<GveUI_UnitChooser>();
		self.Init(onSelectUnit, gameInfo);
		return self;
	}

	private void Init(OnSelectUnit onSelectUnit, MkDbGame gameInfo) {
		panelScrollContent = GveUtil.FindGameObject(gameObject, "PanelScrollContent");
		scrollRect=GveUtil.FindComponent<ScrollRect>(gameObject, "PanelScrollRect");

		this.onSelectUnit = onSelectUnit;
		this.gameInfo = gameInfo;
		Units = _units.AsReadOnly();

		gameObject.SetActive(true);
	}

	/// <summary>
	/// Runs every frame, but SetScreenMode does work only when the narrow state changes.
	/// </summary>
	void Update() {
		SetScreenMode(GveGameController.IsScreenNarrow());
	}

	/// <summary>
	/// Starts false, so the layout is first touched only when a narrow screen is reported.
	/// </summary>
	private bool isModeNarrow;

	private void SetScreenMode(bool narrow) {
		if( narrow != isModeNarrow ) {
			var scale = narrow ? new Vector3( NarrowIconScale, NarrowIconScale, 1 ) : Vector3.one;
			panelScrollContent.transform.localScale = scale;
			var rectTrans = GetComponent<RectTransform>();
			rectTrans.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, narrow ? PanelUnitChooserNarrowWidth : PanelUnitChooserDefaultWidth);
			isModeNarrow = narrow;
		}
	}

	/// <summary>
	/// Clears first, so the old buttons are destroyed and any disabled-unit names are dropped. Call
	/// SetDisabledUnits after this method, not before.
	/// </summary>
	public void SetUnits(IEnumerable<IMkUnitStats> newUnits) {
		Clear();
		_units.SetList(newUnits);

		float widthItems = ((RectTransform) panelScrollContent.transform).rect.width;

		foreach(var unitStats in Units) {
			var unitButton = GveUI_UnitButton.CreateInstance(panelScrollContent, null, false, gameInfo);
			unitButton.SetThinBorder();
			unitButton.SetUnitPreview(unitStats);
			unitButtons.Add(unitButton);
		}

		RefreshTeamSelectUnitButtons();

		unitListController = scrollRect.gameObject.GetComponent<GveUI_ScrollList>();
		if( unitListController == null ) {
			unitListController=scrollRect.gameObject.AddComponent<GveUI_ScrollList>();
		}
		// Every button must be castable to GveUI_ImageButton. onClickUnitScrollList casts it back
		// to GveUI_UnitButton.
		unitListController.Init(unitButtons.Cast<GveUI_ImageButton>(), onClickUnitScrollList);
	}

	public void Clear() {
		foreach(var unitButton in unitButtons)
			Destroy(unitButton.gameObject);
		unitButtons.Clear();
		_units.Clear();
		unitNamesToDisable.Clear();
	}

	private void RefreshTeamSelectUnitButtons() {

		// Only refresh previews in case stats/mastery changes.
		foreach(var unit in Units) {
			// Matches a button by UnityName and takes the first match. If two units share a name,
			// both refresh that first button.
			var button = unitButtons.FirstOrDefault(x => x.UnitPreview.Character.UnityName.Equals(unit.Character.UnityName));
			if( button == null ) {
				log.Error("RefreshTeamSelectUnitButtons no button for "+unit);
				continue;
			}

			button.SetUnitPreview(unit);
			button.IsEnabled = !unitNamesToDisable.Contains(button.UnitPreview.Character.UnityName);
		}
	}

	private void onClickUnitScrollList(GveUI_ImageButton leftSideButton, bool WasAlreadySelected) {
		var unitStats = ((GveUI_UnitButton)leftSideButton).UnitPreview;
		SetUnitListSelection(unitStats);
	}

	public void SetUnitListSelection(IMkUnitStats unit) {
		// Find selected button.
		var selectedButton = unitListController.Buttons.FirstOrDefault(x => ((GveUI_UnitButton)x).UnitPreview==unit);
		if( selectedButton == null ) {
			log.Error("SetUnitListSelection no button matches "+unit);
			unit = null;
		}

		// Computed before CurrentUnitListSelection is overwritten below. Doing it afterwards would
		// always give true.
		bool wasAlreadySelected = unit!=null && unit==CurrentUnitListSelection;

		// Update highlighting.
		CurrentUnitListSelection = unit;
		unitListController.SetCurrentSelection(selectedButton);

		// Inform client about new unit selection.
		onSelectUnit(unit, wasAlreadySelected);
	}

	/// <summary>
	/// Multiplies the panel width by this transform's x scale. For example, a width of 166 at scale
	/// 1 gives 166; narrow mode scales only the scroll content, not this transform.
	/// </summary>
	public float GetWidthCanvas() {
		return GetComponent<RectTransform>().rect.width * transform.localScale.x;
	}

	public void SetDisabledUnits(IEnumerable<IMkUnitStats> unitsToDisable) {
		unitNamesToDisable.Clear();
		foreach(var unit in unitsToDisable)
			unitNamesToDisable.Add(unit.Character.UnityName);
		RefreshTeamSelectUnitButtons();
	}

}
