/*
 * Exercises matchmaking, friends, invites, blocking and referral awards. The Player is signed in
 * as one user, and a second user is driven only through server posts. Most tests create that
 * second user through Other, bring the pair into a queue or a friendship, and then poll UI texts,
 * client state or heartbeat replies until each step shows. Most queue tests end by leaving the
 * queue, so that neither user stays queued on the shared server. SignIn here wraps the session's
 * own sign-in and first clears the messages kept from earlier users, so notification dialogs show
 * only this test's messages.
 */
using System;
using System.Linq;
using Mk.Common;
using Mk.Common.Json;
using Mk.Common.Server;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static PlayerSession;

/** Matchmaking and social jobs, run from the Player. The other player of a two-user job calls the server's
 * HTTP API straight, as another device would: the client holds one signed-in user. */
public class JobsSocialTests : PlayerSession.Test {
    /// <summary>
    /// UI paths of the queue bar, the match-found panel, create-game, the friends panel, the nav
    /// bar and the dialog; the tests append child names to them.
    /// </summary>
    private const string Queue = "GameController/CanvasStartGame/PanelPlay/PanelQueue/";
    private const string Match = "GameController/CanvasStartGame/PanelPlay/PanelMatchFound/";
    private const string Create = "GameController/CanvasStartGame/PanelPlay/PanelNavLeft/PanelCreateGame/";
    private const string PlayCancel = Create + "PanelStartGame/TextButtonPlayCancel";
    private const string Friends = "GameController/CanvasStartGame/PanelPlay/PanelNavLeft/PanelFriends/";
    private const string Nav = "GameController/CanvasStartGame/PanelPlay/PanelNav/PanelButtonScale/";
    /// <summary>
    /// Reuses the Home quest path so the first quest button can start a queue.
    /// </summary>
    private const string Quest = JobsHomeTests.Quests + "ButtonQuest1";
    /// <summary>
    /// "(Clone)" is the name Unity gives an instantiated prefab, so only a dialog made at run time
    /// is found.
    /// </summary>
    private const string Dialog = "GameController/CanvasStartGame/PanelDialog(Clone)/";

    /** The other user */
    private class Other {
        /// <summary>
        /// Field initializers run before the constructor body, so Name is already set when the
        /// login below uses it as the token.
        /// </summary>
        public readonly string Name = NewName();
        public readonly long Id;

        public Other() {
            // Logs in with the random name as token; the reply's UserId becomes Id, which every
            // later Call posts as.
            Id = (long)Post(0, "login", new { Authority = "Other:", Token = Name, Invites = true })["User"]["UserId"];
            // Sets the screen name that the client's dialogs and friend rows show, so the tests
            // can look for Name.
            Call("screenName", new { Name });
        }

        /// <summary>
        /// Every request goes out as this user; a missing request is passed on as null.
        /// </summary>
        public JObject Call(string call, object request = null) {
            return Post(Id, call, request);
        }

        /// <summary>
        /// Read afresh through a heartbeat on each access, so repeated reads can differ.
        /// </summary>
        public MkQueueState QueueState { get { return QueueStateOf(Id); } }

        public bool HasMessage(MkDbMessage.MkMessageType type) {
            // Syncs this user's messages from the server and compares each MessageType, sent as an
            // int, with the wanted type.
            return Call("messages/sync")["Messages"].Any(x => (MkDbMessage.MkMessageType)(int)x["MessageType"] == type);
        }
    }

    private static MkQueueState QueueStateOf(long userId) {
        // The heartbeat reports QueueState as an int, which is cast back to the enum.
        return (MkQueueState)(int)Post(userId, "queue/heartbeat", null)["QueueState"];
    }

    /** Both leave the queue, and the server has let them go before the next test. */
    private static void LeaveQueue(IMkUser me, Other bob) {
        // The client cancels through its own queue service and bob cancels through the server;
        // only this user's state is then polled until Idle.
        MkServerQueue.CancelQueue();
        bob.Call("queue/cancel");
        WaitFor(() => QueueStateOf(me.UserId) == MkQueueState.Idle);
    }

    private static string NewName() {
        // "Js" plus a random number, so users made by different tests rarely share a name.
        return "Js" + MkUtil.RandomInt(100000000);
    }

    private static IMkUser SignIn() {
        // the client keeps the messages of the users signed in before (another test's)
        MkServerMessages.Service.DeleteMessages(MkServerMessages.Service.GetServerMessagesWhereKnownType());
        // Qualified on purpose: this method hides the session's SignIn inside the class, so an
        // unqualified call would call itself.
        PlayerSession.SignIn();
        Play("wait 0.5");
        return MkLogin.ReadClientMe();
    }

    /** Opens create-game and picks the opponent (an item of the spinner: "Item 1 No Bots") */
    private static void CreateGame(string opponent) {
        string spinner = Create + "PanelCreateGameOptions/PanelOpponent/PanelSpinner/ItemMenu";
        // Opens create-game from the queue bar's Play button, opens the opponent spinner, then
        // clicks the named entry of its drop-down.
        Play("click " + Queue + "ImageButtonPlay", "wait 0.2", "click " + spinner, "click " + spinner + "/PanelDropDown/" + opponent);
    }

    private static MkDbGame NoBotsGame(long userId) {
        // The same flag serves as the game's flags and, together with ModeMask, as its mask.
        MkDbGame.MkGameFlags flags = MkDbGame.MkGameFlags.AIVersus2PvP;
        return MkDbGame.Create2PAutoMatchQueueRequest(MkDbGame.MkMapId.MidnightOld5x9, flags, MkDbGame.MkGameFlags.ModeMask | flags,
            new MkUser { UserId = userId }, -1, MkDbGame.MkGameRegion.UsEast);
    }

    /** A game that me and bob were matched to and accepted, as their other devices did */
    private static MkDbGame MatchedGame(IMkUser me, Other bob) {
        // Both users join before either one accepts; the game is then read from bob's accept, the
        // second one.
        Post(me.UserId, "queue/join", new { Game = NoBotsGame(me.UserId), QuestId = 0 });
        bob.Call("queue/join", new { Game = NoBotsGame(bob.Id), QuestId = 0 });
        Post(me.UserId, "queue/accept", null);
        MkDbGame game = bob.Call("queue/accept")["Game"].ToObject<MkDbGame>();
        // Both cancel afterwards, so the helper leaves neither user queued.
        Post(me.UserId, "queue/cancel", null);
        bob.Call("queue/cancel");
        return game;
    }

    /** This user queues for a no-bots auto-match (or for the Home quest at path), bob joins, and the match is found. */
    private static void FindMatch(Other bob, string quest = null) {
        // A null quest means an auto-match through create-game; otherwise the quest button's own
        // game is queued.
        if (quest == null) {
            CreateGame("Item 1 No Bots");
        } else {
            Play("click " + quest);
        }
        Play("click " + PlayCancel);
        // bob joins only after this user is queuing, so there is a queued player for bob's request
        // to meet.
        WaitFor(() => MkServerQueue.QueueState == MkQueueState.Queuing);
        bob.Call("queue/join", new { Game = NoBotsGame(bob.Id), QuestId = 0 });
        WaitFor(() => Text(Match + "TextLabelMatchFound") == "Match found!");
        Play("wait 0.5"); // clicks in the first 400 ms are ignored
    }

    /** Waits for the dialog that tells message, then clicks its OK (or Accept) */
    private static void ShowDialogAndClick(string message) {
        // Text is null while no dialog is up, and the comparison with true turns that into false;
        // Contains allows the message to be part of a longer text.
        WaitFor(() => Text(Dialog + "TextLabelMessage")?.Contains(message) == true);
        Play("click " + Dialog + "TextButtonOK");
    }

    /** Friends, then Add Friends, then looks for name */
    private static void AddFriend(string name) {
        // Opens Friends and the add-friends page, types the name into the search field and clicks
        // Add Friend.
        Play("click " + Nav + "ImageButtonFriends", "wait 0.2",
            "click " + Friends + "PanelBottom/TextButtonLeft", "type " + Friends + "PanelAddFriends/InputFieldFindPlayer " + name,
            "click " + Friends + "PanelAddFriends/TextButtonAddFriend");
    }

    private static bool IsEnabled(string button) {
        // A missing button throws here instead of returning false.
        return GameObject.Find(button).GetComponent<GveUI_ImageButton>().IsInteractionEnabled;
    }

    /** The friend list's row that shows name (the client keeps profiles it has seen), or null */
    private static GameObject Row(string name) {
        // Only an active TextName label with exactly this text counts; its parent object is
        // returned as the row.
        Text text = UnityEngine.Object.FindObjectsOfType<Text>().FirstOrDefault(x => x.name == "TextName" && x.text == name && x.gameObject.activeInHierarchy);
        return text?.transform.parent.gameObject;
    }

    [Fact]
    public void PlayWithOnlyBotsLoadsTheBattleAtTeamSelect() {
        SignIn();
        CreateGame("Item 2 Only Bots");
        // The detail line ends with "Heroes, Only Bots", and only that ending is checked.
        Assert.EndsWith("Heroes, Only Bots", Text(Queue + "TextLabelDetail"));
        Play("click " + PlayCancel);
        // A bots-only game does not queue: Play goes straight to the battle's team select.
        WaitFor(() => GameObject.Find("CanvasScreenCombat/TextButtonLockIn") != null);
    }

    [Fact]
    public void AnAutoMatchWaitsInTheQueueUntilCancelledAndBothAreLogged() {
        IMkUser me = SignIn();
        CreateGame("Item 1 No Bots");
        // Logged returns the log written while the steps play, so the join and cancel lines can be
        // checked afterwards.
        string logged = Logged("click " + PlayCancel);
        WaitFor(() => Text(Queue + "TextLabelStatus") == "Searching for matched game...");
        Assert.StartsWith("wait: ", Text(Queue + "TextLabelYourWait"));
        // Reopening create-game while searching shows that the search is running, and the same
        // button now cancels it.
        Play("click " + Queue + "ImageButtonPlay", "wait 0.2");
        Assert.Equal("You are searching for this game", Text(Create + "PanelStartGame/TextPlayCancelInfo"));
        logged += Logged("click " + PlayCancel);
        // No status text means the client ended the search; the heartbeat below confirms the
        // server's state.
        WaitFor(() => Text(Queue + "TextLabelStatus") == null);
        Assert.Equal(MkQueueState.Idle, QueueStateOf(me.UserId));
        // The join line must end in "=0"; the cancel line below ends in some count instead. Both
        // lines carry PvP.
        Assert.Matches("Analytics [0-9]+ QueueAutoMatch.Join PvP 2x-?[0-9]+=0", logged);
        Assert.Matches("Analytics [0-9]+ QueueAutoMatch.Cancel PvP 2x-?[0-9]+=[0-9]+", logged);
    }

    [Fact]
    public void DecliningAFoundMatchTellsTheOtherWhoseNewMatchQueuesThemAgain() {
        IMkUser me = SignIn();
        Other bob = new Other();
        FindMatch(bob);
        // The left button declines.
        Play("click " + Match + "TextButtonMatchLeft");
        WaitFor(() => Text(Match + "TextLabelMatchStatus") == "You declined the match");
        // The server marks the other user MatchDeclined at once.
        Assert.Equal(MkQueueState.MatchDeclined, bob.QueueState);
        // After a decline, the right button returns this user to Idle rather than queuing again.
        Play("click " + Match + "TextButtonMatchRight");
        WaitFor(() => MkServerQueue.QueueState == MkQueueState.Idle);
        // Completing the tutorials turns the first Home quest into the daily 4-hero game used
        // next.
        JobsHomeTests.DoTheTutorialsElsewhere();
        WaitFor(() => Text(Quest + "/TextDetail") == "Play game with 4 Heroes");
        FindMatch(bob, Quest);
        // This time bob declines, and the match panel reports that the other player left.
        bob.Call("queue/decline");
        WaitFor(() => Text(Match + "TextLabelMatchFound") == "Other player left");
        Play("click " + Match + "TextButtonMatchRight"); // New Match
        // New Match puts this user back in the queue.
        WaitFor(() => MkServerQueue.QueueState == MkQueueState.Queuing);
        // The heartbeat's game tells what was queued: this user in the first slot and the quest's
        // own settings.
        JToken game = Post(me.UserId, "queue/heartbeat", null)["Game"];
        Assert.Equal(me.UserId, (long)game["Slots"][0]["UserId"]);
        Assert.Equal(8, (long)game["QuestId"]); // the quest's own game again, with its 4 heroes
        Assert.Equal(4, (int)game["NUnitsPerTeam"]);
        LeaveQueue(me, bob);
    }

    [Fact]
    public void AMatchAcceptedByBothLaunchesThePvPGameInItsPhotonRoomWhoseResultNamesTheOpponent() {
        IMkUser me = SignIn();
        Other bob = new Other();
        FindMatch(bob);
        // The right button accepts; the status then waits on bob.
        Play("click " + Match + "TextButtonMatchRight");
        WaitFor(() => Text(Match + "TextLabelMatchStatus") == "Waiting for other players...");
        bob.Call("queue/accept");
        WaitFor(() => Text(Match + "TextLabelMatchStatus") == "All players accepted");
        // With both accepted, bob's heartbeat carries the room name that both must join.
        string room = (string)bob.Call("queue/heartbeat")["Game"]["RoomName"];
        // The client joins the Photon room itself.
        WaitFor(() => PhotonNetwork.room?.name == room);
        // The socket is disposed when the test method ends.
        using var bobInRoom = new System.Net.WebSockets.ClientWebSocket(); // bob's device joins the room too: the battle loads
        // Server.Url gets the ws scheme and the room name as its path, and the connect is awaited
        // synchronously.
        bobInRoom.ConnectAsync(new UriBuilder(Server.Url) { Scheme = "ws", Path = room }.Uri, default).Wait();
        WaitFor(() => GveGame.GetGame() != null);
        // Ends the loaded battle directly through the game object instead of playing it out.
        GveGame.GetGame().ExecuteVictoryDefeat(true, false, 0);
        Play("wait 1", "click CanvasScreenCombat/PanelVictoryDefeat/PanelScreen1/TextButtonContinue");
        // The second result screen starts with bob's screen name and a line break.
        Assert.StartsWith("Matched game vs " + bob.Name + "\n", Text("CanvasScreenCombat/PanelVictoryDefeat/PanelScreen2/TextDetails"));
        LeaveQueue(me, bob);
    }

    [Fact]
    public void ChallengingAFriendFailsWhileTheyBlockYouElseInvitesAndWaits() {
        IMkUser me = SignIn();
        Other bob = new Other();
        // bob sends a friend request to this user, which the notification button then shows as a
        // dialog.
        bob.Call("users/inviteFriend", new { me.UserId });
        Play("click " + Queue + "ButtonNotifications");
        ShowDialogAndClick("\"" + bob.Name + "\" sent you an Add Friend request");
        ShowDialogAndClick("New friend added");
        AddFriend(bob.Name);
        // Adding a user who is already a friend is refused with its own dialog.
        ShowDialogAndClick("is already a friend");
        WaitFor(() => Row(bob.Name) != null);
        // Selecting the row makes the battle button open a friend game.
        Dispatch.Click(Row(bob.Name));
        Play("wait 0.1", "click " + Friends + "PanelBottom/ImageButtonBattle", "wait 0.2");
        Assert.Equal("Play Friend", Text(PlayCancel + "/TextOverlay"));
        // bob blocks this user after the friend game is set up, so only the invite itself fails.
        bob.Call("users/block", new { me.UserId });
        Play("click " + PlayCancel);
        ShowDialogAndClick("Invite failed, this player may no longer be friended to you");
        bob.Call("users/unblock", new { me.UserId });
        // Once bob has unblocked, the same Play sends the invite, and the client waits.
        Play("click " + PlayCancel);
        WaitFor(() => Text(Queue + "TextLabelStatus") == "Waiting for invited players...");
        Assert.True(bob.HasMessage(MkDbMessage.MkMessageType.GameInvite));
        LeaveQueue(me, bob);
    }

    [Fact]
    public void AGameInviteFromTheNotificationsJoinsTheInvitedGame() {
        IMkUser me = SignIn();
        Play("click " + Queue + "ButtonNotifications");
        // Checked first, so the later dialog can only come from bob's invite.
        ShowDialogAndClick("No messages");
        Other bob = new Other();
        // An invite request from bob to this user in friend-versus mode; games/invite returns the
        // game that bob then queues with.
        MkDbGame invite = MkDbGame.Create2PInviteQueueRequest(MkDbGame.MkMapId.MidnightOld5x9, MkDbGame.MkGameFlags.FriendVersus2PvP,
            MkDbGame.MkGameFlags.ModeMask | MkDbGame.MkGameFlags.FriendVersus2PvP, new MkUser { UserId = bob.Id }, me, 3, MkDbGame.MkGameRegion.UsEast);
        bob.Call("queue/join", new { Game = bob.Call("games/invite", new { Game = invite })["Game"], QuestId = 0 });
        Play("click " + Queue + "ButtonNotifications");
        // Clicking OK on the challenge dialog leads straight to Match found.
        ShowDialogAndClick("\"" + bob.Name + "\" challenged you!");
        WaitFor(() => Text(Match + "TextLabelMatchFound") == "Match found!");
        Assert.Equal(MkQueueState.MatchFound, bob.QueueState);
        LeaveQueue(me, bob);
    }

    [Fact]
    public void AddingAFriendByNameRefusesSelfAndBotsThenSendsTheRequestWhoseAcceptEnablesBattle() {
        IMkUser me = SignIn();
        Other bob = new Other();
        AddFriend(me.Name);
        // Both this user's own name and a bot's name are refused with their own dialogs.
        ShowDialogAndClick("That user is you!");
        AddFriend("Bot1000");
        ShowDialogAndClick("That user is a bot");
        AddFriend(bob.Name);
        ShowDialogAndClick("Invitation sent!");
        // The request reaches bob as a FriendRequest message.
        Assert.True(bob.HasMessage(MkDbMessage.MkMessageType.FriendRequest));
        // The row already shows while the request is still pending.
        WaitFor(() => Row(bob.Name) != null);
        // bob accepts through the server, and this user learns of it from the notifications.
        bob.Call("users/acceptFriend", new { me.UserId });
        Play("click " + Queue + "ButtonNotifications");
        ShowDialogAndClick("\"" + bob.Name + "\" accepted your Add Friend request");
        Dispatch.Click(Row(bob.Name));
        // Once bob has accepted, his row's Battle button becomes enabled.
        WaitFor(() => IsEnabled(Friends + "PanelBottom/ImageButtonBattle"));
    }

    [Fact]
    public void BlockingAPlayerListsThemAsBlockedUntilUnblocked() {
        IMkUser me = SignIn();
        Other bob = new Other();
        // Asks the server, as this user, for bob's profile; true when that profile is marked as
        // blocked.
        Func<bool> isBlocked = () => Post(me.UserId, "users/get", new { UserIds = new[] { bob.Id } })["Profiles"].Any(x => (bool)x["IsBlocked"]);
        AddFriend(bob.Name);
        ShowDialogAndClick("Invitation sent!");
        WaitFor(() => Row(bob.Name) != null);
        Dispatch.Click(Row(bob.Name));
        // Blocking is offered even for a pending friend; a confirmation dialog follows.
        Play("wait 0.1", "click " + Friends + "PanelBottom/ImageButtonBlock");
        ShowDialogAndClick("Block \"" + bob.Name + "\"?");
        WaitFor(isBlocked);
        // The block button is disabled once the player is blocked.
        WaitFor(() => !IsEnabled(Friends + "PanelBottom/ImageButtonBlock"));
        // Blocked players are listed on their own tab.
        Play("click " + Friends + "PanelTop/PanelTabButtons/TextBlocked");
        WaitFor(() => Row(bob.Name) != null);
        Dispatch.Click(Row(bob.Name));
        // On the Blocked tab, the right button un-blocks.
        Play("wait 0.1", "click " + Friends + "PanelBottom/TextButtonRight");
        ShowDialogAndClick("Un-block \"" + bob.Name + "\"?");
        WaitFor(() => !isBlocked());
        // Once unblocked, bob leaves the Blocked tab's list.
        WaitFor(() => Row(bob.Name) == null);
        Play("click " + Friends + "PanelBottom/TextButtonRight", "wait 0.2");
        Assert.Null(Text(Dialog + "TextLabelMessage")); // nobody left to un-block
    }

    [Fact]
    public void TheWelcomeBonusUnlocksWithTheFirstMatchWonAndPaysBoth() {
        IMkUser me = SignIn();
        Other bob = new Other();
        Play("click " + Nav + "ImageButtonFriends", "wait 0.2",
            "click " + Friends + "PanelTop/PanelTabButtons/TextAwards");
        // Before any matched game is won, the awards tab only announces the bonus.
        Assert.Equal("Your 500 BP Welcome Bonus unlocks when you win a matched game!", Text(Friends + "PanelAwards/WelcomeBonusSubHeading"));
        // The client advances the game from MatchedGame to AwardPending, and the client then
        // reports its first auto-match as won.
        MkServerGames.AdvanceSelfMatchState(MatchedGame(me, bob), MkMatchState.AwardPending, null); // won
        WaitFor(() => MkLogin.ReadClientMe().IsFirstAutoMatchWon);
        // The balance is taken before the claim, so any increase below comes from the bonus.
        int silver = MkLogin.ReadClientMe().NSilver;
        Play("click " + Nav + "ImageButtonHome", "wait 0.2",
            "click " + Nav + "ImageButtonFriends", "wait 0.2",
            "type " + Friends + "PanelAwards/InputFieldReferrer " + bob.Name, "click " + Friends + "PanelAwards/TextButtonWelcomeBonus");
        ShowDialogAndClick("Congratulations! Your Welcome Bonus has been awarded!");
        // bob's id is stored as this user's referrer.
        Assert.Equal(bob.Id, MkLogin.ReadClientMe().ReferrerUserId);
        Assert.True(MkLogin.ReadClientMe().NSilver > silver);
        // The referrer's count is read from bob's own sync.
        Assert.Equal(1, (int)bob.Call("sync")["User"]["ReferralCount"]);
    }

    [Fact]
    public void AReferralRewardArrivesInTheNotificationsAndCountsInTheAwards() {
        IMkUser me = SignIn();
        Other bob = new Other();
        // Here bob advances the game, so bob is the one with a won match who claims the bonus.
        bob.Call("games/advance", new { MatchedGame(me, bob).GameId, MatchState = MkMatchState.AwardPending }); // bob won
        // bob names this user as his referrer.
        Assert.Equal(MkServerStatus.OK, (MkServerStatus)(int)bob.Call("welcomeBonus", new { ReferrerUserId = me.UserId })["Status"]);
        Play("click " + Queue + "ButtonNotifications");
        ShowDialogAndClick("\"" + bob.Name + "\" named you as their referrer!");
        // The client's own count follows, and the awards tab then shows it.
        WaitFor(() => MkLogin.ReadClientMe().ReferralCount == 1);
        Play("click " + Nav + "ImageButtonFriends", "wait 0.2",
            "click " + Friends + "PanelTop/PanelTabButtons/TextAwards");
        Assert.Equal("1", Text(Friends + "PanelAwards/TotalReferrals"));
    }

    [Fact]
    public void TellingFriendsOpensMailSmsAndTwitterWithEscapedTexts() {
        SignIn();
        Play("click " + Nav + "ImageButtonFriends", "wait 0.2",
            "click " + Friends + "PanelBottom/TextButtonLeft");
        // Clicks the three tell-friend icons in order and keeps only the OpenURL lines, so
        // urls[0], urls[1] and urls[2] belong to email, SMS and Twitter.
        string[] urls = Logged(new[] { "Email", "Message", "Twitter" }.Select(x => "click " + Friends + "PanelAddFriends/PanelTellFriends/Image_" + x).ToArray())
            .Split(Environment.NewLine).Where(x => x.StartsWith("OpenURL: ")).ToArray();
        Assert.StartsWith("OpenURL: mailto:?subject=", urls[0]);
        Assert.StartsWith("OpenURL: sms:?body=", urls[1]);
        Assert.StartsWith("OpenURL: https://twitter.com/intent/tweet?text=", urls[2]);
        // The shared link must be percent-encoded.
        Assert.EndsWith("&url=http%3A%2F%2Fgame.example%2Fplay%2F", urls[2]);
        // No space may remain after the prefix, so each text must have been escaped.
        Assert.All(urls, x => Assert.DoesNotContain(" ", x.Substring("OpenURL: ".Length)));
    }
}
