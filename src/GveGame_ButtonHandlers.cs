/*
 * Routes pointer input from three kinds of HUD buttons back into the game: unit slots during team
 * selection, unit portraits during combat (tap, multi-finger tap, vertical drag-select, long press
 * for stats) and ability buttons (tap to start targeting or fire a stim, long press for detail).
 * It also declares the UIMode states and adds tutorial helpers that count units and place a single
 * ground marker with an off-screen arrow. Each handler keeps a reference to the owning GveGame and
 * acts through its members. The combat handler carries per-gesture state from pointer down through
 * drag to pointer up, and ResetTouch clears it. The ability handler needs Set before TrackingStart
 * or TrackingEnd run, because both walk the button list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Mk.Common;
using Mk.Common.GveInterface;
using Mk.Common.Gamecore;

public partial class GveGame : IMkAIGameState
{
    #region private class UnitTeamSelectionHandler : GveUI_ImageButton.ButtonHandler
    /// <summary>
    /// Handles taps on team slots before combat; pointer down, drag, cancel and long press do
    /// nothing, and only a pointer-up that counts as a click changes state.
    /// </summary>
    private class UnitTeamSelectionHandler : GveUI_ImageButton.ButtonHandler
    {
        private readonly GveGame game;
        
        public UnitTeamSelectionHandler(GveGame game)
        {
            this.game = game;
        }

        // ButtonHandler
        public void OnPointerDown(GveUI_ImageButton button, PointerEventData eventData)
        {

        }

        private static readonly MkLog log = new MkLog(typeof(GveGame.UnitTeamSelectionHandler));

        public void OnPointerUp(GveUI_ImageButton button, PointerEventData unusedEventData, bool isClick)
        {
            // Once this client's placement is done, every release is ignored, so the chosen team
            // cannot change after that point.
            if (game.IsThisClientTeamPlacementDone)
            {
                log.Warn("OnPointerUp ignored after isThisClientTeamPlacementDone");
                return;
            }

            if (isClick)
            {
                // The cast assumes every button wired to this handler is a GveUI_UnitButton; any
                // other type throws InvalidCastException.
                GveUI_UnitButton unitButton = (GveUI_UnitButton)button;
                IMkUnitStats unitPreview = unitButton.UnitPreview;
                if (unitPreview != null)
                {
                    // A filled slot tapped while its unit is already the list selection is emptied
                    // (a second tap removes the unit). Otherwise the tap only moves the list
                    // selection to that unit. Example: slot holds unit A and A is selected, so the
                    // slot is cleared; slot holds A while B is selected, so A becomes selected.
                    if (unitPreview == game.CurrentUnitListSelection && !game.isThisClientTeamSelectDone)
                    {
                        unitButton.SetUnitPreview(null);
                    }
                    else
                    {
                        game.SetUnitListSelection(unitPreview);
                    }
                    // The unit chooser gets the same selection on both branches, so the list and
                    // the chooser stay in step.
                    game.unitChooser.SetUnitListSelection(unitPreview);
                }
                else
                {
                    // Because of the disableTeamSelection flag that should be triggered from inside SelectTeamPanel.OnCloseButtonClick,
                    // onPointerUp should not be called with a PreviewUnit!=null and disableTeamSelection==true.
                    if (game.isThisClientTeamSelectDone)
                    {
                        // An empty slot must not be tapped after team selection is done; the throw
                        // reports that state rather than silently filling a slot.
                        throw new InvalidOperationException("OnPointerUp iTSD " + game.isThisClientTeamSelectDone + " with null button.UP");
                    }
                    IMkUnitStats unitToAdd = game.CurrentUnitListSelection;
                    // The Contains check stops one unit from filling two slots; a null selection
                    // or a duplicate falls through to the warning below.
                    if (unitToAdd != null && !game.CurrentSelectedTeamUnits.Contains(unitToAdd))
                    {
                        // A unit can be placed if it is owned, or if it is free at the game's
                        // start time; otherwise the locked hint opens and points to the unlock
                        // panel.
                        if (!MkUtil.IsOwned(unitToAdd) && !MkUtil.IsFree(unitToAdd, game.GameInfo.TGameStart))
                        {
                            log.Debug("OnPointerUp can't add locked unit");
                            game.dialogHint.TriggerHint(GveHint.UnitIsLocked, game.PanelUnlock, null);
                        }
                        else
                        {
                            GveGameController.SoundPlayGeneral("AssignCharacter");
                            unitButton.SetUnitPreview(unitToAdd);
                        }
                    }
                    else
                    {
                        log.Warn("OnPointerUp not added? unitToAdd " + unitToAdd);
                    }
                }
                // Runs after every click, whichever branch changed the slot or selection.
                game.RefreshTeamSelection();
            }
        }

        public void OnDrag(GveUI_ImageButton button, PointerEventData eventData)
        {
        }

        public void OnInteractionEnabled(GveUI_ImageButton button, bool isInteractionEnabled)
        {

        }

        public void OnCancel(GveUI_ImageButton button)
        {

        }

        public bool OnLongPress(GveUI_ImageButton button)
        {
            return false;
        }
    }
    #endregion

    #region private class UnitButtonCombatHandler : GveUI_ImageButton.ButtonHandler
    /// <summary>
    /// Handles unit portraits during combat. The first pointer starts a gesture, a second pointer
    /// switches it to multi-touch, and pointer up decides between targeting, adding to the
    /// selection, selecting one unit or drag-selecting a vertical band.
    /// </summary>
    private class UnitButtonCombatHandler : GveUI_ImageButton.ButtonHandler
    {
        private static readonly MkLog log = new MkLog(typeof(GveGame.UnitButtonCombatHandler));
        private readonly GveGame game;
        /// <summary>
        /// The constructor replaces this with its own copy of the given buttons, so later changes
        /// to the source collection are not seen.
        /// </summary>
        private readonly List<GveUI_UnitButton> allButtons = new List<GveUI_UnitButton>();
        private readonly List<GveUI_UnitButton> dragSelectButtons = new List<GveUI_UnitButton>();
        /// <summary>
        /// Reused for each SetSelectedUnits call. In multi-touch it grows across taps until
        /// ResetTouch clears it.
        /// </summary>
        private readonly List<GveCharacter> tmpSelectCharacters = new List<GveCharacter>();
        /// <summary>
        /// Scratch array handed to GetScreenRect so each button's corners can be read without
        /// allocating.
        /// </summary>
        private readonly Vector3[] tmpCorners = new Vector3[4];
        private GveUI_UnitButton pointerFirstDownButton;
        private Vector2 pointerFirstDownPosition;
        private bool isMultiTouch;

        public UnitButtonCombatHandler(GveGame game, IEnumerable<GveUI_UnitButton> allButtons)
        {
            this.game = game;
            this.allButtons = new List<GveUI_UnitButton>(allButtons);
        }

        /// <summary>
        /// Fills dragSelectButtons with enabled buttons whose screen rect overlaps the vertical
        /// band between the first press and the current pointer. The horizontal extent is taken
        /// over all buttons, disabled ones included, and a pointer outside it cancels the band.
        /// Example: press at y=100, pointer at y=300, so a button spanning y 250..350 is included;
        /// buttons spanning x 10..200 with the pointer at x=-5 clear the list.
        /// </summary>
        private void UpdateDragSelect(PointerEventData dragEvent)
        {
            dragSelectButtons.Clear();
            if (game.unitStatDialog.CurrentMode != GveUI_PanelCharacter.Mode.Hidden)
            {
                // UnitStats does not allow drag select anyway. Don't waste CPU to process.
                return;
            }
            
            float yMin = Math.Min(pointerFirstDownPosition.y, dragEvent.position.y);
            float yMax = Math.Max(pointerFirstDownPosition.y, dragEvent.position.y);

            // Find all buttons in the vertical (y) dragged range, also find left and right edges to see if we have left/right X drift
            float xMinButton = float.PositiveInfinity;
            float xMaxButton = float.NegativeInfinity;
            foreach (GveUI_UnitButton button in allButtons)
            {
                Rect r = button.GetScreenRect(tmpCorners);
                if (button.IsEnabled)
                {
                    bool isOverlapVertical = r.yMin <= yMax && r.yMax >= yMin;
                    if (isOverlapVertical)
                    {
                        dragSelectButtons.Add(button);
                    }
                }
                if (r.xMin < xMinButton)
                {
                    xMinButton = r.xMin;
                }
                if (r.xMax > xMaxButton)
                {
                    xMaxButton = r.xMax;
                }
            }

            // If touch moved horizontally out of buttons, clear the whole drag select
            if (dragEvent.position.x < xMinButton || dragEvent.position.x > xMaxButton)
            {
                dragSelectButtons.Clear();
            }
        }

        #region ButtonHandler
        public void OnPointerDown(GveUI_ImageButton button, PointerEventData eventData)
        {
            if (!(button is GveUI_UnitButton))
            {
                throw new ArgumentException("OnPointerDown wrong button type");
            }
            GveUI_UnitButton buttonTyped = (GveUI_UnitButton)button;

            // In Unity, pointerId -1 is the left mouse button and 0 is the first touch, so only
            // these start a gesture; any other id is an extra finger.
            if (eventData.pointerId == -1 || eventData.pointerId == 0)
            {
                pointerFirstDownButton = buttonTyped;
                pointerFirstDownPosition = eventData.position;
                tmpSelectCharacters.Clear();
            }
            else
            {
                // While the stats panel is open, extra fingers never enter multi-touch, so a tap
                // there falls to the single-unit path.
                if (game.unitStatDialog.CurrentMode != GveUI_PanelCharacter.Mode.Hidden)
                {
                    // We track multi-touch on UnitStats (enemy info) but we can't switch 
                    // Don't do the normal multi-touch
                    isMultiTouch = false;
                }
                else
                {
                    isMultiTouch = true;
                }
            }
        }
        
        public void OnPointerUp(GveUI_ImageButton button, PointerEventData eventData, bool isClick)
        {
            if (!(button is GveUI_UnitButton))
            {
                throw new ArgumentException("OnPointerUp wrong button type");
            }
            GveUI_UnitButton buttonTyped = (GveUI_UnitButton)button;

            // A targetable unit always consumes the release as a targeting click, ahead of any
            // selection logic and without resetting the touch state.
            if (buttonTyped.IsUnitTargetable)
            {
                game.UIDoTargetingUnitButtonClick(buttonTyped);
            }
            else if (isMultiTouch)
            {
                // Add any unit you touch to the existing selection. Don't reset to previous selection
                if (isClick && !game.IsTutorialDisableUnitSelect)
                {
                    // add i to existing selection (if not already selected)
                    tmpSelectCharacters.Add(buttonTyped.Character);
                    game.SetSelectedUnits(tmpSelectCharacters);
                }
                // Reset once the last finger is up
                if (Input.touchCount <= 1)
                {
                    ResetTouch();
                }
            }
            else
            {
                // A single-pointer release always starts from an empty list, so it replaces the
                // selection instead of adding to it.
                tmpSelectCharacters.Clear();
                if (!game.IsTutorialDisableUnitSelect)
                {
                    if (isClick)
                    {
                        // overwrite any existing selection with this unit (double clicks to enter the stats page)
                        tmpSelectCharacters.Add(buttonTyped.Character);
                        game.SetSelectedUnits(tmpSelectCharacters);
                    }
                    else
                    {
                        UpdateDragSelect(eventData);
                        // A drag covering only one button leaves the selection unchanged; at least
                        // two units must fall in the band.
                        if (dragSelectButtons.Count > 1)
                        {
                            tmpSelectCharacters.AddRange(dragSelectButtons.Select(x => x.Character));
                            game.SetSelectedUnits(tmpSelectCharacters);
                        }
                    }
                }
                
                // Reached even when tutorial flags block selection, so highlights and gesture
                // state never carry into the next press.
                ResetTouch();
            }
        }
        
        public void OnDrag(GveUI_ImageButton button, PointerEventData eventData)
        {
            // Multi-touch gestures get no drag highlighting.
            if (isMultiTouch)
            {
                return;
            }

            UpdateDragSelect(eventData);
            foreach (GveUI_UnitButton otherButton in allButtons)
            {
                if (otherButton != pointerFirstDownButton) // firstButton.IsSelected won't work when you re-select a unit to deselect, so we just track pointerDownObject
                {
                    otherButton.IsForceHighlight = dragSelectButtons.Contains(otherButton);
                }
            }
        }
        
        public void OnInteractionEnabled(GveUI_ImageButton button, bool isInteractionEnabled)
        {
            
        }
        
        /// <summary>
        /// A cancelled pointer drops the whole gesture, including highlights and any multi-touch
        /// selection.
        /// </summary>
        public void OnCancel(GveUI_ImageButton button)
        {
            ResetTouch();
        }
        
        public bool OnLongPress(GveUI_ImageButton button)
        {
            // Either tutorial flag blocks the stats panel; false is returned on every path that
            // does not open it.
            if (game.IsTutorialDisableLongPress || game.IsTutorialDisableUnitSelect)
            {
                log.Warn("OnLongPress ignored due to IsTutorialDisable...");
                return false;
            }
            if (isMultiTouch)
            {
                return false;
            }

            GveCharacter longPressCharacter = ((GveUI_UnitButton)button).Character;
            // Selects only the long-pressed unit before the panel shows its stats, replacing any
            // group selection.
            game.SetSelectedUnits(new List<GveCharacter>(1) {longPressCharacter});

            game.unitStatDialog.SetCharacterStats(longPressCharacter);
            game.ShowStatsPanel(GveUI_PanelCharacter.Mode.UnitStats);
            ResetTouch();
            // True is returned only when the stats panel was opened.
            return true;
        }
        #endregion
        
        private void ResetTouch()
        {
            foreach (GveUI_UnitButton b in allButtons)
            {
                b.IsForceHighlight = false;
            }

            pointerFirstDownButton = null;
            isMultiTouch = false;
            tmpSelectCharacters.Clear();
        }
    }
    #endregion

    #region private class ActivityButtonHandler : GveUI_ImageButton.ButtonHandler
    /// <summary>
    /// Handles ability buttons. A click either fires a stim at once or starts targeting and
    /// highlights the button, TrackingEnd stamps when targeting stopped, and a long press shows
    /// ability detail.
    /// </summary>
    private class ActivityButtonHandler : GveUI_ImageButton.ButtonHandler
    {
        private static readonly MkLog log = new MkLog(typeof(GveGame.ActivityButtonHandler));
        private const bool Verbose = false;
        /// <summary>
        /// Window after TrackingEnd during which a click on the same button does not restart
        /// targeting.
        /// </summary>
        private const long IgnoreTrackingReclickMs = 200;
        private readonly GveGame game;
        /// <summary>
        /// Null until Set assigns it; Set accepts it only once.
        /// </summary>
        private IEnumerable<GveUI_AttackButton> allButtons;
        private GveUI_AttackButton trackingButton;
        /// <summary>
        /// Time of the last TrackingEnd, in the game controller's UnityTimeMs; it starts at zero.
        /// </summary>
        private long tTrackingEnd;
    
        public ActivityButtonHandler(GveGame game)
        {
            this.game = game;
        }

        public void Set(IEnumerable<GveUI_AttackButton> allButtons)
        {
            if (this.allButtons != null)
            {
                throw new InvalidOperationException("Add all buttons already set");
            }
            this.allButtons = allButtons;
        }

        #region ButtonHandler

        public void OnPointerDown(GveUI_ImageButton button, PointerEventData eventData)
        {
            
        }

        public void OnPointerUp(GveUI_ImageButton button, PointerEventData eventData, bool isClick)
        {
            // The detail from a long press is hidden on every release, before any early return, so
            // it never stays open after the finger lifts.
            game.uiTargeting.HideAbilityDetail();

            // I don't think scroll should go off this button, but in case it does, ignore it
            if (button.IsLongPress) return;

            if (game.IsTutorialDisableAbilityTrigger)
            {
                log.Warn("AttackButton OnPointerUp ignored due to IsTutorialDisableAbilityTrigger");
                return;
            }

            GveUI_AttackButton attackButton = (GveUI_AttackButton) button;
            if (isClick)
            {
                GveCharacter selectedCharacter = attackButton.Character;

                // If the ability cannot be cast now, the character is sent to idle and no
                // targeting starts.
                if (selectedCharacter.IsAbilityLockedForCast(attackButton.Attack))
                {
                    // Just set it to null and idle.
                    game.game.SendIdle(selectedCharacter.Character);
                    return;
                }
                // Work around for multi-touch ... a weird state where when you touch buttons in rapid fire succession (quicker than the debounce) the 1st click (very very rarely) doesn't deiverget to this code, but the 2nd one does
                // and we targetStart a 2nd time immediately after the 1st
                long tSinceTrackingEnd = game.gameController.UnityTimeMs - tTrackingEnd;
                
                if (attackButton == trackingButton && tSinceTrackingEnd < IgnoreTrackingReclickMs)
                {
                    // Skip targeting start for reclick within 200ms
                }
                else
                {
                    if (attackButton.Attack.IsStim)
                    {
                        // Stims just trigger instantly on the character
                        game.TriggerAbility(attackButton, attackButton.Character.Character, MkVector2.zero); 
                    }
                    else
                    {
                        // The button is highlighted and remembered as the tracking button before
                        // targeting starts, so the reclick check can compare against it later.
                        TrackingStart(attackButton);
                        game.UITargetingStart(attackButton, attackButton.Attack.TargetType);    
                    }
                }
            }
        }

        public void OnDrag(GveUI_ImageButton button, PointerEventData eventData)
        {
            
        }


        public void OnInteractionEnabled(GveUI_ImageButton button, bool isInteractionEnabled)
        {
        
        }

        public void OnCancel(GveUI_ImageButton button)
        {
       
        }
        
        /// <summary>
        /// Shows the detail for this button's ability but returns false on every path, including a
        /// successful show.
        /// </summary>
        public bool OnLongPress(GveUI_ImageButton button)
        {
            if (game.IsTutorialDisableLongPress)
            {
                return false;
            }
            
            GveUI_AttackButton attackButton = (GveUI_AttackButton)button;

            GveCharacter character = attackButton.Character;
            // The ability is looked up by index in the character's current stat snapshot; -1 means
            // it is missing and only an error is logged.
            int iAttack = character.StatSnapshot.FindAbilityIndex(attackButton.Attack);
            if (iAttack == -1)
            {
                log.Error("OnLongPress " + attackButton.Attack + " not found in " + character);
            }
            else
            {
                MkAbilitySnapshot abilitySnapshot = character.StatSnapshot.Abilities[iAttack];
                game.uiTargeting.ShowAbilityDetail(character, abilitySnapshot);
            }
            return false;
        }

        #endregion // ButtonHandler

        /// <summary>
        /// Highlights only the active button and does not clear the others; TrackingEnd clears
        /// every highlight.
        /// </summary>
        private void TrackingStart(GveUI_AttackButton activeButton)
        {
            foreach (GveUI_AttackButton otherButton in allButtons)
            {
                if (otherButton == activeButton)
                {
                    otherButton.IsForceHighlight = true;
                }
            }
            this.trackingButton = activeButton;
        }

        /// <summary>
        /// Records the end time for the reclick window and removes the highlight from every ability
        /// button.
        /// </summary>
        public void TrackingEnd()
        {
            tTrackingEnd = game.gameController.UnityTimeMs;
            foreach (GveUI_AttackButton otherButton in allButtons)
            {
                otherButton.IsForceHighlight = false;
            }
        }
    }
    #endregion


    #region private enum UIMode
    /// <summary>
    /// Input modes for gestures on the screen. The comments on UI and the sweep entries describe
    /// their finger handling, the Targeting variants mirror the base modes while an ability is
    /// being aimed, and StatsPanelOpen covers the open stats panel.
    /// </summary>
    private enum UIMode
    {
        Idle,
        Fling,
        UI, // Fling on UI element, does not raycast/click on what is behind the element AND changes all inputs from FTouch1
        
        Touch1,
        Pan,
        Zoom,
        SelectRect,
        MultiTouch,
        SweepSelectTouch1,   // Touch 1 holding in place and either Select or UnSelect units in finger trail
        SweepSelectDrag,    // other fingers are down, just did a sweep selection

        TargetingIdle, 
        TargetingFling,
        TargetingTouch1,
        TargetingPan,
        TargetingZoom,

        StatsPanelOpen,
    }
    #endregion


    //
    // Tutorial
    //
    private int TutorialCountDeadEnemies()
    {
        // Dead enemies are counted by their active dead-enemy buttons, not from the enemy unit
        // list.
        return deadEnemyButtons.Count(x => x.gameObject.activeSelf);
    }

    private int TutorialCountDeadTeammates()
    {
        return thisTeamUnits.Count(x => x.IsDead);
    }

    private int TutorialCountVisibleLiveEnemies()
    {
        // Only enemies that are alive and visible to this side are counted.
        return enemyTeamUnits.Count(x => x.IsAlive && x.StatSnapshot.IsVisibleToEnemy);
    }

    private void TutorialNextStep()
    {
        this.tutorialCombatStep++;
        log.Debug("AdvanceCombatTutorial to " + this.tutorialCombatStep);
    }

    /// <summary>
    /// Places one tutorial marker at a grid cell and turns on the arrow that points at it when it
    /// is off screen. A NaN position is logged and rejected before anything is cleared. Any earlier
    /// marker is destroyed first, so only one exists. The spinner sits 0.1 above the grid's world
    /// position.
    /// </summary>
    private void TutorialSetMarker(MkVector2 gridPosition, bool showCircle = true)
    {
        if (gridPosition.isNaN())
        {
            log.Error("TutorialSetMarker gridPosition.isNaN");
            return;
        }
        TutorialClearMarker();
        Vector3 markerWorldPosition = AStar.GridToWorld(gridPosition) + new Vector3(0, 0.1f, 0);
        tutorialUITargetIndicator = GveUI_Indicator.CreateUnitTargetSpinner(IndicatorParent, "TutorialMarker", null, 4);
        tutorialUITargetIndicator.transform.position = markerWorldPosition;
        // With showCircle false the spinner is hidden, but the arrow below is still enabled and
        // tracks its transform.
        tutorialUITargetIndicator.gameObject.SetActive(showCircle);

        uiArrow.gameObject.SetActive(true);
        // The arrow offset is 15% of the screen height; on a 1080-pixel screen that is 162.
        float arrowOffsetElemOffScreen = UnityEngine.Screen.height * 0.15f;
        uiArrow.SetPointToIfOffScreen(tutorialUITargetIndicator.transform, arrowOffsetElemOffScreen);
    }

    private bool TutorialIsMarkerOnScreen()
    {
        // A hidden arrow counts as not on screen, so no marker reports false here.
        if (!uiArrow.isActiveAndEnabled) // gameObject.activeSelf is also valid
        {
            return false;
        }
        return !uiArrow.IsOffScreen;
    }

    /// <summary>
    /// Destroys the marker object, nulls the reference and hides the arrow, which is safe to call
    /// when no marker exists.
    /// </summary>
    private void TutorialClearMarker()
    {
        if (tutorialUITargetIndicator != null)
        {
            UnityEngine.Object.Destroy((tutorialUITargetIndicator).gameObject);
            tutorialUITargetIndicator = null;
        }
        uiArrow.gameObject.SetActive(false);
    }

}
