/*
 * Drives the signed-in Player through the home screen by clicking UI paths and polling until the
 * expected objects or texts appear. Each test signs in first. DoTheTutorialsElsewhere and the
 * Quests path are internal so other job classes can reuse them; that helper plays the tutorials
 * out through direct server posts and then syncs the client. The meetup test changes
 * Server.TEventsStart and must restore it, because that setting outlives the test.
 */
using System;
using System.Linq;
using Mk.Common;
using Mk.Common.Json;
using Mk.Common.Server;
using UnityEngine;
using Xunit;
using static PlayerSession;

/** Home and navigation jobs, run from the Player: the nav bar, quests, chests and the event board. */
public class JobsHomeTests : PlayerSession.Test {
    /// <summary>
    /// Prefix of the left-hand panels; Quests, Play and most waits below build on it.
    /// </summary>
    private const string Panels = "GameController/CanvasStartGame/PanelPlay/PanelNavLeft/";
    private const string Nav = "GameController/CanvasStartGame/PanelPlay/PanelNav/PanelButtonScale/";
    /// <summary>
    /// Internal so other job classes can reach the Home quest buttons too.
    /// </summary>
    internal const string Quests = Panels + "PanelHome/PanelHome2/PanelR/";
    private const string Play = Panels + "PanelCreateGame/PanelStartGame/TextButtonPlayCancel";
    private const string Queue = "GameController/CanvasStartGame/PanelPlay/PanelQueue/";

    [Fact]
    public void SwitchBetweenHomeHeroesSkillsAndFriends() {
        SignIn();
        // Each entry is a button name, optionally followed by ":" and a panel name when the panel
        // is not "Panel" plus the button name.
        foreach (string to in new[] { "Heroes", "Skills:PanelSkillTree", "Friends", "Home" }) {
            // The default panel is appended last, so an explicit one wins. "Heroes" gives Heroes
            // and PanelHeroes. "Skills:PanelSkillTree" splits into Skills, PanelSkillTree and
            // PanelSkills, and index 1 picks PanelSkillTree.
            string[] buttonPanel = (to + ":Panel" + to).Split(':');
            PlayerSession.Play("click " + Nav + "ImageButton" + buttonPanel[0]);
            WaitFor(() => GameObject.Find(Panels + buttonPanel[1]) != null);
            // GameObject.Find sees only active objects, so this checks that Home shows after its
            // own button and is hidden after each other one.
            Assert.Equal(to == "Home", GameObject.Find(Panels + "PanelHome") != null);
        }
    }

    [Fact]
    public void HomeShowsTheQuestsAndTheEventBoard() {
        SignIn();
        // Waiting on the first quest title makes sure the quest list has loaded before the other
        // texts are read.
        WaitFor(() => Text(Quests + "ButtonQuest1/TextTitle") == "Tutorial 1");
        Assert.Equal("Unlock a Skill", Text(Quests + "ButtonQuest4/TextDetail"));
        Assert.StartsWith("Warlord Meetup", Text(Panels + "PanelHome/PanelHome2/PanelEvents/TextTitle"));
    }

    [Fact]
    public void TheTutorialQuestLaunchesItsGame() {
        SignIn();
        PlayerSession.Play("click " + Quests + "ButtonQuest1");
        // The quest opens the start-quest panel first, so the test waits for its title before
        // clicking Play.
        WaitFor(() => Text(Panels + "PanelCreateGame/PanelStartQuest/TextTitle") != null);
        PlayerSession.Play("click " + Play);
        WaitFor(() => GameObject.Find("CanvasScreenCombat/TextButtonLockIn") != null);
    }

    [Fact]
    public void UnlockingASkillCompletesItsQuestWhoseChestPaysTheAward() {
        SignIn();
        // The fourth quest's Play leads to the skill tree, where the unlock happens.
        PlayerSession.Play("click " + Quests + "ButtonQuest4", "click " + Play);
        const string unlock = Panels + "PanelSkillTree/PanelSkillInfo/TextButtonUnlock";
        const string buyWithBP = "GameController/CanvasStartGame/PanelDialogPurchase(Clone)/PanelBuyWithSilver/";
        // Find returns null until the skill tree is open; the null-conditional and the comparison
        // with true keep the wait false until then.
        WaitFor(() => GameObject.Find(unlock)?.GetComponent<GveUI_ImageButton>().IsInteractionEnabled == true);
        PlayerSession.Play("click " + unlock);
        WaitFor(() => Text(buyWithBP + "TextBalance") == "600");
        PlayerSession.Play("click " + buyWithBP + "TextButtonUnlock");
        // Polls the server rather than the UI, so the claim below starts only once the quest is
        // completed there.
        WaitFor(() => MkServerQuests.GetQuests().Quests.Any(x => x.QuestType == MkDbQuestType.Unlock1Skills && x.IsCompleted));
        // The balance is read after the purchase and before the claim, so the reward shows as a
        // difference: with 400 here, the wait below needs 600.
        int bp = MkLogin.ReadClientMe().NSilver;
        PlayerSession.Play("click " + Nav + "ImageButtonHome", "click " + Quests + "ButtonQuest4");
        WaitFor(() => GameObject.Find(Panels + "PanelQuestReward") != null);
        PlayerSession.Play("click " + Panels + "PanelQuestReward");
        // Both the panel's quantity and the client's own balance must show the 200 award.
        WaitFor(() => Text(Panels + "PanelQuestReward/PanelGoldBP/TextQuantity") == "200" && MkLogin.ReadClientMe().NSilver == bp + 200);
        // A second click on the reward panel, after a one-second pause, closes it and leads back
        // to Home.
        PlayerSession.Play("wait 1", "click " + Panels + "PanelQuestReward");
        WaitFor(() => GameObject.Find(Panels + "PanelHome") != null);
        WaitFor(() => GameObject.Find(Quests + "ButtonQuest4/ImageCheck") != null); // claimed
        DoTheTutorialsElsewhere(); // the last tutorials claimed: the dailies move up, the button empties
        // A null title means the fourth quest button holds no quest any more.
        WaitFor(() => Text(Quests + "ButtonQuest4/TextTitle") == null);
        Assert.Null(GameObject.Find(Quests + "ButtonQuest4/ImageCheck"));
    }

    /** The tutorials done and claimed on the user's other device (their games won, a skill and the free hero unlocked), the first daily quest too; then synced, as a new start would */
    internal static void DoTheTutorialsElsewhere() {
        // The client's own user supplies the id that every post below is made for.
        IMkUser me = MkLogin.ReadClientMe();
        // Quests 1 and 2 each start their own game against the AI; the returned game id is then
        // advanced to AwardPending.
        foreach (long questId in new long[] { 1, 2 }) {
            MkDbGame game = MkDbGame.Create2PvsAI(MkDbGame.MkMapId.MidnightOld5x9, MkDbGame.MkGameFlags.None, MkDbGame.MkGameFlags.None, me, 3);
            long gameId = (long)Post(me.UserId, "queue/startAI", new { Game = game, QuestId = questId })["Game"]["GameId"];
            Post(me.UserId, "games/advance", new { GameId = gameId, MatchState = MkMatchState.AwardPending });
        }
        foreach (string product in new[] { "Skill63", "Hero.Lizard1" }) {
            Post(me.UserId, "buyProduct", new { ProductId = product, WithGold = false });
        }
        // The claims go through the server only; the client learns of them at the sync below.
        foreach (long questId in new long[] { 1, 2, 3, 4, 5, 7 }) {
            Post(me.UserId, "quests/claim", new { QuestId = questId });
        }
        // Without this sync, the client would keep showing the quests as they were.
        MkLogin.Sync(false, null);
    }

    /** Leaves the queue, on the server too (so no other test's player is matched), then back Home */
    private static void CancelSearch() {
        // Cancels from the client, then polls the server's heartbeat until it too reports Idle.
        MkServerQueue.CancelQueue();
        WaitFor(() => (int)Post(MkLogin.ReadClientMe().UserId, "queue/heartbeat", null)["QueueState"] == (int)MkQueueState.Idle);
        // Returns to Home so the quest buttons can be clicked again.
        PlayerSession.Play("click " + Nav + "ImageButtonHome");
    }

    [Fact]
    public void AMeetupIsRefusedUntilTheTutorialsAreDoneThenHasNoBotsAndADailyQuestPlaysItsHeroCount() {
        const string Meetup = Panels + "PanelHome/PanelHome2/PanelEvents/TextButtonPlay";
        // Puts the event start one minute (60000 ms) in the past, so the event board offers a
        // meetup now.
        Server.TEventsStart = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 60000;
        try {
            SignIn();
            WaitFor(() => GameObject.Find(Meetup) != null);
            PlayerSession.Play("click " + Meetup);
            WaitFor(() => Text("GameController/CanvasStartGame/PanelDialog(Clone)/TextLabelMessage") == Mks.TutorialsRequiredBeforeMeetup.V);
            // The refusal comes before any queuing, so the client stays idle.
            Assert.Equal(MkQueueState.Idle, MkServerQueue.QueueState);
            DoTheTutorialsElsewhere();
            // Once the tutorials are done, the first quest button holds a daily quest asking for 4
            // heroes.
            WaitFor(() => GameObject.Find(Meetup) != null && Text(Quests + "ButtonQuest1/TextDetail") == "Play game with 4 Heroes");
        } finally {
            // Reset in finally so that a failing wait cannot leave the event running for later
            // tests.
            Server.TEventsStart = 0;
        }
        PlayerSession.Play("click " + Meetup);
        // A meetup queues with any heroes and no bots.
        WaitFor(() => Text(Queue + "TextLabelDetail") == "Any Heroes, No Bots");
        CancelSearch();
        // The daily quest queues with its own hero count, unlike the meetup.
        PlayerSession.Play("click " + Quests + "ButtonQuest1", "click " + Play);
        WaitFor(() => Text(Queue + "TextLabelDetail") == "4 Heroes");
        CancelSearch();
    }
}
