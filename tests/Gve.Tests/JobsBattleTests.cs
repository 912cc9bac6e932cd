using System.Linq;
using Xunit;
using static PlayerSession;

/** Battle jobs, run from the Player: a new user starts Tutorial 1 from Home and plays it. */
public class JobsBattleTests : PlayerSession.Test {
    private const string Home = "GameController/CanvasStartGame/";
    private const string Chooser = "CanvasScreenCombat/PanelUnitChooser/PanelScrollRect/PanelScrollContent/Unit ";

    /** Signs a new user in and opens team select of the quest at Home's first quest button. */
    private static GveGame StartQuest(string user) {
        Boot(user + "-" + System.Guid.NewGuid().ToString("N").Substring(0, 8));
        Play("click " + Home + "PanelLogin/PanelSelectLogin/PanelSignInWithFacebook");
        WaitFor(() => Text(Home + "PanelLogin/InputFieldScreenName") != null);
        Play("click " + Home + "PanelLogin/TextButtonOK");
        WaitFor(() => Text(Home + "PanelPlay/PanelNavLeft/PanelHome/PanelHome2/PanelR/ButtonQuest1/TextTitle") != null);
        Play("click " + Home + "PanelPlay/PanelNavLeft/PanelHome/PanelHome2/PanelR/ButtonQuest1");
        WaitFor(() => Text(Home + "PanelPlay/PanelNavLeft/PanelCreateGame/PanelStartQuest/TextTitle") != null);
        Play("click " + Home + "PanelPlay/PanelNavLeft/PanelCreateGame/PanelStartGame/TextButtonPlayCancel");
        WaitFor(() => UnityEngine.GameObject.Find(Chooser + "Orc") != null);
        return GveGame.GetGame();
    }

    /** Picks three free heroes from the chooser (a tap selects, a second tap places) and locks in. */
    private static GveGame StartBattle(string user) {
        GveGame game = StartQuest(user);
        foreach (string hero in new[] { "Orc", "DarkKnight", "Warlock" }) {
            Play("click " + Chooser + hero, "click " + Chooser + hero);
        }
        Play("click CanvasScreenCombat/TextButtonLockIn");
        WaitFor(() => game.IsThisClientTeamPlacementDone && game.thisTeamUnits.Count == 3 && game.enemyTeamUnits.Count == 3);
        return game;
    }

    [Fact]
    public void PickTheTeam() {
        GveGame game = StartQuest("job-team");
        Play("click " + Chooser + "Skeleton", "click " + Chooser + "Skeleton");
        Assert.Null(UnityEngine.GameObject.Find("CanvasScreenCombat/PanelUnitButtons/Unit Skeleton")); // locked: stays out
        foreach (string hero in new[] { "Orc", "DarkKnight", "Warlock" }) {
            Play("click " + Chooser + hero, "click " + Chooser + hero);
        }
        Play("click CanvasScreenCombat/TextButtonLockIn");
        WaitFor(() => game.thisTeamUnits.Count == 3);
        Assert.Equal(new[] { "Orc", "DarkKnight", "Warlock" }, game.thisTeamUnits.Select(x => x.Character.UnityName));
    }
}
