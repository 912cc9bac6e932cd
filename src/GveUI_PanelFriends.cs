/*
 * Drives a social panel with four tabs: friends (including pending invites), recently played
 * opponents, blocked users, and a welcome-bonus/referral page. User lists come from the games and
 * users service monitors, which UpdateServices polls on show and every frame, rebuilding per-tab
 * lists in modeUsers. RefreshUsersForMode binds those lists onto a reusable pool of FriendRow
 * objects cloned from a template row. Each tab remembers its own selected user, and Refresh plus
 * Update enable the bottom buttons from that selection. Invite, block, unblock and welcome-bonus
 * actions confirm through dialogs, then call the users service or MkLogin, and their callbacks
 * queue UI work back onto the Unity main thread.
 */
using Mk.Common;
using Mk.Common.Gve;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Mk.Common.Json;
using Mk.Common.Server;

/// <summary>
/// Must be built through Create, because Init is private and wires every child reference that the
/// other methods use.
/// </summary>
public class GveUI_PanelFriends : GveUI_StartGame.MainPanel
{
    private static readonly MkLog log = new MkLog("UIFrnd");

    /// <summary>
    /// Compile-time switches read by the methods below. EnableUnFriend gates the right button in
    /// Refresh, EnableTellFriends gates the share panel in DoShow, and the Dbg names are kept as
    /// they stand.
    /// </summary>
    private const bool Verbose = true;
    private const bool EnablePresence = false;
    private const bool EnableReferrals = true;
    private const bool EnableUnFriend = false;
    private const bool EnableAddBlockButtons = true;
    private const bool DbgDisableAddFriendRules = false;
    private const bool EnableTellFriends = true;
    private const bool DbgForceWelcomeBonusReady = false;
    private const bool DbgForceWelcomeBonusUnclaimed = false;

    /// <summary>
    /// One clickable entry in the chooser grid. It caches its child images and text in Init, shows
    /// a user's name, league icon and friend/block badges, and sends clicks back to the owning
    /// panel.
    /// </summary>
    private class FriendRow : MonoBehaviour
    {
        private GveUI_PanelFriends panelFriends;
        private Image ImageBorder;
        private Image ImageLeagueIcon;
        private Text TextName;
        private Image ImagePresence;
        private Image ImageBlock;
        private Image ImageFriend;

        public GveUI_PanelFriends.FriendMode RowMode { get; private set; }
        public MkUserProfile User { get; private set; }
        public string Name { get; private set; }
        public MkUserPresence Presence { get; private set; }
        public MkLeague League { get; private set; }
        public bool IsHighlighted { get; private set; }

        /// <summary>
        /// Must run before any other row method, since each of them dereferences the images found
        /// here. It ends with SetMode, which needs ImagePresence already looked up.
        /// </summary>
        public void Init(GveUI_PanelFriends panelFriends)
        {
            this.panelFriends = panelFriends;
            ImageBorder = GetComponent<Image>();
            ImageLeagueIcon = GveUtil.FindChildComponent<Image>(gameObject, "ImageLeagueIcon");
            TextName = GveUtil.FindChildComponent<Text>(gameObject, "TextName");
            ImagePresence = GveUtil.FindChildComponent<Image>(gameObject, "ImagePresence");
            ImageBlock = GveUtil.FindChildComponent<Image>(gameObject, "ImageBlock");
            ImageFriend = GveUtil.FindChildComponent<Image>(gameObject, "ImageFriend");
            GveUI_OnClick.Add(gameObject, null, OnClickRow);

            SetMode(GveUI_PanelFriends.FriendMode.Friends);
        }

        /// <summary>
        /// Unity calls this every frame while the row is active, so the block and friend badges
        /// follow changes to the bound profile's flags without rebinding. With no user bound yet,
        /// the badges keep whatever state they already have.
        /// </summary>
        private void Update()
        {
            if (User != null)
            {
                ImageBlock.gameObject.SetActive(User.IsBlocked);
                bool isPending = User.IsFriendPending;
                bool isFriend = User.IsFriend;
                // A single badge covers both states: a confirmed friend gets the friend icon in
                // white, and a pending invite gets the pending icon in gray.
                ImageFriend.gameObject.SetActive(isPending || isFriend);
                ImageFriend.overrideSprite = isFriend ? panelFriends.iconIsFriend : panelFriends.iconIsFriendPending;
                ImageFriend.color = isFriend ? IsFriendColor : IsFriendPendingColor;
            }
        }

        /// <summary>
        /// newUser must not be null because its Name is read at once. The explicit Update call
        /// paints the badges immediately rather than waiting for the next frame.
        /// </summary>
        public void SetUser(MkUserProfile newUser)
        {
            User = newUser;
            SetName(User.Name);
            SetLeague(User.League);
            SetPresence(User.Presence);
            Update();
        }

        private void OnClickRow(GameObject gameObject, object data)
        {
            panelFriends.OnClickFriendRow(this);
        }

        private void OnClickBlock(GameObject gameObject, object data)
        {
            panelFriends.OnClickBlockRow(this);
        }

        private void OnClickAddFriend(GameObject gameObject, object data)
        {
            panelFriends.OnClickAddFriendRow(this);
        }

        /// <summary>
        /// The mode is stored, and the presence dot is hidden in every mode. SetPresence therefore
        /// only sets the dot's color.
        /// </summary>
        public void SetMode(GveUI_PanelFriends.FriendMode newMode)
        {
            RowMode = newMode;
            ImagePresence.gameObject.SetActive(false);
        }

        private void SetName(string newName)
        {
            Name = newName;
            TextName.text = Name;
        }

        public void SetPresence(MkUserPresence newPresence)
        {
            Presence = newPresence;
            Color c;
            // NotSet and Offline share the gray color. Any other unlisted value logs an error and
            // also falls back to gray, so the row still gets a color.
            switch (newPresence)
            {
                case MkUserPresence.Available: c = PresenceColorAvailable; break;
                case MkUserPresence.Unavailable: c = PresenceColorUnavailable; break;
                case MkUserPresence.NotSet:
                case MkUserPresence.Offline: c = PresenceColorOffline; break;
                case MkUserPresence.InGameVsAI: c = PresenceColorInGameVsAI; break;
                case MkUserPresence.InGamePvP: c = PresenceColorInGamePvP; break;
                default:
                    log.Error("TODO SetPresence ", newPresence);
                    c = PresenceColorOffline;
                    break;
            }
            ImagePresence.color = c;
        }

        /// <summary>
        /// GetLeagueIcon may return null, for example for a league with no icon. The icon object is
        /// then hidden rather than left showing a stale sprite.
        /// </summary>
        private void SetLeague(MkLeague newLeague)
        {
            League = newLeague;
            Sprite leagueIcon = panelFriends.GetLeagueIcon(League);
            if (leagueIcon != null)
            {
                ImageLeagueIcon.overrideSprite = leagueIcon;
                ImageLeagueIcon.gameObject.SetActive(true);
            }
            else
            {
                ImageLeagueIcon.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Swaps the border sprite between the panel's enabled and highlighted button sprites,
        /// which Init loads before any row exists.
        /// </summary>
        public void SetHighlight(bool newIsHighlighted)
        {
            IsHighlighted = newIsHighlighted;
            ImageBorder.overrideSprite = IsHighlighted ? panelFriends.rowBorderHighlighted : panelFriends.rowBorderEnabled;
        }
    }

    /// <summary>
    /// RGB channels written as 0–255 over 255. For example, 160f / 255f ≈ 0.627 gives the blue-ish
    /// green channel of the vs-AI color.
    /// </summary>
    private static readonly Color PresenceColorAvailable = new Color(0f / 255f, 255f / 255f, 0f / 255f);
    private static readonly Color PresenceColorUnavailable = new Color(255f / 255f, 255f / 255f, 0f / 255f);
    private static readonly Color PresenceColorOffline = new Color(128f / 255f, 128f / 255f, 128f / 255f);
    private static readonly Color PresenceColorInGameVsAI = new Color(0f / 255f, 160f / 255f, 255f / 255f);
    private static readonly Color PresenceColorInGamePvP = new Color(255f / 255f, 128f / 255f, 0f / 255f);
    private static readonly Color IsFriendColor = Color.white;
    private static readonly Color IsFriendPendingColor = Color.gray;

    private static readonly MkUserPresence[] dbgValidPresence = new MkUserPresence[]
        {
            MkUserPresence.Available, MkUserPresence.Unavailable,
            MkUserPresence.Offline, MkUserPresence.InGameVsAI, MkUserPresence.InGamePvP
        };

    private static readonly MkLeague[] dbgValidLeague = new MkLeague[]
        {
            MkLeague.Iron, MkLeague.Bronze, MkLeague.Silver, MkLeague.Gold, MkLeague.Platinum
        };

    private static readonly Color TabTextColorEnabled = Color.white;
    private static readonly Color TabTextColorDisabled = Color.gray;

    /// <summary>
    /// NotSet is only a default. Init fills modeUsers and currentModeSelection for every value, so
    /// indexing by any mode is always valid after Init.
    /// </summary>
    public enum FriendMode
    {
        NotSet, Friends, RecentlyPlayed, Blocked, Awards
    }

    private GveUI_Dialog.Context dialogContext;
    private GameObject PanelTabButtons;
    private GameObject PanelFriendChooser;
    private GameObject PanelBottom;
    private GameObject PanelAwards;
    private GameObject PanelAddFriends;
    private GameObject PanelTellFriends;
    private Text TextFriends;
    private Text TextRecentlyPlayed;
    private Text TextBlocked;
    private Text TextAwards;
    private GveText TextWelcomeBonusSubHeading;
    private InputField InputFieldReferrer;
    private GveText InputFieldReferrerPlaceholder;
    private string referrerSearchString;
    private GveUI_TextButton TextButtonWelcomeBonus;
    private Text TextTotalReferrals;
    private Text TextTotalReferralBP;
    private bool isWelcomeBonusReady;
    private GridLayoutGroup FriendChooserGridLayout;
    private RectTransform FriendChooserParentTransform;
    private GameObject TemplateFriendRow;
    /// <summary>
    /// Pool of rows cloned from TemplateFriendRow. Rows are reused and deactivated, never
    /// destroyed, so the list only grows to the largest list shown.
    /// </summary>
    private readonly List<FriendRow> friendRows = new List<FriendRow>();
    private readonly MkServerGames.GameService.Monitor gamesMonitor = new MkServerGames.GameService.Monitor();
    private readonly MkServerUsers.UserService.Monitor usersMonitor = new MkServerUsers.UserService.Monitor();
    private GveUI_TextButton TextButtonLeft;
    private GveUI_TextButton TextButtonRight;
    private GveUI_ImageButton ImageButtonAddFriend;
    private GveUI_ImageButton ImageButtonBattle;
    private GveUI_ImageButton ImageButtonBlock;
    private GveUI_TextButton TextButtonCancelAddFriend;
    private InputField InputFieldFindPlayer;
    private string findPlayerSearchString;
    private GveUI_TextButton TextButtonAddFriendByName;
    private FriendMode mode;
    /// <summary>
    /// Users shown per tab. Init seeds an empty list for every mode, and UpdateServices replaces
    /// the Friends, Blocked and RecentlyPlayed entries; Awards stays empty.
    /// </summary>
    private readonly Dictionary<FriendMode, IEnumerable<MkUserProfile>> modeUsers = new Dictionary<FriendMode, IEnumerable<MkUserProfile>>();
    /// <summary>
    /// Selected user per tab, so switching tabs brings back that tab's own selection. A null value
    /// means nothing is selected.
    /// </summary>
    private readonly Dictionary<FriendMode, MkUserProfile> currentModeSelection = new Dictionary<FriendMode, MkUserProfile>();
    /// <summary>
    /// Reusable buffer that GetUserProfiles fills in UpdateServices before it is split into friends
    /// and blocked.
    /// </summary>
    private readonly List<MkUserProfile> tmpUsers = new List<MkUserProfile>();
    private Sprite rowBorderEnabled;
    private Sprite rowBorderHighlighted;
    private Sprite iconIsFriend;
    private Sprite iconIsFriendPending;
    /// <summary>
    /// Ids of other players from recent games, newest game first, with no duplicates.
    /// UpdateServices rebuilds it only when the games monitor reports a change.
    /// </summary>
    private readonly List<long> sortedRecentGamesUserIds = new List<long>();
    /// <summary>
    /// Caches league icon lookups, including null results, so each league is resolved at most once.
    /// </summary>
    private readonly Dictionary<MkLeague, Sprite> leagueIconCache = new Dictionary<MkLeague, Sprite>();
    private string myWarlordName;
    private bool userHasFriends;

    /// <summary>
    /// Adds this component to the given panel object and wires it up at once, so the returned panel
    /// is ready for Show.
    /// </summary>
    public static GveUI_PanelFriends Create(GveUI_StartGame playController, GameObject gameObject)
    {
        GveUI_PanelFriends panel = gameObject.AddComponent<GveUI_PanelFriends>();
        panel.Init(playController);
        return panel;
    }

    public override bool IsSupportedUIMode(GveUI_StartGame.PlayUIMode mode) { return mode == GveUI_StartGame.PlayUIMode.Friends; }

    /// <summary>
    /// Looks up all child objects by name and registers click handlers. Each tab's click data is
    /// its FriendMode, which OnClickTab casts back.
    /// </summary>
    private void Init(GveUI_StartGame playController)
    {
        this.playController = playController;
        this.dialogContext = new GveUI_Dialog.Context(gameObject);

        GameObject PanelTop = GveUtil.FindChild(gameObject, "PanelTop");

        GameObject tabButtons = GveUtil.FindChild(PanelTop, "PanelTabButtons");
        TextFriends = GveUtil.FindChildComponent<Text>(tabButtons, "TextFriends");
        TextRecentlyPlayed = GveUtil.FindChildComponent<Text>(tabButtons, "TextRecentlyPlayed");
        TextBlocked = GveUtil.FindChildComponent<Text>(tabButtons, "TextBlocked");
        TextAwards = GveUtil.FindChildComponent<Text>(tabButtons, "TextAwards");
        GveUI_OnClick.Add(TextFriends.gameObject, FriendMode.Friends, OnClickTab);
        GveUI_OnClick.Add(TextRecentlyPlayed.gameObject, FriendMode.RecentlyPlayed, OnClickTab);
        GveUI_OnClick.Add(TextAwards.gameObject, FriendMode.Awards, OnClickTab);
        GveUI_OnClick.Add(TextBlocked.gameObject, FriendMode.Blocked, OnClickTab);

        PanelFriendChooser = GveUtil.FindChild(gameObject, "PanelFriendChooser");
        FriendChooserGridLayout = GveUtil.FindChildComponent<GridLayoutGroup>(PanelFriendChooser, "PanelScrollContent");
        // The scroll content's parent gives the visible width. Update sizes the grid cells from
        // it.
        FriendChooserParentTransform = (RectTransform)FriendChooserGridLayout.transform.parent.transform;
        // The first child of the grid is the prototype row. It is deactivated so it never appears
        // as an entry, and GetFriendRowActive clones it.
        TemplateFriendRow = FriendChooserGridLayout.transform.GetChild(0).gameObject;
        TemplateFriendRow.SetActive(false);

        PanelBottom = GveUtil.FindChild(gameObject, "PanelBottom");
        TextButtonLeft = GveUI_TextButton.InitInstance(GveUtil.FindChild(PanelBottom, "TextButtonLeft"), OnClickButtonLeft);
        TextButtonRight = GveUI_TextButton.InitInstance(GveUtil.FindChild(PanelBottom, "TextButtonRight"), OnClickButtonRight);
        ImageButtonAddFriend = GveUI_ImageButton.InitInstance(GveUtil.FindChild(PanelBottom, "ImageButtonAddFriend"), false, OnClickButtonInviteFriend);
        ImageButtonBattle = GveUI_ImageButton.InitInstance(GveUtil.FindChild(PanelBottom, "ImageButtonBattle"), false, OnClickButtonBattle);
        ImageButtonBlock = GveUI_ImageButton.InitInstance(GveUtil.FindChild(PanelBottom, "ImageButtonBlock"), false, OnClickButtonBlock);
        TextButtonLeft.SetText(Mks.AddFriends);

        PanelAwards = GveUtil.FindChild(gameObject, "PanelAwards");
        TextWelcomeBonusSubHeading = GveUtil.FindComponent<GveText>(PanelAwards, "WelcomeBonusSubHeading");
        InputFieldReferrer = GveUtil.FindComponent<InputField>(PanelAwards, "InputFieldReferrer");
        InputFieldReferrer.onValueChanged.AddListener(OnReferrerValueChange);
        InputFieldReferrer.onEndEdit.AddListener(OnReferrerEndEdit);
        InputFieldReferrerPlaceholder = GveUtil.FindChildComponent<GveText>(InputFieldReferrer.gameObject, "Placeholder");
        TextButtonWelcomeBonus = GveUI_TextButton.InitInstance(GveUtil.FindGameObject(PanelAwards, "TextButtonWelcomeBonus"), OnClickWelcomeBonus);
        TextTotalReferrals = GveUtil.FindComponent<Text>(PanelAwards, "TotalReferrals");
        TextTotalReferralBP = GveUtil.FindComponent<Text>(PanelAwards, "TotalReferralBP");

        PanelAddFriends = GveUtil.FindChild(gameObject, "PanelAddFriends");
        TextButtonCancelAddFriend = GveUI_TextButton.InitInstance(GveUtil.FindChild(PanelAddFriends, "TextButtonBack"), OnClickCancelAddFriend);
        InputFieldFindPlayer = GveUtil.FindComponent<InputField>(PanelAddFriends, "InputFieldFindPlayer");
        InputFieldFindPlayer.onValueChanged.AddListener(OnFindPlayerValueChange);
        InputFieldFindPlayer.onEndEdit.AddListener(OnFindPlayerEndEdit);
        TextButtonAddFriendByName = GveUI_TextButton.InitInstance(GveUtil.FindGameObject(PanelAddFriends, "TextButtonAddFriend"), OnClickAddFriendByName);
        // Runs after InputFieldFindPlayer and TextButtonAddFriendByName are assigned, because
        // HideAddFriends writes to both.
        HideAddFriends();

        PanelTellFriends = GveUtil.FindChild(PanelAddFriends, "PanelTellFriends");
        GveUI_OnClick.Add(GveUtil.FindGameObject(PanelTellFriends, "Image_Email"), OnClickTellFriendEmail);
        GveUI_OnClick.Add(GveUtil.FindGameObject(PanelTellFriends, "Image_Message"), OnClickTellFriendMessage);
        GveUI_OnClick.Add(GveUtil.FindGameObject(PanelTellFriends, "Image_Twitter"), OnClickTellFriendTwitter);

        rowBorderEnabled = GveGame.GetUISpriteCached("Buttons/Button2/Button2_enabled");
        rowBorderHighlighted = GveGame.GetUISpriteCached("Buttons/Button2/Button2_highlighted");

        // Seeds both per-mode dictionaries before SetMode. RefreshUsersForMode and
        // GetCurrentSelection index them by mode and would throw on a missing key.
        foreach (FriendMode friendMode in Enum.GetValues(typeof(FriendMode)))
        {
            modeUsers[friendMode] = new List<MkUserProfile>();
            currentModeSelection[friendMode] = null;
        }

        iconIsFriend = GveGameController.GetUIAsset<Sprite>("Icons/Social/IsFriend");
        iconIsFriendPending = GveGameController.GetUIAsset<Sprite>("Icons/Social/IsFriendPending");

        // SetCurrentSelection comes after SetMode so that the null selection is stored under the
        // Friends tab.
        SetMode(FriendMode.Friends);
        SetCurrentSelection(null);
    }

    /// <summary>
    /// On each show, the add-friends overlay closes and the search is cleared. The share panel
    /// appears only when the switch is on and the client has a non-empty name, because the share
    /// texts embed that name. The lists are polled at once instead of waiting for the next frame.
    /// </summary>
    protected override void DoShow(GveUI_StartGame.PlayUIMode newMode)
    {
        HideAddFriends();
        IMkUser me = MkLogin.ReadClientMe();
        myWarlordName = me != null ? me.Name : null;
        PanelTellFriends.SetActive(EnableTellFriends && !MkUtil.IsNullOrEmpty(myWarlordName));
        RefreshWelcomeBonusUIState(me);
        UpdateServices();
    }

    /// <summary>
    /// A null user counts as no win and no referrer. DoShow passes whatever ReadClientMe returned. The bonus can be
    /// claimed only after the first auto-match win and while no referrer is recorded; a nonzero
    /// ReferrerUserId means it was already claimed.
    /// </summary>
    private void RefreshWelcomeBonusUIState(IMkUser me)
    {
        bool isFirstAutoMatchWon = me != null && me.IsFirstAutoMatchWon;
        bool referrerIsSet = me != null && me.ReferrerUserId != 0;
        isWelcomeBonusReady = isFirstAutoMatchWon && !referrerIsSet;

        // Runs after isWelcomeBonusReady is set, because UpdateReferrerSearchString reads it to
        // enable the claim button.
        UpdateReferrerSearchString(string.Empty);
        InputFieldReferrer.text = string.Empty;
        // Three outcomes: once a referrer is recorded the heading shows done, otherwise a won
        // first auto-match shows the claimable heading, and anything else shows locked.
        TextWelcomeBonusSubHeading.SetUIString(referrerIsSet ? Mks.WelcomeBonusSubHeadingDone : isFirstAutoMatchWon ? Mks.WelcomeBonusSubHeading : Mks.WelcomeBonusSubHeadingLocked);
        InputFieldReferrerPlaceholder.SetUIString(referrerIsSet ? Mks.Blank : Mks.EnterScreenName);
        InputFieldReferrer.interactable = isWelcomeBonusReady;
        InputFieldReferrer.gameObject.SetActive(!referrerIsSet);
        TextButtonWelcomeBonus.gameObject.SetActive(!referrerIsSet);
    }

    /// <summary>
    /// Closes the add-friends overlay and clears both the stored search and the visible field,
    /// leaving the add button disabled.
    /// </summary>
    private void HideAddFriends()
    {
        PanelAddFriends.gameObject.SetActive(false);
        UpdateFindPlayerSearchString(string.Empty);
        InputFieldFindPlayer.text = string.Empty;
    }

    protected override void DoHide()
    {
    }

    private void OnClickTab(GameObject gameObject, object data) { SetMode((FriendMode)data); }

    /// <summary>
    /// In every real tab the left button opens the add-friends overlay. Only NotSet reaches the
    /// error branch.
    /// </summary>
    private void OnClickButtonLeft()
    {
        switch (mode)
        {
            case FriendMode.Friends:
            case FriendMode.RecentlyPlayed:
            case FriendMode.Blocked:
            case FriendMode.Awards: PanelAddFriends.gameObject.SetActive(true); break;
            default: log.Error("OnClickButtonLeft in mode ", mode); break;
        }
    }

    private void OnClickButtonRight()
    {
        switch (mode)
        {
            case FriendMode.Friends: break;
            // Unblock needs a selected user who is still blocked. The lambda captures that user,
            // so the dialog acts on them even if the selection changes before it closes.
            case FriendMode.Blocked:
                {
                    MkUserProfile user = GetCurrentSelection();
                    if (user != null && user.IsBlocked)
                    {
                        GveUI_Dialog.CreateOkCancel(dialogContext, (bool isOk) => OnUnBlockUserDialogClosed(isOk, user),
                            Mks.ConfirmUnBlockUser, user.Name);
                    }
                }
                break;
            default: log.Error("OnClickButtonRight in mode ", mode); break;
        }
    }

    /// <summary>
    /// Offers an invite only to a selected user who is not already a friend. A confirmed dialog
    /// sends the invite through OnInviteFriendDialogClosed.
    /// </summary>
    private void OnClickButtonInviteFriend()
    {
        MkUserProfile user = GetCurrentSelection();
        if (user != null && !user.IsFriend)
        {
            GveUI_Dialog.CreateOkCancel(dialogContext, (bool isOk) => OnInviteFriendDialogClosed(isOk, user),
                Mks.ConfirmInviteFriend, user.Name);
        }
    }

    /// <summary>
    /// Passes the selected user to the create-game panel before switching UI mode, so the invited
    /// friend is already set when that mode becomes active.
    /// </summary>
    private void OnClickButtonBattle()
    {
        IMkUser user = GetCurrentSelection();
        if (user == null)
        {
            log.Error("OnClickButtonBattle no current selection?");
            return;
        }
        log.Debug("OnClickButtonBattle create invite game with ", user);
        playController.PanelCreateGame.InvitedFriend = user;
        playController.SetUIMode(GveUI_StartGame.PlayUIMode.CreateInviteGame);
    }

    /// <summary>
    /// Cancel does nothing. OK sends the invite with OnAddFriendInviteSent as the completion
    /// callback, the same path used by add-by-name.
    /// </summary>
    public void OnInviteFriendDialogClosed(bool isOk, IMkUser user)
    {
        if (isOk)
        {
            usersMonitor.Service.InviteFriend(user, OnAddFriendInviteSent);
        }
    }

    /// <summary>
    /// Offers block only for a selected user who is not yet blocked. The Update method also
    /// disables this button for bots.
    /// </summary>
    private void OnClickButtonBlock()
    {
        MkUserProfile user = GetCurrentSelection();
        if (user != null && !user.IsBlocked)
        {
            GveUI_Dialog.CreateOkCancel(dialogContext, (bool isOk) => OnBlockUserDialogClosed(isOk, user),
                Mks.ConfirmBlockUser, user.Name);
        }

    }

    /// <summary>
    /// Cancel does nothing. OK asks the users service to block the user, and no completion callback
    /// is passed.
    /// </summary>
    public void OnBlockUserDialogClosed(bool isOk, IMkUser user)
    {
        if (isOk)
        {
            usersMonitor.Service.BlockUser(user);
        }
    }

    public void OnUnBlockUserDialogClosed(bool isOk, IMkUser user)
    {
        if (isOk)
        {
            usersMonitor.Service.UnBlockUser(user);
        }
    }
    
    #region Welcome Bonus
    private void OnReferrerValueChange(string text)
    {
        UpdateReferrerSearchString(text);
    }

    /// <summary>
    /// End of editing writes the trimmed text back into the field, so for example "  Bob " is shown
    /// as "Bob".
    /// </summary>
    private void OnReferrerEndEdit(string text)
    {
        UpdateReferrerSearchString(text);
        InputFieldReferrer.text = referrerSearchString;
    }

    /// <summary>
    /// s must not be null because Trim is called on it. The claim button needs both a ready bonus
    /// and a non-empty trimmed name.
    /// </summary>
    private void UpdateReferrerSearchString(string s)
    {
        referrerSearchString = s.Trim();
        TextButtonWelcomeBonus.IsEnabled = isWelcomeBonusReady && !MkUtil.IsNullOrEmpty(referrerSearchString);
    }

    /// <summary>
    /// The search text is copied to a local first, so the callback reports exactly the string that
    /// was searched. It must look like a screen name or an email before any server lookup.
    /// </summary>
    private void OnClickWelcomeBonus()
    {
        string searchString = referrerSearchString;
        if (IsValidFindPlayerSearchString(searchString))
        {
            MkLogin.FindUsers(searchString, (matches) => OnWelcomeBonusFindUsers(searchString, matches));
        }
        else
        {
            GveUI_Dialog.CreateOk(dialogContext, Mks.InvalidNameOrEmail, searchString);
        }
    }

    /// <summary>
    /// Rejects the claim if any match is the client or any match is a bot, even when other matches
    /// are valid. Otherwise the first match is used as the referrer. The client's silver total is
    /// captured now for the log in OnWelcomeBonusResult.
    /// </summary>
    private void OnWelcomeBonusFindUsers(string searchString, List<MkUser> matches)
    {
        if (matches.Count > 0)
        {
            IMkUser me = MkLogin.ReadClientMe();
            if (matches.FirstOrDefault(x => x.UserId == me.UserId) != null)
            {
                GveUI_Dialog.CreateOk(dialogContext, Mks.CantInviteSelf, searchString);
            }
            else if (matches.FirstOrDefault(x => x.IsBot()) != null)
            {
                GveUI_Dialog.CreateOk(dialogContext, Mks.CantInviteBot, searchString);
            }
            else
            {
                // Because we searched by name as a convenience,
                // return how many match. Only handle one.
                if (matches.Count > 1)
                {
                    log.Error("OnWelcomeBonusFindUsers >1 match for ", searchString, " use only the first ", MkUtil.Join(matches, ", ", true));
                }

                MkLogin.WelcomeBonus(matches[0], (status) => OnWelcomeBonusResult(status, me.silverTotal));
            }
        }
        else
        {
            GveUI_Dialog.CreateOk(dialogContext, Mks.NotFound, searchString);
        }
    }

    /// <summary>
    /// A non-OK status does nothing here. On success, the dialog and the UI refresh are queued to
    /// the Unity main thread, where UI objects must be touched.
    /// </summary>
    private void OnWelcomeBonusResult(MkServerStatus status, int priorSilverTotal)
    {
        if (status == MkServerStatus.OK)
        {
            IMkUser me = MkLogin.ReadClientMe();

            GveGameController.QueueUnityMainThreadActionStatic(() =>
                GveUI_Dialog.CreateOk(dialogContext, Mks.WelcomeBonusDialogSuccess));

            GveGameController.QueueUnityMainThreadActionStatic(() => RefreshWelcomeBonusUIState(me));
            GveGameController.SoundPlayGeneral("AcquireSkillSmall");
            GveAnalytics.LogEvent("Social", "WelcomeBonus", null, 1);

            // Logs the silver change. For example, a prior total of 100 and a new total of 150
            // prints "+50".
            log.Debug("OnWelcomeBonusResult priorSilverTotal ", priorSilverTotal, " new ", me.silverTotal, " +", (me.silverTotal - priorSilverTotal));
        }
    }
    #endregion

    #region Add Friends

    private void OnClickCancelAddFriend()
    {
        HideAddFriends();
    }

    #region Tell Your Friends
    /// <summary>
    /// The message body is formatted with the client's name. DoShow shows the share panel only when
    /// that name is non-empty.
    /// </summary>
    private void OnClickTellFriendEmail()
    {
        string subject = Mks.InviteFriendToPlaySubject.V;
        string body = Mks.InviteFriendToPlayBody_2S.Format(myWarlordName, "http://game.example/play/");
        GveAnalytics.LogEvent("Social", "TellFriend", "Email", 1);
        GveUtil.LaunchMailTo(null, subject, body);
    }
    private void OnClickTellFriendTwitter()
    {
        GveAnalytics.LogEvent("Social", "TellFriend", "Twitter", 1);
        GveUtil.LaunchTwitter(Mks.InviteFriendToPlayShort_1S.Format(myWarlordName), "http://game.example/play/");
    }
    private void OnClickTellFriendMessage()
    {
        GveAnalytics.LogEvent("Social", "TellFriend", "Message", 1);
        GveUtil.LaunchSMS(null, Mks.InviteFriendToPlayShortWithURL_2S.Format(myWarlordName, "http://game.example/play/"));
    }
    #endregion
    
    private void OnFindPlayerValueChange(string text)
    {
        UpdateFindPlayerSearchString(text);
    }

    private void OnFindPlayerEndEdit(string text)
    {
        UpdateFindPlayerSearchString(text);
        InputFieldFindPlayer.text = findPlayerSearchString;
    }

    /// <summary>
    /// Same trimming as the referrer field, but the add button depends only on non-empty text, not
    /// on bonus state.
    /// </summary>
    private void UpdateFindPlayerSearchString(string s)
    {
        findPlayerSearchString = s.Trim();
        TextButtonAddFriendByName.IsEnabled = !MkUtil.IsNullOrEmpty(findPlayerSearchString);
    }

    /// <summary>
    /// Accepts input that passes either the screen-name check or the email-like check.
    /// </summary>
    private bool IsValidFindPlayerSearchString(string s)
    {
        return MkUser.IsValidScreenName(s) || MkUtil.IsValidEmailIsh(s);
    }

    private void OnClickAddFriendByName()
    {
        string searchString = findPlayerSearchString;
        if (IsValidFindPlayerSearchString(searchString))
        {
            MkLogin.FindUsers(searchString, (matches) => OnAddFriendFindUsers(searchString, matches));
        }
        else
        {
            GveUI_Dialog.CreateOk(dialogContext, Mks.InvalidNameOrEmail, searchString);
        }
    }

    /// <summary>
    /// After the self and bot checks, existing friends are dropped from the matches. For example,
    /// matches [A (friend), B] leave [B], and B is invited. If every match was already a friend,
    /// the already-a-friend dialog is shown instead.
    /// </summary>
    private void OnAddFriendFindUsers(string searchString, List<MkUser> matches)
    {
        if (matches.Count > 0)
        {
            IMkUser me = MkLogin.ReadClientMe();
            if (matches.FirstOrDefault(x => x.UserId == me.UserId) != null)
            {
                GveUI_Dialog.CreateOk(dialogContext, Mks.CantInviteSelf, searchString);
            }
            else if (matches.FirstOrDefault(x => x.IsBot()) != null)
            {
                GveUI_Dialog.CreateOk(dialogContext, Mks.CantInviteBot, searchString);
            }
            else
            {
                // Because we searched by name as a convenience,
                // return how many match. Only handle one.
                matches.RemoveAll(x => usersMonitor.Service.IsFriend(x));

                if (matches.Count == 0)
                {
                    GveUI_Dialog.CreateOk(dialogContext, Mks.AlreadyAFriend, searchString);
                }
                else 
                {
                    if (matches.Count > 1)
                    {
                        log.Error("OnAddFriendFindUsers >1 match for ", searchString, " use only the first ", MkUtil.Join(matches, ", ", true));
                    }
                    // Only the first remaining match is invited. Extra matches were already logged
                    // above.
                    MkUser matchedUser = matches[0];
                    usersMonitor.Service.InviteFriend(matchedUser, OnAddFriendInviteSent);
                }
            }
        }
        else
        {
            GveUI_Dialog.CreateOk(dialogContext, Mks.NotFound, searchString);
        }
    }

    /// <summary>
    /// A non-OK status is ignored. On OK, the confirmation, analytics event and closing of the
    /// overlay are queued together to the Unity main thread.
    /// </summary>
    private void OnAddFriendInviteSent(MkServerStatus status)
    {
        if (status == MkServerStatus.OK)
        {
            GveGameController.QueueUnityMainThreadActionStatic(() =>
            {
                GveUI_Dialog.CreateOk(dialogContext, Mks.InvitationSent);
                GveAnalytics.LogEvent("Social", "InviteFriend", null, 1);
                HideAddFriends();
            });
        }
    }
    #endregion

    /// <summary>
    /// Row clicks select the row's bound user in the current tab. Refresh then moves the highlight
    /// and updates the buttons.
    /// </summary>
    private void OnClickFriendRow(FriendRow friendRow)
    {
        SetCurrentSelection(friendRow.User);
    }

    private void OnClickBlockRow(FriendRow friendRow)
    {
        log.Error("xxx OnClickBlock ", friendRow);
    }

    private void OnClickAddFriendRow(FriendRow friendRow)
    {
        log.Error("xxx OnClickAddFriendRow ", friendRow);
    }

    /// <summary>
    /// Stores the user under the current mode only, so other tabs keep their own selections.
    /// </summary>
    private void SetCurrentSelection(MkUserProfile user)
    {
        log.Debug("SetCurrentSelection ", user);
        currentModeSelection[mode] = user;
        Refresh();
    }

    private MkUserProfile GetCurrentSelection()
    {
        return currentModeSelection[mode];
    }

    /// <summary>
    /// Switches to the Awards tab even when the panel is inactive, and logs an error in that case.
    /// </summary>
    public void ShowAwardsTab()
    {
        if (!gameObject.activeSelf) log.Error("ShowAwardsTab not active");
        SetMode(FriendMode.Awards);
    }

    /// <summary>
    /// Updates tab text colors and which bottom buttons are visible for the new tab. It then pushes
    /// the mode to every pooled row and rebinds the rows to this tab's user list.
    /// </summary>
    private void SetMode(FriendMode newMode)
    {
        log.Debug("SetMode ", mode, " > ", newMode);
        mode = newMode;

        // Tabs
        TextFriends.color = mode == FriendMode.Friends ? TabTextColorEnabled : TabTextColorDisabled;
        TextRecentlyPlayed.color = mode == FriendMode.RecentlyPlayed ? TabTextColorEnabled : TabTextColorDisabled;
        TextAwards.color = mode == FriendMode.Awards ? TabTextColorEnabled : TabTextColorDisabled;
        TextBlocked.color = mode == FriendMode.Blocked ? TabTextColorEnabled : TabTextColorDisabled;

        // Buttons
        TextButtonRight.gameObject.SetActive(EnableUnFriend || mode == FriendMode.Blocked);

        // Add-friend shows only on the recently played tab, block on Friends and RecentlyPlayed,
        // and battle only on Friends.
        ImageButtonAddFriend.gameObject.SetActive(mode == FriendMode.RecentlyPlayed);
        ImageButtonBlock.gameObject.SetActive(mode == FriendMode.Friends || mode == FriendMode.RecentlyPlayed);

        TextButtonRight.gameObject.SetActive(mode == FriendMode.Blocked);
        ImageButtonBattle.gameObject.SetActive(mode == FriendMode.Friends);
        TextButtonRight.SetText(mode == FriendMode.Friends ? Mks.UnFriend : Mks.UnBlock);
       
        foreach (FriendRow row in friendRows)
        {
            row.SetMode(newMode);
        }
        RefreshUsersForMode();
    }

    /// <summary>
    /// Binds the i-th user to the i-th pooled row, creating rows as needed, then hides the
    /// leftovers. For example, 3 users and 5 pooled rows bind rows 0–2 and hide rows 3–4.
    /// </summary>
    private void RefreshUsersForMode()
    {
        IEnumerable<MkUserProfile> users = modeUsers[mode];
        int i = 0;
        foreach (MkUserProfile userProfile in users)
        {
            FriendRow friendRow = GetFriendRowActive(i++);
            friendRow.SetUser(userProfile);
        }
        HideRemainingFriendRows(i);
        Refresh();
    }

    /// <summary>
    /// Highlights the row whose bound user is the selected object; comparing IMkUser values with ==
    /// checks reference identity. Also shows the awards panel only on the Awards tab and sets each
    /// tab's button enables.
    /// </summary>
    private void Refresh()
    {
        IMkUser selectedUser = GetCurrentSelection();
        foreach (FriendRow friendRow in friendRows)
        {
            friendRow.SetHighlight(selectedUser != null && selectedUser == friendRow.User);
        }
        bool isEnabled = selectedUser != null;

        PanelAwards.gameObject.SetActive(mode == FriendMode.Awards);

        switch (mode)
        {
            case FriendMode.Friends:
                // The right button depends on EnableUnFriend in Friends and RecentlyPlayed. In
                // Blocked it needs only a selection.
                TextButtonRight.IsEnabled = EnableUnFriend && isEnabled;
                TextButtonLeft.IsEnabled = true;
                break;
            case FriendMode.RecentlyPlayed:
                TextButtonRight.IsEnabled = EnableUnFriend && isEnabled;
                TextButtonLeft.IsEnabled = true;
                break;
            case FriendMode.Awards:
                TextButtonRight.IsEnabled = false;
                TextButtonLeft.IsEnabled = true;
                break;
            case FriendMode.Blocked:
                TextButtonRight.IsEnabled = isEnabled;
                TextButtonLeft.IsEnabled = true;
                break;
            default: log.Error("SetCurrentSelection TODO mode ", mode); TextButtonRight.IsEnabled = false; TextButtonLeft.IsEnabled = false; break;
        }
    }

    /// <summary>
    /// A null icon from GveGameController is cached too, so leagues without an icon are not looked
    /// up again.
    /// </summary>
    private Sprite GetLeagueIcon(MkLeague league)
    {
        if (!leagueIconCache.ContainsKey(league))
            leagueIconCache[league] = GveGameController.GetLeagueIcon(league);
        return leagueIconCache[league];
    }

    /// <summary>
    /// Grows the pool until index i exists. Clones are parented with worldPositionStays false, so
    /// the grid layout places them. The returned row is always active.
    /// </summary>
    private FriendRow GetFriendRowActive(int i)
    {
        while (i >= friendRows.Count)
        {
            GameObject copy = Instantiate(TemplateFriendRow);
            copy.transform.SetParent(FriendChooserGridLayout.transform, false);
            FriendRow row = copy.AddComponent<FriendRow>();
            row.Init(this);
            friendRows.Add(row);
        }

        FriendRow friendRow = friendRows[i];
        friendRow.gameObject.SetActive(true);
        return friendRow;
    }

    /// <summary>
    /// Deactivates every pooled row from index i onward. An i past the end does nothing.
    /// </summary>
    private void HideRemainingFriendRows(int i)
    {
        while (i < friendRows.Count)
        {
            friendRows[i++].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Both monitors are queried up front, so neither check is skipped by short-circuiting.
    /// Profiles are rebuilt when either one reports a change.
    /// </summary>
    private void UpdateServices()
    {
        bool recentlyPlayedDirty = gamesMonitor.UpdateIsDirty();
        bool friendsDirty = usersMonitor.UpdateIsDirty();

        if (recentlyPlayedDirty)
        {
            List<MkDbGame> newestRecentlyPlayed = new List<MkDbGame>(gamesMonitor.Service.Games);
            // Sorted newest game first. The id walk then records each opponent at their most
            // recent game, in slot order. For example, games G2 (me, A, B) then G1 (me, B, C) give
            // [A, B, C].
            newestRecentlyPlayed.Sort(MkDbGame.CompareByTGameStartDesc);

            sortedRecentGamesUserIds.Clear();
            IMkUser clientMe = MkLogin.ReadClientMe();
            if (clientMe == null)
            {
                log.Error("UpdateRecentlyPlayed no clientMe?");
            }
            else
            {
                foreach (MkDbGame dbGame in newestRecentlyPlayed)
                {
                    foreach (MkPlayerSlot slot in dbGame.Slots)
                    {
                        // Counts both humans and bots, skips the client, and keeps only the first
                        // occurrence of each id.
                        if (slot.IsHumanOrBot && slot.UserId != clientMe.UserId && !sortedRecentGamesUserIds.Contains(slot.UserId))
                        {
                            sortedRecentGamesUserIds.Add(slot.UserId);
                        }
                    }
                }
            }
            // Requested even when the client is unknown and the id list is empty.
            usersMonitor.Service.RequestUsers(sortedRecentGamesUserIds, MkServerUsers.MkRefreshPolicy.GetCachedWhenPendingOrSoon);
        }

        if (friendsDirty || recentlyPlayedDirty)
        {
            // The Friends tab lists confirmed and pending friends together. A blocked user can
            // also appear on the Friends tab if their friend flags are set.
            usersMonitor.Service.GetUserProfiles(tmpUsers);

            List<MkUserProfile> friends = new List<MkUserProfile>();
            List<MkUserProfile> sortedFriends = new List<MkUserProfile>();
            List<MkUserProfile> blocked = new List<MkUserProfile>();
            foreach (MkUserProfile user in tmpUsers)
            {
                if (user.IsFriend)
                {
                    friends.Add(user);
                    sortedFriends.Add(user);
                }
                else if (user.IsFriendPending)
                {
                    sortedFriends.Add(user);
                }

                if (user.IsBlocked)
                {
                    blocked.Add(user);
                }
            }

            userHasFriends = friends.Count > 0;

            // Sorted by name ignoring case. RecentlyPlayed instead keeps the recency order of
            // sortedRecentGamesUserIds.
            sortedFriends.Sort(MkUser.CompareByNameIgnoreCase);
            modeUsers[FriendMode.Friends] = sortedFriends;

            friends.Sort(MkUser.CompareByNameIgnoreCase);
            blocked.Sort(MkUser.CompareByNameIgnoreCase);
            modeUsers[FriendMode.Blocked] = blocked;

            List<MkUserProfile> recentFirst = usersMonitor.Service.GetUserProfiles(sortedRecentGamesUserIds);
            modeUsers[FriendMode.RecentlyPlayed] = recentFirst;

            RefreshUsersForMode();
        }
    }

    /// <summary>
    /// Runs every frame while the panel is enabled. It keeps the grid at two columns (for example,
    /// an 800-wide parent gives 400-wide cells), polls the services, and sets button enables from
    /// the selected user.
    /// </summary>
    void Update()
    {
        FriendChooserGridLayout.cellSize = new Vector2(0.5f * FriendChooserParentTransform.rect.width, FriendChooserGridLayout.cellSize.y);
        UpdateServices();

        MkUserProfile user = GetCurrentSelection();
        if (user != null)
        {
            // Bots can't be invited or blocked, and battle is allowed only with a confirmed
            // friend.
            ImageButtonAddFriend.IsEnabled = !user.IsFriend && !user.IsBot;
            ImageButtonBlock.IsEnabled = !user.IsBlocked && !user.IsBot;
            ImageButtonBattle.IsEnabled = user.IsFriend;
        }
        else
        {
            ImageButtonAddFriend.IsEnabled = false;
            ImageButtonBlock.IsEnabled = false;
            ImageButtonBattle.IsEnabled = false;
        }
        // Referral totals are refreshed each frame, but only while a client user is logged in.
        IMkUser clientMe = MkLogin.ReadClientMe();
        if (clientMe != null)
        {
            TextTotalReferrals.text = GveUI.IntToUI(clientMe.ReferralCount);
            TextTotalReferralBP.text = GveUI.IntToUI(clientMe.ReferralBP);
        }
    }
}
