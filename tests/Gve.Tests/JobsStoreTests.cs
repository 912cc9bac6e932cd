using System.Linq;
using Mk.Common;
using UnityEngine;
using Xunit;
using static PlayerSession;
using SkillState = GveSkillTreeData.GveSkillState;

/** Progression, store, settings, support and system jobs, run from the Player. */
public class JobsStoreTests : Test {
    private const string Canvas = "GameController/CanvasStartGame/";
    private const string Nav = Canvas + "PanelPlay/PanelNav/PanelButtonScale/";
    private const string Heroes = Canvas + "PanelPlay/PanelNavLeft/PanelHeroes/";
    private const string SkillInfo = Canvas + "PanelPlay/PanelNavLeft/PanelSkillTree/PanelSkillInfo/";
    private const string Purchase = Canvas + "PanelDialogPurchase(Clone)/";
    private const string Message = Canvas + "PanelDialog(Clone)/TextLabelMessage";

    /** A new user signed in and at Home: 20 gold, 1000 BP. */
    private static void SignIn(string job) {
        string id = System.Guid.NewGuid().ToString("N").Substring(0, 8);
        Boot("job-" + job + "-" + id);
        Play("click " + Canvas + "PanelLogin/PanelSelectLogin/PanelSignInWithFacebook");
        WaitFor(() => Text(Canvas + "PanelLogin/InputFieldScreenName") != null);
        Play("type " + Canvas + "PanelLogin/InputFieldScreenName M" + id, "click " + Canvas + "PanelLogin/TextButtonOK");
        WaitFor(() => MkLogin.ReadClientMe()?.Name == "M" + id);
    }

    /** Heroes, Viking1 (Gargos, 30 gold or 3000 BP) in the chooser, then the unlock panel's button: its purchase dialog. */
    private static void OpenHeroPurchase() {
        Play("click " + Nav + "ImageButtonHeroes", "wait 0.5", "click " + Heroes + "PanelUnitChooser/PanelScrollRect/PanelScrollContent/Unit Viking1");
        WaitFor(() => Text(Heroes + "PanelStats/TextTitle") == "Gargos");
        Play("click " + Heroes + "PanelUnlock/TextButtonUnlock");
        WaitFor(() => Text(Purchase + "PanelPurchaseSummary/TextPurchaseSummary") == "Gargos");
    }

    /** Skills, then the unlock of the skill shown, the first one (63), once the tree has its prices. */
    private static void OpenFirstSkillPurchase() {
        Play("click " + Nav + "ImageButtonSkills");
        WaitFor(() => Text(SkillInfo + "PanelPrice/PanelSilver/TextSilver") == "400");
        Play("click " + SkillInfo + "TextButtonUnlock");
    }

    [Fact]
    public void BrowseHeroesAndOpenTheUnlockOfOne() {
        SignIn("heroes");
        OpenHeroPurchase();
        Assert.Contains(Object.FindObjectsOfType<GveCharacter>(), x => x.name == "PanelCharacterUnit_Viking1" && x.gameObject.activeInHierarchy);
        Assert.Equal("30", Text(Heroes + "PanelUnlock/PanelPrice/PanelGold/TextGold"));
        Assert.Equal("-10", Text(Purchase + "PanelBuyWithGold/TextBalance"));
    }

    [Fact]
    public void UnlockTheFirstSkillWithBPMakesItsNeighboursAvailable() {
        SignIn("skills");
        OpenFirstSkillPurchase();
        WaitFor(() => Text(Purchase + "PanelBuyWithSilver/TextBalance") == "600");
        Play("click " + Purchase + "PanelBuyWithSilver/TextButtonUnlock");
        WaitFor(() => Text(SkillInfo + "PanelPrice/TextUnlocked") == "Unlocked");
        var skills = Object.FindObjectOfType<GveSkillTreeController>().AllSkills;
        GveSkillTree.GveSkill first = skills.Single(x => x.SkillNumber == 63);
        Assert.Equal(SkillState.Acquired, first.ModeState);
        Assert.All(first.ConnectedSkills, x => Assert.Equal(SkillState.Available, x.ModeState));
        Assert.Contains(skills, x => x.ModeState == SkillState.Disabled);
        GveSkillTree.GveSkill next = first.ConnectedSkills[0];
        Camera camera = Object.FindObjectsOfType<Camera>().Single(x => x.enabled && x.cullingMask == 1 << LayerMask.NameToLayer("SkillTree"));
        Vector3 at = camera.WorldToScreenPoint(next.SkillTransform.position);
        Play(System.FormattableString.Invariant($"click {Canvas}PanelPlay/PanelNavLeft/PanelSkillTree at {at.x} {at.y}"));
        WaitFor(() => Text(SkillInfo + "PanelPrice/TextUnlocked") == null);
        Assert.Same(next, Object.FindObjectOfType<GveSkillTreeController>().CurrentSelection);
    }

    [Fact]
    public void SpendGoldOnASkillButNotOnAHeroBeyondTheBalance() {
        SignIn("spend");
        OpenHeroPurchase();
        Play("click " + Purchase + "PanelBuyWithGold/TextButtonUnlock", "wait 0.5");
        Assert.Equal(20, MkLogin.ReadClientMe().NGold);
        Play("click " + Purchase + "TextButtonClose");
        OpenFirstSkillPurchase();
        WaitFor(() => Text(Purchase + "PanelBuyWithGold/TextBalance") == "18");
        Play("click " + Purchase + "PanelBuyWithGold/TextButtonUnlock");
        WaitFor(() => Text(Message) == "Skill is unlocked!");
        Assert.Equal(18, MkLogin.ReadClientMe().NGold);
    }

    [Fact]
    public void GoldPacksAreListedAndAnUnpaidPurchaseShowsTheError() {
        SignIn("iap");
        OpenHeroPurchase();
        Play("click " + Purchase + "PanelBuyWithGold/TextButtonBuyCurrency");
        string pack = Canvas + "PanelDialogBuyGold(Clone)/PanelProducts/PanelCurrencyProduct(Clone)/";
        WaitFor(() => Text(pack + "TextPrice") == "$0.99");
        Play("click " + pack + "TextButtonBuy");
        WaitFor(() => Text(Message) == "Sorry, an error occurred. Please try again later");
        Assert.Equal(20, MkLogin.ReadClientMe().NGold);
    }
}
