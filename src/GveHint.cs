using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Mk.Common;
using Mk.Common.GveInterface;
using Mk.Common.Json;

public class GveHint
{
    private static readonly MkLog log = new MkLog(typeof(GveHint));

    /// <summary>
    /// Hints with tags starting with this prefix are never shown but can be used for development purposes.
    /// </summary>
    private const string DbgPrefix = "Dbg";

    /// <summary>
    /// For Overlay only. The hint is displayed until activation of Skip button or region.
    /// </summary>
    private const int NoAutoClose = 0;

    /// <summary>
    /// For Overlay only. The hint is removed after this duration.
    /// </summary>
    private const int AutoCloseDuration = 12;

    /// <summary>
    /// Allow any action on the targeted game control. The hint will be removed automatically after targeted control has been invoked.
    /// </summary>
    public static readonly GveHint DbgShowOnceHighlightAction = ShowOnceHighlightAction("DbgShowOnceHighlightAction", MkUIString.Create("DbgShowOnceHighlightAction"));

    /// <summary>
    /// Allow any action on the targeted game control. OK button can be used to remove hint.
    /// </summary>
    public static readonly GveHint DbgShowOnceHighlightInteractiveOK = ShowOnceHighlightInteractiveOK("DbgShowOnceHighlightInteractiveOK", MkUIString.Create("DbgShowOnceHighlightInteractiveOK"));

    /// <summary>
    /// Non-interactive (dimmed) non-removeable hint. Used for dev purposes only. If you need such a hint in gameplay then develop some other way of hint removal.
    /// </summary>
    public static readonly GveHint DbgShowOnceHighlightNoInteraction = ShowOnceHighlightNoInteraction("DbgShowOnceHighlightNoInteraction", MkUIString.Create("DbgShowOnceHighlightNoInteraction"));

    /// <summary>
    /// Shows once in a life. Shows right bottom corner OK button.
    /// </summary>
    public static readonly GveHint DbgShowOnce = ShowOnce("DbgShowOnce", MkUIString.Create("DbgShowOnce"));

    /// <summary>
    /// Shows always. Shows right bottom corner OK button.
    /// </summary>
    public static readonly GveHint DbgShowAlways = ShowAlways("DbgShowAlways", MkUIString.Create("DbgShowAlways Lorem ipsum dolor sit amet, consectetur adipiscing elit"));

    /// <summary>
    /// Shows 4 times with exponential 2**h decrease by 2 seconds.
    /// </summary>
    public static readonly GveHint DbgShowNTimes4 = ShowNTimes("DbgShowNTimes4", MkUIString.Create("DbgShowNTimes4 0/2/8/32"), 4, 2000);

    /// <summary>
    /// Offers optional help tutorial. When dismissed, tutorial is hidden for the time defined by Host data (MkHintHost).
    /// </summary>
    public static readonly GveHint RecommendTutorial = ShowOnceHighlightActionOrSkip("RecommendTutorial", Mks.Hint_RecommendTutorial);

    /// <summary>
    /// Shown when a skill node is highlighted for player's review.
    /// </summary>
    public static readonly GveHint UnlockFirstSkill = ShowNTimesHighlightActionOrSkip("UnlockFirstSkill", Mks.Hint_UnlockFirstSkill, 3, 1 * 24 * 3600 * 1000 /* 1 day */);

    /// <summary>
    /// Shown when visiting Skills screen.
    /// </summary>
    public static readonly GveHint SkillTreeIntro1 = ShowOnce("SkillTreeIntro1", Mks.Hint_SkillTreeIntro1);

    /// <summary>
    /// Shown when visiting Skills screen.
    /// </summary>
    public static readonly GveHint SkillTreeIntro2 = ShowOnce("SkillTreeIntro2", Mks.Hint_SkillTreeIntro2);

    /// <summary>
    /// Shows on match queue screen.
    /// </summary>
    public static readonly GveHint MatchQueue1 = ShowOnceHighlightNoInteraction("MatchQueue1", Mks.Hint_MatchQueue1);

    /// <summary>
    /// Shows on match queue screen.
    /// </summary>
    public static readonly GveHint MatchQueue2 = ShowOnceHighlightNoInteraction("MatchQueue2", Mks.Hint_MatchQueue2);

    /// <summary>
    /// Shows when entering the Match Queue screen.
    /// </summary>
    public static readonly GveHint TryAutoMatchAny = ShowOnce("TryAutoMatchAny", Mks.Hint_TryAutoMatchAny);

    /// <summary>
    /// First Team Select screen.
    /// </summary>
    public static readonly GveHint TutorialTeamSelect_ChooseFirstUnit = ShowOnceHighlightAction("TutorialTeamSelect_ChooseFirstUnit", Mks.Hint_TeamSelect_ChooseFirstUnit);

    /// <summary>
    /// First Team Select screen.
    /// </summary>
    public static readonly GveHint TutorialTeamSelect_ShowTeamSlots = ShowOnceHighlightNoInteraction("TutorialTeamSelect_ShowTeamSlots", Mks.Hint_TeamSelect_ShowTeamSlots);

    /// <summary>
    /// First Team Select screen.
    /// </summary>
    public static readonly GveHint TutorialTeamSelect_FinishSelect = ShowOnceOverlay("TutorialTeamSelect_FinishSelect", Mks.Hint_TeamSelect_FinishSelect);

    /// <summary>
    /// First Team Select screen.
    /// </summary>
    public static readonly GveHint TutorialTeamSelect_StartBattle = ShowOnceHighlightAction("TutorialTeamSelect_StartBattle", Mks.Hint_TeamSelect_StartBattle);

    /// <summary>
    /// First Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_SelectUnit = ShowOnceHighlightAction("TutorialCombat_SelectUnit", Mks.Hint_TutorialCombat_SelectUnit);

    /// <summary>
    /// First Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_MoveUnit = ShowOnceOverlay("TutorialCombat_MoveUnit", Mks.Hint_TutorialCombat_MoveUnit);

    /// <summary>
    /// First Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_MultiSelect = ShowOnceHighlightAction("TutorialCombat_MultiSelect", Mks.Hint_TutorialCombat_MultiSelect);

    /// <summary>
    /// First Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_MiniMapDrop = ShowOnceHighlightNoInteraction("TutorialCombat_MiniMapDrop", Mks.Hint_TutorialCombat_MiniMapDrop);

    /// <summary>
    /// First Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_ClaimDrop = ShowOnceOverlay("TutorialCombat_ClaimDrop", Mks.Hint_TutorialCombat_ClaimDrop);

    /// <summary>
    /// First Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_ReturnDrop = ShowOnceOverlay("TutorialCombat_ReturnDrop", Mks.Hint_TutorialCombat_ReturnDrop);

    /// <summary>
    /// First Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_OpenStash = ShowOnceHighlightAction("TutorialCombat_OpenStash", Mks.Hint_TutorialCombat_OpenStash);

    /// <summary>
    /// First Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_AssignDrop = ShowOnceOverlay("TutorialCombat_AssignDrop", Mks.Hint_TutorialCombat_AssignDrop);

    /// <summary>
    /// First Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_Attack = ShowOnceOverlay("TutorialCombat_Attack", Mks.Hint_TutorialCombat_Attack);

    /// <summary>
    /// First Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_FirstKill = ShowOnceHighlightNoInteraction("TutorialCombat_FirstKill", Mks.Hint_TutorialCombat_FirstKill);

    /// <summary>
    /// First Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_FOW = ShowOnceOverlay("TutorialCombat_FOW", Mks.Hint_TutorialCombat_FOW);

    /// <summary>
    /// First Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_FindAndKill2 = ShowOnceOverlay("TutorialCombat_FindAndKill2", Mks.Hint_TutorialCombat_FindAndKill2);

    /// <summary>
    /// First Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_FindAndKill3 = ShowOnceOverlay("TutorialCombat_FindAndKill3", Mks.Hint_TutorialCombat_FindAndKill3);

    /// <summary>
    /// Second Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_SelectOrc = ShowOnceHighlightAction("TutorialCombat_SelectOrc", Mks.Hint_TutorialCombat_SelectOrc);

    /// <summary>
    /// Second Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_Cataclysm1 = ShowOnceHighlightAction("TutorialCombat_Cataclysm1", Mks.Hint_TutorialCombat_Cataclysm1);

    /// <summary>
    /// Second Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_Cataclysm2 = ShowOnceOverlay("TutorialCombat_Cataclysm2", Mks.Hint_TutorialCombat_Cataclysm2);

    /// <summary>
    /// Second Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_Cataclysm3 = ShowOnceHighlightAction("TutorialCombat_Cataclysm3", Mks.Hint_TutorialCombat_Cataclysm3);

    /// <summary>
    /// Second Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_Cataclysm3Miss = ShowHighlightAction("TutorialCombat_Cataclysm3Miss", Mks.Hint_TutorialCombat_Cataclysm3Miss);

    /// <summary>
    /// Second Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_Cataclysm4 = ShowOverlay("TutorialCombat_Cataclysm4", Mks.Hint_TutorialCombat_Cataclysm4);

    /// <summary>
    /// Second Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_Cataclysm5 = ShowOnce("TutorialCombat_Cataclysm5", Mks.Hint_TutorialCombat_Cataclysm5);

    /// <summary>
    /// Second Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_SelectDarkKnight = ShowOnceHighlightAction("TutorialCombat_SelectDarkKnight", Mks.Hint_TutorialCombat_SelectDarkKnight);

    /// <summary>
    /// Second Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_DarkProtection1 = ShowOnceHighlightAction("TutorialCombat_DarkProtection1", Mks.Hint_TutorialCombat_DarkProtection1);

    /// <summary>
    /// Second Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_DarkSmash1 = ShowHighlightAction("TutorialCombat_DarkSmash1", Mks.Hint_TutorialCombat_DarkSmash1);

    /// <summary>
    /// Second Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_DarkSmash2 = ShowOverlay("TutorialCombat_DarkSmash2", Mks.Hint_TutorialCombat_DarkSmash2);

    /// <summary>
    /// Second Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_DarkSmash3 = ShowOverlay("TutorialCombat_DarkSmash3", Mks.Hint_TutorialCombat_DarkSmash3);

    /// <summary>
    /// Second Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_SelectWarlock = ShowOnceHighlightAction("TutorialCombat_SelectWarlock", Mks.Hint_TutorialCombat_SelectWarlock);

    /// <summary>
    /// Second Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_DirectionalAbility1 = ShowHighlightAction("TutorialCombat_DirectionalAbility1", Mks.Hint_TutorialCombat_DirectionalAbility1);

    /// <summary>
    /// Second Combat screen.
    /// </summary>
    public static readonly GveHint TutorialCombat_DirectionalAbility2 = ShowOverlay("TutorialCombat_DirectionalAbility2", Mks.Hint_TutorialCombat_DirectionalAbility2);

    /// <summary>
    /// Combat screen for new player
    /// </summary>
    public static readonly GveHint Combat_ReturnOrb = ShowAutoCloseOverlayNTimes("Combat_ReturnOrb", Mks.Hint_Combat_ReturnOrb, 2, 3 * 60 * 1000 /* 3 minutes */);

    /// <summary>
    /// Combat screen for new player
    /// </summary>
    public static readonly GveHint Combat_HeroRespawn = ShowAutoCloseOverlayNTimes("Combat_HeroRespawn", Mks.Hint_Combat_HeroRespawn, 2, 10 * 60 * 1000 /* 10 minutes */);

    /// <summary>
    /// Combat screen for new player
    /// </summary>
    public static readonly GveHint Combat_KillAllEnemies = ShowAutoCloseOverlayNTimes("Combat_KillAllEnemies", Mks.Hint_Combat_KillAllEnemies, 2, 10 * 60 * 1000 /* 10 minutes */);

    /// <summary>
    /// Combat screen for new player
    /// </summary>
    public static readonly GveHint Combat_OpenStash = ShowAutoCloseOverlayNTimes("Combat_OpenStash", Mks.Hint_Combat_OpenStash, 2, 5 * 60 * 1000 /* 5 minutes */);

    /// <summary>
    /// Combat screen for new player
    /// </summary>
    public static readonly GveHint Combat_BaseBoost = ShowAutoCloseOverlayNTimes("Combat_BaseBoost", Mks.Hint_Combat_BaseBoost, 2, 24 * 3600 * 1000 /* 24hrs */);

    /// <summary>
    /// Shown a few time in a span of few days on skill tree screen to announce the bonus. Only for players with total ascended level &lt; 100.
    /// The skill token choice is offered only when the hint panel has not been activated within MinTBetweenShowMS which is more than what the skill tree animation takes.
    /// </summary>
    public static readonly GveHint WelcomeBonus = ShowNTimes("WelcomeBonus", Mks.Hint_WelcomeBonus, 3, 2 * 24 * 3600 * 1000 /* 2 days */);

    /// <summary>
    /// Shown to first-friend invitator when their friend acquires certain level.
    /// </summary>
    public static readonly GveHint ReferFriendFirstBonus = ShowNTimes("ReferFriendFirstBonus", Mks.Hint_ReferFriendFirstBonus, 2, 3 * 24 * 3600 * 1000 /* 3 days */);

    /// <summary>
    /// First game play tutorial.
    /// </summary>
    public static readonly ReadOnlyCollection<GveHint> TutorialBasicHints = new List<GveHint>()
    {
        TutorialTeamSelect_ChooseFirstUnit,
        TutorialTeamSelect_ShowTeamSlots,
        TutorialTeamSelect_FinishSelect,
        TutorialTeamSelect_StartBattle,
        TutorialCombat_SelectUnit,
        TutorialCombat_MoveUnit,
        TutorialCombat_MultiSelect,
        TutorialCombat_MiniMapDrop,
        TutorialCombat_ClaimDrop,
        TutorialCombat_ReturnDrop,
        TutorialCombat_OpenStash,
        TutorialCombat_AssignDrop,
        TutorialCombat_Attack,
        TutorialCombat_FirstKill,
        TutorialCombat_FOW,
        TutorialCombat_FindAndKill2,
        TutorialCombat_FindAndKill3
    }.AsReadOnly();

    /// <summary>
    /// Second game play tutorial.
    /// </summary>
    public static readonly ReadOnlyCollection<GveHint> TutorialAbilitiesHints = new List<GveHint>()
    {
        TutorialCombat_SelectOrc,
        TutorialCombat_Cataclysm1,
        TutorialCombat_Cataclysm2,
        TutorialCombat_Cataclysm3,
        TutorialCombat_Cataclysm3Miss,
        TutorialCombat_Cataclysm4,
        TutorialCombat_Cataclysm5,
        TutorialCombat_SelectDarkKnight,
        TutorialCombat_DarkProtection1,
        TutorialCombat_DarkSmash1,
        TutorialCombat_DarkSmash2,
        TutorialCombat_DarkSmash3,
        TutorialCombat_SelectWarlock,
        TutorialCombat_DirectionalAbility1,
        TutorialCombat_DirectionalAbility2
    }.AsReadOnly();

    /// <summary>
    /// Hero select screen.
    /// </summary>
    public static readonly GveHint UnitIsLocked = ShowNTimesHighlightNoInteraction("UnitIsLocked", Mks.Hint_UnitIsLocked, 3, 60000);

    /// <summary>
    /// Sets the initial display properties of the hint. A hint can have more than 1 criterias but only 1 action.
    /// IsOverlay is shown indefinitely until Skip button is clicked or its area is clicked.
    /// IsOverlay with ShowOK shows a SKIP button.
    /// IsOverlay with AutoCloseSeconds shows no buttons but is removed automatially.
    /// </summary>
    /// <param name="HasHighlightTarget">
    /// Target can be specified by other means such as to show a hint when detecting a condition that causes redraw some other screen.
    /// Setting is false is typically used when a hint is shown as a grey panel hinting something new/unexpected.
    /// </param>
    /// <param name="EnableHighlightInteraction">
    /// False: interaction with the targeted control is disallowed (grey out); True: interaction allowed (lit up).
    /// </param>
    /// <param name="ShowOK">False: skip/done button, e.g. DONE or SKIP; True: OK button.</param>
    /// <param name="ShowSkip">Not relevant for interactive hints, such as defined by MinTBetweenShowMS.</param>
    /// <param name="ShowDoNotShowAgain">Not relevant for interactive hints, such as defined by MinTBetweenShowMS.</param>
    /// <param name="IsOverlay">True: use full-screen panel to block input for additional safety.</param>
    /// <param name="AutoCloseSeconds">If positive, the hint gets removed after these many seconds by the host.</param>
    /// <param name="MinTBetweenShowMS">
    /// Defines the throttling logic, which depends on number of shows, MinTBetweenShowMS is multipled by 4 in exponential manner.
    /// It is used for hint criterias such as "shown several times only" or "wait for new event" (e.g. process spike).
    /// </param>
    private GveHint(string Tag, MkUIString Text, bool HasHighlightTarget, bool EnableHighlightInteraction, bool ShowOK, bool ShowSkip, bool ShowDoNotShowAgain, bool IsOverlay, int AutoCloseSeconds, int MaxNShows, long MinTBetweenShowMS)
    {
        this.Tag = Tag;
        this.Text = Text;
        this.HasHighlightTarget = HasHighlightTarget;
        this.EnableHighlightInteraction = EnableHighlightInteraction;
        this.ShowOK = ShowOK;
        this.ShowSkip = ShowSkip;
        this.ShowDoNotShowAgain = ShowDoNotShowAgain;
        this.IsOverlay = IsOverlay;
        this.AutoCloseSeconds = AutoCloseSeconds;
        this.MaxNShows = MaxNShows;
        this.MinTBetweenShowMS = MinTBetweenShowMS;
        // The debug flag comes from the tag alone, so renaming a tag to or from the Dbg prefix
        // changes whether the hint can ever show.
        this.IsDebug = Tag.StartsWith(DbgPrefix);

        // Validate criteria.
        if (this.EnableHighlightInteraction && !this.HasHighlightTarget)
        {
            log.Error(new[] { "GveHint ", Tag, " EnableHighlightInteraction && !HasHighlightTarget" });
        }

        // A hint that blocks the target and is not an overlay needs an OK button, or nothing would
        // close it.
        if (!this.EnableHighlightInteraction && !this.IsOverlay && !this.ShowOK)
        {
            log.Error(new[] { "GveHint ", Tag, " !(EnableHighlightInteraction || IsOverlay) && !ShowOK" });
        }

        if (this.IsOverlay)
        {
            // An overlay closes through Skip, its area or auto-close, so OK and do-not-show-again
            // are reported as unsupported on it.
            if (this.ShowOK || this.ShowDoNotShowAgain)
            {
                log.Error(new[] { "GveHint ", Tag, " IsOverlay && (ShowOK || ShowDoNotShowAgain" });
            }
        }

        // OK and Skip are alternative close buttons and must not both be set.
        if (this.ShowOK && this.ShowSkip)
        {
            log.Error(new[] { "GveHint ", Tag, " ShowOK && ShowSkip" });
        }

        // Values from 1 to 999 are logged because the interval is in milliseconds; zero is allowed
        // and disables throttling.
        if (this.MinTBetweenShowMS != 0 && this.MinTBetweenShowMS < 1000)
        {
            log.Error(new object[] { "GveHint ", Tag, " MinTBetweenShowMS too small? ", this.MinTBetweenShowMS });
        }

        // An auto-close time is only acted on for overlays, so a non-overlay hint with a positive
        // AutoCloseSeconds is reported.
        if (this.IsAutoClose && !this.IsOverlay)
        {
            log.Error(new[] { "GveHint ", Tag, " AutoCloseSeconds set for non-Overlay not yet supported" });
        }
    }

    /// <summary>
    /// Resets hints by tag and calls MkHints.Dirty.
    /// </summary>
    public static void ResetHints(IEnumerable<GveHint> hintsToReset)
    {
        // The tags are copied into a list first, so the lazy Select runs once before MkHints gets
        // them.
        MkHints.ResetHints(hintsToReset.Select(x => x.Tag).ToList());
    }

    /// <summary>
    /// Shows once and highlights an interactive control, with no buttons.
    /// </summary>
    private static GveHint ShowOnceHighlightAction(string Tag, MkUIString Text)
    {
        return new GveHint(Tag, Text, true, true, false, false, false, false, NoAutoClose, 1, 0);
    }

    /// <summary>
    /// Shows n-times and highlights an interactive control, with no buttons.
    /// </summary>
    private static GveHint ShowHighlightAction(string Tag, MkUIString Text)
    {
        // int.MaxValue makes the show count effectively unlimited; with MinTBetweenShowMS at 0
        // there is no wait between shows.
        return new GveHint(Tag, Text, true, true, false, false, false, false, NoAutoClose, int.MaxValue, 0);
    }

    /// <summary>
    /// Shows once and highlights an interactive control, with skip button.
    /// </summary>
    private static GveHint ShowOnceHighlightActionOrSkip(string Tag, MkUIString Text)
    {
        return new GveHint(Tag, Text, true, true, false, true, false, false, NoAutoClose, 1, 0);
    }

    /// <summary>
    /// Shows once, highlights an interactive control and shows OK button.
    /// </summary>
    private static GveHint ShowOnceHighlightInteractiveOK(string Tag, MkUIString Text)
    {
        return new GveHint(Tag, Text, true, true, true, false, false, false, NoAutoClose, 1, 0);
    }

    /// <summary>
    /// Shows once, highlights a noninteractive control and shows OK button.
    /// </summary>
    private static GveHint ShowOnceHighlightNoInteraction(string Tag, MkUIString Text)
    {
        return new GveHint(Tag, Text, true, false, true, false, false, false, NoAutoClose, 1, 0);
    }

    /// <summary>
    /// Show only once and shows OK button.
    /// </summary>
    private static GveHint ShowOnce(string Tag, MkUIString Text)
    {
        return new GveHint(Tag, Text, false, false, true, false, false, false, NoAutoClose, 1, 0);
    }

    /// <summary>
    /// Overlay shown once, with no buttons and no auto-close; it stays until the player activates
    /// Skip or its area.
    /// </summary>
    private static GveHint ShowOnceOverlay(string Tag, MkUIString Text)
    {
        return new GveHint(Tag, Text, false, false, false, false, false, true, NoAutoClose, 1, 0);
    }

    /// <summary>
    /// Same as ShowOnceOverlay but with no limit on the number of shows.
    /// </summary>
    private static GveHint ShowOverlay(string Tag, MkUIString Text)
    {
        return new GveHint(Tag, Text, false, false, false, false, false, true, NoAutoClose, int.MaxValue, 0);
    }

    /// <summary>
    /// Overlay shown once and removed after AutoCloseDuration seconds.
    /// </summary>
    private static GveHint ShowAutoCloseOverlayOnce(string Tag, MkUIString Text)
    {
        return new GveHint(Tag, Text, false, false, false, false, false, true, AutoCloseDuration, 1, 0);
    }

    /// <summary>
    /// Shows n-times as an auto-closing overlay, with no buttons.
    /// </summary>
    private static GveHint ShowAutoCloseOverlayNTimes(string Tag, MkUIString Text, int MaxNShows, long MinTBetweenShowMS)
    {
        return new GveHint(Tag, Text, false, false, false, false, false, true, AutoCloseDuration, MaxNShows, MinTBetweenShowMS);
    }

    /// <summary>
    /// Show never ending (not auto-closing or auto-adding-to-queue) and shows OK button.
    /// </summary>
    private static GveHint ShowAlways(string Tag, MkUIString Text)
    {
        return new GveHint(Tag, Text, false, false, true, false, false, false, NoAutoClose, int.MaxValue, 0);
    }

    /// <summary>
    /// Shows n-times and shows OK button.
    /// </summary>
    private static GveHint ShowNTimes(string Tag, MkUIString Text, int MaxNShows, long MinTBetweenShowMS)
    {
        return new GveHint(Tag, Text, false, false, true, false, true, false, NoAutoClose, MaxNShows, MinTBetweenShowMS);
    }

    /// <summary>
    /// Show n-times, highlight non-interactive control and shows OK button.
    /// </summary>
    private static GveHint ShowNTimesHighlightNoInteraction(string Tag, MkUIString Text, int MaxNShows, long MinTBetweenShowMS)
    {
        return new GveHint(Tag, Text, true, false, true, false, true, false, NoAutoClose, MaxNShows, MinTBetweenShowMS);
    }

    /// <summary>
    /// Show n-times, highlight interactive control and no buttons (default action).
    /// </summary>
    private static GveHint ShowNTimesHighlightAction(string Tag, MkUIString Text, int MaxNShows, long MinTBetweenShowMS)
    {
        return new GveHint(Tag, Text, true, true, false, false, true, false, NoAutoClose, MaxNShows, MinTBetweenShowMS);
    }

    /// <summary>
    /// Show n-times, highlight interactive control and no buttons (SKIP, DoNotShowAgain).
    /// </summary>
    private static GveHint ShowNTimesHighlightActionOrSkip(string Tag, MkUIString Text, int MaxNShows, long MinTBetweenShowMS)
    {
        return new GveHint(Tag, Text, true, true, false, true, true, false, NoAutoClose, MaxNShows, MinTBetweenShowMS);
    }

    /// <summary>
    /// Zero (NoAutoClose) or a negative value means the hint never closes by itself.
    /// </summary>
    public bool IsAutoClose
    {
        get
        {
            return this.AutoCloseSeconds > 0;
        }
    }

    /// <summary>
    /// Returns the starting T of next show (can be in past).
    /// <para>Stateless, calculates based on this data and host db hint data.</para>
    /// </summary>
    public long MinTNextShow(MkDbHint dbHint)
    {
        // Zero means no throttling, and returning 0 makes the next show due immediately.
        if (this.MinTBetweenShowMS == 0)
        {
            return 0;
        }

        // A hint never shown, or with no recorded time, may show at once; this also keeps pow at 1
        // or more, so the shift count is never negative.
        if (dbHint.NShown == 0 || dbHint.TLastShown == 0)
        {
            return 0;
        }

        // The exponent is capped at 9 so the shift stays bounded: the largest multiplier is 4^8 =
        // 65536, reached from the ninth show onward.
        var pow = Math.Min(dbHint.NShown, 9);

        // The wait grows fourfold per show: MinTBetweenShowMS << 2*(n-1). With 2000 ms, the waits
        // after shows 1..4 are 2 s, 8 s, 32 s and 128 s; with one day, show 3 waits 16 days after
        // show 2.
        return dbHint.TLastShown + (this.MinTBetweenShowMS << (2 * (pow - 1)));
    }

    public override string ToString()
    {
        return Tag;
    }

    public readonly string Tag;
    public readonly bool HasHighlightTarget;
    public readonly bool EnableHighlightInteraction;
    public readonly bool ShowOK;
    public readonly bool ShowSkip;
    public readonly bool ShowDoNotShowAgain;
    public readonly bool IsOverlay;
    public readonly int AutoCloseSeconds;
    public readonly int MaxNShows;
    public readonly long MinTBetweenShowMS;
    public readonly bool IsDebug;
    public readonly MkUIString Text;
}
