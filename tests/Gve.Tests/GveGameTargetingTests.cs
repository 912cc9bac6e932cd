using System.Linq;
using Mk.Common;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static PlayerSession;

/** The battle's input state machine (GveGame.6.cs): aiming an ability, tapping to cast it, panning. */
public class GveGameTargetingTests : System.IDisposable {
    private const string Login = "GameController/CanvasStartGame/PanelLogin/";

    /** Ends the battle, so no other test finds it running. */
    public void Dispose() {
        GveGame.EndMultiplayerGame();
        PlayerLoop.Reset();
    }

    /** Signs in, starts a practice game against the AI with three placeable heroes and waits for the battle. */
    private static GveGame StartBattle() {
        GveGame.EndMultiplayerGame(); // one another test left running
        Boot("targeting-" + System.Guid.NewGuid().ToString("N").Substring(0, 8));
        Play("click " + Login + "PanelSelectLogin/PanelSignInWithFacebook");
        WaitFor(() => Text(Login + "InputFieldScreenName") != null);
        Play("click " + Login + "TextButtonOK");
        WaitFor(() => MkLogin.ReadClientMe()?.Name != null);
        Play("click ButtonQuest3", "wait 1", "click TextButtonPlayCancel");
        WaitFor(() => GveGame.GetGame() != null && GameObject.Find("PanelUnitButtons") != null);
        GveGame game = GveGame.GetGame();
        var slots = Object.FindObjectsOfType<GveUI_UnitButton>().Where(b => b.transform.parent.name == "PanelUnitButtons").ToList();
        // One hero with a direction ability leads the team.
        var heroes = Object.FindObjectOfType<GveUI_UnitChooser>().Units.Where(u => u.IsOwned() || u.IsFree(game.GameInfo.TGameStart))
            .OrderByDescending(u => u.Character.Abilities.Any(a => a.TargetType == MkAttackTargetType.Direction)).Take(slots.Count).ToList();
        for (int i = 0; i < slots.Count; i++) {
            game.SetUnitListSelection(heroes[i]);
            Dispatch.Click(slots[i].gameObject);
        }
        Play("click TextButtonLockIn");
        WaitFor(() => game.CharactersAreReady, 20);
        return game;
    }

    private static void Tap(Vector3 screenPoint) {
        Input.mousePosition = screenPoint;
        Input.SetMouseButton(0, true);
        PlayerLoop.RunFrame();
        PlayerLoop.RunFrame();
        Input.SetMouseButton(0, false);
        PlayerLoop.RunFrame();
        PlayerLoop.RunFrame();
    }

    [Fact]
    public void AnAbilityAimsUntilATapCastsItAndADragPans() {
        GveGame game = StartBattle();
        GveCharacter hero = game.thisTeamUnits.First(u => u.Character.Abilities.Any(a => a.TargetType == MkAttackTargetType.Direction));
        Dispatch.Click(Object.FindObjectsOfType<GveUI_UnitButton>().First(b => b.Character == hero).gameObject);
        PlayerLoop.Run(0.5f);
        GveUI_AttackButton ability = hero.AttackPanel.buttons.First(b => b.Attack != null && b.Attack.TargetType == MkAttackTargetType.Direction);
        var center = new Vector3(Screen.width / 2, Screen.height / 2, 0);

        // Aiming shows the hint and highlights the button; a tap on the ground casts toward it and
        // ends the aim; the button is casting until the model casts the ability.
        Dispatch.Click(ability.gameObject);
        PlayerLoop.RunFrame();
        Assert.NotNull(GameObject.Find("TextAbilityHint"));
        Assert.True(ability.IsForceHighlight);
        Tap(center);
        Assert.Null(GameObject.Find("TextAbilityHint"));
        Assert.False(ability.IsForceHighlight);
        Assert.True(ability.IsCasting);
        WaitFor(() => !ability.IsCasting, 5);

        // A drag pans the view; the release ends the pan.
        Transform view = Camera.main.transform;
        Vector3 before = view.position;
        Input.mousePosition = center;
        Input.SetMouseButton(0, true);
        PlayerLoop.RunFrame();
        for (int i = 1; i <= 10; i++) {
            Input.mousePosition = center + new Vector3(0, -30 * i, 0);
            PlayerLoop.RunFrame();
        }
        Input.SetMouseButton(0, false);
        PlayerLoop.Run(0.5f);
        Assert.True((view.position - before).magnitude > 1f);
    }
}
