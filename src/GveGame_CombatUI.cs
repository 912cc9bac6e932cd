/*
 * Builds and runs the combat-screen UI for the partial GveGame class. InitCombatUI finds or loads
 * the combat canvas and wires its buttons, panels, unit chooser and team-slot buttons. Team
 * selection moves from the chooser and the slot buttons to lock-in, which fills any empty slots at
 * random, records the team and reports TeamAssignmentDone. OnAllClientTeamSelectionDone then
 * checks the team, destroys the selection widgets and places both sides' units. After the units
 * exist, SetSelectedUnits and UpdateCombatButtons keep slot highlights, world markers and per-unit
 * ability panels in step with the shared selectedUnits list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

using Gve;
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.Gve;
using Mk.Common.Server;

using static Mk.Common.Gve.GveUtil;
using GameType = Mk.Common.Json.MkGameType;
using TracerType = Mk.Common.Gamecore.MkAction;
public partial class GveGame : Mk.Common.Gamecore.IMkAIGameState
{
    /// <summary>
    /// Holds exactly two flare effects, created near the end of InitCombatUI and exposed read-only.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<GveUI_Flare> FlareEffects { get; private set; }

    // Attach B/T objects; unparented objects are hard to find by name, also UI things need be
    // created with a Canvas, etc
    public GameObject IndicatorParent { get; private set; } 
 
    /// <summary>
    /// Order matters here: CanvasScreenCombat must be set before any child lookup, unitChooser must
    /// exist before RefreshAvailableUnits reads its selection, and unitButtons must be filled
    /// before preselected units are applied to them.
    /// </summary>
    private void InitCombatUI()
    {
        // Because this is false, an existing canvas is always reused; setting it to true makes a
        // fresh canvas load every time.
        bool wantReloadCanvas = false;
        activityButtonHandler = new ActivityButtonHandler(this);
        Mk.Common.Gamecore.MkGame.GlobalHitTestTouchErrorRadius = 1.0f;
        GameObject combatCanvasGameObject = GameObject.Find("CanvasScreenCombat");
        if (wantReloadCanvas && combatCanvasGameObject != null) {
            log.Warn("Destroying pre-existing combat canvas; is it development version or stale?");
            GameObject.Destroy(combatCanvasGameObject);
            combatCanvasGameObject = null;
        }
        if (combatCanvasGameObject == null) {
            // Loaded only when no object with this name is in the scene; the rename lets a later
            // GameObject.Find by this exact name locate it.
            combatCanvasGameObject = GveGameController.GetUIInstance("Canvas/CanvasScreenCombat");
            combatCanvasGameObject.name = "CanvasScreenCombat";
            log.Info("InitCombatUI loaded resource combatCanvasGameObject " + combatCanvasGameObject);
        }
        else {
            log.Warn("InitCombatUI using pre-existing combatCanvasGameObject " + combatCanvasGameObject);
        }
        CanvasScreenCombat = combatCanvasGameObject.GetComponent<Canvas>();
        dialogContext = new GveUI_Dialog.Context(CanvasScreenCombat);
        DbgShowNetworkStats(MkGame.DbgNetworkStats);
        
        float canvasWidth = CanvasScreenCombat.GetComponent<RectTransform>().rect.width;
        // The settings panel's exit callback leads to ExitGame, which tears down networking before
        // the game ends.
        Settings = GveUI_Settings.Create(
            delegate { ExitGame(); },
            null
        );
        // OnBackFromCombat closes the stats panel only once placement is done.
        gameController.OnBackHandlerAdd(OnBackFromCombat);
        settingsButton = GveUI_ImageButton.InitInstance(
            FindChild(CanvasScreenCombat.gameObject, "ButtonSettings"),
            false, new GveUI_ImageButton.SimpleButtonHandler(delegate () { Settings.Show(this, game); })
        );
        panelOpponentInfo = FindChild(CanvasScreenCombat.gameObject, "PanelOpponentInfo");
        opponentImageLeagueIcon = FindChildComponent<Image>(panelOpponentInfo, "ImageLeagueIcon");
        opponentTextName = FindChildComponent<Text>(panelOpponentInfo, "TextName");
        InitOpponentInfo();
        
        GameObject panelNetworkDialog = FindChild(
            CanvasScreenCombat.gameObject, "PanelNetworkDialog"
        );
        networkConnectionMonitor = new GveUI_Network(
            this, game, RealTimeMessaging,
            FindChild(CanvasScreenCombat.gameObject, "PanelNetworkStats"),
            panelNetworkDialog
        );
        // Connection warnings are held off for 12000 during team selection; the hold is renewed
        // with 13000 when battle starts.
        networkConnectionMonitor.SuspendConnectionWarnings(12000);
        
        panelDeadEnemies = FindGameObject(CanvasScreenCombat.gameObject, "PanelDeadEnemies");
        panelDeadEnemies.SetActive(true);
        deadEnemyButtons = new List<GveUI_ButtonDeadUnit>();
        // Each child of the panel becomes one dead-enemy button and starts hidden.
        foreach (Transform t in panelDeadEnemies.transform) {
            GveUI_ButtonDeadUnit panel = GveUI_ButtonDeadUnit.InitInstance(t.gameObject);
            panel.Show(false);
            deadEnemyButtons.Add(panel);
        }
        // Sorting by object name gives the buttons a fixed order, independent of hierarchy order.
        deadEnemyButtons.Sort((x, y) => x.gameObject.name.CompareTo(y.gameObject.name));
        textAbilityHint = FindChildComponent<Text>(CanvasScreenCombat.gameObject, "TextAbilityHint");
        textAbilityHint.gameObject.SetActive(false);
        
        panelCombatButtons = FindChild(CanvasScreenCombat.gameObject, "PanelCombatButtons");
        var horizLayoutGroup = panelCombatButtons.GetComponent<HorizontalLayoutGroup>();
        float combatButtonsWidth = 1920f + 4f * horizLayoutGroup.spacing;
        float combatButtonsWidthScaled = ScaleMultiSelectAbilityButtons * combatButtonsWidth;
        if (combatButtonsWidthScaled > canvasWidth) {
            // The scale can only shrink here, never grow, so the panel fits the canvas width.
            ScaleMultiSelectAbilityButtons *= canvasWidth / combatButtonsWidthScaled;
            panelCombatButtons.transform.localScale = new Vector3(
                ScaleMultiSelectAbilityButtons,
                ScaleMultiSelectAbilityButtons, 1
            );
        }
        log.Info("InitCombatUI combatButtonsWidth " + combatButtonsWidth + " x scale = " +
        combatButtonsWidthScaled + ", canvasWidth " + canvasWidth + " final scale "
        + ScaleMultiSelectAbilityButtons
        );
        
        selectButtonLockIn = GveUI_TextButton.InitInstance(
            FindGameObject(CanvasScreenCombat.gameObject, "TextButtonLockIn"),
            new GveUI_ImageButton.SimpleButtonHandler(
                delegate () { onClickTeamSelectLockIn(); }
            )
        );
        PanelUnlock = GveUI_PanelUnlock.Init(
            FindGameObject(CanvasScreenCombat.gameObject, "PanelUnlock"), GameInfo,
            delegate(bool isOk) { OnUnlockDialogClosed(isOk); }
        );
        
        PanelSelectCountdown =
        FindGameObject(CanvasScreenCombat.gameObject, "PanelSelectCountdown");
        TextMatchStatus = FindComponent<Text>(PanelSelectCountdown, "TextMatchStatus");
        selectTextCountdown = FindComponent<Text>(PanelSelectCountdown, "TextCountdown");
        TextMatchStatus.gameObject.SetActive(false);
        // The tutorial has no countdown, so selectTextCountdown becomes null and any later use
        // must check for null.
        if (GameInfo.IsTutorial) {
            PanelSelectCountdown.gameObject.SetActive(false);
            selectTextCountdown = null;
        }
        
        // Lock-in starts disabled, and both selection-done flags start false until the player
        // locks in and placement finishes.
        selectButtonLockIn.IsEnabled = false;
        isThisClientTeamSelectDone = false;
        
        IsThisClientTeamPlacementDone = false;
        // Clicks in the chooser list go to OnSelectUnitLeft.
        unitChooser = GveUI_UnitChooser.Init(
            FindGameObject(CanvasScreenCombat.gameObject, "PanelUnitChooser"),
            OnSelectUnitLeft, GameInfo
        );
        // Must run after unitChooser exists, because it reads and restores the chooser's current
        // selection.
        RefreshAvailableUnits();
        GveUI_ImageButton.ButtonHandler handler
            = new UnitTeamSelectionHandler(this);
        unitButtonsPanel = FindGameObject(CanvasScreenCombat.gameObject, "PanelUnitButtons");
        // Only the first slot button is created with forced first selection; every later one gets
        // false.
        bool isForceFirstSelection = true;
        for (int i = 0; i < NUnitsPerTeam; i++)
        {
            GveUI_UnitButton unitButton =
            GveUI_UnitButton.CreateInstance(
                unitButtonsPanel, handler, isForceFirstSelection, GameInfo
            );
            isForceFirstSelection = false;
            unitButtons.Add(unitButton);
        }
        // Saved unit names are matched to available units by UnityName. Names beyond the number of
        // slots are skipped, and names with no match are logged and leave their slot empty.
        if (GameInfo.SelectedUnits != null) {
            for (int i = 0; i < GameInfo.SelectedUnits.Count && i < unitButtons.Count; i++) {
                string preselected = GameInfo.SelectedUnits[i];
                IMkUnitStats stats = availableUnits.FirstOrDefault(x => x.Character.UnityName == preselected);
                if (stats != null) {
                    unitButtons[i].SetUnitPreview(stats);
                }
                else log.Error("preselected not found " + preselected);
            }
            RefreshTeamSelection();
        }
        StashButtonTop = GveUI_ImageButton.InitInstance(
            FindChild(CanvasScreenCombat.gameObject, "ButtonStashTop"),
            false, new GveUI_ImageButton.SimpleButtonHandler(delegate () { ShowHideStash(); })
        );
        StashImageTopOpen = FindChild(CanvasScreenCombat.gameObject, "ImageStashTopOpen");
        StashImageBottomOpen = FindChild(CanvasScreenCombat.gameObject, "ImageStashBottomOpen");
        StashButtonTop.gameObject.SetActive(true);
        StashImageTopOpen.SetActive(false);
        StashImageBottomOpen.SetActive(false);

        // Returns at once while characters are not ready, so at this point it only guards against
        // early use.
        UpdateCombatButtons();

        GameObject sweepSelectButtonObject =
        FindGameObject(CanvasScreenCombat.gameObject, "ButtonSweepSelect");
        buttonSweepSelect = GveUI_ImageButton.InitInstance(
            sweepSelectButtonObject,
            false, new GveUI_ImageButton.SimpleButtonHandler(delegate () { OnClickSweepSelect(); })
        );
        buttonSweepSelect.gameObject.SetActive(false);
        sweepSelectImage = FindChild(CanvasScreenCombat.gameObject, "ImageSweepSelect");
        sweepSelectImage.SetActive(false);

        // Width of the slot panel after its own horizontal scale, compared with the chooser width
        // below.
        float unitsPanelWidth =
        ((RectTransform)unitButtonsPanel.transform).rect.width * unitButtonsPanel.transform.localScale.x;
        float unitChooserWidth = unitChooser.GetWidthCanvas();
        float spaceWidth = canvasWidth - 2 * Math.Max(unitsPanelWidth, unitChooserWidth);

        unitStatDialog = GveUI_PanelCharacter.Init(
            FindGameObject(combatCanvasGameObject, "PanelCharacter"), this
        );
        // Shows the combat button panel as inactive while the character stats dialog is open.
        unitStatDialog.SetInactiveWhenShown(new GameObject[] {panelCombatButtons});
        buttonCloseStatDialog = GveUI_TextButton.InitInstance(
            FindGameObject(combatCanvasGameObject, "TextButtonClose"),
            new GveUI_ImageButton.SimpleButtonHandler(HideStatsPanel)
        );
        
        miniMap = GveUI_MiniMap.Create(
            FindGameObject(combatCanvasGameObject, "PanelMiniMap"), MyBasePosition
        );
        
        // Creates two flares on the combat canvas, both sharing the dialog context.
        FlareEffects = Enumerable.Range(0, 2)
        .Select(i => GveUI_Flare.Create(dialogContext, combatCanvasGameObject)).ToList().AsReadOnly();
        
        stashInventory = GveUI_Stash.Create(
            FindGameObject(combatCanvasGameObject, "PanelStash"), this,
            FindGameObject(combatCanvasGameObject, "TextButtonEquipItem")
        );
        panelVictoryDefeat = GveUI_VictoryDefeat.Init(
            FindChild(combatCanvasGameObject, "PanelVictoryDefeat"), ExitGame
        );
        panelAnnounce = GveUI_Announce.Init(FindChild(combatCanvasGameObject, "PanelAnnounce"));
        
        // Team selection opens with the character stats panel in UnitSelect mode.
        ShowStatsPanel(GveUI_PanelCharacter.Mode.UnitSelect);
        GveCamera.GveCameraPinchZoom.InitMasterZoom(
            zoom : 1.0f // meaningless for mobile app
        );
        dialogHint = GveUI_DialogHint.Create(dialogContext);
        // Takes the network dialog's sibling index, which moves that dialog one place later so it
        // draws on top of the hint.
        dialogHint.transform.SetSiblingIndex(panelNetworkDialog.transform.GetSiblingIndex());
    }
    /// <summary>
    /// Rebuilds availableUnits from the battle inventory, sorted by UIName, and passes it to the
    /// chooser. The previous chooser selection is found again by Character.Id, so it survives the
    /// rebuild even if the unit objects differ; if it has gone, nothing is selected again.
    /// </summary>
    private void RefreshAvailableUnits()
    {
        IMkUnitStats currentSelection = unitChooser.CurrentUnitListSelection;
        var tempList = new List<IMkUnitStats>(GveDb.InitBattleInventory(GameInfo, true).Values);
        tempList.Sort((IMkUnitStats left, IMkUnitStats right) =>
        left.Character.UIName.CompareTo(right.Character.UIName)
        );
        availableUnits = tempList.AsReadOnly();
        unitChooser.SetUnits(availableUnits);
       
        IMkUnitStats newSelection =  currentSelection == null ? null :
        availableUnits.FirstOrDefault(x => x.Character.Id.Equals(currentSelection.Character.Id));
        if (newSelection != null) {
            unitChooser.SetUnitListSelection(newSelection);
        }
    }
    /// <summary>
    /// Points each filled slot button, and each entry of CurrentSelectedTeamUnits, at the matching
    /// object in the rebuilt availableUnits by UnityName. If no match is found, the slot or entry
    /// becomes null; for buttons this is also logged.
    /// </summary>
    private void RefreshTeamSelectUnitButtons()
    {
        foreach (GveUI_UnitButton unitButton in unitButtons) {
            if (unitButton.UnitPreview != null) {
                IMkUnitStats previewUnit = availableUnits.FirstOrDefault
                (x => x.Character.UnityName.Equals(unitButton.UnitPreview.Character.UnityName));
                if (previewUnit == null) {
                    log.Error("RefreshTeamSelectUnitButtons no unit for "+unitButton.UnitPreview);
                }
                unitButton.SetUnitPreview(previewUnit);
            }
        }
        
        for (int i = 0; i < CurrentSelectedTeamUnits.Count; i++) {
            // The lambda reads i while FirstOrDefault runs right away, so each entry is matched
            // against its own old value before it is replaced.
            CurrentSelectedTeamUnits[i] = availableUnits.FirstOrDefault
            (x => x.Character.UnityName.Equals(CurrentSelectedTeamUnits[i].Character.UnityName));
        }
    }

    /// <summary>
    /// A first click selects a unit in the list. Clicking an already-selected unit that is not yet
    /// on the team adds it to the first empty slot by sending that slot's handler a pointer-up.
    /// </summary>
    private void OnSelectUnitLeft(IMkUnitStats unit, bool wasAlreadySelected)
    {
        if (wasAlreadySelected) {
            if (CurrentSelectedTeamUnits.Contains(unit)) {
                log.Debug("OnSelectUnitLeft already in selection; ignored");
            } else {
                try {
                    // First throws InvalidOperationException when no slot is empty; that case is
                    // caught below and only logged.
                    GveUI_UnitButton firstEmpty = unitButtons.First(x => x.UnitPreview == null);
                    firstEmpty.Handler.OnPointerUp(firstEmpty, null, true);
                } catch (InvalidOperationException) {
                    log.Warn("OnSelectUnitLeft ignored, probably all slots filled");
                }
            }
        } else {
            SetUnitListSelection(unit);
        }
    }

    private void onClickTeamSelectLockIn()
    {
        OnThisClientTeamSelectionDone();
    }

    /// <summary>
    /// isOk is not read: the unit list, the slot buttons, the team selection and the current list
    /// selection are refreshed however the unlock dialog closed.
    /// </summary>
    private void OnUnlockDialogClosed(bool isOk)
    {
        RefreshAvailableUnits();
        RefreshTeamSelectUnitButtons();
        RefreshTeamSelection();
        if (CurrentUnitListSelection != null) {
            IMkUnitStats previewUnit = availableUnits.FirstOrDefault
            (x => x.Character.UnityName.Equals(CurrentUnitListSelection.Character.UnityName));
            SetUnitListSelection(previewUnit);
        }
    }
    /// <summary>
    /// Always returns true; the stats panel is hidden only when it is open and unit placement is
    /// already done.
    /// </summary>
    private bool OnBackFromCombat()
    {
        if (currentUIMode == UIMode.StatsPanelOpen && IsThisClientTeamPlacementDone) {
            HideStatsPanel();
        }
        return true;
    }
    
    /// <summary>
    /// Sends the Leaving state right away before stopping messaging, then disconnects photon and
    /// marks the monitor game-over. This needs InitCombatUI to have set networkConnectionMonitor.
    /// </summary>
    public void ExitGame()
    {
        log.Info("ExitGame vsAi " + vsAi);
        
        if (RealTimeMessaging != null) {
            RealTimeMessaging.SetAndSendImmediate(MkClientState.Leaving);
            RealTimeMessaging.Stop();
        }
        
        if (photon != null) {
            photon.SetTargetStateDisconnect();
        }

        networkConnectionMonitor.SetGameOver();
        EndMultiplayerGame();
    }

    
    /// <summary>
    /// buttonIndex is not checked; an index outside unitButtons throws ArgumentOutOfRangeException.
    /// </summary>
    public void SetSelectedUnit(int buttonIndex, IMkUnitStats unit)
    {
        unitButtons[buttonIndex].SetUnitPreview(unit);
    }
    
    /// <summary>
    /// If fewer than NUnitsPerTeam units are chosen, the empty slots are filled from shuffled
    /// candidates that are owned or free at game start and not already chosen. For example, with 3
    /// per team, 1 chosen and 5 candidates, the two empty slots each take the last candidate. After
    /// that the choice is saved by UnityName, the chooser and lock-in are frozen, and
    /// TeamAssignmentDone is sent.
    /// </summary>
    private void OnThisClientTeamSelectionDone()
    {
        var ourTrimUnits = new List<IMkUnitStats>(CurrentSelectedTeamUnits);
        if (ourTrimUnits.Count < NUnitsPerTeam) {
            log.Info("OnTeamSelectionDone too few units selected, filling with random");
            var candidates = new List<IMkUnitStats>();
            foreach (IMkUnitStats u in availableUnits) {
                if (MkUtil.IsOwned(u) || MkUtil.IsFree(u, GameInfo.TGameStart)) {
                    if (!ourTrimUnits.Contains(u)) {
                        candidates.Add(u);
                    }
                }
            }
            MkUtil.Shuffle(candidates);
            // Throws before any slot is changed, so a shortage leaves the selection as it was.
            if (ourTrimUnits.Count + candidates.Count < NUnitsPerTeam) {
                throw new InvalidOperationException(
                    "OnTeamSelectionDone available count " + (ourTrimUnits.Count + candidates.Count)
                    + " < " + NUnitsPerTeam
                );
            }
            for (int i = 0; i < NUnitsPerTeam; i++) {
                if (unitButtons[i].UnitPreview == null) {
                    unitButtons[i].SetUnitPreview(candidates[candidates.Count - 1]);
                    candidates.RemoveAt(candidates.Count - 1);
                    ourTrimUnits.Add(unitButtons[i].UnitPreview);
                }
            }
            RefreshTeamSelection();
        }
        // Reads CurrentSelectedTeamUnits after RefreshTeamSelection, so the names saved include
        // the units filled in at random.
        game.GameInfo.SelectedUnits = CurrentSelectedTeamUnits.Select(x=>x.Character.UnityName).ToList();
        isThisClientTeamSelectDone = true;
        unitChooser.SetDisabledUnits(availableUnits); // no more changes
        selectButtonLockIn.IsEnabled = false;
        game.SendClientGameState(Mk.Common.Gamecore.MkGame.MkGameState.TeamAssignmentDone);
    }

    /// <summary>
    /// Runs once all clients have chosen. It requires that this client locked in, that exactly
    /// NUnitsPerTeam units were chosen and that no slot is empty; otherwise it throws before
    /// changing anything.
    /// </summary>
    private void OnAllClientTeamSelectionDone()
    {
        if (!isThisClientTeamSelectDone) {
            throw new InvalidOperationException("OnTeamSelectionDone isTeamSelectDone " + isThisClientTeamSelectDone);
        }
        var ourTrimUnits = new List<IMkUnitStats>(CurrentSelectedTeamUnits);
        if (ourTrimUnits.Count != NUnitsPerTeam) {
            throw new InvalidOperationException("OnTeamSelectionDone unit count " + ourTrimUnits.Count + " != " + NUnitsPerTeam);
        }
        if (unitButtons.Count(x => x.UnitPreview == null) > 0) {
            throw new InvalidOperationException("OnTeamSelectionDone unit button(s) have null UnitPreview");
        }
        gameController.Music.SetMode(GveMusic.ThemeMode.Battle);
        // Warnings are held off again while the battle loads.
        networkConnectionMonitor.SuspendConnectionWarnings(13000);
        foreach (GveUI_UnitButton unitButton in unitButtons) {
            unitButton.IsForceHighlight = false;
        }
        unitButtonCombatHandler = new UnitButtonCombatHandler(this, unitButtons);
        
        // The selection-only widgets are destroyed and their references dropped or nulled, so none
        // of them may be used after this point.
        GameObject.Destroy(unitChooser.gameObject);
        GameObject.Destroy(selectButtonLockIn.gameObject);
        GameObject.Destroy(PanelUnlock.gameObject);
        GameObject.Destroy(PanelSelectCountdown);
        // The track camera now renders every layer except the character-panel layer.
        GetTrackCamera().UnityCamera.cullingMask =
        ~GveGameController.LayerPanelCharacterMask; // game must continue rendering now
        
        selectTextCountdown = null;
        GameObject.Destroy(panelOpponentInfo);
        panelOpponentInfo = null;
        HideStatsPanel();
        // The stats cache filled during team selection is cleared so it can be rebuilt for combat.
        unitStatDialog.ClearCache(); // Stats cached only from TeamSelect; re-cache for combat
        
        List<MkCharacter> characters = ourTrimUnits.Select(x=>x.Character).ToList();
        PlaceUnits(MyClientNumber, characters);
        if (vsAi) {
            log.AssertTrue(NPlayers == 2, "OnTeamSelectionDone vsAi but NPlayers " + NPlayers + " != 2");
            // With two players the AI takes the other index: client 0 gets AI 1, and client 1 gets
            // AI 0.
            int aiClientNumber = MyClientNumber == 0 ? 1 : 0;
            // The tutorial uses the scripted tutorial AI; any other vsAi game uses MkAIBase. The
            // AI's units are placed the same way as this client's.
            tutorialAI = game.GameInfo.IsTutorial ? new Mk.Common.Gamecore.MkAITutorial() : null;
            Mk.Common.Gamecore.MkAI ai = tutorialAI != null ? tutorialAI : new Mk.AI.AI.MkAIBase();
            List<IMkUnitStats> aiTrimUnits = game.InitAI(ai, aiClientNumber);
            PlaceUnits(aiClientNumber, aiTrimUnits.Select(x=>x.Character).ToList());
        }
        if (GameInfo.IsPvP) {
            MkServerGames.AdvanceSelfMatchState(GameInfo, Mk.Common.Json.MkMatchState.Battle, null);
        }
        GveUI_Settings.SetUnityTimeScale(game);
        GveAnalytics.LogScreenGame(GameInfo, "/Battle");
        GveAnalytics.LogEventGame(GameInfo, "Battle");
        GveAnalytics.LogEventCharacter(characters,"TeamSelect", 1L);
        // Set last; from now on the back handler may close the stats panel.
        IsThisClientTeamPlacementDone = true;
    }

    /// <summary>
    /// Builds one ability panel per unit of this team under panelCombatButtons and hands all their
    /// buttons to activityButtonHandler. InitCameras runs before the minimap, because the minimap
    /// uses the track camera.
    /// </summary>
    private void InitUIWithAllUnits()
    {
        IsCameraZoomedIn = true;
        abilityButtons = new List<GveUI_AttackButton>();
        foreach (GveCharacter character in thisTeamUnits) {
            character.AttackPanel = GveUI_AttackPanel.Create
            (panelCombatButtons, "AbilityPanel_" + character.name, activityButtonHandler);
            abilityButtons.AddRange(character.AttackPanel.buttons);
        }
        activityButtonHandler.Set(abilityButtons);
        InitCameras();
        
        miniMap.InitAllUnits(this, GetTrackCamera().UnityCamera, allUnits);
    }
       
    /// <summary>
    /// Linear search by reference; returns null if no marker belongs to the character.
    /// </summary>
    private GveUI_UnitMarkerWorld FindUnitMarker(GveCharacter character)
    {
        foreach (GveUI_UnitMarkerWorld marker in unitMarkers) {
            if (marker.Character == character) {
                return marker;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Returns the slot button bound to this character by reference, or null.
    /// </summary>
    private GveUI_UnitButton FindUnitButton(GveCharacter character)
    {
        foreach (GveUI_UnitButton unitButton in unitButtons) {
            if (unitButton.Character == character) {
                return unitButton;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Needs character.AttackPanel, which InitUIWithAllUnits creates; returns null if the ability
    /// is not on the panel.
    /// </summary>
    private GveUI_AttackButton FindActivityButton(GveCharacter character, MkAttack ability)
    {
        foreach (GveUI_AttackButton button in character.AttackPanel.buttons) {
            if (button.Attack == ability) {
                return button;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Toggles zoom, moves the camera using 0.4, and swaps the zoom icon to match.
    /// </summary>
    private void OnClickCamera()
    {
        IsCameraZoomedIn = !IsCameraZoomedIn;
        UpdateSelectedCamera(0.4f);
        RefreshZoomButton();
    }
    
    private GveCharacter GetSoleSelectedUnit()
    {
        // Returns null for both no selection and multiple selection.
        return selectedUnits.Count == 1 ? selectedUnits[0] : null;
    }
    
    private void RefreshZoomButton()
    {
        zoomButtonImage.overrideSprite = IsCameraZoomedIn ? zoomOutButtonSprite : zoomInButtonSprite ;
    }
    
    /// <summary>
    /// If the new list matches the current one item by item, only a single-unit selection moves the
    /// camera again. Otherwise the list is replaced, slot buttons and world markers are highlighted
    /// by membership, a visible stats dialog shows the one selected unit, and the ability panels
    /// are updated.
    /// </summary>
    private void SetSelectedUnits(IList<GveCharacter> characters)
    {
        if (selectedUnits.SequenceEqual(characters)) {
            if (characters.Count == 1) UpdateSelectedCamera(0.4f);
        } else {
            selectedUnits.Clear();
            selectedUnits.AddRange(characters);
            
            foreach (GveUI_UnitButton unitButton in unitButtons) {
                unitButton.IsUnitSelected = characters.Contains(unitButton.Character);
            }
            foreach (GveUI_UnitMarkerWorld marker in unitMarkers) {
                marker.IsHighlighted = characters.Contains(marker.Character);
            }
            
            if (characters.Count == 0) {
            } else if (characters.Count == 1) {
                if (unitStatDialog.IsVisible) {
                    unitStatDialog.SetCharacterStats(characters[0]);
                 }
            } else {
            }
            UpdateCombatButtons();
        }
	}
    
    /// <summary>
    /// Only the panels of selected units are shown. With a single selection the panel uses scale 1;
    /// with several, it uses the shrunk scale computed in InitCombatUI.
    /// </summary>
    private void UpdateCombatButtons()
    {
        if (!CharactersAreReady) return;
        
        bool isSoleSelection = selectedUnits.Count == 1;
        
        foreach (GveCharacter character in thisTeamUnits) {
            bool isSelected = selectedUnits.Contains(character);
            character.AttackPanel.SetPanelVisible(isSelected);
            character.UpdateAttackPanel(
                MaxNAbilitiesPerUnitMultiSelect,
                isSoleSelection
            );
        }
        panelCombatButtons.transform.localScale = isSoleSelection ?
        Vector3.one : new Vector3(ScaleMultiSelectAbilityButtons, ScaleMultiSelectAbilityButtons, 1);
    }
}
