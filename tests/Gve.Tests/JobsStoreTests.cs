/*
 * Drives the signed-in game through the Player's commands and checks the hero and skill stores,
 * gold packs, settings, support links, menu music, friend invites, the back key and the hidden
 * debug tools. Each test signs in a fresh account through PlayerSession. It then finds objects by
 * hierarchy paths built from the constants, clicks, and waits frame by frame until the expected
 * text or state shows. A purchase dialog's balance is what would remain after paying, so the
 * asserted numbers follow from the new account's 20 gold. WithOutput captures console output so
 * log, OpenURL and analytics lines can be checked, and OpenSettings puts back the settings the
 * tests change.
 */
using System.IO;
using System.Linq;
using Mk.Common;
using Mk.Common.Json;
using Mk.Common.Server;
using psai.net;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static PlayerSession;
using SkillState = GveSkillTreeData.GveSkillState;

/** Progression, store, settings, support and system jobs, run from the Player. */
public class JobsStoreTests : Test {
    /// <summary>
    /// Paths are joined by plain concatenation, so each prefix ends in '/' and GameObject.Find gets
    /// a full path from the root. Find returns only active objects, which is how the tests tell a
    /// closed panel (null) from an open one.
    /// </summary>
    private const string Canvas = "GameController/CanvasStartGame/";
    private const string Nav = Canvas + "PanelPlay/PanelNav/PanelButtonScale/";
    private const string Heroes = Canvas + "PanelPlay/PanelNavLeft/PanelHeroes/";
    private const string SkillInfo = Canvas + "PanelPlay/PanelNavLeft/PanelSkillTree/PanelSkillInfo/";
    /// <summary>
    /// "(Clone)" is the name the engine gives an instantiated prefab, so these paths match dialogs
    /// created at run time.
    /// </summary>
    private const string Purchase = Canvas + "PanelDialogPurchase(Clone)/";
    private const string Message = Canvas + "PanelDialog(Clone)/TextLabelMessage";
    private const string Settings = "CanvasSettings/";
    /** GveMusic's menu volume, -10 dB. */
    private const float MusicMainVolume = 0.31622776f;


    /** Heroes, Viking1 (Gargos, 30 gold or 3000 BP) in the chooser, then the unlock panel's button: its purchase dialog. */
    private static void OpenHeroPurchase() {
        // The half-second wait gives the heroes panel frames to open before the chooser entry is
        // clicked. The title check then confirms the selection before the unlock button is
        // pressed.
        Play("click " + Nav + "ImageButtonHeroes", "wait 0.5", "click " + Heroes + "PanelUnitChooser/PanelScrollRect/PanelScrollContent/Unit Viking1");
        WaitFor(() => Text(Heroes + "PanelStats/TextTitle") == "Gargos");
        Play("click " + Heroes + "PanelUnlock/TextButtonUnlock");
        // The summary naming the hero shows the dialog is filled in; callers read its balances
        // only after this returns.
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
        SignIn();
        OpenHeroPurchase();
        // Picks the chooser's character object for Viking1 by name and requires it to be shown.
        Assert.Contains(Object.FindObjectsOfType<GveCharacter>(), x => x.name == "PanelCharacterUnit_Viking1" && x.gameObject.activeInHierarchy);
        Assert.Equal("30", Text(Heroes + "PanelUnlock/PanelPrice/PanelGold/TextGold"));
        // Balance is gold minus price: the new account's 20 gold against a price of 30 leaves -10.
        // That is why the gold unlock of this hero cannot go through later.
        Assert.Equal("-10", Text(Purchase + "PanelBuyWithGold/TextBalance"));
    }

    [Fact]
    public void UnlockTheFirstSkillWithBPMakesItsNeighboursAvailable() {
        SignIn();
        OpenFirstSkillPurchase();
        // A silver balance of 600 against the price of 400 means the account starts with 1000 BP.
        WaitFor(() => Text(Purchase + "PanelBuyWithSilver/TextBalance") == "600");
        // Output is captured around the purchase so the analytics line can be matched. It has to
        // be read inside the job, before the console is put back.
        WithOutput(output => {
            Play("click " + Purchase + "PanelBuyWithSilver/TextButtonUnlock");
            WaitFor(() => Text(SkillInfo + "PanelPrice/TextUnlocked") == "Unlocked");
            Assert.Matches("Analytics [0-9]+ Product.BuyWithBP Skill63=400", output.ToString());
        });
        // After the purchase the bought skill is Acquired and every skill connected to it is
        // Available. At least one skill stays Disabled, so the whole tree did not open up.
        var skills = Object.FindObjectOfType<GveSkillTreeController>().AllSkills;
        GveSkillTree.GveSkill first = skills.Single(x => x.SkillNumber == 63);
        Assert.Equal(SkillState.Acquired, first.ModeState);
        Assert.All(first.ConnectedSkills, x => Assert.Equal(SkillState.Available, x.ModeState));
        Assert.Contains(skills, x => x.ModeState == SkillState.Disabled);
        GveSkillTree.GveSkill next = first.ConnectedSkills[0];
        // The skill tree is drawn by its own camera. The one that is enabled and culls exactly the
        // SkillTree layer turns the neighbour's world position into the screen point the Player
        // clicks.
        Camera camera = Object.FindObjectsOfType<Camera>().Single(x => x.enabled && x.cullingMask == 1 << LayerMask.NameToLayer("SkillTree"));
        Vector3 at = camera.WorldToScreenPoint(next.SkillTransform.position);
        // Invariant formatting writes the coordinates with '.' as the decimal point whatever the
        // machine's culture.
        Play(System.FormattableString.Invariant($"click {Canvas}PanelPlay/PanelNavLeft/PanelSkillTree at {at.x} {at.y}"));
        // The neighbour is not bought, so the Unlocked label goes away once it is selected. The
        // controller's selection must then be that very skill object.
        WaitFor(() => Text(SkillInfo + "PanelPrice/TextUnlocked") == null);
        Assert.Same(next, Object.FindObjectOfType<GveSkillTreeController>().CurrentSelection);
    }

    [Fact]
    public void SpendGoldOnASkillButNotOnAHeroBeyondTheBalance() {
        SignIn();
        OpenHeroPurchase();
        // Clicking the gold unlock with a negative balance must not charge anything: gold is still
        // 20 half a second later.
        Play("click " + Purchase + "PanelBuyWithGold/TextButtonUnlock", "wait 0.5");
        Assert.Equal(20, MkLogin.ReadClientMe().NGold);
        Play("click " + Purchase + "TextButtonClose");
        OpenFirstSkillPurchase();
        // A balance of 18 means the skill costs 2 gold. After the unlock the account holds exactly
        // 18, confirming that the shown balance is what remains.
        WaitFor(() => Text(Purchase + "PanelBuyWithGold/TextBalance") == "18");
        Play("click " + Purchase + "PanelBuyWithGold/TextButtonUnlock");
        WaitFor(() => Text(Message) == "Skill is unlocked!");
        Assert.Equal(18, MkLogin.ReadClientMe().NGold);
    }

    [Fact]
    public void GoldPacksAreListedAnUnpaidPurchaseShowsTheErrorAndAPaidOneUnlocksTheHeroNoLongerForSale() {
        SignIn();
        OpenHeroPurchase();
        // Buy currency opens the gold packs dialog on top of the hero purchase; the first pack's
        // price appearing means the products are listed.
        Play("click " + Purchase + "PanelBuyWithGold/TextButtonBuyCurrency");
        string pack = Canvas + "PanelDialogBuyGold(Clone)/PanelProducts/PanelCurrencyProduct(Clone)/";
        WaitFor(() => Text(pack + "TextPrice") == "$0.99");
        // TestPurchasesSucceed is not yet set here, so the store purchase fails, the error message
        // shows and no gold is added.
        Play("click " + pack + "TextButtonBuy");
        WaitFor(() => Text(Message) == "Sorry, an error occurred. Please try again later");
        Assert.Equal(20, MkLogin.ReadClientMe().NGold);
        // RedeemGold reports through a callback, so the status is polled until it arrives, and the
        // server answers ErrorUnavailable for this receipt.
        MkServerStatus? redeemed = null;
        MkStore.RedeemGold(MkProductIAP.AllGoldProducts[0], "unpaid", x => redeemed = x); // a receipt the store never paid for
        WaitFor(() => redeemed != null);
        Assert.Equal(MkServerStatus.ErrorUnavailable, redeemed);
        // From here store purchases succeed, so the same pack now adds gold.
        StoreController.TestPurchasesSucceed = true;
        // OK dismisses the error dialog before buy currency is clicked again on the still-open
        // purchase dialog.
        Play("click " + Canvas + "PanelDialog(Clone)/TextButtonOK", "click " + Purchase + "PanelBuyWithGold/TextButtonBuyCurrency");
        WaitFor(() => Text(pack + "TextPrice") == "$0.99");
        Play("click " + pack + "TextButtonBuy");
        WaitFor(() => Text(Message) == Mks.BuyGoldSuccess.V);
        Play("click " + Canvas + "PanelDialog(Clone)/TextButtonOK");
        // A balance of 90 with the hero at 30 means 120 gold, so the pack added 100 to the
        // starting 20.
        WaitFor(() => Text(Purchase + "PanelBuyWithGold/TextBalance") == "90");
        Play("click " + Purchase + "PanelBuyWithGold/TextButtonUnlock");
        WaitFor(() => Text(Message) == "Unit is unlocked!");
        // After the unlock the hero stays selected and its unlock button is gone, since an owned
        // hero is no longer offered.
        Play("click " + Canvas + "PanelDialog(Clone)/TextButtonOK", "wait 0.2");
        Assert.Equal("Gargos", Text(Heroes + "PanelStats/TextTitle"));
        Assert.Null(GameObject.Find(Heroes + "PanelUnlock/TextButtonUnlock"));
    }

    /** Plays job with the console (the game's log, the engine's OpenURL and the analytics lines) written to its output. */
    private static void WithOutput(System.Action<StringWriter> job) {
        // The current writer is kept so the finally block can restore it even if the job throws.
        // Without that, a failed test would leave later output going into this StringWriter.
        TextWriter console = System.Console.Out;
        var output = new StringWriter();
        System.Console.SetOut(output);
        try {
            // The job gets the writer itself so it can read what was written so far at any point,
            // not only at the end.
            job(output);
        } finally {
            System.Console.SetOut(console);
        }
    }

    /** Home's settings button; the settings are kept in a file, so the test puts them back. */
    private static void OpenSettings(System.Action job) {
        // Taken before the panel opens, so the values put back are those from before the test's
        // clicks.
        MkDbSettings before = MkSettings.GetCopy();
        try {
            Play("click " + Canvas + "PanelPlay/PanelQueue/ButtonSettings");
            WaitFor(() => Text(Settings + "TextScreenName") != null);
            job();
        } finally {
            // Only the four settings these tests change are put back, from the copy taken at the
            // start.
            MkSettings.Sound = before.Sound;
            MkSettings.Music = before.Music;
            MkSettings.MusicVolume = before.MusicVolume;
            MkSettings.Invites = before.Invites;
        }
    }

    [Fact]
    public void SoundAndInvitesChangeLocallyAndAnInvitesChangeIsSentOnClose() {
        SignIn();
        OpenSettings(() => WithOutput(output => {
            // Both values are read first so the test works whatever the saved settings were. The
            // clicks must flip each one locally before the panel closes.
            bool sound = MkSettings.Sound, invites = MkSettings.Invites;
            Play("click " + Settings + "PanelRowSound/CheckboxButton", "click " + Settings + "PanelRowInvites/CheckboxButton");
            Assert.Equal((!sound, !invites), (MkSettings.Sound, MkSettings.Invites));
            // The current user object is kept so the wait below can see a new one arrive after the
            // change is sent.
            IMkUser me = MkLogin.ReadClientMe();
            Play("click " + Settings + "TextButtonClose");
            Assert.Null(Text(Settings + "TextScreenName"));
            // The log line shows the old invites value and then the new one; the bools print as
            // True or False.
            Assert.Matches("server settings changed, updating: .* invites " + invites + " != .* invites " + !invites, output.ToString());
            // Interface != compares references, so this waits until ReadClientMe returns a
            // different user object.
            WaitFor(() => MkLogin.ReadClientMe() != me);
        }));
    }

    [Fact]
    public void HelpAndPrivacyOpenTheirPagesAndFeedbackMailsTheReportId() {
        SignIn();
        OpenSettings(() => WithOutput(output => {
            // Help and privacy log their OpenURL at once and are checked directly. The feedback
            // mail is waited for, up to 5 seconds, because it appears later.
            Play("click " + Settings + "PanelRowHelp/TextButton", "click " + Settings + "PanelRowPrivacy/TextButton", "click " + Settings + "PanelRowFeedback/TextButton");
            Assert.Contains("OpenURL: http://game-site.example/help/", output.ToString());
            Assert.Contains("OpenURL: http://game-site.example/privacy/", output.ToString());
            WaitFor(() => output.ToString().Contains("OpenURL: mailto:support@game-site.example?subject="), 5);
            // The subject is percent-encoded: %20 is a space, and %28 and %29 are the parentheses
            // round the hexadecimal report id.
            Assert.Matches("Feedback%20%28[0-9A-F]+%29", output.ToString());
        }));
    }

    [Fact]
    public void MenuMusicPlaysAtTheMusicVolumeAndMusicOffSilencesIt() {
        SignIn();
        // The engine volume is the menu's -10 dB level scaled by the saved music volume; for
        // example, a setting of 0.5 gives about 0.158.
        float volume = MusicMainVolume * MkSettings.MusicVolume;
        // Up to 5 seconds are allowed for the menu music to reach that volume and intensity.
        WaitFor(() => PsaiCore.Instance.GetVolume() == volume && PsaiCore.Instance.GetCurrentIntensity() == .75f, 5);
        OpenSettings(() => {
            Play("click " + Settings + "PanelRowMusic/CheckboxButton");
            // Music off drives the volume to 0, and turning it back on must return exactly to the
            // earlier level.
            WaitFor(() => PsaiCore.Instance.GetVolume() == 0);
            Play("click " + Settings + "PanelRowMusic/CheckboxButton");
            WaitFor(() => PsaiCore.Instance.GetVolume() == volume);
            Play("drag " + Settings + "PanelRowMusic/Slider to -30 0", "click " + Settings + "TextButtonClose"); // the slider, 100 wide at 0 0, to a fifth
            // VolumeSliderToLinear maps the slider position to the stored setting, so the drag
            // must store the mapping of 0.2, to 5 decimals, and the engine volume follows.
            Assert.Equal(GveUI_Settings.VolumeSliderToLinear(0.2f), MkSettings.MusicVolume, 5);
            WaitFor(() => PsaiCore.Instance.GetVolume() == MusicMainVolume * MkSettings.MusicVolume);
        });
    }

    [Fact]
    public void TellingAFriendIsLoggedToBothAnalyticsServices() {
        SignIn();
        string friends = Canvas + "PanelPlay/PanelNavLeft/PanelFriends/";
        // The friends panel's bottom-left button opens the add-friends panel that holds the
        // tell-friend icons.
        Play("click " + Nav + "ImageButtonFriends", "click " + friends + "PanelBottom/TextButtonLeft");
        WithOutput(output => {
            Play("click " + friends + "PanelAddFriends/PanelTellFriends/Image_Email");
            // The services start once a process, so Flurry's session (an engine object) is gone after the first test's game.
            WaitFor(() => output.ToString().Contains("Social TellFriend.Email=1"));
            Assert.Matches("Analytics [0-9]+ Social TellFriend.Email=1", output.ToString());
            // The second pattern uses * rather than +, so its line matches with or without a
            // number after the service name.
            Assert.Matches("Flurry [0-9]* Social TellFriend.Email=1", output.ToString());
        });
    }

    [Fact]
    public void BackClosesTheNewestDialogFirst() {
        SignIn();
        OpenHeroPurchase();
        // Two dialogs are now stacked: gold packs over the hero purchase.
        Play("click " + Purchase + "PanelBuyWithGold/TextButtonBuyCurrency");
        WaitFor(() => Text(Canvas + "PanelDialogBuyGold(Clone)/PanelProducts/PanelCurrencyProduct(Clone)/TextPrice") != null);
        // Each Escape closes one dialog, newest first; the short wait lets the close take effect
        // before the checks.
        Play("key Escape", "wait 0.1");
        Assert.Null(GameObject.Find(Canvas + "PanelDialogBuyGold(Clone)"));
        Assert.NotNull(GameObject.Find(Purchase + "TextButtonClose"));
        Play("key Escape", "wait 0.1");
        Assert.Null(GameObject.Find(Purchase + "TextButtonClose"));
    }

    [Fact]
    public void DebugToolsStayHiddenForAPlayerWhoIsNoTester() {
        SignIn();
        OpenSettings(() => {
            // The help row proves the panel is open, so the missing debug row and debug canvas
            // mean those tools are hidden.
            Assert.NotNull(GameObject.Find(Settings + "PanelRowHelp/TextButton"));
            Assert.Null(GameObject.Find(Settings + "PanelRowDebug/TextButton"));
            Assert.Null(GameObject.Find("CanvasDebug"));
        });
    }
}
