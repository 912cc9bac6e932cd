/*
 * Runs the in-game hint system and the two scripted combat tutorials, along with opponent lookup
 * and a debug panel toggle. UpdateHintsAndTutorial is the entry point and takes a render time. On
 * its first tutorial call it builds the tutorial drop location and marker arrow and turns on input
 * restrictions. During team select it logs a funnel event and offers the start-battle hint. After
 * placement it sends control to the basic-tutorial step machine, the abilities step machine, or
 * the general combat hints. Progress is kept in tutorialCombatStep, which changes through hint
 * completion callbacks (TutorialNextStep or lambdas) and through direct assignments. Comparing it
 * with priorTutorialCombatStep restarts the per-step timer.
 */
using System.Collections.Generic;

using UnityEngine;

using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.Gve;
using Mk.Common.Json;
using Mk.Common.Server;

// Other Game Engine classes
using System.Linq;
using System.Xml.Serialization;

public partial class GveGame : IMkAIGameState
{
    /// <summary>
    /// Get opponent user info from server if this is a human vs human match
    /// </summary>
    private void InitOpponentInfo()
    {
        // Keeps human-or-bot slots whose user id is nonzero and not this client's own. For
        // example, slots with ids 0, 12 (this client) and 34 give [34].
        humanOpponentUserIds = GameInfo.Slots
                .Where(x => x.IsHumanOrBot && x.UserId != 0 && x.UserId != clientMe.UserId)
                .Select(x => x.UserId)
                .ToList();

        // Nothing is requested when there are no other users. The Force policy asks for a refresh
        // even if the users are already known.
        if (humanOpponentUserIds.Count > 0)
        {
            // Refresh user info on server and then local client
            usersMonitor.Service.RequestUsers(humanOpponentUserIds, MkServerUsers.MkRefreshPolicy.Force);
        }

        // The opponent panel starts hidden whatever the request returns.
        panelOpponentInfo.SetActive(false);
    }

    public void PlayDropReturnEffect(MkTeam team)
    {
        // The effects array is indexed by the team's ClientNumber, so it needs an entry for every
        // client number a team can have.
        battleZone.DropReturnEffects[team.ClientNumber].PlayDropReturnEffect();
    }

    #region Diagnostics/Debug
    /// <summary>
    /// Show/hide lag/debug data to player
    /// </summary>
    public void DbgShowNetworkStats(bool show)
    {
        // The panel is looked up by name under the combat canvas on every call.
        var panel = CanvasScreenCombat.gameObject.FindChild("DbgPanelClockSync");
        // The clock component is added once, on the first show, and cached in dbgClockSync. Later
        // shows reuse it, and hiding leaves it attached.
        if (show && dbgClockSync == null)
        {
            dbgClockSync = panel.AddComponent<GveUI_DbgClock>();
        }

        panel.SetActive(show);
    }

    #endregion Diagnostics/Debug

    #region Hints and Tutorial (Not for Gameplay) ========================================

    /// <summary>
    /// These flags are private-set, so only this class changes them. Tutorial steps switch them on
    /// and off to block parts of the player's input at each stage.
    /// </summary>
    public bool IsTutorialDisableLongPress        { get; private set; }
    public bool IsTutorialDisableStash { get; private set; }
    public bool IsTutorialDisableUnitSelect { get; private set; }
    public bool IsTutorialDisableAbilityTrigger { get; private set; }

    /// <summary>
    /// Step timing uses tRender. tNow, the elapsed wall-clock time, is used only by the general
    /// hints for the stash delay.
    /// </summary>
    private void UpdateHintsAndTutorial(long tRender)
    {
        long tNow = MkUtil.TimeElapsedMs;

        // The tutorialInitDone latch makes this setup run only once per game.
        if (GameInfo.IsTutorial && !tutorialInitDone)
        {
            tutorialInitDone = true;

            // Turns the grid cell near the base into a world position for the tutorial drop. Basic
            // step 2 later hands this location to the game.
            tutoralDropLocation = MkDropLocation.CreateTutorial(new MkVector3(AStar.GridToWorld(tutorialGridSpecialDropNearBase)), AStar, game.ClientNumber);

            // Long press and stash start disabled. Basic step 5 re-enables the stash, and
            // abilities step 1 re-enables long press.
            IsTutorialDisableLongPress = true;
            IsTutorialDisableStash = true;

            // The arrow is created hidden. It is given a fixed size and raised one unit so it does
            // not clip into the terrain.
            uiArrow = GveUI_Indicator.CreateUIArrow(IndicatorParent, "TutorialArrow");
            uiArrow.Init(false, false, 0, null);
            uiArrow.gameObject.SetActive(false);
            uiArrow.Width = 4;
            uiArrow.Length = 10;
            uiArrow.transform.Translate(0, 1, 0); // lift off terrain
        }

        // The abilities tutorial counts as assisted. It logs no team-select funnel event, and its
        // combat start is logged as AssistedTutStart.
        bool isAssistedTutorial = GameInfo.QuestType == MkDbQuestType.TutorialAbilities;

        if (!isThisClientTeamSelectDone)
        {
            // This funnel call runs on every update while team select is still open.
            if (!isAssistedTutorial)
                GveAnalytics.LogFunnel(
                        GameInfo.IsTutorial ? GveAnalytics.FunnelEvents.TutTeamSelectStart :
                        GameInfo.IsPvP      ? GveAnalytics.FunnelEvents.PvPTeamSelectStart :
            /* normal */                      GveAnalytics.FunnelEvents.NormalTeamSelectStart);

            // The hint fires only once the team has exactly NUnitsPerTeam units. It points at the
            // lock-in button and is done once team select completes.
            if (CurrentSelectedTeamUnits.Count == NUnitsPerTeam)
            {
                // Show tutorial hint when the team is complete
                dialogHint.TriggerHint(
                    GveHint.TutorialTeamSelect_StartBattle, selectButtonLockIn,
                    () => isThisClientTeamSelectDone
                );
            }
        }
        else
        {
            // This combat-start funnel event is logged on every update after team select.
            // Tutorials split into assisted and basic; other games split into PvP and normal.
            GveAnalytics.LogFunnel(
                GameInfo.IsTutorial ? (isAssistedTutorial ? GveAnalytics.FunnelEvents.AssistedTutStart : GveAnalytics.FunnelEvents.TutCombatStart) :
                GameInfo.IsPvP      ? GveAnalytics.FunnelEvents.PvPCombatStart :
            /* normal */              GveAnalytics.FunnelEvents.NormalCombatStart);

            if (GameInfo.IsTutorial)
            {
                // Tutorial steps do not run until this client has placed its team.
                if (IsThisClientTeamPlacementDone)
                {
                    // A step counts as new when it differs from the last one seen. Its start time
                    // then resets to this render time, which also happens when a step is set back
                    // to an earlier number. Example: the step changes at tRender 5000, so at 7500
                    // the elapsed time is 2500.
                    bool firstUpdateForThisStep = priorTutorialCombatStep != tutorialCombatStep;
                    if (firstUpdateForThisStep)
                    {
                        tutorialTStartCombatStep = tRender;
                        priorTutorialCombatStep = tutorialCombatStep;
                    }

                    long tElapsedInThisStep = tRender - tutorialTStartCombatStep;
                    // Only the basic and abilities quest types have step machines. Any other
                    // tutorial quest type only logs an error on each update.
                    switch (GameInfo.QuestType)
                    {
                        case MkDbQuestType.TutorialBasic:
                            UpdateTutorialBasicCombat(tElapsedInThisStep, firstUpdateForThisStep, tRender);
                            break;
                        case MkDbQuestType.TutorialAbilities:
                            UpdateTutorialAbilitiesCombat(tElapsedInThisStep, firstUpdateForThisStep, tRender);
                            break;
                        default:
                            log.Error("TODO UpdateHintsAndTutorial IsTutorial QuestType ", GameInfo.QuestType);
                            break;
                    }
                }
            }
            else if (IsThisClientTeamPlacementDone)
            {
                // Non-tutorial games get the general hints only after placement, timed with the
                // wall clock.
                UpdateGeneralHintsCombat(tNow);
            }
        }
    }

    /// <summary>
    /// Each hint below is triggered through TriggerHintIfNoneShown. Each gets a condition that
    /// marks it done, mostly when the game is won.
    /// </summary>
    private void UpdateGeneralHintsCombat(long tNow)
    {
        // The return-orb hint is offered while any team unit carries a drop. It is done on a win
        // or once nobody carries one.
        if (TutorialIsDropClaimed())
            dialogHint.TriggerHintIfNoneShown(
                GveHint.Combat_ReturnOrb,
                () => IsGameWon || !TutorialIsDropClaimed());

        // The respawn hint becomes eligible once at least one teammate is dead.
        if (TutorialCountDeadTeammates() > 0)
            dialogHint.TriggerHintIfNoneShown(
                GveHint.Combat_HeroRespawn,
                () => IsGameWon);

        // The kill-all-enemies hint becomes eligible after the first enemy kill.
        if (TutorialCountDeadEnemies() > 0)
            dialogHint.TriggerHintIfNoneShown(
                GveHint.Combat_KillAllEnemies,
                () => IsGameWon);

        // ~3s after awarding stash, show hint to open stash

        bool stashReady = stashInventory.ItemCount > 0 && !stashInventory.IsVisible;
        // tStashReady holds when the stash first had items while closed, and -1 means not ready.
        // Emptying or opening the stash resets it, so the 3-second wait starts again.
        if (!stashReady)
            tStashReady = -1;
        else
        {
            if (tStashReady == -1)
                tStashReady = tNow;
        }

        // Example: the stash becomes ready at tNow 10000, so the hint is offered from just after
        // 13000 onward.
        if (tStashReady != -1 && tNow - tStashReady > 3000)
        {
            dialogHint.TriggerHintIfNoneShown(GveHint.Combat_OpenStash, () => IsGameWon || stashInventory.IsVisible);
        }

        // The baseBoostHintShown latch stops further attempts once a call returns true.
        // Short-circuiting means TriggerHintIfNoneShown is not even called after that.
        if (!baseBoostHintShown && dialogHint.TriggerHintIfNoneShown(
                GveHint.Combat_BaseBoost,
                () => IsGameWon))
        {
            baseBoostHintShown = true;
        }
    }


    /// <summary>
    /// Runs the basic tutorial as a numbered step machine. Where a marker is placed, that happens
    /// only on updates where TriggerHint returns true.
    /// </summary>
    private void UpdateTutorialBasicCombat(long tElapsedInThisStep, bool firstUpdateForThisStep, long tRender)
    {
        switch (tutorialCombatStep)
        {
            // On the step's first update the tutorial AI is sent to the basic enemy positions.
            // After TutorialFirstHintDelayMs the select-unit hint appears, done once any unit is
            // selected.
            case 0:
                if (firstUpdateForThisStep)
                {
                    tutorialAI.SetUnitMoveTargets(tutorialBasicEnemyPositions);
                }
                if (tElapsedInThisStep > TutorialFirstHintDelayMs)
                {
                    dialogHint.TriggerHint(
                        GveHint.TutorialCombat_SelectUnit,
                        unitButtonsPanel,
                        () => selectedUnits.Count > 0,
                        TutorialNextStep);
                }
                break;

            case 1:
                // Done once the farthest on-map unit is more than minDistanceLeaveStartZone from
                // the team's drop return point. While that is pending, the marker points outside
                // the base.
                if (dialogHint.TriggerHint(
                        GveHint.TutorialCombat_MoveUnit,
                        () => TutorialMaxDistanceFromDropReturn() > minDistanceLeaveStartZone,
                        TutorialNextStep))
                {
                    TutorialSetMarker(tutorialGridOutsideBase);
                }
                break;

            // Hands the game the drop location built at init. The minimap hint has no completion
            // condition.
            case 2:
                GveAnalytics.LogFunnel(GveAnalytics.FunnelEvents.TutDrop2);
                TutorialClearMarker();
                game.TutorialCreateDrop = tutoralDropLocation;
                dialogHint.TriggerHint(GveHint.TutorialCombat_MiniMapDrop, miniMap, null, TutorialNextStep);
                break;

            case 3:
                GveAnalytics.LogFunnel(GveAnalytics.FunnelEvents.TutDrop3);
                // Done as soon as any team unit carries a drop. The marker goes to the first
                // active drop's grid cell, or NaN if there is none.
                if (dialogHint.TriggerHint(
                        GveHint.TutorialCombat_ClaimDrop,
                        () => TutorialIsDropClaimed(),
                        TutorialNextStep))
                {
                    TutorialSetMarker(TutorialFindDropPosition());
                }
                break;

            case 4:
                GveAnalytics.LogFunnel(GveAnalytics.FunnelEvents.TutDrop4);
                // Done once the stash holds an item, meaning the drop was returned. The marker
                // shows this team's return point.
                if (dialogHint.TriggerHint(
                        GveHint.TutorialCombat_ReturnDrop,
                        () => stashInventory.ItemCount > 0,
                        TutorialNextStep))
                {
                    TutorialSetMarker(AStar.WorldToGrid(game.ThisTeam.DropReturnLocation.Position.toVector3));
                }
                break;

            case 5:
                GveAnalytics.LogFunnel(GveAnalytics.FunnelEvents.TutDrop5);
                TutorialClearMarker();
                // The stash is enabled from this step on. After DelayStartGameMs the hint points
                // at the stash button and is done when the unit stat dialog opens.
                IsTutorialDisableStash = false;
                if (tElapsedInThisStep > DelayStartGameMs)
                {
                    dialogHint.TriggerHint(
                        GveHint.TutorialCombat_OpenStash,
                        StashButtonTop,
                        () => unitStatDialog.IsVisible,
                        TutorialNextStep);
                }
                break;

            case 6:
                // Done when the stat dialog from step 5 closes again.
                dialogHint.TriggerHint(
                    GveHint.TutorialCombat_AssignDrop,
                    () => ! unitStatDialog.IsVisible,
                    TutorialNextStep);
                break;

            case 7:
                // Done once more than one unit is selected.
                dialogHint.TriggerHint(
                    GveHint.TutorialCombat_MultiSelect,
                    unitButtonsPanel,
                    () => selectedUnits.Count > 1,
                    TutorialNextStep);
                break;

            case 8:
                GveAnalytics.LogFunnel(GveAnalytics.FunnelEvents.TutAttack);
                // Marks the first enemy position; the step is done after the first kill.
                if (dialogHint.TriggerHint(
                        GveHint.TutorialCombat_Attack,
                        () => TutorialCountDeadEnemies() > 0,
                        TutorialNextStep))
                {
                    TutorialSetMarker(tutorialBasicEnemyPositions[0]);                
                }
                break;

            case 9:
                GveAnalytics.LogFunnel(GveAnalytics.FunnelEvents.TutFirstKill);
                // Waits one second after the kill, then clears the marker and points at the
                // dead-enemies panel. That hint has no condition.
                if (tElapsedInThisStep > 1000)
                {
                    TutorialClearMarker();
                    dialogHint.TriggerHint(
                        GveHint.TutorialCombat_FirstKill,
                        panelDeadEnemies,
                        null,
                        TutorialNextStep);
                }
                break;

            case 10:
                // Done when any living enemy is visible. The marker points at the cell chosen for
                // seeing the first enemy.
                if (dialogHint.TriggerHint(
                        GveHint.TutorialCombat_FOW,
                        () => TutorialCountVisibleLiveEnemies() > 0,
                        TutorialNextStep))
                {
                    TutorialSetMarker(tutorialGridViewEnemy1);
                }
                break;

            case 11:
                // Waits three seconds, then is done at the second kill. Because of
                // short-circuiting, TriggerHint is not called before the wait ends.
                if (tElapsedInThisStep > 3000 && 
                    dialogHint.TriggerHint(
                        GveHint.TutorialCombat_FindAndKill2,
                        () => TutorialCountDeadEnemies() > 1,
                        TutorialNextStep))
                {
                    TutorialSetMarker(tutorialGridEnemy1, false);
                }
                break;

            case 12:
                GveAnalytics.LogFunnel(GveAnalytics.FunnelEvents.TutSecondKill);
                // Same pattern as the previous step: a one-second wait, then done at the third
                // kill.
                if (tElapsedInThisStep > 1000 && 
                    dialogHint.TriggerHint(
                        GveHint.TutorialCombat_FindAndKill3,
                        () => TutorialCountDeadEnemies() > 2,
                        TutorialNextStep))
                {
                    TutorialSetMarker(tutorialGridEnemy2, false);
                }
                break;

            case 13:
                // The last step only clears the marker. Higher step numbers do nothing.
                TutorialClearMarker();
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Linear search by character UnityName. It returns null and logs an error when no button
    /// matches, so every caller checks for null.
    /// </summary>
    private GveUI_UnitButton TutorialFindUnitButton(string characterUnityName)
    {
        foreach (GveUI_UnitButton ub in unitButtons)
        {
            var chr = ub.Character;
            if (chr != null &&  chr.Character.UnityName == characterUnityName)
            {
                return ub;
            }
        }

        log.Error("FindUnitButton no match for ", characterUnityName);
        return null;
    }
    private bool TutorialIsSoleSelectedUnit(string characterUnityName)
    {
        // True only when exactly one unit is selected and it is the named one. Selecting two units
        // including it gives false.
        if (selectedUnits.Count != 1) return false;
        return selectedUnits[0].Character.UnityName == characterUnityName;
    }

    /// <summary>
    /// Same search as TutorialFindUnitButton, but over ability buttons by attack UnityName. It also
    /// returns null with an error log.
    /// </summary>
    private GveUI_AttackButton TutorialFindAbilityButton(string attackUnityName)
    {
        foreach (GveUI_AttackButton ab in abilityButtons)
        {
            var atk = ab.Attack;
            if (atk != null && atk.UnityName == attackUnityName)
            {
                return ab;
            }
        }

        log.Error("FindAbilityButton no match for ", attackUnityName);
        return null;
    }

    /// <summary>
    /// False when nothing is being targeted or when a different attack is being targeted.
    /// </summary>
    private bool TutorialIsTargetingAbility(string attackUnityName)
    {
        var uiCurrTargeting = uiTargeting.CurrentTargetingAttack;
        return uiCurrTargeting != null && uiCurrTargeting.UnityName == attackUnityName;
    }

    /// <summary>
    /// Gives false when the button is missing; the search has already logged the error.
    /// </summary>
    private bool TutorialIsCastingAbility(string attackUnityName)
    {
        var uiAB = TutorialFindAbilityButton(attackUnityName);
        if (uiAB == null) return false;
        return uiAB.IsCasting;
    }

    /// <summary>
    /// For tutorial, makes only the specified AI unit visible.
    /// </summary>
    private void TutorialSetNAIUnitVisible(int n)
    {
        // Builds three flags with only index n set. Example: n = 1 gives {false, true, false}, and
        // any n outside 0 to 2 hides all three AI units.
        var vis = new bool[] { false, false, false };
        for (int i = 0; i < vis.Length; i++)
        {
            vis[i] = i == n;
        }

        tutorialAI.SetUnitVisible(vis);
    }

    private GveCharacter TutorialFindUnit(string characterUnityName)
    {
        // Returns null and logs an error when no team unit has that name.
        var chr = thisTeamUnits.FirstOrDefault(x => x.Character.UnityName == characterUnityName);
        if (chr == null) log.Error("TutorialFindUnit did not find ", characterUnityName);
        return chr;
    }

    private void TutorialSetCameraToUnit(string characterUnityName)
    {
        var chr = TutorialFindUnit(characterUnityName);
        if (chr != null)
        {
            // Does nothing when the unit is missing, since the lookup has already logged the
            // error.
            trackCamera.BlendToCamera(chr.UnitCamera, CameraBlendTimeCharacterToCharacter, MkEase.EaseStyle.Cubic);
        }
    }

    /// <summary>
    /// Reports whether the named unit's ability is still cooling down at tRender. Example:
    /// TCooldownDoneMs 12000 and tRender 11500 give 500 &gt; 0, so true. A missing unit or ability
    /// gives false.
    /// </summary>
    private bool TutorialIsAbilityInCooldown(string characterUnityName, string attackUnityTag, long tRender)
    {
        var chr = TutorialFindUnit(characterUnityName);
        if (chr == null) return false;

        var snapshot = chr.StatSnapshot;
        int ndx = snapshot.FindAbilityIndex(attackUnityTag);
        if (ndx == -1)
        {
            log.Error("TutorialFindUnit did not find ", attackUnityTag);
            return false;
        }

        // The long difference is cast to int before the sign test.
        int deltaMs = (int)(snapshot.Abilities[ndx].TCooldownDoneMs - tRender);

        return deltaMs > 0;
    }

    private void TutorialSetCameraToSelectedUnit()
    {
        int n = selectedUnits.Count;
        // Only a single selected unit can be followed; any other count is logged as an error and
        // the camera stays put.
        if (n == 1)
            trackCamera.BlendToCamera(selectedUnits[0].UnitCamera, CameraBlendTimeCharacterToCharacter, MkEase.EaseStyle.Cubic);
        else
        {
            log.Error("TutorialSetCameraToSelectedUnit selectedUnits.Count ", n);
        }
    }

    private MkVector2 TutorialGetUnitGridPosition(string characterUnityName, MkVector2 fallback)
    {
        var chr = TutorialFindUnit(characterUnityName);
        // The fallback is returned when the unit is missing. Camera pans pass the target point
        // itself, so their midpoint collapses onto it.
        return chr != null ? chr.UnitPosition.Grid : fallback;
    }

    private void TutorialPanCameraToPosition(MkVector2 gridLookAt, float panDurationSeconds)
    {
        // The pan target is a clone of the current camera with its look-at moved to the world
        // position of the grid cell. The track camera then blends to it over the given seconds.
        var cam = CloneCurrentCamera();
        cam.SetLookAtPosition(AStar.GridToWorld(gridLookAt));
        trackCamera.BlendToCamera(cam, panDurationSeconds, MkEase.EaseStyle.Cubic);
    }
    /// <summary>
    /// Runs the abilities tutorial, in which each hero kills one of three AI units. For each kill
    /// the code locks selection, gives the AI a sole lethal ability, shows only the target enemy,
    /// and guides the player through targeting and casting. Failed attempts jump back: to -3 for
    /// Cataclysm, to 8 for DarkSmash, and to 13 for the Warlock's ability.
    /// </summary>
    private void UpdateTutorialAbilitiesCombat(long tElapsedInThisStep, bool firstUpdateForThisStep, long tRender)
    {
        switch (tutorialCombatStep)
        {
            // Orc is green hero 0
            // DarkKnight is orange hero 1
            // Warlock is purple hero 2

            case 0:
                // Ability triggers stay disabled until step 3. Only AI unit 0 gets a move target;
                // NaN leaves the other two without one.
                IsTutorialDisableAbilityTrigger = true;
                if (firstUpdateForThisStep)
                {
                    tutorialAI.SetUnitMoveTargets(new[]
                    {
                        tutorialGridEnemy0,
                        MkVector2.NaN,
                        MkVector2.NaN,
                    });
                }
                if (tElapsedInThisStep > TutorialFirstHintDelayMs)
                {
                    // If the Orc button is missing, no hint is shown and the step does not move on
                    // during that update.
                    var ub = TutorialFindUnitButton("Orc");
                    if (ub != null)
                    {
                        dialogHint.TriggerHint(
                            GveHint.TutorialCombat_SelectOrc,
                            ub.gameObject,
                            () => TutorialIsSoleSelectedUnit("Orc"),
                            TutorialNextStep);
                    }
                }
                break;

            case 1:
                // Long press is allowed so the ability detail can be opened, but unit selection is
                // locked. The hint is done once the detail panel shows.
                IsTutorialDisableLongPress = false;
                IsTutorialDisableUnitSelect = true;
                tutorialAI.SetSoleLethalAbility(TutorialCataclymUnityName);
                var ab = TutorialFindAbilityButton(TutorialCataclymUnityName);
                if (ab != null)
                {
                    dialogHint.TriggerHint(
                        GveHint.TutorialCombat_Cataclysm1,
                        ab.gameObject,
                        () => uiTargeting.IsAbilityDetailShown,
                        TutorialNextStep);
                }   
                break;

            case 2:
                GveAnalytics.LogFunnel(GveAnalytics.FunnelEvents.AssistedKill1);
                // Waits until the detail panel is closed, then blocks long press again. The hint
                // needs the tutorial AI to be initialized.
                if (!uiTargeting.IsAbilityDetailShown)
                {
                    IsTutorialDisableLongPress = true;
                    // Done when the marker is on screen. When TriggerHint returns true, the marker
                    // goes to the first enemy position and only AI unit 0 is made visible.
                    if (tutorialAI.IsInitialized && 
                        dialogHint.TriggerHint(
                            GveHint.TutorialCombat_Cataclysm2,
                            () => TutorialIsMarkerOnScreen(),
                            TutorialNextStep))
                    {
                        TutorialSetMarker(tutorialBasicEnemyPositions[0]);
                        TutorialSetNAIUnitVisible(0);
                    }
                }
                break;

            case 3:
                GveAnalytics.LogFunnel(GveAnalytics.FunnelEvents.AssistedKill2);
                // After DelayStartGameMs the ability trigger is enabled. The hint is done once
                // Cataclysm targeting starts.
                if (tElapsedInThisStep > DelayStartGameMs)
                {
                    IsTutorialDisableAbilityTrigger = false;
                    ab = TutorialFindAbilityButton(TutorialCataclymUnityName);
                    if (ab != null)
                    {
                        dialogHint.TriggerHint(
                            GveHint.TutorialCombat_Cataclysm3,
                            ab.gameObject,
                            () => TutorialIsTargetingAbility(TutorialCataclymUnityName),
                            TutorialNextStep);
                    }
                }
                break;

            // Step 5 lands here when no enemy has died 8.5 seconds after the cast. This hint's
            // completion callback sets step 4 directly, so the player goes back to the casting
            // hint.
            case -3:
                GveAnalytics.LogFunnel(GveAnalytics.FunnelEvents.AssistedMiss1);
                IsTutorialDisableAbilityTrigger = false;
                ab = TutorialFindAbilityButton(TutorialCataclymUnityName);
                if (ab != null)
                {
                    dialogHint.TriggerHint(
                        GveHint.TutorialCombat_Cataclysm3Miss,
                        ab.gameObject,
                        () => TutorialIsTargetingAbility(TutorialCataclymUnityName),
                        () => tutorialCombatStep = 4);
                }
                break;

            case 4:
                // Done once the Cataclysm button reports it is casting.
                dialogHint.TriggerHint(
                    GveHint.TutorialCombat_Cataclysm4,
                    () => TutorialIsCastingAbility(TutorialCataclymUnityName),
                    TutorialNextStep);
                break;

            case 5:
                // 8500 ms after the step starts, the kill is checked. With no enemy dead the retry
                // step -3 runs; otherwise the hint runs, and on a true return AI unit 1 is sent to
                // the top exit and made the only visible enemy.
                if (tElapsedInThisStep > 8500)
                {
                    if (TutorialCountDeadEnemies() == 0)
                    {
                        tutorialCombatStep = -3;
                    }
                    else if(dialogHint.TriggerHint(GveHint.TutorialCombat_Cataclysm5, TutorialNextStep))
                    {
                        tutorialAI.SetUnitMoveTargets(new[]
                        {
                            MkVector2.NaN,
                            tutorialGridOutsideBaseTop,
                            MkVector2.NaN,
                        });
                        TutorialSetMarker(tutorialGridOutsideBaseTop);
                        TutorialSetNAIUnitVisible(1);
                    }
                }

                break;

            case 6:
                GveAnalytics.LogFunnel(GveAnalytics.FunnelEvents.AssistedDarkKnightKill1);
                if (firstUpdateForThisStep)
                {
                    // Pans the camera to the midpoint of the top exit and the DarkKnight over 0.6
                    // s. Example: (10,4) and (20,8) give (15,6). The AI's lethal ability becomes
                    // DarkSmash.
                    TutorialPanCameraToPosition(0.5f * (tutorialGridOutsideBaseTop + TutorialGetUnitGridPosition("DarkKnight", tutorialGridOutsideBaseTop)), 0.6f);
                    tutorialAI.SetSoleLethalAbility(TutorialDarkSmashUnityName);
                }
                // Selection is enabled again, but triggers are blocked until the DarkKnight is the
                // only unit selected.
                IsTutorialDisableAbilityTrigger = true;
                IsTutorialDisableUnitSelect = false;
                if (tElapsedInThisStep > 1000) 
                {
                    var ub = TutorialFindUnitButton("DarkKnight");
                    if (ub != null)
                    {
                        dialogHint.TriggerHint(
                            GveHint.TutorialCombat_SelectDarkKnight,
                            ub.gameObject,
                            () => TutorialIsSoleSelectedUnit("DarkKnight"),
                            TutorialNextStep);
                    }
                }
                break;

            case 7:
                // Selection is locked again. The protection hint is done once that ability is in
                // cooldown, which is taken to mean it has been cast.
                IsTutorialDisableUnitSelect = true;
                IsTutorialDisableAbilityTrigger = false;
                ab = TutorialFindAbilityButton(TutorialDarkProtectionUnityName);
                if (ab != null)
                {
                    dialogHint.TriggerHint(
                        GveHint.TutorialCombat_DarkProtection1,
                        ab.gameObject,
                        () => TutorialIsAbilityInCooldown("DarkKnight", TutorialDarkProtectionUnityName, tRender),
                        TutorialNextStep);
                    }
                break;

            case 8:
                GveAnalytics.LogFunnel(GveAnalytics.FunnelEvents.AssistedDarkKnightKill2);
                // After one second the hint is done once DarkSmash targeting begins.
                if (tElapsedInThisStep > 1000)
                {
                    ab = TutorialFindAbilityButton(TutorialDarkSmashUnityName);
                    if (ab != null)
                    {
                        dialogHint.TriggerHint(
                            GveHint.TutorialCombat_DarkSmash1,
                            ab.gameObject,
                            () => TutorialIsTargetingAbility(TutorialDarkSmashUnityName),
                            TutorialNextStep);
                    }
                }
                break;

            case 9:
                // Done either when the cast starts or when targeting stops. Step 10 then works out
                // which of the two happened.
                dialogHint.TriggerHint(
                    GveHint.TutorialCombat_DarkSmash2,
                    () => TutorialIsCastingAbility(TutorialDarkSmashUnityName) || !TutorialIsTargetingAbility(TutorialDarkSmashUnityName),
                    TutorialNextStep);
                break;

            case 10:
                // If casting, the tutorial moves on. If targeting stopped without a cast, it goes
                // back to step 8. While still targeting it waits.
                if (TutorialIsCastingAbility(TutorialDarkSmashUnityName))
                {
                    TutorialNextStep();
                }
                else if (!TutorialIsTargetingAbility(TutorialDarkSmashUnityName))
                {
                    log.Warn("DarkSmash not casting or targeting, canceled? Try again");
                    tutorialCombatStep = 8;
                }
                break;

            case 11:
                GveAnalytics.LogFunnel(GveAnalytics.FunnelEvents.AssistedDarkKnightKill3);
                // Done once the DarkSmash cast has finished.
                dialogHint.TriggerHint(
                    GveHint.TutorialCombat_DarkSmash3,
                    () => ! TutorialIsCastingAbility(TutorialDarkSmashUnityName),
                    TutorialNextStep);
                break;

            case 12:
                if (tElapsedInThisStep > 1000)
                {
                    // Exactly two dead enemies means the DarkSmash kill worked; any other count
                    // sends the player back to step 8. On success selection is enabled, triggers
                    // are blocked, and on a true return AI unit 2 is sent to the bottom exit.
                    if (TutorialCountDeadEnemies() == 2)
                    {
                        IsTutorialDisableUnitSelect = false;
                        IsTutorialDisableAbilityTrigger = true;
                        var ub = TutorialFindUnitButton("Warlock");
                        if (ub != null && 
                            dialogHint.TriggerHint(
                                GveHint.TutorialCombat_SelectWarlock,
                                ub.gameObject,
                                () => TutorialIsSoleSelectedUnit("Warlock"),
                                TutorialNextStep))
                            {
                            tutorialAI.SetUnitMoveTargets(new[]
                            {
                                MkVector2.NaN,
                                MkVector2.NaN,
                                tutorialGridOutsideBaseBottom,
                            });
                            TutorialSetMarker(tutorialGridOutsideBaseBottom);
                            TutorialSetNAIUnitVisible(2);
                        }
                    }
                    else
                    {
                        log.Warn("Enemy not killed by DarkSmash; did user cancel attack somehow? Try again");
                        tutorialCombatStep = 8;
                    }
                }

                break;

            case 13:
                GveAnalytics.LogFunnel(GveAnalytics.FunnelEvents.AssistedWarlockKill1);
                if (firstUpdateForThisStep)
                {
                    // Same camera pan and lethal-ability setup as step 6, this time for the
                    // Warlock and the bottom exit.
                    TutorialPanCameraToPosition(0.5f * (tutorialGridOutsideBaseBottom + TutorialGetUnitGridPosition("Warlock", tutorialGridOutsideBaseBottom)), 0.6f);
                    tutorialAI.SetSoleLethalAbility(TutorialWarlockDirectionalAbilityUnityName);
                }
                IsTutorialDisableUnitSelect = true;
                IsTutorialDisableAbilityTrigger = false;
                if (tElapsedInThisStep > 1000)
                {
                    ab = TutorialFindAbilityButton(TutorialWarlockDirectionalAbilityUnityName);
                    if (ab != null)
                    {
                        dialogHint.TriggerHint(
                            GveHint.TutorialCombat_DirectionalAbility1,
                            ab.gameObject,
                            () => TutorialIsTargetingAbility(TutorialWarlockDirectionalAbilityUnityName),
                            TutorialNextStep);
                    }
                }
                break;

            case 14:
                // Done when the directional ability starts casting or its targeting stops. Step 15
                // then decides which happened.
                dialogHint.TriggerHint(
                    GveHint.TutorialCombat_DirectionalAbility2,
                    () => TutorialIsCastingAbility(TutorialWarlockDirectionalAbilityUnityName) || ! TutorialIsTargetingAbility(TutorialWarlockDirectionalAbilityUnityName),
                    TutorialNextStep);
                break;

            case 15:
                // Casting moves the tutorial on. Cancelled targeting goes back to step 13 and logs
                // AssistedWarlockKill3.
                if (TutorialIsCastingAbility(TutorialWarlockDirectionalAbilityUnityName))
                {
                    TutorialNextStep();
                }
                else if (!TutorialIsTargetingAbility(TutorialWarlockDirectionalAbilityUnityName))
                {
                    log.Warn("Directional ability not casting or targeting, canceled? Try again");
                    tutorialCombatStep = 13;
                    GveAnalytics.LogFunnel(GveAnalytics.FunnelEvents.AssistedWarlockKill3);
                }
                break;

            case 16:
                // Six seconds after the step starts, fewer than three dead enemies sends the
                // player back to step 13. Otherwise this step stays in place; no later step
                // exists.
                if (tElapsedInThisStep > 6000)
                {
                    if (TutorialCountDeadEnemies() < 3)
                    {
                        tutorialCombatStep = 13;
                        GveAnalytics.LogFunnel(GveAnalytics.FunnelEvents.AssistedWarlockKill3);
                    }
                }
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Returns the largest distance from any on-map team unit to the team's drop return point. With
    /// no unit on the map it stays at negative infinity, so the comparison in step 1 stays false.
    /// </summary>
    private float TutorialMaxDistanceFromDropReturn()
    {
        float maxDistance = float.NegativeInfinity;
        foreach (var chr in thisTeamUnits)
        {
            if (chr.StatSnapshot.IsOnMap)
            {
                float distanceFromDrop = (chr.UnitCenter - game.ThisTeam.DropReturnLocation.Position.toVector3).magnitude;
                if (distanceFromDrop > maxDistance) maxDistance = distanceFromDrop;
            }
        }
        return maxDistance;
    }

    private MkVector2 TutorialFindDropPosition()
    {
        // GetActiveDropPositions fills the list. Only the first active drop is used, converted to
        // a grid cell, and NaN with an error log is returned when there are none.
        var posList = new List<Vector3>();
        GveDrop.GetActiveDropPositions(posList);
        if (posList.Count > 0)
        {
            return AStar.WorldToGrid(posList[0]);
        }
        else
        {
            log.Error("TutorialFindDropPosition no active drops");
            return MkVector2.NaN;
        }
    }

    private bool TutorialIsDropClaimed()
    {
        // True as soon as any team unit carries a drop; an empty team gives false.
        foreach (var chr in thisTeamUnits)
        {
            if (chr.StatSnapshot.IsCarryingDrop) return true;
        }
        return false;
    }

    #endregion
}
