/*
 * Runs the home page: it shows quest buttons and an events panel built from the server's quest
 * snapshot, and raises one-off hints. Each frame Update triggers hints, rebuilds the buttons from
 * the latest snapshot, and asks for a login sync at most every 300000 ms while the snapshot
 * reports an update is needed. UpdateQuests sorts quests into per-category lists, then fills the
 * buttons in a fixed order: all tutorials while any is still pending, then one each of Daily,
 * News, DailyAuto and Videos. It publishes flags read by other panels and can turn a clicked file
 * name into an action, opening a YouTube video or showing a hero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Gve;
using Mk.Common;
using Mk.Common.Gve;
using Mk.Common.Gamecore;
using Mk.Common.Json;
using Mk.Common.Server;
using UnityEngine;

public class GveUI_PanelHome: GveUI_StartGame.MainPanel {
    private static readonly MkLog log = new MkLog(typeof(GveUI_PanelHome));

    /// <summary>
    /// Group 2 holds the id. Because the leading .* is greedy, the last "YouTube." in the name is
    /// used. Example: "Intro.YouTube.abcdefghijk.png" gives "abcdefghijk"; ids shorter than 11
    /// characters do not match.
    /// </summary>
    private static readonly Regex parseFileNameYouTube = new Regex(@"(^.*YouTube\.)([-_a-zA-Z0-9]{11,})(\..*$)");
    /// <summary>
    /// Same shape for unit tags of at least 3 characters. Example: "Card.Unit.Knight.png" gives
    /// "Knight".
    /// </summary>
    private static readonly Regex parseFileNameUnit = new Regex(@"(^.*Unit\.)([-_a-zA-Z0-9]{3,})(\..*$)");
    public const bool EnableHome2 = true;
    private const bool DbgFakeQuests = false;

    private GveUI_PanelCard panelTutorial;
    private readonly GveUI_CloudSync cloudTutorial = null;

    private GveUI_PanelCard panelFreeUnits;
    private readonly GveUI_CloudSync cloudFreeUnits = null;
    /// <summary>
    /// Replaced only by UpdateFreeUnitFilter, and only with a non-empty list.
    /// </summary>
    private List<string> freeUnitTags;

    private GveUI_PanelCard panelNews;
    private readonly GveUI_CloudSync cloudNews = null;

    private GveUI_PanelEvents home2PanelEvents;
    private GameObject home2PanelR;
    private List<GveUI_QuestButton> home2QuestButtons;

    private MkDbQuest.Snapshot currentQuestSnapshot;
    /// <summary>
    /// -1 means no sync has been requested yet, so the first required update is requested at once.
    /// </summary>
    private long tElapsedLastQuestUpdateAttempt = -1;
    /// <summary>
    /// Holds one list per category, created in Init so lookups by category never miss. The lists
    /// are cleared and refilled on every UpdateQuests.
    /// </summary>
    private readonly Dictionary<MkDbQuestCategory, List<MkDbQuest>> snapshotByCategory = new Dictionary<MkDbQuestCategory, List<MkDbQuest>>();
    /// <summary>
    /// Reused buffer whose order is the order of the quest buttons.
    /// </summary>
    private readonly List<MkDbQuest> tmpQuestsForButtons = new List<MkDbQuest>();

    public static GveUI_PanelHome Create(GveUI_StartGame playController, GameObject gameObject) {
        GveUI_PanelHome panel = gameObject.AddComponent<GveUI_PanelHome>();
        panel.Init(playController);
        return panel;
    }

    public override bool IsSupportedUIMode(GveUI_StartGame.PlayUIMode mode) { return GveUI_StartGame.PlayUIMode.Home == mode; }

    public GveUI_StartGame PlayController { get { return playController; } }

    public bool IsQuestGameAvailable { get; private set; }
    public bool IsEventRecentlyStarted { get; private set; }
    public bool IsTutorialsComplete { get; private set; }

    private void Init(GveUI_StartGame playController) {
        this.playController = playController;

        // Pre-creating a list per enum value lets UpdateQuests index any quest's category
        // directly.
        foreach (MkDbQuestCategory category in Enum.GetValues(typeof(MkDbQuestCategory))) {
            snapshotByCategory[category] = new List<MkDbQuest>();
        }

        // Hides the older two-column layout and shows the PanelHome2 layout that the rest of the
        // class drives.
        GameObject panelHome = GveUtil.FindChild(gameObject, "Panel2L1R");
        GameObject panelHome2 = GveUtil.FindChild(gameObject, "PanelHome2");
        panelHome.SetActive(false);
        panelHome2.SetActive(true);
        home2PanelR = GveUtil.FindChild(panelHome2, "PanelR");
        home2QuestButtons = GveUtil.GetComponentsInChildren<GveUI_QuestButton>(home2PanelR);
        home2PanelEvents = GveUtil.FindComponent<GveUI_PanelEvents>(panelHome2, "PanelEvents");
        home2PanelEvents.Init(this);
        foreach (GveUI_QuestButton questButton in home2QuestButtons) {
            questButton.Init(playController);
        }
        // Fills the buttons immediately so they are not blank until the first Update.
        UpdateQuests(MkServerQuests.GetQuests());
        home2PanelEvents.gameObject.SetActive(true);
        home2PanelR.SetActive(true);
    }

    private void OnClickPanelAutoAction(string filePath, bool isTransition) {
        if (!ParseFilePathToAction(filePath)) {
            log.Debug("OnClickPanelAutoAction no auto-action for ", filePath);
        }
    }

    /// <summary>
    /// Only the file name is examined and the YouTube pattern wins over the unit pattern. A unit
    /// tag must equal some base character's UnityName. It returns false when nothing matches or the
    /// tag is unknown, and the unknown case is also logged as an error.
    /// </summary>
    private bool ParseFilePathToAction(string filePath) {
        string fileName = Path.GetFileName(filePath);

        // YouTube
        Match matchYouTube = parseFileNameYouTube.Match(fileName);
        if (matchYouTube.Success) {
            string youTubeId = matchYouTube.Groups[2].Value;
            string youTubeUrl = "https://www.youtube.com/watch?v=" + youTubeId;
            log.Debug("ParseFilePathToAction YouTube ", fileName, " > ", youTubeUrl);
            Application.OpenURL(youTubeUrl);
            return true;
        }

        // Unit
        Match matchUnit = parseFileNameUnit.Match(fileName);
        if (matchUnit.Success) {
            string unitTag = matchUnit.Groups[2].Value;
            foreach (MkCharacter character in GveDb.BaseCharacters) {
                if (character.UnityName.Equals(unitTag)) {
                    log.Debug("ParseFilePathToAction Unit ", fileName, " > ", unitTag);
                    PlayController.ShowHero(character.UnityName);
                    return true;
                }
            }
            log.Error("ParseFilePathToAction Unit ", fileName, " unitTag ", unitTag, " not found");
        }

        return false;
    }

    void Update() {
        // Nothing here runs until Unity initialisation is done.
        if (!MkUtil.IsUnityInitDone) {
            return;
        }

        TriggerHints();

        MkDbQuest.Snapshot currentServerSnapshot = MkServerQuests.GetQuests();
        UpdateQuests(currentServerSnapshot);

        long tNow = MkLogin.GetServerTNow();
        if (currentServerSnapshot.SyncInfo.IsUpdateRequired(tNow)) {
            // The timestamp is taken when the request is made, not when it finishes. Example: a
            // request at 1000 blocks the next one until the elapsed time passes 301000, however
            // the sync ends.
            if (tElapsedLastQuestUpdateAttempt == -1 || MkUtil.TimeElapsedMs > tElapsedLastQuestUpdateAttempt + 300000L) {
                MkLogin.Sync(false, (status) => {
                    log.Debug("Quest update required, sync status ", status);
                });
                tElapsedLastQuestUpdateAttempt = MkUtil.TimeElapsedMs;
            }
        }
    }

    /// <summary>
    /// With no snapshot version or an unknown server time (0), it returns early and the buttons
    /// keep their previous contents.
    /// </summary>
    private void UpdateQuests(MkDbQuest.Snapshot snapshot) {
        long tServerNow = MkLogin.GetServerTNow();
        if (!snapshot.SyncInfo.IsVersionSet || tServerNow == 0) {
            return;
        }
        if (currentQuestSnapshot == null || currentQuestSnapshot.SyncInfo.Version != snapshot.SyncInfo.Version) {
            log.Debug("UpdateQuests new snapshot ", snapshot);
            currentQuestSnapshot = snapshot;
        }

        foreach (List<MkDbQuest> value in snapshotByCategory.Values) {
            value.Clear();
        }

        if (snapshot.Quests != null) {
            foreach (MkDbQuest quest in snapshot.Quests) {
                snapshotByCategory[quest.QuestCategory].Add(quest);
            }
        }

        tmpQuestsForButtons.Clear();

        List<MkDbQuest> tutorials = snapshotByCategory[MkDbQuestCategory.Tutorial];

        int countActive = CountUnclaimedOrActiveIncomplete(tServerNow, tutorials);
        // While any tutorial is claimable or active and incomplete, every tutorial is shown,
        // ordered by QuestType. Otherwise the tutorial-end funnel event is logged whenever this
        // runs.
        if (countActive > 0) {
            tutorials.Sort((q1, q2) => q1.QuestType.CompareTo(q2.QuestType));
            tmpQuestsForButtons.AddRange(tutorials);
        } else {
            GveAnalytics.LogFunnel(GveAnalytics.FunnelEvents.FunnelTutorialEnd);
        }
        // Needs a non-empty snapshot. Example: five daily quests and no tutorials still yield
        // true, since no tutorial is incomplete.
        IsTutorialsComplete = (snapshot.Quests != null && snapshot.Quests.Count > 0 && tutorials.Count(x => !x.IsCompleted) == 0);

        MkDbQuest questDaily = FindQuestForUI(tServerNow, snapshotByCategory[MkDbQuestCategory.Daily], true);
        if (questDaily != null) {
            tmpQuestsForButtons.Add(questDaily);
        }
        MkDbQuest questNews = FindQuestForUI(tServerNow, snapshotByCategory[MkDbQuestCategory.News], true);
        if (questNews != null) {
            tmpQuestsForButtons.Add(questNews);
        }
        // DailyAuto passes false, so its button slot is skipped when no auto quest is claimable or
        // active.
        MkDbQuest questAuto = FindQuestForUI(tServerNow, snapshotByCategory[MkDbQuestCategory.DailyAuto], false);
        if (questAuto != null) {
            tmpQuestsForButtons.Add(questAuto);
        }
        MkDbQuest questVideos = FindQuestForUI(tServerNow, snapshotByCategory[MkDbQuestCategory.Videos], true);
        if (questVideos != null) {
            tmpQuestsForButtons.Add(questVideos);
        }

        bool isQuestGameAvailable = false;
        bool isFlashingAssigned = false;
        MkDbQuest prevQuest = null;
        // Buttons beyond the collected quests get null, which clears them.
        for (int i = 0; i < home2QuestButtons.Count; i++) {
            MkDbQuest questUI = (tmpQuestsForButtons.Count > i ? tmpQuestsForButtons[i] : null);
            home2QuestButtons[i].SetQuest(questUI);

            bool isFlashing = false;
            // At most one button flashes: the first incomplete tutorial whose preceding button
            // quest is claimed, or which is on the first button. Example: T1 claimed and T2
            // incomplete makes T2 flash; if T1 is completed but unclaimed, neither flashes.
            if (questUI != null && !isFlashingAssigned && questUI.QuestCategory == MkDbQuestCategory.Tutorial && !questUI.IsCompleted) {
                if (prevQuest == null || prevQuest.IsClaimed) { // All predecessors were claimed, so this must be next
                    isFlashing = true;
                }
            }
            home2QuestButtons[i].Flasher.IsFlashing = isFlashing;
            isFlashingAssigned |= isFlashing;

            if (questUI != null && !questUI.IsCompleted && questUI.QuestAction == MkDbQuestAction.RandomBattle) {
                isQuestGameAvailable = true;
            }

            prevQuest = questUI;
        }

        home2PanelEvents.SetEvents(snapshotByCategory[MkDbQuestCategory.Event]);
        // A quest game counts as available from an incomplete RandomBattle button quest or from
        // any event the events panel reports.
        IsQuestGameAvailable = isQuestGameAvailable || home2PanelEvents.IsEventGameAvailable;
        IsEventRecentlyStarted = home2PanelEvents.IsEventRecentlyStarted;
        currentQuestSnapshot = snapshot;
    }

    /// <summary>
    /// Counts quests needing attention: completed but unclaimed, or incomplete and active at the
    /// given server time.
    /// </summary>
    private int CountUnclaimedOrActiveIncomplete(long tServerNow, IEnumerable<MkDbQuest> quests) {
        int count = 0;
        foreach (MkDbQuest quest in quests) {
            if ((quest.IsCompleted && !quest.IsClaimed) || (!quest.IsCompleted && quest.IsActive(tServerNow))) {
                ++count;
            }
        }
        return count;
    }

    /// <summary>
    /// Scans by soonest expiry and takes the first claimable or active quest. The fallback is the
    /// last quest in the original list order, not the expiry order, and an empty list gives null.
    /// </summary>
    private MkDbQuest FindQuestForUI(long tServerNow, List<MkDbQuest> quests, bool showLastIfNoneActive) {
        List<MkDbQuest> questsByExpiration = quests.OrderBy(x => x.TExpires).ToList();
        foreach (MkDbQuest quest in questsByExpiration) {
            // Pick the first claimable quest
            if (quest.IsCompleted && !quest.IsClaimed) {
                return quest;
            }
            // Pick the first active quest
            if (quest.IsActive(tServerNow)) {
                return quest;
            }
        }

        // Otherwise pick the last quest, presumably no upcoming quests to display yet
        return (showLastIfNoneActive && quests.Count > 0 ? quests[quests.Count - 1] : null);
    }

    /// <summary>
    /// Returns a copy sorted by QuestType, leaving the input untouched.
    /// </summary>
    private List<MkDbQuest> SortQuestsUI(IEnumerable<MkDbQuest> quests) {
        List<MkDbQuest> showQuests = new List<MkDbQuest>(quests);
        showQuests.Sort((q1, q2) => q1.QuestType.CompareTo(q2.QuestType));
        return showQuests;
    }

    /// <summary>
    /// Collects the UnityNames of units free at the current server time. An empty result keeps the
    /// previous filter. The InvalidOperationException catch covers the inventory changing during
    /// enumeration.
    /// </summary>
    private void UpdateFreeUnitFilter() {
        long tServerNow = MkLogin.GetServerTNow();
        if (tServerNow != 0) {
            try {
                List<IMkUnitStats> statsInventory = new List<IMkUnitStats>(GveDb.InitBattleInventory().Values);
                List<string> nextFilter = statsInventory.Where(x => x.IsFree(tServerNow)).Select(x => x.Character.UnityName).ToList();
                if (nextFilter.Count > 0) {
                    log.Debug("UpdateFreeUnitFilter new free units filter ", nextFilter.Join(", "));
                    freeUnitTags = nextFilter;
                    cloudFreeUnits.SetFilter(freeUnitTags);
                }
            } catch (InvalidOperationException) {
                // Eat any concurrency errors: the collection may be updating while LINQ is enumerating.
            }
        }
    }

    /// <summary>
    /// The first-skill hint needs a known price, a signed-in user, and an item snapshot belonging
    /// to that same user. It fires when silver covers the price and the lockbox item is not yet
    /// owned. The welcome-bonus hint fires after the first auto match is won while ReferrerUserId
    /// is 0, and its action opens the Friends awards tab.
    /// </summary>
    private void TriggerHints() {
        long tNow = MkLogin.GetServerTNow();

        MkCloudSync<MkDbItem> itemSnapshot = MkStore.GetItemInventorySnapshot();
        MkDbProduct productSkillLockboxPlus1 = MkStore.FindProduct(GveSkillTreeController.FirstSkillProductId, MkStore.GetProductSnapshot());
        // A missing product or an unknown server time (0) leaves the price null, which skips the
        // skill hint.
        MkDbProduct.Price skillLockPrice = (productSkillLockboxPlus1 != null && tNow != 0 ? productSkillLockboxPlus1.GetPrice(tNow) : null);
        IMkUser clientMe = MkLogin.ReadClientMe();
        if (skillLockPrice != null && clientMe != null && itemSnapshot != null && itemSnapshot.UserId == clientMe.UserId) {

            bool hasSkillLockbox = (MkStore.FindItemInventory(GveSkillTreeController.FirstSkillProductId, itemSnapshot) != null);
            bool isSilverSufficient = (clientMe.NSilver >= skillLockPrice.Silver);

            if (isSilverSufficient && !hasSkillLockbox) {
                PlayController.DialogHint.TriggerHintIfNoneShown(GveHint.UnlockFirstSkill, PlayController.PanelNav.buttonSkillsHintHighlight,
                    () => PlayController.UIMode == GveUI_StartGame.PlayUIMode.SkillTree);
            }
        }

        if (clientMe != null && clientMe.IsFirstAutoMatchWon && clientMe.ReferrerUserId == 0) {
            PlayController.DialogHint.TriggerHintIfNoneShown(GveHint.WelcomeBonus, null, null, () => {
                PlayController.SetUIMode(GveUI_StartGame.PlayUIMode.Friends);
                PlayController.PanelFriends.ShowAwardsTab();
            });
        }
    }

    protected override void DoShow(GveUI_StartGame.PlayUIMode newMode) {
    }

    protected override void DoHide() {
        // Cleared on hide. The next UpdateQuests copies it again from the events panel.
        IsEventRecentlyStarted = false;
    }
}
