/*
 * Drives the whole game client through PlayerSession. Each test signs in, plays scripts of UI
 * commands such as click, tap, hold, drag and wait, waits for conditions and reads labels by scene
 * path. The helpers build on one another: LaunchQuest starts a quest from Home, StartQuest and
 * StartAIGame reach team select, and StartBattle picks three heroes and waits until both teams are
 * fielded. Some checks reach private fields by reflection, the model inside GveGame and GveDrop's
 * beacon. Some call GveGame and GveDrop directly to cause events of a match without playing them.
 */
using System.Linq;
using System.Reflection;
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.GveInterface;
using Mk.Common.Server;
using UnityEngine;
using Xunit;
using static PlayerSession;

/** Battle jobs, run from the Player: a new user starts Tutorial 1 from Home and plays it. */
public class JobsBattleTests : PlayerSession.Test {
    /// <summary>
    /// Path prefixes: Units is followed by a hero's name or a team slot such as Team0_0, and
    /// Chooser by a hero's name.
    /// </summary>
    private const string Home = "GameController/CanvasStartGame/";
    private const string Units = "CanvasScreenCombat/PanelUnitButtons/Unit ";
    private const string Chooser = "CanvasScreenCombat/PanelUnitChooser/PanelScrollRect/PanelScrollContent/Unit ";

    /** Signs a new user in and plays the quest at one of Home's quest buttons. */
    private static void LaunchQuest(int questButton) {
        // The quest's button path ends with its number, for example ButtonQuest1.
        string quest = Home + "PanelPlay/PanelNavLeft/PanelHome/PanelHome2/PanelR/ButtonQuest" + questButton;
        SignIn();
        // Each click waits first for its panel's title label to exist: the quest button here, then
        // the quest start panel before Play.
        WaitFor(() => Text(quest + "/TextTitle") != null);
        Play("click " + quest);
        WaitFor(() => Text(Home + "PanelPlay/PanelNavLeft/PanelCreateGame/PanelStartQuest/TextTitle") != null);
        Play("click " + Home + "PanelPlay/PanelNavLeft/PanelCreateGame/PanelStartGame/TextButtonPlayCancel");
    }

    /** Signs a new user in and opens team select of the quest at Home's first quest button. */
    private static GveGame StartQuest() {
        LaunchQuest(1);
        // Team select is open once the chooser shows the Orc.
        WaitFor(() => GameObject.Find(Chooser + "Orc") != null);
        return GveGame.GetGame();
    }

    /** Signs a new user in and opens team select of a 3-hero game against the AI (Play, Only Bots). */
    private static GveGame StartAIGame() {
        const string Options = Home + "PanelPlay/PanelNavLeft/PanelCreateGame/PanelCreateGameOptions/";
        SignIn();
        Play("click " + Home + "PanelPlay/PanelQueue/ImageButtonPlay");
        WaitFor(() => Text(Options + "PanelOpponent/PanelSpinner/ItemMenu/Text") != null);
        // Each spinner is opened and one of its drop-down items clicked: Only Bots for the
        // opponent and 3 for the number of heroes. Then the game is started.
        Play("click " + Options + "PanelOpponent/PanelSpinner/ItemMenu", "click " + Options + "PanelOpponent/PanelSpinner/ItemMenu/PanelDropDown/Item 2 Only Bots",
            "click " + Options + "PanelNUnits/PanelSpinner/ItemMenu", "click " + Options + "PanelNUnits/PanelSpinner/ItemMenu/PanelDropDown/Item 1 3",
            "click " + Home + "PanelPlay/PanelNavLeft/PanelCreateGame/PanelStartGame/TextButtonPlayCancel");
        WaitFor(() => GameObject.Find(Chooser + "Orc") != null);
        return GveGame.GetGame();
    }

    /** Picks three free heroes from the chooser (a tap selects, a second tap places) and locks in. */
    private static GveGame StartBattle(bool vsAI = false) {
        GveGame game = vsAI ? StartAIGame() : StartQuest();
        foreach (string hero in new[] { "Orc", "DarkKnight", "Warlock" }) {
            // The first tap selects the hero and the second places it.
            Play("click " + Chooser + hero, "click " + Chooser + hero);
        }
        Play("click CanvasScreenCombat/TextButtonLockIn");
        // Waits until this client's placement is done and both teams have three units.
        WaitFor(() => game.IsThisClientTeamPlacementDone && game.thisTeamUnits.Count == 3 && game.enemyTeamUnits.Count == 3);
        return game;
    }

    [Fact]
    public void PickTheTeam() {
        GveGame game = StartQuest();
        foreach (string hero in new[] { "Orc", "DarkKnight", "Warlock" }) {
            Play("click " + Chooser + hero, "click " + Chooser + hero);
        }
        // The Skeleton is locked, so its two taps do not field it.
        Play("click " + Chooser + "Skeleton", "click " + Chooser + "Skeleton");
        Assert.Null(GameObject.Find(Units + "Skeleton")); // locked: stays out
        // Unlock opens a purchase dialog, which is closed without buying.
        Play("click CanvasScreenCombat/PanelUnlock/TextButtonUnlock", "wait 0.5", "click CanvasScreenCombat/PanelDialogPurchase(Clone)/TextButtonClose");
        Assert.False(GameObject.Find(Chooser + "Orc").GetComponent<GveUI_ImageButton>().IsInteractionEnabled); // placed: not to be picked again
        Play("click CanvasScreenCombat/TextButtonLockIn");
        WaitFor(() => game.thisTeamUnits.Count == 3);
        // The team is the three placed heroes, in pick order.
        Assert.Equal(new[] { "Orc", "DarkKnight", "Warlock" }, game.thisTeamUnits.Select(x => x.Character.UnityName));
    }

    [Fact]
    public void CommandAUnitToMove() {
        GveGame game = StartBattle();
        GveCharacter unit = game.thisTeamUnits[0];
        // The goal is 8 units along world z from the first hero; its screen point is where the tap
        // lands.
        Vector3 goal = unit.transform.position + new Vector3(0, 0, 8);
        Vector3 at = Camera.main.WorldToScreenPoint(goal);
        // Selects the first unit's button, then taps the goal.
        Play("click " + Units + "Team0_0", "tap " + at.x + " " + at.y);
        WaitFor(() => (unit.transform.position - goal).magnitude < 1f, 5);
        Vector3 view = Camera.main.transform.position;
        // Dragging 300 pixels up from the screen's centre must move the camera by more than a
        // unit.
        Play("drag 960 540 to 960 240", "wait 0.5"); // a drag pans the view
        Assert.True((Camera.main.transform.position - view).magnitude > 1f);
        Play("click CanvasScreenCombat/PanelMiniMap", "click CanvasScreenCombat/PanelMiniMap", "wait 0.6"); // a double tap zooms in
        // Compared to 3 decimal places.
        Assert.Equal(0.49f, GveCamera.GveCameraPinchZoom.GetCurrentZoom(), 3);
    }

    [Fact]
    public void LongPressAUnitShowsItsStats() {
        GveGame game = StartBattle(true);
        Assert.Null(GameObject.Find("CanvasScreenCombat/PanelCharacter/TextButtonClose"));
        // Holding the second unit's button for 0.5 opens that hero's stats panel.
        Play("hold " + Units + "Team0_1 0.5");
        Assert.Equal(game.thisTeamUnits[1].Character.UIName, Text("CanvasScreenCombat/PanelCharacter/PanelStats/TextTitle"));
        Play("click CanvasScreenCombat/PanelCharacter/TextButtonClose");
        Assert.Null(GameObject.Find("CanvasScreenCombat/PanelCharacter/TextButtonClose"));
    }

    [Fact]
    public void QuitTheBattleFromSettings() {
        StartBattle(true);
        // Goes through Settings, then Exit Battle, then OK in the confirm dialog; each wait lets
        // the next panel open.
        Play("click CanvasScreenCombat/ButtonSettings", "wait 0.1", "click CanvasSettings/PanelBattle/TextButtonExitBattle", "wait 0.1",
            "click CanvasSettings/PanelDialog(Clone)/TextButtonOK");
        // Home is back once no game exists and the silver label shows.
        WaitFor(() => GveGame.GetGame() == null && Text(Home + "PanelPlay/PanelQueue/PanelAvailableCurrency/TextSilver") != null);
    }

    [Fact]
    public void CastAnAbilityAtATarget() {
        GveGame game = StartBattle(true);
        GveCharacter orc = game.thisTeamUnits[0];
        const string Ability = "CanvasScreenCombat/PanelCombatButtons/AbilityPanel_Team0_0/AttackButton0"; // ChaosSmash
        // Selects the Orc, then its first ability button, which starts aiming.
        Play("click " + Units + "Team0_0", "wait 0.3", "click " + Ability);
        GveUI_AttackButton button = GameObject.Find(Ability).GetComponent<GveUI_AttackButton>();
        Assert.True(button.IsForceHighlight && GameObject.Find("TextAbilityHint") != null); // aiming
        Vector3 start = orc.transform.position;
        Vector3 at = Camera.main.WorldToScreenPoint(start + new Vector3(5, 0, 0));
        // Clicks the third unit's button, then taps 5 units to the Orc's right, and that tap is
        // taken as the aim point.
        Play("click " + Units + "Team0_2", "tap " + at.x + " " + at.y);
        Assert.False(button.IsForceHighlight || GameObject.Find("TextAbilityHint") != null); // the tap ended the aim
        WaitFor(() => orc.StatSnapshot.Abilities.Any(x => x.Attack.UnityName == "ChaosSmash_Orc" && x.TCooldownDoneMs > 0), 3); // cast: cooling down
        // The Orc must land within 1.5 units of a point 14 units along +x from where it started,
        // farther than the 5-unit aim point.
        WaitFor(() => (orc.transform.position - start - new Vector3(14, 0, 0)).magnitude < 1.5f, 3); // leapt along the aim, its range away
    }

    [Fact]
    public void VictoryAwardsBPAndOffersABoost() {
        GveGame game = StartBattle(true);
        const string Screen = "CanvasScreenCombat/PanelVictoryDefeat/";
        // Calls victory directly instead of fighting for it.
        game.ExecuteVictoryDefeat(true, false, 0); // as the last enemy falls
        WaitFor(() => Text(Screen + "PanelScreen1/TextVictoryDefeat") == "VICTORY");
        Play("wait 0.5", "click " + Screen + "PanelScreen1/TextButtonContinue");
        Assert.Equal("Total BP Earned +100   Boost +0", Text(Screen + "PanelScreen2/TextSummary")); // base: no first win against the AI
        Assert.StartsWith("vs AI\n", Text(Screen + "PanelScreen2/TextDetails"));
        Play("click " + Screen + "PanelScreen2/TextButtonAddBoost");
        // The boost dialog's first product reads 24 Hours.
        Assert.Equal("24 Hours", Text("CanvasScreenCombat/PanelDialogProducts(Clone)/PanelHLayout/PanelProduct1/TextDetail1"));
        Play("click CanvasScreenCombat/PanelDialogProducts(Clone)/TextButtonClose", "wait 0.5", "click " + Screen + "PanelScreen2/TextButtonContinue");
        // The silver balance must reach exactly 1100 once the client is home.
        WaitFor(() => GveGame.GetGame() == null && Mk.Common.MkLogin.ReadClientMe().NSilver == 1100); // home, awarded
        // The one-game quest completes.
        WaitFor(() => MkServerQuests.GetQuests().Quests.Single(x => x.QuestType == MkDbQuestType.Play1Game).IsCompleted);
        Assert.False(MkServerQuests.GetQuests().Quests.Single(x => x.QuestType == MkDbQuestType.Play1GameNUnits).IsCompleted); // with 4 heroes, not 3
    }

    [Fact]
    public void TheBasicTutorialGuidesTheFirstMove() {
        StartBattle();
        const string Hint = "CanvasScreenCombat/PanelDialogHint(Clone)/PanelHint/";
        // The basic tutorial's first hint explains the team size.
        WaitFor(() => Text(Hint + "TextHint") == "You will control three Heroes for this tutorial. Regular games vary from 2-5.");
        Play("click " + Hint + "TextButtonOK", "click " + Units + "Team0_0");
        // After OK and selecting the first unit, the next hint asks for the move; the wait allows
        // up to 6 for it.
        WaitFor(() => Text(Hint + "TextHint") == "Tap the spinning circle to move your Hero outside your base.", 6);
        Assert.NotNull(GameObject.Find("TutorialMarker")); // the circle to tap
    }

    [Fact]
    public void TheAbilitiesTutorialFieldsTheHeroesItsStepsLead() {
        LaunchQuest(2);
        // The tutorial fields its own team, so there is no team select and the helper chain is not
        // used.
        WaitFor(() => GveGame.GetGame()?.thisTeamUnits.Count == 3); // no team select: the team is the tutorial's
        Assert.Equal(new[] { "Orc", "DarkKnight", "Warlock" }, GveGame.GetGame().thisTeamUnits.Select(x => x.Character.UnityName));
        const string Hint = "CanvasScreenCombat/PanelDialogHint(Clone)/PanelHint/TextHint";
        WaitFor(() => Text(Hint)?.StartsWith("Each Hero has three Abilities.") == true);
        // Holding the third ability button for 2 shows its description, which advances the hint.
        Play("click " + Units + "Team0_0", "hold CanvasScreenCombat/PanelCombatButtons/AbilityPanel_Team0_0/AttackButton2 2"); // Cataclysm's description
        WaitFor(() => Text(Hint) == "Good! Now drag the ground until you see an Enemy.");
        WaitFor(() => GveGame.GetGame().enemyTeamUnits[0].IsRendered, 2); // the enemy the tutorial reveals is seen, far from the heroes
    }

    [Fact]
    public void APvPSearchWaitsForAnOpponentThroughAPause() {
        const string Options = Home + "PanelPlay/PanelNavLeft/PanelCreateGame/PanelCreateGameOptions/PanelOpponent/PanelSpinner/ItemMenu";
        SignIn();
        // Opens the options, picks No Bots and starts a search against players only.
        Play("click " + Home + "PanelPlay/PanelQueue/ImageButtonPlay", "wait 0.5", "click " + Options,
            "click " + Options + "/PanelDropDown/Item 1 No Bots", "click " + Home + "PanelPlay/PanelNavLeft/PanelCreateGame/PanelStartGame/TextButtonPlayCancel");
        WaitFor(() => Text(Home + "PanelPlay/PanelQueue/TextLabelStatus") == "Searching for matched game...");
        // Pauses the app for one second of player-loop time, then resumes and runs two more.
        PlayerLoop.ApplicationPause(true); // Photon is disconnected while paused
        PlayerLoop.Run(1f);
        PlayerLoop.ApplicationPause(false);
        PlayerLoop.Run(2f);
        Assert.Null(GveGame.GetGame()); // nobody else joins: no battle starts
        Assert.Equal("Searching for matched game...", Text(Home + "PanelPlay/PanelQueue/TextLabelStatus"));
        // Pressing Play again reopens the options, where the same start button now cancels the
        // search.
        Play("click " + Home + "PanelPlay/PanelQueue/ImageButtonPlay", "wait 0.5", // cancel: leave the server's queue to the other tests
            "click " + Home + "PanelPlay/PanelNavLeft/PanelCreateGame/PanelStartGame/TextButtonPlayCancel");
        // Waits until the client's queue state leaves Queuing.
        WaitFor(() => Mk.Common.Server.MkServerQueue.QueueState != Mk.Common.MkQueueState.Queuing);
    }

    [Fact]
    public void AnOrbCarriedHomeFillsTheStashAndEquipGivesItToTheUnit() {
        GveGame game = StartBattle(true);
        GveCharacter warlock = game.thisTeamUnits[2];
        int nBonuses = warlock.StatSnapshot.Bonuses.Count;
        // The private model is read by reflection so that the next drop can be set.
        MkGame model = (MkGame)typeof(GveGame).GetField("game", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
        model.TutorialCreateDrop = MkDropLocation.CreateTeam(warlock.Team.DropReturnLocation.Position + new MkVector3(2, 0, 0), 0, 0, true); // beside home, not 10 s away
        // Waits for the drop to appear in the scene.
        WaitFor(() => Object.FindObjectOfType<GveDrop>() != null, 2);
        Vector3 at = Camera.main.WorldToScreenPoint(Object.FindObjectOfType<GveDrop>().transform.position);
        // Selects the Warlock, the third hero, and taps the drop.
        Play("click " + Units + "Team0_2", "tap " + at.x + " " + at.y);
        WaitFor(() => Text("CanvasScreenCombat/ButtonStashTop/TextOverlay") == "1", 5); // picked up at home: returned
        Play("click CanvasScreenCombat/ButtonStashTop");
        // The stash holds one item, shown as 1.
        Assert.Equal("1", Text("CanvasScreenCombat/PanelStash/PanelScrollRect/PanelScrollContent/ItemButton/TextOverlay"));
        Play("click CanvasScreenCombat/TextButtonEquipItem");
        // Equipping adds one bonus to the Warlock and clears the stash count label.
        WaitFor(() => warlock.StatSnapshot.Bonuses.Count == nBonuses + 1 && string.IsNullOrEmpty(Text("CanvasScreenCombat/ButtonStashTop/TextOverlay")), 2); // the stash is spent
    }

    [Fact]
    public void AnOrbTakenFromItsCarrierFollowsTheNewOne() {
        GveGame game = StartBattle(true);
        GveCharacter orc = game.thisTeamUnits[0], darkKnight = game.thisTeamUnits[1];
        foreach (GveCharacter carrier in new[] { orc, darkKnight }) { // handed on within a turn, as the model's drop action tells it
            // Drop 99 is reported as carried, first by the Orc, then by the DarkKnight, with no
            // player loop run in between.
            GveDrop.UpdateDropState(0, new MkGameAction2Drops.ActionDropState(99, MkDropType.DropType1, false, 0, MkDropCarryState.Carried,
                carrier.Character.Id, MkVector2.zero), carrier, carrier.transform.position);
        }
        PlayerLoop.Run(3f);
        Vector3 gap = Object.FindObjectOfType<GveDrop>().transform.position - darkKnight.transform.position;
        Assert.True(new Vector2(gap.x, gap.z).magnitude < 2f); // at the DarkKnight, not left where the Orc had it
        Vector3 secured = darkKnight.transform.position + new Vector3(0, 0, 4);
        // The drop is now secured with no carrier, 4 units along z from the DarkKnight.
        GveDrop.UpdateDropState(0, new MkGameAction2Drops.ActionDropState(99, MkDropType.DropType1, false, 0, MkDropCarryState.Secured,
            MkId.NotSet, MkVector2.zero), null, secured);
        PlayerLoop.Run(5f);
        // dropBeacon is private, hence the reflection.
        GameObject beacon = (GameObject)typeof(GveDrop).GetField("dropBeacon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Object.FindObjectOfType<GveDrop>());
        // Uses the secured point's x and z at height 0, and the stub's exact Equals makes this an
        // exact match.
        Assert.Equal(new Vector3(secured.x, 0, secured.z), beacon.transform.position); // stays where the orb was secured
    }
}
