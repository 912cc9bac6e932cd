using System;
using System.Linq;
using Mk.Common;
using Mk.Common.Server;
using UnityEngine;
using Xunit;
using static PlayerSession;

/** Home and navigation jobs, run from the Player: the nav bar, quests, chests and the event board. */
public class JobsHomeTests : PlayerSession.Test {
    private const string Panels = "GameController/CanvasStartGame/PanelPlay/PanelNavLeft/";
    private const string Nav = "GameController/CanvasStartGame/PanelPlay/PanelNav/PanelButtonScale/";
    private const string Quests = Panels + "PanelHome/PanelHome2/PanelR/";
    private const string Play = Panels + "PanelCreateGame/PanelStartGame/TextButtonPlayCancel";

    [Fact]
    public void SwitchBetweenHomeHeroesSkillsAndFriends() {
        SignIn();
        foreach (string to in new[] { "Heroes", "Skills:PanelSkillTree", "Friends", "Home" }) {
            string[] buttonPanel = (to + ":Panel" + to).Split(':');
            PlayerSession.Play("click " + Nav + "ImageButton" + buttonPanel[0]);
            WaitFor(() => GameObject.Find(Panels + buttonPanel[1]) != null);
            Assert.Equal(to == "Home", GameObject.Find(Panels + "PanelHome") != null);
        }
    }

    [Fact]
    public void HomeShowsTheQuestsAndTheEventBoard() {
        SignIn();
        WaitFor(() => Text(Quests + "ButtonQuest1/TextTitle") == "Tutorial 1");
        Assert.Equal("Unlock a Skill", Text(Quests + "ButtonQuest4/TextDetail"));
        Assert.StartsWith("Warlord Meetup", Text(Panels + "PanelHome/PanelHome2/PanelEvents/TextTitle"));
    }

    [Fact]
    public void TheTutorialQuestLaunchesItsGame() {
        SignIn();
        PlayerSession.Play("click " + Quests + "ButtonQuest1");
        WaitFor(() => Text(Panels + "PanelCreateGame/PanelStartQuest/TextTitle") != null);
        PlayerSession.Play("click " + Play);
        WaitFor(() => GameObject.Find("CanvasScreenCombat/TextButtonLockIn") != null);
    }

    [Fact]
    public void UnlockingASkillCompletesItsQuestWhoseChestPaysTheAward() {
        SignIn();
        PlayerSession.Play("click " + Quests + "ButtonQuest4", "click " + Play);
        const string unlock = Panels + "PanelSkillTree/PanelSkillInfo/TextButtonUnlock";
        const string buyWithBP = "GameController/CanvasStartGame/PanelDialogPurchase(Clone)/PanelBuyWithSilver/";
        WaitFor(() => GameObject.Find(unlock)?.GetComponent<GveUI_ImageButton>().IsInteractionEnabled == true);
        PlayerSession.Play("click " + unlock);
        WaitFor(() => Text(buyWithBP + "TextBalance") == "600");
        PlayerSession.Play("click " + buyWithBP + "TextButtonUnlock");
        WaitFor(() => MkServerQuests.GetQuests().Quests.Any(x => x.QuestType == MkDbQuestType.Unlock1Skills && x.IsCompleted));
        int bp = MkLogin.ReadClientMe().NSilver;
        PlayerSession.Play("click " + Nav + "ImageButtonHome", "click " + Quests + "ButtonQuest4");
        WaitFor(() => GameObject.Find(Panels + "PanelQuestReward") != null);
        PlayerSession.Play("click " + Panels + "PanelQuestReward");
        WaitFor(() => Text(Panels + "PanelQuestReward/PanelGoldBP/TextQuantity") == "200" && MkLogin.ReadClientMe().NSilver == bp + 200);
        PlayerSession.Play("wait 1", "click " + Panels + "PanelQuestReward");
        WaitFor(() => GameObject.Find(Panels + "PanelHome") != null);
    }

    [Fact]
    public void AMeetupIsRefusedUntilTheTutorialsAreDone() {
        Server.TEventsStart = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 60000;
        try {
            SignIn();
            WaitFor(() => GameObject.Find(Panels + "PanelHome/PanelHome2/PanelEvents/TextButtonPlay") != null);
        } finally {
            Server.TEventsStart = 0;
        }
        PlayerSession.Play("click " + Panels + "PanelHome/PanelHome2/PanelEvents/TextButtonPlay");
        WaitFor(() => Text("GameController/CanvasStartGame/PanelDialog(Clone)/TextLabelMessage") == Mks.TutorialsRequiredBeforeMeetup.V);
        Assert.Equal(MkQueueState.Idle, MkServerQueue.QueueState);
    }
}
