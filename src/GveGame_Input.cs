/*
 * Turns per-frame mouse and touch input into game actions through a mode-driven state machine in
 * UpdateHandleUserInput, which reads currentUIMode and dispatches to clicks, pans, flings, zooms,
 * sweep or rectangle selection, and ability targeting. A plain scene click is resolved by raycasts
 * in priority order: drops first, then units, then terrain. The result becomes a pickup, attack or
 * move request sent through game. Targeting clicks pick either a unit or a position or direction,
 * depending on the attack's target type, and pass it to TriggerAbility. The same partial class
 * also drives the team-selection status text and the stats and stash panels. ShowStatsPanel sets
 * currentUIMode to StatsPanelOpen, which suspends scene input until HideStatsPanel puts it back to
 * Idle.
 */
using Mk.Common;
using Mk.Common.Gamecore;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class GveGame
{
    /// <summary>
    /// Resolves a tap on the world for the current selection. A drop under the pointer wins over a
    /// unit, and a unit wins over terrain. Only living selected units receive commands, and each
    /// one gets its own server request.
    /// </summary>
    private void UIDoSceneClick()
    {
        // The error is only logged; the click is still processed normally below.
        if (isModeSweepSelectUnits)
        {
            log.Error("UIDoSceneClick with isModeSweepSelectUnits");
        }

        GveDrop drop = RayCastDrops();
        if (drop != null)
        {
            MkVector2 gridCoords = AStar.WorldToGrid(drop.transform.position);
            // The drop's world position is snapped to its grid cell with a zero offset, so every
            // selected unit is sent to the same cell together with the drop number.
            MkAStarUnitPosition position = new MkAStarUnitPosition(gridCoords, MkVector2.zero);

			bool dropConfirmShown = false;
            // Move is coordinated by the server.
            foreach (GveCharacter unit in selectedUnits)
            {
                if (unit.IsAlive)
 {
    				game.SendDropMoveUnit(unit.Character, position, drop.DropInfo.DropNumber);
					// Only one pickup effect is shown however many units are sent, and none if no
					// selected unit is alive.
					if (!dropConfirmShown)
					{
						GveEffect.ShowDropPickupConfirm(drop.transform.position);
						dropConfirmShown = true;
					}
	            }
            }
        }
        else
        {
            // The unit under the pointer may still be a teammate according to the IsEnemy check
            // below; in that case the selected units move to its cell instead of attacking.
            GveCharacter unit = RayCastUnits(GveGameController.LayerUnitsEnemyMask);
            bool unitIsEnemy = unit != null && unit.Team.IsEnemy(myTeam);
            // Unrendered enemies are ignored; the click falls through to the terrain.
            if (unit != null && !(unitIsEnemy && !unit.IsRendered))
            {
	                foreach (GveCharacter u in selectedUnits)
	                {
	                    if (u.IsAlive)
	                    {
	                        // A unit clicked while it is itself selected gets no command, but the
	                        // other selected units still do.
	                        if (unit == u)
	                        {
								// Do not target self.
	                            continue;
	                        }
	                        else if (unitIsEnemy)
	                        {
	                            // Attack is coordinated by the server.
	                            game.SendAttackUnit(u.Character, unit.Character);
								// Unlike the move effect, the attack effect is shown once for each
								// living selected unit that attacks.
								GveEffect.ShowAttackConfirm(unit.transform.position, unit);
	                        }
	                        else
	                        {
	                            // Moving onto a teammate targets the teammate's grid cell, not the
	                            // unit itself, so the move does not follow it afterwards.
	                            MkVector2 gridCoords = AStar.WorldToGrid(unit.transform.position);
	                            MkAStarUnitPosition position = new MkAStarUnitPosition(gridCoords, MkVector2.zero);
	                            game.SendMoveUnit(u.Character, position);
	                        }
	                    }
	                }
            }
            else
            {
                MkVector2 gridCoords = MkVector2.zero;
                Vector3 hitPoint = Vector3.zero;
                // RayCastTerrain returns false when nothing on the terrain layer is hit or the hit
                // lies outside the grid; then no command is sent.
                bool found = RayCastTerrain(ref hitPoint, ref gridCoords);
                if (found)
                {
                    MkAStarUnitPosition position = new MkAStarUnitPosition(gridCoords, MkVector2.zero);

					bool moveConfirmShown = false;
	                foreach (GveCharacter u in selectedUnits)
	                {
	                    if (u.IsAlive)
		            {
		                game.SendMoveUnit(u.Character, position);
						if (!moveConfirmShown)	// Show move FX on only one unit.
						{
							GveEffect.ShowMoveConfirm(hitPoint, null);
							moveConfirmShown = true;
						}
		            }
		        }
		    }
		}
	}
}

    /// <summary>
    /// Handles a unit-button tap while targeting. Only Self-type abilities can be aimed this way,
    /// and the tapped button's unit becomes the ability's target.
    /// </summary>
    private void UIDoTargetingUnitButtonClick(GveUI_UnitButton unitButton)
    {
        bool isTargeting = IsModeTargeting(currentUIMode);
        if (!isTargeting)
        {
            log.Error("UIDoTargetingUnitButtonClick not targeting ", currentUIMode);
            return;
        }
        // The ability can become unusable while targeting is open, so the targeting mode is closed
        // without firing.
        if (IsTargetingDisabled())
        {
            UITargetingEnd();
            return;
        }

        if (targetingAttackButton.Attack.TargetType != MkAttackTargetType.Self)
        {
            // The mismatch is logged and targeting stays open, because this path returns before
            // UITargetingEnd.
            log.Error("UIDoTargetingUnitButtonClick ", targetingAttackButton.Attack, " is not ", MkAttackTargetType.Self);
            return;
        }

        GveCharacter unit = unitButton.Character;
        TriggerAbility(targetingAttackButton, unit.Character, MkVector2.zero);
        GveEffect.ShowAttackConfirm(unit.transform.position, unit);
        UITargetingEnd();
    }

    /// <summary>
    /// Fires the targeted ability on touch release. The switch first decides whether the attack
    /// picks a unit; unit types raycast a layer with an optional filter, and all others fall
    /// through to drag-based targeting.
    /// </summary>
    private void UIDoTargetingClick()
    {
        bool FindUnits = false;
        LayerMask layers = new LayerMask();
        Func<GveCharacter, bool> unitFilter = null;

        switch (targetingAttackButton.Attack.TargetType)
        {
            // Single-Unit Targeting
            case MkAttackTargetType.SingleEnemy:
            case MkAttackTargetType.SingleEnemyNonFlying:
                FindUnits = true;
                layers = GveGameController.LayerUnitsEnemyMask;
                if (targetingAttackButton.Attack.IsTargeted)
                {
                    // For targeted single-enemy attacks, units with the Invisible condition are
                    // skipped, so a ray through one can reach a visible enemy behind it.
                    unitFilter = (x) => !x.StatSnapshot.IsConditionSet(MkSpecialConditionFlags.Invisible);
                }
                break;

            case MkAttackTargetType.Self:
                FindUnits = true;
                // Self-type attacks search the teammate layer and exclude the caster, so the
                // ability lands on another teammate.
                layers = GveGameController.LayerUnitsTeammateMask;
                GveCharacter unitToExclude = targetingAttackButton.Character;   // ATTN copy must be in scope for lambda below, do not use outer variable.
                unitFilter = (x) => x != unitToExclude;
                break;
        }

        if (FindUnits)
        {
            GveCharacter unit = RayCastUnits(layers, unitFilter);

            if (unit != null)
            {
                bool unitIsEnemy = unit.Team.IsEnemy(myTeam);
                // An enemy that is not rendered is ignored silently; the caller still ends
                // targeting afterwards.
                if (unitIsEnemy && !unit.IsRendered)
                {
                    // Do nothing.
                }
                else
                {
                    TriggerAbility(targetingAttackButton, unit.Character, MkVector2.zero);
                    GveEffect.ShowAttackConfirm(unit.transform.position, unit);
                }
            }
            else
            {
                // Invalid target unit, cancel.
            }
        }
        else
        {
            // Complex Targeting; uses touch up position and drag
            bool hasDragTarget = UIDoTargetingDrag();

            bool showAttackConfirm = false;
            // NaN marks the confirm position as unset; it is only used when showAttackConfirm is
            // set.
            Vector3 confirmPosition = Mk.Common.Gve.GveUtil.Vector3NaN;

            switch (targetingAttackButton.Attack.TargetType)
            {
                // Tap-Anywhere with drag (if any)
                case MkAttackTargetType.Area:
                case MkAttackTargetType.Flock:
                case MkAttackTargetType.DirectionCone:
                case MkAttackTargetType.DirectionLine:
                case MkAttackTargetType.AreaInitialize:
                    log.Debug("UIDoTargetingClick tap anywhere targetingAttackButton.Attack ", targetingAttackButton.Attack);
                    // These types need no aim point at release. The caster's own character is
                    // passed with a zero vector, so the area or direction comes from state set
                    // during the drag.
                    TriggerAbility(targetingAttackButton, targetingAttackButton.Character.Character, MkVector2.zero);
                    break;

                // Place with drag (if any)
                case MkAttackTargetType.Position:
                    log.Debug("UIDoTargetingClick Position targetingAttackButton.Attack ", targetingAttackButton.Attack);
                    // Without a drag target nothing fires, and the caller still ends targeting.
                    if (hasDragTarget)
                    {
                        confirmPosition = uiTargeting.GetTargetingUITouchPosition();
                        showAttackConfirm = true;

                        // The touch's world position is converted to grid coordinates and passed
                        // as the ability's vector, with no target character.
                        MkVector2 gridPosition = AStar.WorldToGrid(confirmPosition, false);
                        TriggerAbility(targetingAttackButton, null, gridPosition);
                    }
                    break;

                case MkAttackTargetType.Direction:
                case MkAttackTargetType.Beam:
                    log.Debug("UIDoTargetingClick Direction/Beam targetingAttackButton.Attack ", targetingAttackButton.Attack);
                    if (hasDragTarget)
                    {
                        confirmPosition = uiTargeting.GetTargetingUITouchPosition();
                        Vector3 dragDirection = uiTargeting.GetTargetingUIDirection();
                        showAttackConfirm = true;

                        // The world-space drag direction is flattened to the ground plane: x and z
                        // become the grid vector and the height is dropped. For example, a
                        // direction of (0.6, 0.2, 0.8) becomes (0.6, 0.8).
                        MkVector2 gridDirection = new MkVector2(dragDirection.x, dragDirection.z);
                        TriggerAbility(targetingAttackButton, null, gridDirection);
                    }

                    break;

                default:
                    log.Error("UIDoTargetingClick no targetableUnits TODO TargetType ", targetingAttackButton.Attack.TargetType);
                    break;
            }

            if (showAttackConfirm)
            {
                GveEffect.ShowAttackConfirm(confirmPosition, null);
            }
        }
    }

    /// <summary>
    /// Reports whether the ability now being aimed can no longer be used; a null
    /// targetingAttackButton fails the assertion first.
    /// </summary>
    private bool IsTargetingDisabled()
    {
        log.AssertNotNull(targetingAttackButton, "IsTargetingDisabled with null attack button");
        return !targetingAttackButton.IsEnabled;
    }

    /// <summary>
    /// Throws on every call, so any path that reaches sweep-select clicking stops with an
    /// InvalidOperationException.
    /// </summary>
    private void OnClickSweepSelect()
    {
        throw new InvalidOperationException("OnClickSweepSelect with MultiTouchUnitSweepSelect true");
    }
    /// <summary>
    /// Also throws on every call, with the same message as OnClickSweepSelect.
    /// </summary>
    private void ClearModeSweepSelectUnits()
    {
        throw new InvalidOperationException("OnClickSweepSelect with MultiTouchUnitSweepSelect true");
    }

    /// <summary>
    /// Chooses among three states of the match status text: this client has finished choosing; it
    /// is a human game and every other player has finished; or neither, which hides the text.
    /// </summary>
    private void UpdateTeamSelectStatus()
    {
        if (isThisClientTeamSelectDone)
        {
            TextMatchStatus.gameObject.SetActive(true);
            TextMatchStatus.text = Mks.WaitingForOthers.V;
        }
        else if (!game.GameInfo.IsAI && game.ClientGameStates.Count(x => x == MkGame.MkGameState.TeamAssignmentDone) == game.NPlayers - 1)
        {
            // If we're the only one who isn't done and it's a Human game, display waiting message
            TextMatchStatus.gameObject.SetActive(true);
            TextMatchStatus.text = Mks.OthersAreReady.V;
        }
        else
        {
            // Hidden until we move to the next status indicator
            TextMatchStatus.gameObject.SetActive(false);
        }
    }

    // Somewhat paranoid; this will be re-checked periodically until complete.
    private void CheckAllClientsTeamSelectDone()
    {
        // After this client's placement is done, neither the status text nor the start check runs
        // again.
        if (IsThisClientTeamPlacementDone)
        {
            return;
        }
        UpdateTeamSelectStatus();
        // No incomplete clients; start game
        if (game.ClientGameStates.Count(x => x == MkGame.MkGameState.TeamAssignmentDone) == game.NPlayers)
        {
            OnAllClientTeamSelectionDone();
        }
    }

    /// <summary>
    /// The per-frame input step. It first checks the team-selection status, then waits for
    /// characters to be ready, then runs the switch on currentUIMode, and finally refreshes the
    /// zoom indicators and combat buttons. The final refresh is skipped on frames that return
    /// early.
    /// </summary>
    private void UpdateHandleUserInput(int executeGameCommandsMaxMs)
    {
        if (EventSystem.current == null)
        {
            // This would mean an EventSystem instance was left in a Scene in the Unity Editor, probably accidentally.
            log.Error("UpdateHandleUserInput EventSystem.current is null; perhaps an EventSystem instance was left in a Scene?");
            return;
        }

        // This runs before the CharactersAreReady gate, so the team-selection status keeps
        // updating while characters are still loading.
        CheckAllClientsTeamSelectDone();
        if (!CharactersAreReady)
        {
            return;
        }

        bool isTargeting = IsModeTargeting(currentUIMode);

        // May become disabled in various ways depending on game state as we are targeting: die, lose budget, become silenced, etc
        if (isTargeting && IsTargetingDisabled())
        {
            UITargetingEnd();
        }

        bool scrollEnabled = true;
		bool flingEnabled = true;

        switch (this.currentUIMode)
        {
            case UIMode.StatsPanelOpen:
                // No input handled here, just panel controls
                break;

            case UIMode.Idle:
            case UIMode.TargetingIdle:

				// TargetingHideUI is cleared in the resting, fling and single-touch modes and set
				// during pans and zooms, so the targeting display is hidden only while the camera
				// is being dragged.
				TargetingHideUI = false;

                if (Input.GetMouseButtonDown(0))
                {
                    UIStartMouseDown();
                }

                float scrollWheel = Input.GetAxis("Mouse ScrollWheel");
                if (scrollWheel != 0)
                {
                    UIDoScrollWheelZoom(scrollWheel);
                }
                break;

            case UIMode.Fling:
            case UIMode.TargetingFling:

                TargetingHideUI = false;

                if (Input.GetMouseButtonDown(0))
                {
                    UIStartMouseDown();
                }
                else
                {
                    // Without a new press, the fling keeps moving the camera until UIDoPanFling
                    // reports that it should stop, which returns the mode to idle.
                    bool shouldStop = UIDoPanFling();
                    if (shouldStop)
                    {
                        UIGoToIdle();
                    }
                }

                float scrollWheel2 = Input.GetAxis("Mouse ScrollWheel");
                if (scrollWheel2 != 0)
                {
                    UIDoScrollWheelZoom(scrollWheel2);
                    // Zooming with the wheel during a fling also cancels the fling.
                    UIGoToIdle();
                }

                break;

            case UIMode.UI:
                // Wait for mouse up, UI is handling it.
                if (Input.GetMouseButtonUp(0))
                {
                    UIGoToIdle();
                }
                break;

            // A single press that has not yet become a pan, fling or multi-touch gesture;
            // releasing it here counts as a tap.
            case UIMode.Touch1:
            case UIMode.TargetingTouch1:

                TargetingHideUI = false;

                // Targeting measures drag distance as a fraction of screen height; otherwise it
                // uses physical inches converted by screen DPI. For example, 0.1 inch at 320 DPI
                // gives a 32-pixel threshold, compared below as its square, 1024.
                float dragThreshold = isTargeting ? MinDragThresholdTargetingScreenFraction * Screen.height : MinDragThresholdInches * GetScreenDPI();
                Vector2 dragDelta = new Vector2(Input.mousePosition.x, Input.mousePosition.y) - startMouseDownPosition;
                if (Input.GetMouseButtonUp(0))
                {
                    // A fast release becomes a fling even while targeting, in which case no
                    // targeting click is made.
                    if (flingEnabled && UIEndTouchIsFling())
                    {
                        UIGoToFling();
                    }
                    else if (isTargeting)
                    {
                        // A release over a UI element still ends targeting but does not fire the
                        // ability.
                        if (!IsPointerOverUIObject())
                        {
                            UIDoTargetingClick();
                        }
                        UITargetingEnd();
                    }
                    else
                    {
                        // The mode returns to idle before the scene click, so anything the click
                        // does to the mode is not overwritten.
                        UIGoToIdle();
                        if (!IsPointerOverUIObject())
                        {
                            UIDoSceneClick();
                        }
                    }
                }
                else if (Input.touchCount == 2)
                {
                    // A second finger turns the gesture into rectangle selection; three or more
                    // switch to multi-touch.
                    UIStartTouchSelectRect();
                }
                else if (Input.touchCount > 2)
                {
                    UIGoToMultiTouch();
                }
                else
                {
                    // Velocity samples are collected on every held frame, so UIEndTouchIsFling can
                    // judge the release speed.
                    UIAddMouseVelocitySample();
                    if (scrollEnabled && dragDelta.sqrMagnitude > dragThreshold * dragThreshold)
                    {
                        UIStartPan();
                    }
                    else if (isTargeting)
                    {
                        // While the drag is under the threshold during targeting, the targeting
                        // preview follows the finger.
                        UIDoTargetingDrag();
                    }
                }
                break;

            case UIMode.SweepSelectTouch1:
                if (Input.GetMouseButtonUp(0))
                {
                    // On release the selection is committed before the sweep visuals are ended and
                    // the mode returns to idle.
                    UISweepSelectUpdateSelectedUnits();
                    UIEndSweepSelect();
                    UIGoToIdle();
                }
                else if (Input.touchCount <= 1)
                {
                    Vector2 sweepDelta = new Vector2(Input.mousePosition.x, Input.mousePosition.y) - startMouseDownPosition;
                    // Unlike the Touch1 check, this compares plain magnitude rather than its
                    // square, and always uses the inch-based threshold.
                    if (sweepDelta.magnitude > MinDragThresholdInches * GetScreenDPI())
                    {
                        UIStartSweepDrag();
                    }
                }
                break;

            case UIMode.SweepSelectDrag:
                if (Input.GetMouseButtonUp(0))
                {
                    UISweepSelectUpdateSelectedUnits();
                    UIEndSweepSelect();
                    UIGoToIdle();
                }
                else if (Input.touchCount <= 1)
                {
                    // The sweep keeps updating only while at most one finger is down; extra
                    // fingers pause it without changing the mode.
                    UIDoSweepDrag();
                }
                break;

            case UIMode.Pan:
            case UIMode.TargetingPan:

                TargetingHideUI = true;

                if (Input.GetMouseButtonUp(0))
                {
                    if (flingEnabled && UIEndTouchIsFling())
                    {
                        UIGoToFling();
                    }
                    else
                    {
                        UIGoToIdle();
                    }
                }
                else if (Input.touchCount == 2)
                {
                    UIStartTouchSelectRect();
                }
                else if (Input.touchCount > 2)
                {
                    UIGoToMultiTouch();
                }
                else
                {
                    UIDoPan();
                }
                break;

            case UIMode.Zoom:
                // The error is logged on every frame spent in this mode, but input is still
                // handled below.
                log.Error("UpdateHandleUserInput currentUIMode ", currentUIMode, " with MultiTouchUnitSweepSelect true?");

                TargetingHideUI = true;

                if (Input.GetMouseButtonUp(0))
                {
                    UIGoToIdle();
                }
                else if (Input.touchCount == 1)
                {
                    // Lifting back to one finger returns to panning, and two fingers keep
                    // pinch-zooming.
                    UIResumePan();
                }
                else if (Input.touchCount == 2)
                {
                    UIDoPinchZoom();
                }
                else if (Input.touchCount > 2)
                {
                    UIGoToMultiTouch();
                }
                break;

            case UIMode.SelectRect:
                if (Input.GetMouseButtonUp(0))
                {
                    UISweepSelectUpdateSelectedUnits();
                    UIEndSweepSelect();
                    UIGoToIdle();
                }
                else if (Input.touchCount == 1)
                {
                    // Dropping to one finger commits the rectangle selection and then continues as
                    // a pan instead of going idle.
                    UISweepSelectUpdateSelectedUnits();
                    UIEndSweepSelect();
                    UIResumePan();
                }
                else if (Input.touchCount == 2)
                {
                    UIDoSelectRect();
                }
                else if (Input.touchCount > 2)
                {
                    UIGoToMultiTouch();
                }
                break;

            case UIMode.MultiTouch:
                if (Input.GetMouseButtonUp(0))
                {
                    UIGoToIdle();
                }
                else if (Input.touchCount == 1)
                {
                    UIResumePan();
                }
                else if (Input.touchCount == 2)
                {
                    UIStartTouchSelectRect();
                }
                else if (Input.touchCount > 2)
                {
                    UIGoToMultiTouch();
                }
                break;

            default:
                log.Error("UpdateGameUI TODO mode ", currentUIMode);
                // An unhandled mode is reset to Idle, so the next frame starts from the resting
                // state.
                currentUIMode = UIMode.Idle;
                break;
        }

        UIUpdateIndicatorGlobalZoom();
        UIUpdateHitTestGlobalZoom();
        UpdateCombatButtons();
    }
    

    /// <summary>
    /// Returns the nearest living, rendered unit whose collider is hit by a ray through the pointer
    /// and that passes the optional filter, or null when none qualifies. Hits without a
    /// GveCharacter are logged and skipped.
    /// </summary>
    private GveCharacter RayCastUnits(LayerMask layerMask, Func<GveCharacter, bool> unitFilter = null)
    {
        Camera camera = Camera.main;
        Ray ray = camera.ScreenPointToRay(Input.mousePosition);
        RaycastHit[] hitInfos = Physics.RaycastAll(ray, Mathf.Infinity, layerMask);

        // Raycast return is unsorted.
        Array.Sort(hitInfos, delegate (RaycastHit x, RaycastHit y) {
            return x.distance.CompareTo(y.distance);
        });

        foreach (RaycastHit hitInfo in hitInfos)
        {
            GveCharacter unit = hitInfo.collider.gameObject.GetComponent<GveCharacter>();
            if (unit != null)
            {
                if (unit.IsAlive && unit.IsRendered)
                {
                    // Targets are filtered by a given unit filter function, if any.
                    // This is for targets such as conjure/heal/etc which exclude certain invalid targets.
                    // (Note: This is distinct from the fact that enemy invisible units are never targetable.)
                    if (unitFilter == null || unitFilter(unit))
                    {
                        return unit;
                    }
                }
            }
            else
            {
                log.Error("RayCastCharacters no GveCharacter on ", hitInfo.collider.gameObject, "; script missing or bad layerMask ", layerMask);
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the living units whose projected on-screen bounds overlap the screen rectangle
    /// between the two given corners, which may be given in any order.
    /// </summary>
    private List<GveCharacter> FindUnitsInRect(List<GveCharacter> unitsToTest, Vector2 screen0, Vector2 screen1)
    {
        // Normalizes the corners so dragging in any direction works. For example, (300,100) and
        // (100,250) give min (100,100) and max (300,250).
        Vector2 min = Vector2.Min(screen0, screen1);
        Vector2 max = Vector2.Max(screen0, screen1);
        Vector3[] boundPoints = new Vector3[8];
        List<GveCharacter> hitUnits = new List<GveCharacter>();

        foreach (GveCharacter unit in unitsToTest)
        {
            if (unit.IsDead)
            {
                continue;
            }

            Collider collider = unit.UnityCollider;

            // Project screen bounds of rect onto a bounding unit.
            // Collider is sometimes a zero-size box if not set up correctly in Unity.
            Vector3 center = collider.bounds.center;
            Vector3 extents = collider.bounds.extents;
            if (Camera.main.WorldToScreenPoint(center).z > Camera.main.nearClipPlane)   // Probably irrelevant, with ortho camera.
            {
                // The eight corners of the collider's world bounding box are projected one by one,
                // because the screen rectangle around a projected box needs every corner.
                boundPoints[0] = new Vector3(center.x - extents.x, center.y + extents.y, center.z - extents.z);
                boundPoints[1] = new Vector3(center.x - extents.x, center.y + extents.y, center.z + extents.z);
                boundPoints[2] = new Vector3(center.x + extents.x, center.y + extents.y, center.z - extents.z);
                boundPoints[3] = new Vector3(center.x + extents.x, center.y + extents.y, center.z + extents.z);
                boundPoints[4] = new Vector3(center.x - extents.x, center.y - extents.y, center.z - extents.z);
                boundPoints[5] = new Vector3(center.x - extents.x, center.y - extents.y, center.z + extents.z);
                boundPoints[6] = new Vector3(center.x + extents.x, center.y - extents.y, center.z - extents.z);
                boundPoints[7] = new Vector3(center.x + extents.x, center.y - extents.y, center.z + extents.z);

                float minX = Single.PositiveInfinity;
                float maxX = Single.NegativeInfinity;
                float minY = Single.PositiveInfinity;
                float maxY = Single.NegativeInfinity;
                foreach (Vector3 point in boundPoints)
                {
                    Vector3 pointScreen = Camera.main.WorldToScreenPoint(point);
                    // Corners not in front of the near clip plane are left out of the screen
                    // bounds.
                    if (pointScreen.z > Camera.main.nearClipPlane)
                    {
                        if (pointScreen.x < minX) { minX = pointScreen.x; }
                        if (pointScreen.x > maxX) { maxX = pointScreen.x; }
                        if (pointScreen.y < minY) { minY = pointScreen.y; }
                        if (pointScreen.y > maxY) { maxY = pointScreen.y; }
                    }
                }
                // The unit's screen rectangle is built from the smallest and largest projected x
                // and y values.
                Vector2 unitScreen0 = new Vector2(minX, minY);
                Vector2 unitScreen1 = new Vector2(maxX, maxY);

                // Regular AABB collision test
                if (MkUtil.IsOverlappingRectangle(min, max, unitScreen0, unitScreen1))
                {
                    hitUnits.Add(unit);
                }
            }
        }

        return hitUnits;
    }

    // Project positions of units onto screen space, return all within specified screen distance of the supplied location.
    private GveCharacter RayCastCharactersOLD(List<GveCharacter> charactersToTest)
    {
        long start = MkUtil.TimeElapsedMs;
        Vector3 mousePosition = Input.mousePosition;
        Vector2 mouseHitTestPoint = new Vector2(mousePosition.x, mousePosition.y);
        Ray ray = Camera.main.ScreenPointToRay(mousePosition);
        // The allowed distance scales with screen width. For example, a fraction of 0.05 on a
        // 1000-pixel-wide screen allows 50 pixels.
        float maxScreenHitTestDistance = Screen.width * HitTestScreenMaxFraction;
        GveCharacter found = null;
        float foundScreenDistance = float.PositiveInfinity;
        float foundWorldDistance = float.PositiveInfinity;
        Vector3[] boundPoints = new Vector3[8];
        foreach (GveCharacter unit in charactersToTest)
        {
            if (unit.IsDead)
            {
                continue;
            }

            Collider collider = unit.UnityCollider;

            // Physics raycast, hit the actual unit bounds in 3d space. Closest is best.
            RaycastHit hitInfo;
            if (collider.Raycast(ray, out hitInfo, Mathf.Infinity))
            {
                // A direct hit replaces any earlier screen-proximity match, which has a screen
                // distance above zero. Against an earlier direct hit, which has screen distance 0,
                // it must be nearer in the world.
                if (hitInfo.distance < foundWorldDistance || (foundScreenDistance > 0))
                {
                    found = unit;
                    foundWorldDistance = hitInfo.distance;
                    // A screen distance of 0 marks the match as a direct hit; the proximity path
                    // below can never beat it, because its distances are clamped to at least 1.
                    foundScreenDistance = 0;
                }
                 continue;
            }

            // Project bounds onto screen, check if unit is within hit test distance of mouse. Closest is best.
            // Collider is sometimes a zero-size box if not set up correctly in Unity.
            Vector3 center = collider.bounds.center;
            Vector3 extents = collider.bounds.extents;
            if (Camera.main.WorldToScreenPoint(center).z > Camera.main.nearClipPlane)   // Probably irrelevant, with ortho camera.
            {
                boundPoints[0] = new Vector3(center.x - extents.x, center.y + extents.y, center.z - extents.z);
                boundPoints[1] = new Vector3(center.x - extents.x, center.y + extents.y, center.z + extents.z);
                boundPoints[2] = new Vector3(center.x + extents.x, center.y + extents.y, center.z - extents.z);
                boundPoints[3] = new Vector3(center.x + extents.x, center.y + extents.y, center.z + extents.z);
                boundPoints[4] = new Vector3(center.x - extents.x, center.y - extents.y, center.z - extents.z);
                boundPoints[5] = new Vector3(center.x - extents.x, center.y - extents.y, center.z + extents.z);
                boundPoints[6] = new Vector3(center.x + extents.x, center.y - extents.y, center.z - extents.z);
                boundPoints[7] = new Vector3(center.x + extents.x, center.y - extents.y, center.z + extents.z);

                float minX = Single.PositiveInfinity;
                float maxX = Single.NegativeInfinity;
                float minY = Single.PositiveInfinity;
                float maxY = Single.NegativeInfinity;
                foreach (Vector3 point in boundPoints)
                {
                    Vector3 pointScreen = Camera.main.WorldToScreenPoint(point);
                    if (pointScreen.z > Camera.main.nearClipPlane)
                    {
                        if (pointScreen.x < minX) { minX = pointScreen.x; }
                        if (pointScreen.x > maxX) { maxX = pointScreen.x; }
                        if (pointScreen.y < minY) { minY = pointScreen.y; }
                        if (pointScreen.y > maxY) { maxY = pointScreen.y; }
                    }
                }
                // Corners of the projected rectangle: 0 is top-left, 1 is top-right, 2 is
                // bottom-left and 3 is bottom-right.
                Vector2 unitScreen0 = new Vector2(minX, maxY);
                Vector2 unitScreen1 = new Vector2(maxX, maxY);
                Vector2 unitScreen2 = new Vector2(minX, minY);
                Vector2 unitScreen3 = new Vector2(maxX, minY);

                Vector2 o = Vector2.zero;   // Temp, used only as output variable
                // Squared distances from the pointer to the left, right, top and bottom edges are
                // measured in that order.
                float distance0 = MkUtil.MinSqrDistanceToLineSegment(unitScreen0, unitScreen2, mouseHitTestPoint, ref o);
                float distance1 = MkUtil.MinSqrDistanceToLineSegment(unitScreen1, unitScreen3, mouseHitTestPoint, ref o);
                float distance2 = MkUtil.MinSqrDistanceToLineSegment(unitScreen0, unitScreen1, mouseHitTestPoint, ref o);
                float distance3 = MkUtil.MinSqrDistanceToLineSegment(unitScreen2, unitScreen3, mouseHitTestPoint, ref o);
                // The smallest squared edge distance is square-rooted. For example, squared
                // distances of 9, 25, 16 and 100 give a distance of 3 pixels.
                float screenDistance = (float) System.Math.Sqrt(System.Math.Min(System.Math.Min(distance0, distance1), System.Math.Min(distance2, distance3)));
                if (screenDistance < 1f)
                {
                    // The floor of 1 keeps proximity matches strictly above the 0 used for direct
                    // hits.
                    screenDistance = 1f;
                }
                if (screenDistance <= maxScreenHitTestDistance)
                {
                    if (screenDistance < foundScreenDistance)
                    {
                        found = unit;
                        foundScreenDistance = screenDistance;
                        // The world distance is recorded from the camera to the box center, so a
                        // later direct hit can be compared against this match.
                        foundWorldDistance = (Camera.main.transform.position - center).magnitude;
                    }
                }
            }
        }
        long elapsed = MkUtil.TimeElapsedMs;
        return found;
    }

    // Returns 3d world coords hit position on terrain, and a grid pos that does not point out of the grid
    private bool RayCastTerrain(ref Vector3 hitPositionOut, ref MkVector2 gridCoordsOut)
    {
        Camera camera = Camera.main;
        Ray ray = camera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hitInfo;
        if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, GveGameController.LayerTerrainMask))
        {
            try
            {
                hitPositionOut = hitInfo.point;
                // WorldToGrid throws ArgumentException for points outside the grid, which the
                // catch below turns into a false result.
                gridCoordsOut = AStar.WorldToGrid(hitInfo.point);
                return true;
            }
            catch (ArgumentException)
            {
                // Point beyond grid
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the drop hit first by a ray on the drops layer, or null. A hit object without a
    /// GveDrop is logged and gives null; objects behind it are not examined.
    /// </summary>
    private GveDrop RayCastDrops()
    {
        Vector3 mousePosition = Input.mousePosition;
        Vector2 mouseScreenPos = new Vector2(mousePosition.x, mousePosition.y);

        Camera camera = Camera.main;
        Ray ray = camera.ScreenPointToRay(mousePosition);
        RaycastHit hitInfo;
        int layerMask = GveGameController.LayerDropsMask;
        if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, layerMask))
        {
            GveDrop found = hitInfo.transform.GetComponent<GveDrop>();
            if (found != null)
            {
                return found;
            }
            log.Error("RayCastDrops did not find GveDrop on ", hitInfo.transform);
        }
        return null;
    }

	/// <summary>
	/// Makes a unit the current choice in the team-selection list and shows its stats in UnitSelect
	/// mode. The selection is stored before the highlight refresh, which reads it; a null unit
	/// passes a null product to PanelUnlock.
	/// </summary>
	public void SetUnitListSelection(IMkUnitStats unit)
	{
        if (IsThisClientTeamPlacementDone)
        {
            log.Error("SetUnitListSelection after isThisClientTeamPlacementDone; ignored, would fail as PanelUnlock etc are destroyed");
            return;
        }
			CurrentUnitListSelection = unit;
			unitStatDialog.SetCharacterStats(unit);
			ShowStatsPanel(GveUI_PanelCharacter.Mode.UnitSelect);
			RefreshTeamSelectButtonHighlight();
			PanelUnlock.SetProduct(unit?.Product);
}

	/// <summary>
	/// Opening the panel switches currentUIMode to StatsPanelOpen, which makes
	/// UpdateHandleUserInput ignore scene input until HideStatsPanel. After the game is won, this
	/// call does nothing.
	/// </summary>
	private void ShowStatsPanel(GveUI_PanelCharacter.Mode mode)
	{
		if (IsGameWon)
		{
			return;
		}

		unitStatDialog.Show(mode);
		currentUIMode = UIMode.StatsPanelOpen;
		// The close button is hidden in UnitSelect mode and shown in every other mode.
		buttonCloseStatDialog.gameObject.SetActive(mode != GveUI_PanelCharacter.Mode.UnitSelect);
		ShowStashInventory(mode == GveUI_PanelCharacter.Mode.ItemAssign);
	}

	/// <summary>
	/// Shows or hides the stash inventory together with its top and bottom open images.
	/// </summary>
	private void ShowStashInventory(bool open)
	{
	    stashInventory.IsVisible = open;
	    StashImageTopOpen.SetActive(open);
	    StashImageBottomOpen.SetActive(open);
	}

	/// <summary>
	/// Shows the stats of the item's game object in the stats dialog.
	/// </summary>
	public void SetItemListSelection(MkGameObjectCount item)
	{
        unitStatDialog.SetItemStats(item.GameObject);
	}

	public MkCharacter GetCharacterStatsSelectedUnit()
	{
		return unitStatDialog.SelectedCharacter;
	}

	/// <summary>
	/// Sends the transfer request with this client's number as the sender.
	/// </summary>
	public void SendInventoryToSelectedUnit(int count, MkGameObject item, MkCharacter toCharacter)
	{
		game.SendInventory(this.MyClientNumber, count, item, toCharacter);
	}

	/// <summary>
	/// Closes the stats panel and always resets the mode to Idle. Being in a different mode first
	/// only produces a warning.
	/// </summary>
	private void HideStatsPanel()
	{
        if (currentUIMode != UIMode.StatsPanelOpen) {
            log.Warn("HideStatsPanel in mode ", currentUIMode);
        }

        unitStatDialog.Hide();

        currentUIMode = UIMode.Idle;

        buttonCloseStatDialog.gameObject.SetActive(false);
        ShowStashInventory(false);
        // Empty stash entries are removed after the stash is hidden.
        stashInventory.RemoveEmptyItems();
    }

    /// <summary>
    /// Rebuilds the team-selection state from the unit buttons that hold a preview. Once this
    /// client is done, every unit in the chooser is disabled; before that, only units already
    /// chosen are disabled.
    /// </summary>
    private void RefreshTeamSelection()
    {
        // Find all currently selected characters
        List<IMkUnitStats> teamSelectedUnits = new List<IMkUnitStats>();
        foreach (GveUI_UnitButton button in unitButtons)
        {
            if (button.UnitPreview != null)
            {
                teamSelectedUnits.Add(button.UnitPreview);
            }
        }
        unitChooser.SetDisabledUnits(unitChooser.Units.Where(x => isThisClientTeamSelectDone || teamSelectedUnits.Contains(x)));
        // Lock-in is enabled only when exactly NUnitsPerTeam units are chosen and this client is
        // not done. For example, with NUnitsPerTeam of 4 and three chosen, it stays disabled.
        selectButtonLockIn.IsEnabled = teamSelectedUnits.Count == NUnitsPerTeam && !isThisClientTeamSelectDone;
        CurrentSelectedTeamUnits = teamSelectedUnits;

        RefreshTeamSelectButtonHighlight();
    }

    public void RefreshTeamSelectButtonHighlight()
    {
        foreach (GveUI_UnitButton unitButton in unitButtons)
        {
            // At most the buttons whose preview equals the current list selection are highlighted;
            // when the selection is null, no button is.
            unitButton.IsForceHighlight = CurrentUnitListSelection != null && unitButton.UnitPreview == CurrentUnitListSelection;
        }
    }

	/// <summary>
	/// Finds the unit button whose unit wraps the given character, or returns null when none does.
	/// </summary>
	public GveUI_UnitButton FindUnitButton(MkCharacter character)
	{
	    foreach (GveUI_UnitButton button in unitButtons) {
	        // The object casts force a reference comparison, so any overloaded equality on the
	        // character type is bypassed.
	        if ((object)button.Character.Character == (object)character) {
	           return button;
	        }
	    }

	    return null;
	}


    /// <summary>
    /// Toggles the stats panel between item assignment and unit stats. When the panel is hidden, it
    /// first loads the only selected unit, or clears the selection and shows empty stats. The sound
    /// plays on every path except the tutorial block.
    /// </summary>
    private void ShowHideStash()
{
        if (!unitStatDialog.IsVisible) {
            if (IsTutorialDisableStash) {
                log.Warn("ShowHideStash IsTutorialDisableStash true, ignored");
                return;
            }

            GveCharacter soleSelectedUnit = GetSoleSelectedUnit();
            if (soleSelectedUnit != null)
            {
                unitStatDialog.SetCharacterStats(soleSelectedUnit);
            }
            else
            {
                SetSelectedUnits(new List<GveCharacter>());
                unitStatDialog.SetCharacterStats(null);
            }
        }

        // ItemAssign is chosen unless the panel is already visible in ItemAssign mode, so repeated
        // calls alternate between the two modes.
        if (!unitStatDialog.IsVisible || unitStatDialog.CurrentMode != GveUI_PanelCharacter.Mode.ItemAssign)
        {
            ShowStatsPanel(GveUI_PanelCharacter.Mode.ItemAssign);
        }
        else
        {
            ShowStatsPanel(GveUI_PanelCharacter.Mode.UnitStats);
        }
    GveGameController.SoundPlayGeneral("Stash", 0f);
}

/// <summary>
/// Passes the style and text to the announcement panel.
/// </summary>
public void ShowAnnouncement(GveUI_Announce.Style style, string text)
{
    panelAnnounce.Show(style, text);
}
}
