/*
 * Runs the create-game and start-quest panel of the start screen, where the player sets up an
 * auto-match, AI or friend-invite game or starts a quest. Create adds the component and runs Init,
 * which finds child UI objects by name, builds the spinners and sorts background images into
 * categories; DoShow throws if Init has not run. DoShow loads the opponent and unit-count spinners
 * from saved settings, picks a random background and rebuilds the pending game request. Update
 * runs every frame and uses the server queue state and the UI mode to choose the visible sub-panel
 * and the label and enabled state of the one Play/Cancel button. Spinner callbacks store the
 * player's choices in fields and call ShowCreateGameInfo, and a click on the button goes by mode
 * to code that cancels a queued search or builds and submits a game.
 */
using Facebook.Unity;
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.Gve;
using Mk.Common.Json;
using Mk.Common.Server;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Relies on the inherited playController for the current UI mode, mode changes, the login check
/// and the queue panel that holds the pending game request.
/// </summary>
public class GveUI_PanelCreateGame : GveUI_StartGame.MainPanel {
    static readonly MkLog log = new MkLog(typeof(GveUI_PanelCreateGame));
    const bool DbgForceBackgroundRotation = false;
    const bool EnableHome2 = true;

    List<GveUI_ImageButton> mapButtons = new List<GveUI_ImageButton>();
    /// <summary>
    /// The quest shown in StartQuest mode. Update, DoShow and the Play click read its fields
    /// whenever the mode is StartQuest, so it must be set before that mode is shown.
    /// </summary>
    public MkDbQuest StartQuestInfo;
    /// <summary>
    /// The friend targeted in CreateInviteGame mode. While it is null, ShowCreateGameInfo builds an
    /// auto-match request instead, and the Play click logs an error and does nothing.
    /// </summary>
    public IMkUser InvitedFriend;
    GameObject PanelCreateGameOptions;
    GameObject PanelStartQuest;
    GameObject PanelStartGame;
    // create game: select spinners
    List<GveUI_Spinner> allSpinners;
    /// <summary>
    /// Map sent with every request; Init sets it to MidnightOld5x9 and OnClickMap replaces it.
    /// </summary>
    MkDbGame.MkMapId selectedMap;
    GveUI_Spinner MenuUnitsPerPlayer;
    GameObject PanelMap;
    GveUI_TextButton TextButtonAutoMatch;
    GveUI_TextButton TextButtonInvite;
    GveUI_TextButton TextButtonAI;
    GveUI_TextButton TextButtonTutorial;
    GveUI_Spinner MenuNTeams;
    GveUI_Spinner MenuPlayersPerTeam;
    List<MkAISettings.AIDifficulty> aiDifficulties;
    GameObject PanelAIDifficulty;
    GveUI_Spinner MenuAIDifficulty;
    /// <summary>
    /// Set by OnSelectNTeams as the spinner index plus MenuNTeamsOffset; for example, index 0 gives
    /// 2 teams.
    /// </summary>
    int selectedNTeams;
    int selectedNPlayersPerTeam;
    const bool DbgForceNoBots = false;
    bool tutorialIsLaunched = false;
    /// <summary>
    /// Kept parallel to MenuOpponent's labels: spinner index i selects entry i. DoShow rebuilds
    /// both lists together so the indexes stay aligned.
    /// </summary>
    List<MkDbGame.MkGameFlags> opponentGameFlags;
    GameObject PanelOpponent;
    GveUI_Spinner MenuOpponent;
    /// <summary>
    /// The unit count of the first entry in the units spinner, so a count maps to index count - 2
    /// and back.
    /// </summary>
    const int MinNUnitsPerTeam = 2;
    const int MenuNPlayersPerTeamOffset = 1; // menu starts with "1 unit per player" for 2 players per unit
    const int MenuNTeamsOffset = 2; // menu starts with "2 teams" for 2 teams

    // translatable strings
    Text TextTitle;
    Text TextDetail;

    GveUI_TextButton TextButtonClose;
    GameObject PanelBackground;
    ReadOnlyCollection<GameObject> BackgroundsBattle;
    ReadOnlyCollection<GameObject> BackgroundsHeroes;
    ReadOnlyCollection<GameObject> BackgroundsSkills;
    ReadOnlyCollection<GameObject> BackgroundsLearn;

    // one Play buttons depending on mode
    GveUI_TextButton TextButtonPlayCancel;
    Text TextPlayCancelInfo;

    // map names for any given game
    static readonly Dictionary<string, MkDbGame.MkMapId> mapNameToId = new Dictionary<string, MkDbGame.MkMapId> {
        { MapSceneNameMidnight, MkDbGame.MkMapId.MidnightOld5x9 }
    };
    /// <summary>
    /// Key in mapNameToId. Because it is a const, the static dictionary initializer above can use
    /// it even though it is declared later.
    /// </summary>
    public const string MapSceneNameMidnight = "Midnight_v13";

    /// <summary>
    /// Holds 2 to 5 units per team, or -1 for the Any entry, as mapped in OnSelectUnitsPerTeam.
    /// </summary>
    int selectedNUnitsPerTeam;
    const bool speedRequired = true;
    /// <summary>
    /// Built in OnSelectOpponent as DefaultFlags plus the chosen opponent mode. The required flags
    /// add ModeMask on top, and both are passed into every game request.
    /// </summary>
    MkDbGame.MkGameFlags selectedFlags;
    MkDbGame.MkGameFlags selectedFlagsRequired;
    // "Midnight" is Midnight5x9 here
    static readonly ReadOnlyCollection<MkDbGame.MkMapId> mapButtonMaps =
        new List<MkDbGame.MkMapId> {
            MkDbGame.MkMapId.MidnightOld5x9,
        }.AsReadOnly();
    const int DefaultMapButtonIndex = 0;

    /// <summary>
    /// Cached so SetScreenMode rescales the panels only when the narrow/wide state actually
    /// changes, not every frame.
    /// </summary>
    bool isModeNarrow;

    GveUI_Dialog.Context dialogContext;

    int dbgForceBackgroundRotationCount;

    /// <summary>
    /// Init must run here because DoShow treats a null allSpinners as a panel that was never
    /// initialized.
    /// </summary>
    public static GveUI_PanelCreateGame Create(GveUI_StartGame playController, GameObject gameObject) {
        GveUI_PanelCreateGame panel = gameObject.AddComponent<GveUI_PanelCreateGame>();
        panel.playController = playController;
        panel.Init();
        return panel;
    }

    /// <summary>
    /// Turns a missing key into an ArgumentException that names the map instead of passing on
    /// KeyNotFoundException.
    /// </summary>
    public static MkDbGame.MkMapId MapNameToId(string mapName) {
        try {
            return mapNameToId[mapName];
        } catch (KeyNotFoundException) {
            throw new System.ArgumentException("MapNameToId did not find " + mapName);
        }
    }
    /// <summary>
    /// Reverse lookup by a linear scan of the dictionary. It returns the first name whose id
    /// matches and throws ArgumentException if none does.
    /// </summary>
    public static string MapIdToName(MkDbGame.MkMapId mapId) {
        foreach (KeyValuePair<string, MkDbGame.MkMapId> kv in mapNameToId) {
            if (kv.Value.Equals(mapId)) {
                return kv.Key;
            }
        }
        throw new System.ArgumentException("MapIdToName did not find " + mapId);
    }

    /// <summary>
    /// Only these three modes route to this panel; OnClickPlayCancel handles the same three.
    /// </summary>
    public override bool IsSupportedUIMode(GveUI_StartGame.PlayUIMode mode) {
        return mode == GveUI_StartGame.PlayUIMode.CreateGame
            || mode == GveUI_StartGame.PlayUIMode.CreateInviteGame
            || mode == GveUI_StartGame.PlayUIMode.StartQuest;
    }

    /// <summary>
    /// Finds children by name and wires the spinner callbacks. The parent panels must be found
    /// first because the later lookups search under them.
    /// </summary>
    void Init() {
        dialogContext = new GveUI_Dialog.Context(gameObject);

        PanelCreateGameOptions = GveUtil.FindGameObject(gameObject, "PanelCreateGameOptions");
        PanelStartQuest = GveUtil.FindGameObject(gameObject, "PanelStartQuest");
        PanelStartGame = GveUtil.FindGameObject(gameObject, "PanelStartGame");

        // Builds the labels 2, 3, 4, 5 and then Any, so indexes 0 to 4 stand for 2, 3, 4, 5 units
        // and Any. Index 4 is what DoShow selects for Any, and OnSelectUnitsPerTeam maps it to -1.
        List<string> UnitsPerTeamLabels = new List<string>();
        for (int i = MinNUnitsPerTeam; i <= 5; i++) {
            UnitsPerTeamLabels.Add(GveUI.IntToUI(i));
        }
        UnitsPerTeamLabels.Add(Mks.Any.V);
        // The initial selection Math.Max(1, 0) is index 1, the 3-unit entry; DoShow overwrites it
        // from settings.
        MenuUnitsPerPlayer = GveUI_Spinner.Init(GveUtil.FindGameObject(GveUtil.FindGameObject(PanelCreateGameOptions, "PanelNUnits"), "PanelSpinner"),
            UnitsPerTeamLabels, OnSelectUnitsPerTeam, Math.Max(1, 0), OnDropdownMenuShown);

        selectedMap = MkDbGame.MkMapId.MidnightOld5x9;

        // warning: ordering of these initializations
        TextButtonPlayCancel = GveUI_TextButton.InitInstance(GveUtil.FindGameObject(PanelStartGame, "TextButtonPlayCancel"), OnClickPlayCancel);
        TextPlayCancelInfo = GveUtil.FindChildComponent<Text>(PanelStartGame, "TextPlayCancelInfo");

        PanelOpponent = GveUtil.FindGameObject(PanelCreateGameOptions, "PanelOpponent");
        // One label and one None flag keep the label and flag lists aligned until DoShow replaces
        // both for the actual mode.
        string[] opponentLabels = { "<tbd>" };
        opponentGameFlags = new List<MkDbGame.MkGameFlags> {
            MkDbGame.MkGameFlags.None,
        };
        MenuOpponent = GveUI_Spinner.Init(GveUtil.FindGameObject(PanelOpponent, "PanelSpinner"), opponentLabels.ToList(), OnSelectOpponent, 0, OnDropdownMenuShown);

        // The spinners whose dropdowns OnDropdownMenuShown closes. A non-null list also tells
        // DoShow that Init has completed.
        allSpinners = new List<GveUI_Spinner> {
                            MenuUnitsPerPlayer,
                            MenuOpponent,
                        };

        TextTitle = GveUtil.FindChildComponent<Text>(PanelStartQuest, "TextTitle");
        TextDetail = GveUtil.FindChildComponent<Text>(PanelStartQuest, "TextDetail");

        TextButtonClose = GveUI_TextButton.InitInstance(GveUtil.FindChild(gameObject, "TextButtonClose"), OnClickClose);
        PanelBackground = GveUtil.FindChild(GveUtil.FindChild(gameObject, "BackgroundMask"), "PanelBackground");

        List<GameObject> backgroundsBattle = new List<GameObject>();
        List<GameObject> backgroundsHeroes = new List<GameObject>();
        List<GameObject> backgroundsSkills = new List<GameObject>();
        List<GameObject> backgroundsLearn = new List<GameObject>();
        // Sorts backgrounds by substring, checked in the order Hero, Skill, Learn. A name holding
        // more than one keyword lands in the first matching list, and every other child counts as
        // a battle background.
        foreach (Transform kid in PanelBackground.transform) {
            if (kid.name.Contains("Hero")) {
                backgroundsHeroes.Add(kid.gameObject);
            } else if (kid.name.Contains("Skill")) {
                backgroundsSkills.Add(kid.gameObject);
            } else if (kid.name.Contains("Learn")) {
                backgroundsLearn.Add(kid.gameObject);
            } else {
                // e.g. Battle1,2,3
                backgroundsBattle.Add(kid.gameObject);
            }
        }
        BackgroundsBattle = backgroundsBattle.AsReadOnly();
        BackgroundsHeroes = backgroundsHeroes.AsReadOnly();
        BackgroundsSkills = backgroundsSkills.AsReadOnly();
        BackgroundsLearn = backgroundsLearn.AsReadOnly();
        // Only logs when a category is empty; initialization carries on.
        if (BackgroundsBattle.Count == 0 || BackgroundsHeroes.Count == 0 || BackgroundsSkills.Count == 0 || BackgroundsLearn.Count == 0) {
            log.Error("PanelBackground/ is incomplete");
        }
    }

    void Update() {
        // Checked every frame so rotating or resizing the device rescales the panels without any
        // event.
        SetScreenMode(GveGameController.IsScreenNarrow());

        MkQueueState queueState = MkServerQueue.QueueState;
        MkDbGame queueInfo = MkServerQueue.QueueInfo.GameInfo;
        MkDbQuest queueQuestInfo = MkServerQueue.QueueInfo.QuestInfo;
        bool isModeQuest = playController.UIMode == GveUI_StartGame.PlayUIMode.StartQuest;
        // Only the Queuing state counts as queued; any other queue state leaves the button in its
        // idle form.
        bool isModeQueuePlaying = queueState == MkQueueState.Queuing;
        // True only when the queued request belongs to this panel's quest. Comparing QuestId needs
        // StartQuestInfo to be set in quest mode.
        bool isModeStartQuestAndQueued = isModeQuest && isModeQueuePlaying
             && queueQuestInfo != null
             && queueQuestInfo.QuestId == StartQuestInfo.QuestId;

        TextButtonClose.gameObject.SetActive(isModeQuest);

        // Outside quest mode, a quest being queued for still takes over the display. For example,
        // in CreateGame mode while queued for a quest, the quest panel is shown with that quest's
        // text and the create options are hidden.
        MkDbQuest questInfo = isModeQuest ? StartQuestInfo : queueQuestInfo;
        bool isModeQuestLand = isModeQuest || (isModeQueuePlaying && questInfo != null);
        PanelStartQuest.gameObject.SetActive(isModeQuestLand);
        if (isModeQuestLand) {
            TextTitle.text = Mks.GetQuestTitleLong(questInfo);
            TextDetail.text = Mks.GetQuestDetail(questInfo);
        }
        PanelCreateGameOptions.gameObject.SetActive(!isModeQuestLand);

        // game buttons gray out etc; not used with the quest panels
        if (isModeQuest
           && (StartQuestInfo.QuestAction == MkDbQuestAction.GotoChangeSkills
           || StartQuestInfo.QuestAction == MkDbQuestAction.GotoCreateHero)) {

            switch (StartQuestInfo.QuestAction) {
                case MkDbQuestAction.GotoChangeSkills:
                    TextButtonPlayCancel.SetText(Mks.GoToSkills);
                    break;
                case MkDbQuestAction.GotoCreateHero:
                    TextButtonPlayCancel.SetText(Mks.GoToHeroes);
                    break;
                default:
                    log.Error("TODO isModeQuest for Unlock action " + StartQuestInfo.QuestAction);
                    TextButtonPlayCancel.SetText(Mks.Play);
                    break;
            }
            TextButtonPlayCancel.IsEnabled = true;
            TextPlayCancelInfo.gameObject.SetActive(false);
        } else if (isModeQuest && StartQuestInfo.QuestAction == MkDbQuestAction.GiveHint) {
            TextButtonPlayCancel.SetText(Mks.Watch);
            if (queueState == MkQueueState.Queuing) {
                TextButtonPlayCancel.IsEnabled = false;
                TextPlayCancelInfo.text = Mks.CancelCurrentGameFirst.V;
                TextPlayCancelInfo.gameObject.SetActive(true);
            } else {
                TextButtonPlayCancel.IsEnabled = true;
                TextPlayCancelInfo.gameObject.SetActive(false);
            }
        } else if (isModeQuest) { // game action or none/error
            // Our own quest is already queued, so the button shows Searching and stays disabled
            // until the queue state changes.
            if (isModeStartQuestAndQueued) {
                // button label changes to Searching while in quest queue to click
                TextButtonPlayCancel.SetText(Mks.Searching);
                TextButtonPlayCancel.IsEnabled = false;
                TextPlayCancelInfo.gameObject.SetActive(false);
            } else if (isModeQueuePlaying) {
                TextButtonPlayCancel.SetText(Mks.Play);
                TextButtonPlayCancel.IsEnabled = false;
                TextPlayCancelInfo.text = Mks.CancelCurrentGameFirst.V;
                TextPlayCancelInfo.gameObject.SetActive(true);
            } else {
                TextButtonPlayCancel.SetText(Mks.Play);
                TextButtonPlayCancel.IsEnabled = true;
                TextPlayCancelInfo.gameObject.SetActive(false);
            }
        } else {
            // Create modes reuse the button: while queued it becomes an enabled Cancel, which
            // OnClickPlayCancelCreateGame and OnClickPlayCancelCreateInviteGame handle through
            // CancelIfInQueue.
            bool isModeCreateInviteGame = playController.UIMode == GveUI_StartGame.PlayUIMode.CreateInviteGame;
            if (isModeQueuePlaying) {
                TextButtonPlayCancel.SetText(Mks.Cancel);
                TextButtonPlayCancel.IsEnabled = true;
                TextPlayCancelInfo.text = isModeCreateInviteGame ? Mks.YouAreWaitingForFriend.V : Mks.YouAreSearchingForGame.V;
                TextPlayCancelInfo.gameObject.SetActive(true);
            } else if (isModeCreateInviteGame) {
                TextButtonPlayCancel.SetText(Mks.PlayFriend);
                TextButtonPlayCancel.IsEnabled = true;
                TextPlayCancelInfo.text = Mks.SendChallengeDetail.V;
                TextPlayCancelInfo.gameObject.SetActive(true);
            } else {
                TextButtonPlayCancel.SetText(Mks.Play);
                TextButtonPlayCancel.IsEnabled = true;
                TextPlayCancelInfo.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Narrow screens scale the three sub-panels to 70% in x and y; the wide layout restores scale
    /// 1. The background panel is not scaled.
    /// </summary>
    void SetScreenMode(bool narrow) {
        if (isModeNarrow != narrow) {
            isModeNarrow = narrow;
            Vector3 scale = narrow ? new Vector3(0.7f, 0.7f, 1f) : Vector3.one;
            // warning: rewrite if ScreenModeNarrow is used for others
            PanelCreateGameOptions.transform.localScale = scale;
            PanelStartQuest.transform.localScale = scale;
            PanelStartGame.transform.localScale = scale;
        }

    }

    /// <summary>
    /// Called when the panel becomes visible in newMode. It resets the selections from saved
    /// settings, so choices made during an earlier visit are not kept.
    /// </summary>
    protected override void DoShow(GveUI_StartGame.PlayUIMode newMode) {
        if (allSpinners == null) {
            throw new InvalidOperationException("Show before init; is panel disabled in prefab?");
        }

        MkDbSettings opts = MkSettings.GetCopy();

        // Clears the tutorial bits so the saved default flags can equal one opponent entry
        // exactly. For example, AIVersus2PvP with a tutorial bit set becomes AIVersus2PvP, which
        // sits at index 1.
        MkDbGame.MkGameFlags aiCreateGameFlags = opts.DefaultFlags & ~(MkDbGame.MkGameFlags.TutorialMask /* tutorial affects hints and AIOptions, not next game*/);

        // Invite mode offers a single Friend opponent. Selecting index 0 fires OnSelectOpponent,
        // which sets the flags from FriendVersus2PvP.
        if (newMode == GveUI_StartGame.PlayUIMode.CreateInviteGame) {
            opponentGameFlags = new List<MkDbGame.MkGameFlags> { MkDbGame.MkGameFlags.FriendVersus2PvP };
            List<string> labels = new List<string> { Mks.Friend.V };
            MenuOpponent.SetLabels(labels);
            MenuOpponent.SetSelection(0);
        } else {
            opponentGameFlags = new List<MkDbGame.MkGameFlags> {
                MkDbGame.MkGameFlags.AutoMatchVersus2PvP,
                MkDbGame.MkGameFlags.AIVersus2PvP,
                MkDbGame.MkGameFlags.BotsOnly2v2,
            };
            List<string> labels = opponentGameFlags.Select(x => Mks.GetLabelOpponent(x).V).ToList();
            MenuOpponent.SetLabels(labels);
            // IndexOf needs exact flag equality. With no match, selection falls back to
            // AutoMatchVersus2PvP at index 0.
            int aiFlagsIndex = opponentGameFlags.IndexOf(aiCreateGameFlags);
            MenuOpponent.SetSelection(aiFlagsIndex != -1 ? aiFlagsIndex : opponentGameFlags.IndexOf(MkDbGame.MkGameFlags.AutoMatchVersus2PvP));
        }

        // num units: <= 0 is any, 2..7 unit count, only reset on create/create invite

        if (opts.DefaultNUnitsPerTeam != 0) {
            // Saved unit counts map to spinner indexes: -1 (Any) goes to index 4, 3 goes to 1, and
            // values below 2 clamp to index 0.
            MenuUnitsPerPlayer.SetSelection(opts.DefaultNUnitsPerTeam == -1 ? 4 : Math.Max(opts.DefaultNUnitsPerTeam - MinNUnitsPerTeam, 0));
        } else {
            // A saved count of 0 also selects Any.
            MenuUnitsPerPlayer.SetSelection(4); // 4=any
        }

        // Battle backgrounds unless the quest calls for another set.
        ReadOnlyCollection<GameObject> newBgs = BackgroundsBattle;

        if (StartQuestInfo != null) {
            // The Learn category takes priority over the quest action when choosing the
            // backgrounds.
            if (StartQuestInfo.QuestCategory == MkDbQuestCategory.Learn) {
                newBgs = BackgroundsLearn;
            } else switch (StartQuestInfo.QuestAction) {
                    case MkDbQuestAction.GotoCreateHero:
                        newBgs = BackgroundsHeroes;
                        break;
                    case MkDbQuestAction.GotoChangeSkills:
                        newBgs = BackgroundsSkills;
                        break;
                    case MkDbQuestAction.GiveHint:
                        newBgs = BackgroundsLearn;
                        break;
                    default:
                        // leave BackgroundsBattle
                        break;
                }
        }
        // Activates only the randomly chosen child, so a background from a previous visit is
        // switched off.
        GameObject chosenBg = MkUtil.PickRandom<GameObject>(newBgs);
        foreach (Transform kid in PanelBackground.transform) {
            kid.gameObject.SetActive(kid.gameObject == chosenBg);
        }

        // Rebuilds the pending request from the new selections, then runs Update at once so the
        // panels and button are correct on the first visible frame.
        ShowCreateGameInfo();
        Update();
    }

    public bool IsTutorialHintReady() {
        return false;
    }

    protected override void DoHide() {

    }

    void EnablePlayButtons(bool isEnabled) {
        TextButtonPlayCancel.IsEnabled = isEnabled;
    }

    /// <summary>
    /// Selects the map at the clicked index. Map buttons share indexes with mapButtonMaps, and only
    /// the clicked button stays highlighted.
    /// </summary>
    void OnClickMap(int iClick) {
        log.Debug("onClickMap " + mapButtonMaps[iClick]);
        selectedMap = mapButtonMaps[iClick];
        for (int i = 0; i < mapButtons.Count; i++) {
            mapButtons[i].IsForceHighlight = (i == iClick);
        }
        EnablePlayButtons(true);
        ShowCreateGameInfo();
    }

    /// <summary>
    /// Opening one dropdown closes the others. The child of PanelCreateGameOptions that holds this
    /// spinner then moves to the last sibling, because Unity UI draws later siblings on top, so the
    /// open list is not covered.
    /// </summary>
    void OnDropdownMenuShown(GveUI_Spinner spinner) {
        // ensure PanelMap ends up above other children
        foreach (GveUI_Spinner otherSpinner in allSpinners) {
            if (!ReferenceEquals(spinner, otherSpinner)) {
                otherSpinner.SetDropdownVisible(false);
            }
        }
        foreach (Transform child in PanelCreateGameOptions.transform) {
            // Only the first direct child that contains the spinner is moved; the loop then
            // returns.
            if (spinner.transform.IsChildOf(child)) {
                // force this one to stack topmost
                child.SetAsLastSibling();
                return;
            }
        }
    }

    /// <summary>
    /// Converts the index into a count. Index 1 gives 3 units, and index 4 gives 6, which stands
    /// for the Any label and is stored as -1.
    /// </summary>
    void OnSelectUnitsPerTeam(int selection, string label) {
        selectedNUnitsPerTeam = selection + MinNUnitsPerTeam;
        if (selectedNUnitsPerTeam == 6) {
            selectedNUnitsPerTeam = -1;
        }
        ShowCreateGameInfo();
    }
    /// <summary>
    /// Index 0 means 2 teams, because MenuNTeamsOffset is added.
    /// </summary>
    void OnSelectNTeams(int selection, string label) {
        selectedNTeams = selection + MenuNTeamsOffset;
        ShowCreateGameInfo();
    }
    /// <summary>
    /// Index 0 means 1 player per team, because MenuNPlayersPerTeamOffset is added.
    /// </summary>
    void OnSelectPlayersPerTeam(int selection, string label) {
        selectedNPlayersPerTeam = selection + MenuNPlayersPerTeamOffset;
        ShowCreateGameInfo();
    }

    /// <summary>
    /// Builds both flag sets from the chosen mode. Required flags add ModeMask to the selected
    /// flags, which then drive the bots-only check and every game request.
    /// </summary>
    void OnSelectOpponent(int selection, string label) {
        MkDbGame.MkGameFlags mode = opponentGameFlags[selection];
        selectedFlags = MkDbGame.MkGameFlags.DefaultFlags | mode;
        selectedFlagsRequired = MkDbGame.MkGameFlags.ModeMask | selectedFlags;
        ShowCreateGameInfo();
    }
    void OnSelectAIDifficulty(int selection, string label) {
        throw new InvalidOperationException("TODO OnSelectAIDifficulty re-enable MkSettings.AIDifficulty");
    }

    MkDbGame.MkGameRegion GetPreferredRegion() {
        return GvePhoton2.GetPreferredRegion();
    }

    void OnClickClose() {
        playController.SetUIMode(GveUI_StartGame.PlayUIMode.Home);
    }

    /// <summary>
    /// Sends the click to a handler for each supported mode; any other mode is only logged.
    /// </summary>
    void OnClickPlayCancel() {
        switch (playController.UIMode) {
            case GveUI_StartGame.PlayUIMode.CreateGame:
                OnClickPlayCancelCreateGame();
                break;
            case GveUI_StartGame.PlayUIMode.CreateInviteGame:
                OnClickPlayCancelCreateInviteGame();
                break;
            case GveUI_StartGame.PlayUIMode.StartQuest:
                OnClickPlayCancelStartQuest();
                break;
            default:
                log.Error("OnClickPlayCancel TODO " + playController.UIMode);
                break;
        }
    }

    /// <summary>
    /// Logs the analytics event before acting, so every click is recorded even when nothing
    /// follows.
    /// </summary>
    void OnClickPlayCancelStartQuest() {
        log.Info("OnClickPlayCancelStartQuest " + StartQuestInfo);
        GveAnalytics.LogEventQuestLaunch(StartQuestInfo);

        switch (StartQuestInfo.QuestAction) {
            case MkDbQuestAction.PlayGame:
                LaunchQuestGame();
                break;
            case MkDbQuestAction.GiveHint:
                // The quest is completed on the server first. On OK, the Home switch and the help
                // page for the quest's extras run queued on the Unity main thread; any other
                // status does nothing.
                MkServerQuests.CompleteQuest(StartQuestInfo, (MkServerStatus status) => {
                    if (status == MkServerStatus.OK) {
                        GveGameController.QueueUnityMainThreadActionStatic(() => {
                            playController.SetUIMode(GveUI_StartGame.PlayUIMode.Home);
                            Application.OpenURL(StartQuestInfo.GetExtrasAsURL(@"http://gamehelp.example/help/"));
                        });
                    }
                });
                break;
            case MkDbQuestAction.GotoChangeSkills:
                // Navigation quests only change the mode here; nothing is sent to the server.
                playController.SetUIMode(GveUI_StartGame.PlayUIMode.SkillTree);
                break;
            case MkDbQuestAction.GotoCreateHero:
                playController.SetUIMode(GveUI_StartGame.PlayUIMode.Heroes);
                break;
            default:
                log.Error("TODO OnClickPlay " + StartQuestInfo.QuestAction);
                break;
        }
    }

    /// <summary>
    /// Builds the quest's game for the ready user. AI quests start locally, and other quests join
    /// the match queue and return to Home when the join succeeds.
    /// </summary>
    void LaunchQuestGame() {
        IMkUser user = playController.PanelLogin.CheckIfUserReady();
        if (user == null) { // can't happen; button should be disabled
            log.Error("LaunchQuestGame CheckIfUserReady not ready");
            return;
        }
        MkDbGame gameInfo = MkDbGame.CreateQuest(StartQuestInfo, user, GvePhoton2.GetPreferredRegion());

        log.Debug("LaunchQuestGame " + (gameInfo.IsAI ? "AI" : "PvP") + " " + gameInfo);
        if (gameInfo.IsAI) {
            // Tutorial quests reset their hint set so the hints replay; other AI quests resolve
            // their wildcard settings before starting.
            if (gameInfo.IsTutorial) {
                switch (gameInfo.QuestType) {
                case MkDbQuestType.TutorialBasic: // not reproduced for repeats
                    GveHint.ResetHints(GveHint.TutorialBasicHints);
                    break;
                case MkDbQuestType.TutorialAbilities:
                    GveHint.ResetHints(GveHint.TutorialAbilitiesHints);
                    break;
                default:
                    log.Error("LaunchQuestGame TODO reset hints for " + gameInfo.QuestType);
                    break;
                }
            } else {
                gameInfo.ResolveWildcardMatchParameters();
            }
            if (MkServerQueue.StartAIGame(gameInfo, StartQuestInfo)) {
            }
        } else if (MkServerQueue.JoinQueue(gameInfo, StartQuestInfo)) {
            playController.SetUIMode(GveUI_StartGame.PlayUIMode.Home);
        }
    }

    /// <summary>
    /// Saves map, team sizes, unit count and flags to settings, which DoShow reads back to
    /// preselect the spinners next time.
    /// </summary>
    void SaveGameCreateDefaults(MkDbGame gameInfo) {
        MkSettings.SetGameCreateDefaults(gameInfo.MapId, gameInfo.NTeams, gameInfo.NPlayersPerTeam, gameInfo.NUnitsPerTeam,
            gameInfo.Flags, gameInfo.FlagsRequired);
    }

    /// <summary>
    /// A click while queued cancels the search instead of starting a new one.
    /// </summary>
    void OnClickPlayCancelCreateGame() {
        if (CancelIfInQueue()) {
            return;
        }

        IMkUser user = playController.PanelLogin.CheckIfUserReady();
        if (user == null) { // can't happen; button should be disabled
            log.Warn("OnClickPlayCancelCreateGame CheckIfUserReady not ready");
            playController.SetUIMode(GveUI_StartGame.PlayUIMode.Home);
        } else {
            // The BotsOnlyAI bit selects a local AI game; anything else becomes an auto-match
            // queue request. In both branches the defaults are saved before the game is started or
            // queued.
            if ((selectedFlags & MkDbGame.MkGameFlags.BotsOnlyAI) != 0) {
                MkDbGame gameInfo = MkDbGame.Create2PvsAI(selectedMap, selectedFlags, selectedFlagsRequired, user, selectedNUnitsPerTeam);
                SaveGameCreateDefaults(gameInfo);
                gameInfo.ResolveWildcardMatchParameters();
                log.Info("OnClickPlayCancelCreateGame OnlyBots StartAIGame " + gameInfo);
                if (MkServerQueue.StartAIGame(gameInfo)) {
                }
            } else {
                // create game info: this is the info we request based on current settings;
                // actual game info returned by match-server takes precedence (and notice the match-queue takes precedence)
                MkDbGame gameInfo = MkDbGame.Create2PAutoMatchQueueRequest(
                    selectedMap, selectedFlags, selectedFlagsRequired, user, selectedNUnitsPerTeam, GetPreferredRegion());
                SaveGameCreateDefaults(gameInfo);
                log.Info("OnClickPlayCancelCreateGame queue game " + gameInfo);
                if (MkServerQueue.JoinQueue(gameInfo)) {
                    playController.SetUIMode(GveUI_StartGame.PlayUIMode.Home);
                }
            }
        }
    }

    /// <summary>
    /// Returns true when it cancelled a queued search and switched to Home, so callers stop without
    /// creating a game.
    /// </summary>
    bool CancelIfInQueue() {
        MkQueueState qs = MkServerQueue.QueueState;
        if (qs == MkQueueState.Queuing) {
            log.Info("CancelIfInQueue " + qs + " canceling...");
            MkServerQueue.CancelQueue();
            playController.SetUIMode(GveUI_StartGame.PlayUIMode.Home);
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Sends the invitation from the pending request that ShowCreateGameInfo built, after checking
    /// the queue, the friend and the login in that order.
    /// </summary>
    void OnClickPlayCancelCreateInviteGame() {
        if (CancelIfInQueue()) {
            return;
        }

        if (InvitedFriend == null) {
            log.Error("OnClickPlayCancelCreateInviteGame InvitedFriend is null?");
            return;
        }

        IMkUser user = playController.PanelLogin.CheckIfUserReady();
        if (user == null) { // can't happen
            log.Warn("OnClickPlayCancelCreateInviteGame CheckIfUserReady not ready");
            playController.SetUIMode(GveUI_StartGame.PlayUIMode.Home);
            return;
        }

        // This request was built with an unset user, so the slot user ids are filled in below
        // after its shape is checked.
        MkDbGame gameInfo = playController.PanelQueue.CreateGameInfo;

        // Slot 0 must be the Invite slot, slot 1 the Friend slot, and the game must be marked as
        // invited. Otherwise the user ids below would go into the wrong slots.
        if (gameInfo.Slots[0].MatchType != MkPlayerSlot.MkMatchType.Invite ||
            gameInfo.Slots[1].MatchType != MkPlayerSlot.MkMatchType.Friend ||
            gameInfo.IsInvitedGame == false) {
            log.Error("OnClickPlayCancelCreateInviteGame slots are not Invite or not invited game " + gameInfo);
            playController.SetUIMode(GveUI_StartGame.PlayUIMode.Home);
            return;
        }
        gameInfo.Slots[0].UserId = user.UserId;
        gameInfo.Slots[1].UserId = InvitedFriend.UserId;

        gameInfo.ResolveWildcardMatchParameters();
        log.Info("OnClickPlayCancelCreateInviteGame queue game " + gameInfo);
        // The server may change the game, so the queue joins updatedGameInfo. The Home switch and
        // the failure dialog are queued on the main thread, and statuses other than OK and
        // ErrorGameNotAvailable are only logged at debug level.
        MkServerGames.InviteToGame(gameInfo, (MkServerStatus status, MkDbGame updatedGameInfo) => {
            log.Debug("OnClickPlayCancelCreateInviteGame InviteToGame status " + status + " gi " + updatedGameInfo);
            if (status == MkServerStatus.OK) {
                if (MkServerQueue.JoinQueue(updatedGameInfo)) {
                    GveGameController.QueueUnityMainThreadActionStatic(()
                        => playController.SetUIMode(GveUI_StartGame.PlayUIMode.Home));
                } else {
                }
            } else if (status == MkServerStatus.ErrorGameNotAvailable) {
                log.Error("OnClickPlayCancelCreateInviteGame Unavailable " + gameInfo);
                GveGameController.QueueUnityMainThreadActionStatic(() =>
                    GveUI_Dialog.CreateOk(dialogContext,
                        Mks.InviteFailed // "Invitation cannot be sent"
                        ));
            }
        });
    }

    /// <summary>
    /// Same request as the create-game Play path but without the cancel check; the panel returns to
    /// Home once the queue accepts the game.
    /// </summary>
    void OnClickAutoMatch() {
        IMkUser user = playController.PanelLogin.CheckIfUserReady();
        if (user == null) { // can't happen; button should be disabled
            log.Warn("OnClickAutoMatch CheckIfUserReady not ready");
            playController.SetUIMode(GveUI_StartGame.PlayUIMode.Home);
        } else {
            // create game info: this is the info we request based on current settings;
            // actual game info returned by match-server takes precedence (and notice the match-queue takes precedence)
            MkDbGame gameInfo = MkDbGame.Create2PAutoMatchQueueRequest(
                selectedMap, selectedFlags, selectedFlagsRequired, user, selectedNUnitsPerTeam, GetPreferredRegion());
            SaveGameCreateDefaults(gameInfo);
            log.Info("OnClickAutoMatch queue game " + gameInfo);
            if (MkServerQueue.JoinQueue(gameInfo)) {
                playController.SetUIMode(GveUI_StartGame.PlayUIMode.Home);
            }
        }
    }

    /// <summary>
    /// A tutorial run adds TutorialOnBlue, fixes 3 units per team, sets the TutorialBasic quest
    /// type and resets its hints, and skips saving defaults and resolving wildcards.
    /// tutorialIsLaunched is set only when the tutorial start succeeds.
    /// </summary>
    void OnClickAI(bool isTutorial) {
        IMkUser user = playController.PanelLogin.CheckIfUserReady();
        if (user == null) { // can't happen; button should be disabled
            log.Warn("OnClickAI CheckIfUserReady not ready");
            playController.SetUIMode(GveUI_StartGame.PlayUIMode.Home);
        } else {
            // create game info: this is the info we request based on current settings;
            // actual game info returned by match-server takes precedence (and notice the match-queue takes precedence)
            MkDbGame gameInfo = MkDbGame.Create2PvsAI(selectedMap, selectedFlags, selectedFlagsRequired,
                user, selectedNUnitsPerTeam);
            if (isTutorial) {
                gameInfo.Flags |= MkDbGame.MkGameFlags.TutorialOnBlue; // should be a quest rule but was autom. on before
                gameInfo.NUnitsPerTeam = 3;
                log.Error("xxx OnClickAI hack forces QuestType = MkDbQuestType.TutorialBasic for testing");
                gameInfo.QuestType = MkDbQuestType.TutorialBasic;
                GveHint.ResetHints(GveHint.TutorialBasicHints);
            } else {
                SaveGameCreateDefaults(gameInfo);
                gameInfo.ResolveWildcardMatchParameters();
            }
            log.Info("OnClickAI StartAIGame " + gameInfo);
            if (MkServerQueue.StartAIGame(gameInfo) && isTutorial) {
                tutorialIsLaunched = true;
            }
        }
    }

    /// <summary>
    /// Rebuilds the pending request after each selection change with an unset user, which the
    /// invite click fills in later. Invite mode needs a non-null InvitedFriend; otherwise an
    /// auto-match request is stored.
    /// </summary>
    void ShowCreateGameInfo() {
        if (playController.UIMode == GveUI_StartGame.PlayUIMode.CreateInviteGame && InvitedFriend != null) {
            playController.PanelQueue.CreateGameInfo = MkDbGame.Create2PInviteQueueRequest(
                selectedMap, selectedFlags, selectedFlagsRequired,
                MkUser.GetNotSet(), InvitedFriend, selectedNUnitsPerTeam, GetPreferredRegion());
        } else {
            playController.PanelQueue.CreateGameInfo = MkDbGame.Create2PAutoMatchQueueRequest(
                selectedMap, selectedFlags, selectedFlagsRequired,
                MkUser.GetNotSet(), selectedNUnitsPerTeam, GetPreferredRegion());
        }
    }

    void OnClickInvite() {
        log.Error("DEPRECATED OnClickInvite() by Home 2");
    }

}
