using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.GveInterface;
using Mk.Common.Json;
using System;
using System.Linq;
using System.Text;
using UnityEngine;

public class Mks {
	private static readonly MkLog log = new MkLog(typeof(Mks));

	public static readonly MkUIString Midnight = MkUIString.Create("Midnight");
	public static readonly MkUIString HomePlaceholder = MkUIString.Create("HomePlaceholder", "HOME");
	public static readonly MkUIString Skill = MkUIString.Create("Skill", "Skill");
	public static readonly MkUIString Blank = MkUIString.Create("Blank", string.Empty);

	public static readonly MkUIString OK = MkUIString.Create("OK");
	public static readonly MkUIString Play = MkUIString.Create("Play");
	public static readonly MkUIString PlayFriend = MkUIString.Create("PlayFriend", "Play Friend");
	public static readonly MkUIString Cancel = MkUIString.Create("Cancel");
	public static readonly MkUIString Accept = MkUIString.Create("Accept");
	public static readonly MkUIString Decline = MkUIString.Create("Decline");
	public static readonly MkUIString Ignore = MkUIString.Create("Ignore");
	public static readonly MkUIString Declined = MkUIString.Create("Declined");
	public static readonly MkUIString Loading = MkUIString.Create("Loading", "Loading...");
	public static readonly MkUIString Unlock = MkUIString.Create("Unlock");
	public static readonly MkUIString Continue = MkUIString.Create("Continue");
	public static readonly MkUIString Skip = MkUIString.Create("Skip");
	public static readonly MkUIString PlusN = MkUIString.Create("PlusN", "+{0:d}");
	public static readonly MkUIString NDaysAbbrev = MkUIString.Create("NDaysAbbrev", "{0:d}d");
	public static readonly MkUIString Update = MkUIString.Create("Update");
	public static readonly MkUIString Back = MkUIString.Create("Back");
	public static readonly MkUIString Completed = MkUIString.Create("Completed", "Completed");
	public static readonly MkUIString Watch = MkUIString.Create("Watch", "Watch");
	public static readonly MkUIString PlayNow = MkUIString.Create("PlayNow", "Play Now!");
	public static readonly MkUIString Searching = MkUIString.Create("Searching", "Searching...");
	public static readonly MkUIString FractionComplete_2D = MkUIString.Create("FractionComplete", "{0:d} / {1:d}");

	public static readonly MkUIString Low = MkUIString.Create("Low", "Low");
	public static readonly MkUIString Medium = MkUIString.Create("Medium", "Medium");
	public static readonly MkUIString High = MkUIString.Create("High", "High");

	public static readonly MkUIString N_Days = MkUIString.Create("N_Days", "{0:d} Days");
	public static readonly MkUIString One_Day = MkUIString.Create("One_Day", "1 Day");
	public static readonly MkUIString N_Hours = MkUIString.Create("N_Hours", "{0:d} Hours");
	public static readonly MkUIString One_Hour = MkUIString.Create("One_Hour", "1 Hour");
	public static readonly MkUIString N_Minutes = MkUIString.Create("N_Minutes", "{0:d} Minutes");
	public static readonly MkUIString One_Minute = MkUIString.Create("One_Minute", "1 Minute");
	public static readonly MkUIString N_Seconds = MkUIString.Create("N_Seconds", "{0:d} Seconds");
	public static readonly MkUIString One_Second = MkUIString.Create("One_Second", "1 Second");

	public static readonly MkUIString TimeLeft = MkUIString.Create("TimeLeft", "{0:s} Left");
	public static readonly MkUIString TimeNextIn = MkUIString.Create("TimeNextIn", "Next in {0:s}");
	public static readonly MkUIString TimeNextIsReady = MkUIString.Create("TimeNextIsReady", "Next is ready");

	public static readonly MkUIString Cost = MkUIString.Create("Cost");
	public static readonly MkUIString Balance = MkUIString.Create("Balance");
	public static readonly MkUIString YourGold = MkUIString.Create("YourGold", "Your Gold");
	public static readonly MkUIString YourSilver = MkUIString.Create("YourSilver", "Your BP");
	public static readonly MkUIString BuyGold = MkUIString.Create("BuyGold", "Buy Gold");
	public static readonly MkUIString Or = MkUIString.Create("Or");
	public static readonly MkUIString OrLowerCaseSpaced = MkUIString.Create("OrLowerCaseSpaced", " or ");
	public static readonly MkUIString UnlockUnitSuccess = MkUIString.Create("UnlockUnitSuccess", "Unit is unlocked!");
	public static readonly MkUIString UnlockSkillSuccess = MkUIString.Create("UnlockSkillSuccess", "Skill is unlocked!");
	public static readonly MkUIString UnlockBoostSuccess = MkUIString.Create("UnlockBoostSuccess", "Boost is unlocked!");
	public static readonly MkUIString BuyGoldSuccess = MkUIString.Create("BuyGoldSuccess", "Gold added!");
	public static readonly MkUIString Unlocked = MkUIString.Create("Unlocked", "Unlocked");
	public static readonly MkUIString Available = MkUIString.Create("Available");

	public static readonly MkUIString Tutorial = MkUIString.Create("Tutorial");
	public static readonly MkUIString Slow = MkUIString.Create("Slow");
	public static readonly MkUIString Fast = MkUIString.Create("Fast");
	public static readonly MkUIString Fastest = MkUIString.Create("Fastest");
	public static readonly MkUIString Any = MkUIString.Create("Any");

	public static readonly MkUIString DropTypeMinor = MkUIString.Create("DropTypeMinor", "Power Orb");
	public static readonly MkUIString DropTypeMajor = MkUIString.Create("DropTypeMajor", "Mega Orb");
	public static readonly MkUIString DropTypeInsane = MkUIString.Create("DropTypeInsane", "Ultra Orb");

	public static readonly MkUIString ItemTypeBoost = MkUIString.Create("ItemTypeBoost", "BP Boost");
	public static readonly MkUIString ItemTypeCharacter = MkUIString.Create("ItemTypeCharacter", "Unlock Hero");
	public static readonly MkUIString ItemTypeSkill = MkUIString.Create("ItemTypeSkill", "Unlock Skill");

	public static readonly MkUIString ProductDetailBoost = MkUIString.Create("ProductDetailBoost", "Increase earned BP +100%");
	public static readonly MkUIString ProductSummaryBoosts = MkUIString.Create("ProductSummaryBoosts", "Boost will increase your earned Battle Points for this game and all games you play until it expires");

	public static readonly MkUIString ConfirmQuitGame = MkUIString.Create("ConfirmQuitBattle", "Are you sure you want to quit this game?");
	public static readonly MkUIString QuitGame = MkUIString.Create("QuitBattle", "Quit Game");

	public static readonly MkUIString Sound = MkUIString.Create("Sound");
	public static readonly MkUIString Music = MkUIString.Create("Music");
	public static readonly MkUIString Notifications = MkUIString.Create("Notifications");
	public static readonly MkUIString Invites = MkUIString.Create("Invites");
	public static readonly MkUIString AIDifficulty = MkUIString.Create("AIDifficulty", "AI Difficulty");

	public static readonly MkUIString Help = MkUIString.Create("Help");
	public static readonly MkUIString Feedback = MkUIString.Create("Feedback");
	public static readonly MkUIString Privacy = MkUIString.Create("Privacy");
	public static readonly MkUIString Credits = MkUIString.Create("Credits");
	public const string EmailSupport = "support@game.example";
	public static readonly MkUIString EmailSubjectFeedback = MkUIString.Create("EmailSubjectFeedback", "Warlord Strike Feedback");
	public const string URLPrivacy = "http://game.example/privacy/";
	public const string URLTermsOfService = "http://game.example/tos/";
	public const string URLHelp = "http://game.example/help/";
	public const string URLYouTubeWatch = "https://www.youtube.com/watch?v=";
	public const string URLPlayWarlordStrike = "http://game.example/play/";

	public static readonly MkUIString SearchingPvPMatch = MkUIString.Create("SearchingPvPMatch", "Searching for matched game...");
	public static readonly MkUIString WaitingForInvitedPlayers = MkUIString.Create("WaitingForInvitedPlayers", "Waiting for invited players...");
	public static readonly MkUIString MatchFound = MkUIString.Create("MatchFound", "Match found!");
	public static readonly MkUIString WaitingForOthers = MkUIString.Create("WaitingForOthers", "Waiting for other players...");
	public static readonly MkUIString YouDeclinedMatch = MkUIString.Create("YouDeclinedMatch", "You declined the match");
	public static readonly MkUIString MatchDeclinedByOther = MkUIString.Create("MatchDeclinedByOther", "Other player left");
	public static readonly MkUIString FindANewMatch = MkUIString.Create("FindANewMatch", "You can find a new match");
	public static readonly MkUIString AllPlayersAccepted = MkUIString.Create("AllPlayersAccepted", "All players accepted");
	public static readonly MkUIString StartingGame = MkUIString.Create("StartingGame", "Starting Game!");
	public static readonly MkUIString ActualTime = MkUIString.Create("ActualTime", "wait: {0:s}");
	public static readonly MkUIString EstimatedTime = MkUIString.Create("EstimatedTime", "estimated: {0:s}");
	public static readonly MkUIString GameUISummary_NUnits_1D_3S = MkUIString.Create("GameUISummary_NUnits_1D_3S", "{0:d} players, {1:s} Heroes, {2:s} on {3:s}");
	public static readonly MkUIString GameUISummary_NoNUnits_1D_3S = MkUIString.Create("GameUISummary_NoNUnits_1D_3S", "{0:d} players, {2:s} on {3:s}");
	public static readonly MkUIString NHeroes_1S = MkUIString.Create("NHeroes", "{0:s} Heroes");
	public static readonly MkUIString VsInvitedFriend_1S = MkUIString.Create("VsInvitedFriend", "vs {0:s}");
	public static readonly MkUIString NewMatch = MkUIString.Create("New Match");


	public static readonly MkUIString ScreenNameTooShort = MkUIString.Create("too short");
	public static readonly MkUIString ScreenNameTooLong = MkUIString.Create("too long");
	public static readonly MkUIString ScreenNameInvalid = MkUIString.Create("invalid");
	public static readonly MkUIString SignInHeading = MkUIString.Create("SignInHeading", "Sign in to play multiplayer games and sync game progress to all your devices. We never post or contact your friends without permission.");
	public static readonly MkUIString SignInWithApple = MkUIString.Create("SignInWithApple", "Sign in with iCloud KeyChain");
	public static readonly MkUIString SignInWithGoogle = MkUIString.Create("SignInWithGoogle", "Sign in with Google");
	public static readonly MkUIString SignInWithFacebook = MkUIString.Create("SignInWithFacebook", "Sign in with Facebook");
	public static readonly MkUIString SigningIn = MkUIString.Create("SigningIn", "Signing in...");
	public static readonly MkUIString SyncingInventory = MkUIString.Create("SyncingInventory", "Syncing inventory...");
	public static readonly MkUIString ChooseScreenName = MkUIString.Create("ChooseScreenName", "Choose Warlord Name (you can change this any time)");
	public static readonly MkUIString PromptEnterUnlockCode = MkUIString.Create("PromptEnterUnlockCode", "Please enter your beta unlock code");
	public static readonly MkUIString SignInCanceledFailed = MkUIString.Create("SignInCanceledFailed", "Sign in canceled or failed");
	public static readonly MkUIString EnterScreenName = MkUIString.Create("EnterScreenName", "enter Warlord Name");
	public static readonly MkUIString EnterUnlockCode = MkUIString.Create("EnterUnlockCode", "enter unlock code");
	public static readonly MkUIString ErrorScreenNameNotAvailable = MkUIString.Create("ErrorScreenNameNotAvailable", "That name is not available, please choose a different one");
	public static readonly MkUIString ErrorNoInternetConnection = MkUIString.Create("ErrorNoInternetConnection", "No internet connection, please check your device settings");
	public static readonly MkUIString ErrorMustUpgrade = MkUIString.Create("ErrorMustUpgrade", "Sorry, your App is too old. Please Update to the new version");
	public static readonly MkUIString ErrorTryAgainLater = MkUIString.Create("ErrorTryAgainLater", "Sorry, an error occurred. Please try again later");
	public static readonly MkUIString ErrorAccountLockedXDays = MkUIString.Create("ErrorAccountLockedXDays", "This account has been locked by the administrator, unlocks in {0:d} days");
	public static readonly MkUIString ErrorAccountLocked = MkUIString.Create("ErrorAccountLocked", "This account has been locked by the administrator");
	public static readonly MkUIString ConfirmDeleteAccount = MkUIString.Create("ConfirmDeleteAccount", "This will delete your Warlord Strike account for all your devices. Your purchases and game progress will be lost. This cannot be undone. ARE YOU SURE?");
	public static readonly MkUIString Step1ChooseMap = MkUIString.Create("Step1ChooseMap", "Step 1: Choose Your Map");
	public static readonly MkUIString Step2ChooseOptions = MkUIString.Create("Step2ChooseOptions", "Step 2: Game Options");
	public static readonly MkUIString AutoMatchSpeed = MkUIString.Create("AutoMatchSpeed", "PvP games always play on Fast");
	public static readonly MkUIString Step3StartGame = MkUIString.Create("Step3StartGame", "Step 3: Start Game");
	public static readonly MkUIString UnitsPerPlayer = MkUIString.Create("UnitsPerPlayer", "Heroes");
	public static readonly MkUIString Opponent = MkUIString.Create("Opponent", "Opponent");
	public static readonly MkUIString Teams = MkUIString.Create("Teams");
	public static readonly MkUIString PlayersPerTeam = MkUIString.Create("PlayersPerTeam", "Players/Team");
	public static readonly MkUIString CancelCurrentGameFirst = MkUIString.Create("CancelCurrentGameFirst", "You must cancel your\ncurrent game search first");
	public static readonly MkUIString YouAreSearchingForGame = MkUIString.Create("YouAreSearchingForGame", "You are searching for this game");
	public static readonly MkUIString SendChallengeDetail = MkUIString.Create("SendChallengeDetail", "Invite your Friend to battle!");
	public static readonly MkUIString YouAreWaitingForFriend = MkUIString.Create("YouAreWaitingForFriend", "You are waiting for your friend to accept the challenge");
	public static readonly MkUIString Rules = MkUIString.Create("Rules", "Speed");
	public static readonly MkUIString AutoMatch = MkUIString.Create("AutoMatch", "Play PvP");
	public static readonly MkUIString VsAI = MkUIString.Create("VsAI", "Practice");
	public static readonly MkUIString InviteFriend = MkUIString.Create("InviteFriend", "Invite Friend");
	public static readonly MkUIString FindCurrentPlayer = MkUIString.Create("FindCurrentPlayer", "Find Current Player");
	public static readonly MkUIString EnterScreenNameOrEmail = MkUIString.Create("EnterScreenNameOrEmail", "enter Warlord Name or email");
	public static readonly MkUIString FindUserSubHeading = MkUIString.Create("FindUserSubHeading", "Know a player's Warlord Name or email? Friend them so you can invite them to games!");
	public static readonly MkUIString ButtonAddFriend = MkUIString.Create("ButtonAddFriend", "Add Friend");
	public static readonly MkUIString TellYourFriends = MkUIString.Create("TellYourFriends", "Tell Your Friends about Warlord Strike");
	public static readonly MkUIString Friends = MkUIString.Create("Friends");
	public static readonly MkUIString Filter = MkUIString.Create("Filter", "filter");
	public static readonly MkUIString Invite = MkUIString.Create("Invite");
	public static readonly MkUIString InvalidNameOrEmail = MkUIString.Create("InvalidNameOrEmail", "\"{0:s}\" is not a valid Warlord Name or email");
	public static readonly MkUIString NotFound = MkUIString.Create("NotFound", "\"{0:s}\" was not found");
	public static readonly MkUIString CantInviteSelf = MkUIString.Create("CantInviteSelf", "That user is you!");
	public static readonly MkUIString CantInviteBot = MkUIString.Create("CantInviteBot", "That user is a bot");
	public static readonly MkUIString AlreadyAFriend = MkUIString.Create("AlreadyAFriend", "\"{0:s}\" is already a friend");
	public static readonly MkUIString InvitationSent = MkUIString.Create("InvitationSent", "Invitation sent!");
	public static readonly MkUIString NoFriendsAdded = MkUIString.Create("NoFriendsAdded", "no friends added");
	public static readonly MkUIString NoFriendsMatchFilter = MkUIString.Create("NoFriendsMatchFilter", "no matches");
	public static readonly MkUIString InviteFailed = MkUIString.Create("InviteFailed", "Invite failed, this player may no longer be friended to you");
	public static readonly MkUIString ConfirmInviteFriend = MkUIString.Create("ConfirmInviteFriend", "Send friend invite to \"{0:s}\"?");
	public static readonly MkUIString ConfirmBlockUser = MkUIString.Create("ConfirmBlockUser", "Block \"{0:s}\"?");
	public static readonly MkUIString ConfirmUnBlockUser = MkUIString.Create("ConfirmUnBlockUser", "Un-block \"{0:s}\"?");
	public static readonly MkUIString WelcomeBonusSubHeadingLocked = MkUIString.Create("WelcomeBonusSubHeadingLocked", "Your 500 BP Welcome Bonus unlocks when you win a matched game!");
	public static readonly MkUIString WelcomeBonusSubHeading = MkUIString.Create("WelcomeBonusSubHeading", "Collect your 500 BP Welcome Bonus! Enter the player who referred you (they also get  a bonus):");
	public static readonly MkUIString WelcomeBonusSubHeadingDone = MkUIString.Create("WelcomeBonusSubHeadingDone", "Congratulations! You have collected your Welcome Bonus");
	public static readonly MkUIString WelcomeBonus = MkUIString.Create("WelcomeBonus", "Welcome Bonus");
	public static readonly MkUIString ReferralBonusSubHeading = MkUIString.Create("ReferralBonusSubHeading", "Earn Refer-a-Friend awards every time a player names you as their referrer!");
	public static readonly MkUIString TotalReferralsLabel = MkUIString.Create("TotalReferralsLabel", "Total Referrals:");
	public static readonly MkUIString TotalReferralBPLabel = MkUIString.Create("TotalReferralBPLabel", "BP Earned:");
	public static readonly MkUIString WelcomeBonusDialogSuccess = MkUIString.Create("WelcomeBonusDialogSuccess", "Congratulations! Your Welcome Bonus has been awarded!");
	public static readonly MkUIString RecentlyPlayed = MkUIString.Create("RecentlyPlayed", "Recently Played");
	public static readonly MkUIString Awards = MkUIString.Create("Awards", "Awards");
	public static readonly MkUIString Blocked = MkUIString.Create("Blocked", "Blocked");
	public static readonly MkUIString AddFriend = MkUIString.Create("AddFriend", "Add Friend");
	public static readonly MkUIString AddFriends = MkUIString.Create("AddFriends", "Add Friends");
	public static readonly MkUIString InviteToGame = MkUIString.Create("InviteToGame", "Invite to Game");
	public static readonly MkUIString UnFriend = MkUIString.Create("UnFriend", "UnFriend");
	public static readonly MkUIString UnBlock = MkUIString.Create("UnBlock", "UnBlock");
	public static readonly MkUIString InviteFriendToPlaySubject = MkUIString.Create("InviteFriendToPlaySubject", "Let's play Warlord Strike!");
	public static readonly MkUIString InviteFriendToPlayBody_2S = MkUIString.Create("InviteFriendToPlayBody", "I challenge you! My Warlord Name is \"{0:s}\"\n\nGet the app {1:s}");
	public static readonly MkUIString InviteFriendToPlayShortWithURL_2S = MkUIString.Create("InviteFriendToPlayShortWithURL", "Let's play Warlord Strike! My Warlord Name is \"{0:s}\" {1:s}");
	public static readonly MkUIString InviteFriendToPlayShort_1S = MkUIString.Create("InviteFriendToPlayShort", "Let's play Warlord Strike! My Warlord Name is \"{0:s}\"");

	public static readonly MkUIString NoMessages = MkUIString.Create("NoMessages", "No messages");
	public static readonly MkUIString MessageAddFriend = MkUIString.Create("MessageAddFriend", "\"{0:s}\" sent you an Add Friend request");
	public static readonly MkUIString FriendAdded = MkUIString.Create("FriendAdded", "New friend added");
	public static readonly MkUIString FriendRequestAccepted = MkUIString.Create("FriendRequestAccepted", "\"{0:s}\" accepted your Add Friend request");
	public static readonly MkUIString InvitedToGame = MkUIString.Create("InvitedToGame", "\"{0:s}\" challenged you! {1:s}");
	public static readonly MkUIString InvitedToGameAccepted = MkUIString.Create("InvitedToGameAccepted", "\"{0:s}\" accepted your challenge! {1:s}");
	public static readonly MkUIString MustCancelBeforeAccept = MkUIString.Create("MustCancelBeforeAccept", "You must cancel your other request first");
	public static readonly MkUIString ReferralMessage_1S_1D = MkUIString.Create("ReferralMessage", "\"{0:s}\" named you as their referrer! You earned {1:d} BP");
	public static readonly MkUIString DisplayMessage_2S = MkUIString.Create("DisplayMessage", "From {0:s}: {1:s}");
	public static readonly MkUIString OthersAreReady = MkUIString.Create("OthersAreReady", "Other players are ready!");

	public static readonly MkUIString LockedParenthesis = MkUIString.Create("LockedParenthesis", "(Locked)");
	public static readonly MkUIString FreeToPlayParenthesis = MkUIString.Create("FreeToPlayParenthesis", "(Free to Play)");

	public static readonly MkUIString Stats = MkUIString.Create("Stats");

	public static readonly MkUIString OrbCollected = MkUIString.Create("OrbCollected", "{0:s} Collected!");
	public static readonly MkUIString OrbLost = MkUIString.Create("OrbLost", "{0:s} Lost");
	public static readonly MkUIString OrbSecured = MkUIString.Create("OrbSecured", "{0:s} Secured!");
	public static readonly MkUIString TargetingHintTapGroundToTrigger = MkUIString.Create("TargetingHintTapGroundToTrigger", "tap ground to trigger");
	public static readonly MkUIString TargetingHintPosition = MkUIString.Create("TargetingHintPosition", "choose position");
	public static readonly MkUIString TargetingHintEnemy = MkUIString.Create("TargetingHintEnemy", "choose enemy");
	public static readonly MkUIString TargetingHintTeammate = MkUIString.Create("TargetingHintTeammate", "choose teammate");
	public static readonly MkUIString TargetingHintDirection = MkUIString.Create("TargetingHintDirection", "choose direction");

	public static readonly MkUIString SelfPaused = MkUIString.Create("SelfPaused", "You paused the game");
	public static readonly MkUIString OpponentPausedWait = MkUIString.Create("OpponentPausedWait", "Please wait, opponent paused the game...");
	public static readonly MkUIString OpponentPausedEnd = MkUIString.Create("OpponentPausedEnd", "Opponent paused the game. You can wait or declare Victory");
	public static readonly MkUIString OpponentQuit = MkUIString.Create("OpponentQuit", "Opponent Surrendered!");

	public static readonly MkUIString CheckingConnection = MkUIString.Create("CheckingConnection", "Checking connection...");
	public static readonly MkUIString OpponentNoConnectionWait = MkUIString.Create("OpponentNoConnectionWait", "Checking connection...");
	public static readonly MkUIString OpponentNoConnectionEnd = MkUIString.Create("OpponentNoConnectionEnd", "Opponent lost connection. You can wait or declare Victory");
	public static readonly MkUIString YouNoConnection = MkUIString.Create("YouNoConnection", "No internet connection! Please check your device settings or quit the game");
	public static readonly MkUIString ReconnectingToGameWait = MkUIString.Create("ReconnectingToGameWait", "Connecting, please wait...");
	public static readonly MkUIString ReconnectingToGameEnd = MkUIString.Create("ReconnectingToGameEnd", "Battle is over! You cannot reconnect");
	public static readonly MkUIString EndGame = MkUIString.Create("EndGame", "End Game");

	public static readonly MkUIString VICTORY = MkUIString.Create("VICTORY");
	public static readonly MkUIString DEFEAT = MkUIString.Create("DEFEAT");
	public static readonly MkUIString AddBoost = MkUIString.Create("AddBoost", "Add Boost");
	public static readonly MkUIString AwardSummary = MkUIString.Create("AwardSummary", "Total BP Earned +{0:d}   Boost +{1:d}");
	public static readonly MkUIString AwardSummaryZero = MkUIString.Create("AwardSummaryZero", "No BP Award");
	public static readonly MkUIString AwardDetailsBase = MkUIString.Create("AwardDetailsBase", "Base award +{0:d}");
	public static readonly MkUIString AwardDetailsMaxed = MkUIString.Create("AwardDetailsMaxed", "You have completed these awards; play matched games to earn BP");
	public static readonly MkUIString AwardDetailsTooShort = MkUIString.Create("AwardDetailsTooShort", "This game was too short to earn BP");
	public static readonly MkUIString AwardDetailsFirstWin = MkUIString.Create("AwardDetailsFirstWin", "First Win of the Day +{0:d}");
	public static readonly MkUIString AwardDetailsFirstWinAvailable = MkUIString.Create("AwardDetailsFirstWinAvailable", "First Win of the Day bonus is available in {0:s}");
	public static readonly MkUIString AwardDetailsFirstWinReady = MkUIString.Create("AwardDetailsFirstWinReady", "First Win of the Day bonus is available (matched games)");
	public static readonly MkUIString AwardDetailsBoost = MkUIString.Create("AwardDetailsBoost", "Boost +{0:d}");
	public static readonly MkUIString BoostIsNotActive = MkUIString.Create("BoostIsNotActive", "You have not added a boost");
	public static readonly MkUIString BoostActiveRemaining = MkUIString.Create("BoostActiveRemaining", "Boost is active for games starting within {0:s}");
	public static readonly MkUIString NoBoost = MkUIString.Create("NoBoost", "no boost");

	public static readonly MkUIString GameTypeMatched = MkUIString.Create("GameTypeMatched", "Matched game");
	public static readonly MkUIString GameTypeInvite = MkUIString.Create("GameTypeInvite", "Invited game");
	public static readonly MkUIString GameTypeMatchedVs = MkUIString.Create("GameTypeMatchedVs", "Matched game vs {0:s}");
	public static readonly MkUIString GameTypeInviteVs = MkUIString.Create("GameTypeInviteVs", "Invited game vs {0:s}");
	public static readonly MkUIString GameTypeAI = MkUIString.Create("GameTypeAI", "vs AI");

	public static readonly MkUIString NoBots = MkUIString.Create("NoBots", "No Bots");
	public static readonly MkUIString OnlyBots = MkUIString.Create("OnlyBots", "Only Bots");
	public static readonly MkUIString Friend = MkUIString.Create("Friend", "Friend");

	public static readonly MkUIString AIDifficulty_Disabled = MkUIString.Create("AIDifficulty_Disabled", "Disabled");
	public static readonly MkUIString AIDifficulty_Easy = MkUIString.Create("AIDifficulty_Easy", "Easy");
	public static readonly MkUIString AIDifficulty_Normal = MkUIString.Create("AIDifficulty_Normal", "Normal");
	public static readonly MkUIString AIDifficulty_Hard = MkUIString.Create("AIDifficulty_Hard", "Hard");
	public static readonly MkUIString AIDifficulty_Insane = MkUIString.Create("AIDifficulty_Insane", "Insane");
	private static MkUIString[] AIDifficultyToLabel = null;

	public static readonly MkUIString Stat_HpBase = MkUIString.Create("Stat_HpBase", "HP");
	public static readonly MkUIString Stat_HpBaseBonus = MkUIString.Create("Stat_HpBaseBonus", "HP");
	public static readonly MkUIString Stat_HpRegen = MkUIString.Create("Stat_HpRegen", "HP Regen");
	public static readonly MkUIString Stat_MoveSpeedBase = MkUIString.Create("Stat_MoveSpeedBase", "Move Speed");
	public static readonly MkUIString Stat_MoveSpeedBonus = MkUIString.Create("Stat_MoveSpeedBonus", "Move Speed");

	public static readonly MkUIString Stat_Armor = MkUIString.Create("Stat_Armor", "Armor");
	public static readonly MkUIString Stat_MagicResist = MkUIString.Create("Stat_MagicResist", "Magic Resist");
	public static readonly MkUIString Stat_PhysicalDamageBase = MkUIString.Create("Stat_PhysicalDamageBase", "Melee Damage");
	public static readonly MkUIString Stat_PhysicalDamageBonus = MkUIString.Create("Stat_PhysicalDamageBonus", "Melee Damage");
	public static readonly MkUIString Stat_PhysicalCooldownBase = MkUIString.Create("Stat_PhysicalCooldownBase", "Melee Cooldown");
	public static readonly MkUIString Stat_PhysicalCooldownBonus = MkUIString.Create("Stat_PhysicalCooldownBonus", "Melee Cooldown");
	public static readonly MkUIString Stat_PhysicalSpeedBonus = MkUIString.Create("Stat_PhysicalSpeedBonus", "Melee Speed");
	public static readonly MkUIString Stat_SpellDamageBase = MkUIString.Create("Stat_SpellDamageBase", "Magic Damage");
	public static readonly MkUIString Stat_SpellDamageBonus = MkUIString.Create("Stat_SpellDamageBonus", "Magic Damage");
	public static readonly MkUIString Stat_SpellCooldownBase = MkUIString.Create("Stat_SpellCooldownBase", "Magic Cooldown");
	public static readonly MkUIString Stat_SpellCooldownBonus = MkUIString.Create("Stat_SpellCooldownBonus", "Magic Cooldown");
	public static readonly MkUIString Stat_SpellSpeedBonus = MkUIString.Create("Stat_SpellSpeedBonus", "Magic Speed");
	public static readonly MkUIString Stat_Accuracy = MkUIString.Create("Stat_Accuracy", "Accuracy");
	public static readonly MkUIString Stat_Evasion = MkUIString.Create("Stat_Evasion", "Evasion");

	public static readonly MkUIString Stat_RangeBase = MkUIString.Create("Stat_RangeBase", "Range");
	public static readonly MkUIString Stat_RangeBonus = MkUIString.Create("Stat_RangeBonus", "Range");
	public static readonly MkUIString Stat_MeleeBaseRangeBonus = MkUIString.Create("Stat_MeleeBaseRangeBonus", "Base Melee Range");
	public static readonly MkUIString Stat_LifeLeech = MkUIString.Create("Stat_LifeLeech", "Life Leech");
	public static readonly MkUIString Stat_LifeCost = MkUIString.Create("Stat_LifeCost", "Life Cost");

	public static readonly MkUIString Stat_RadiusBase = MkUIString.Create("Stat_RadiusBase", "Size");
	public static readonly MkUIString Stat_RadiusBonus = MkUIString.Create("Stat_RadiusBonus", "Size");

	public static readonly MkUIString Stat_DurationBase = MkUIString.Create("Stat_DurationBase", "Duration");
	public static readonly MkUIString Stat_DurationBonus = MkUIString.Create("Stat_DurationBonus", "Duration");
	public static readonly MkUIString Stat_StunOddsBonus = MkUIString.Create("Stat_StunOddsBonus", "StunOdds");
	public static readonly MkUIString Stat_CriticalHitOddsBonus = MkUIString.Create("Stat_CriticalHitOddsBonus", "Critical Hit");
	public static readonly MkUIString Stat_BlockOddsBonus = MkUIString.Create("Stat_BlockOddsBonus", "Block");
	public static readonly MkUIString Stat_StunDurationBonus = MkUIString.Create("Stat_StunDurationBonus", "Stun Duration");
	public static readonly MkUIString Stat_SelfDurationBonus = MkUIString.Create("Stat_SelfDurationBonus", "Self-Buff Duration");
	public static readonly MkUIString Stat_BuffDurationBonus = MkUIString.Create("Stat_BuffDurationBonus", "Buff Duration");
	public static readonly MkUIString Stat_BlastDamageBonus = MkUIString.Create("Stat_BlastDamageBonus", "Blast Damage");
	public static readonly MkUIString Stat_ProjectileDamageBonus = MkUIString.Create("Stat_ProjectileDamageBonus", "Projectile Damage");
	public static readonly MkUIString Stat_ContinuousDamageBonus = MkUIString.Create("Stat_ContinuousDamageBonus", "Continuous Damage");
	public static readonly MkUIString Stat_CriticalDamageBonus = MkUIString.Create("Stat_CriticalDamageBonus", "Critical Damage");
	public static readonly MkUIString Stat_ProjectileSpeedBonus = MkUIString.Create("Stat_ProjectileSpeedBonus", "Projectile Speed");
	public static readonly MkUIString Stat_MoveCooldownBonus = MkUIString.Create("Stat_MoveCooldownBonus", "Move Cooldown");
	public static readonly MkUIString Stat_BuffCooldownBonus = MkUIString.Create("Stat_BuffCooldownBonus", "Buff Cooldown");
	private static MkUIString[] StatKeyToLabel = null;

	public static readonly MkUIString StatCategory_Health = MkUIString.Create("StatCategory_Health", "Health");
	public static readonly MkUIString StatCategory_Defense = MkUIString.Create("StatCategory_Defense", "Defense");
	public static readonly MkUIString StatCategory_Damage = MkUIString.Create("StatCategory_Damage", "Damage");
	public static readonly MkUIString StatCategory_Range = MkUIString.Create("StatCategory_Range", "Range");
	public static readonly MkUIString StatCategory_Duration = MkUIString.Create("StatCategory_Duration", "Duration");
	public static readonly MkUIString StatCategory_Speed = MkUIString.Create("StatCategory_Speed", "Speed");
	public static readonly MkUIString StatCategory_Cooldown = MkUIString.Create("StatCategory_Cooldown", "Cooldown");
	private static MkUIString[] StatCategoryToLabel = null;

	public static readonly MkUIString Hint_TeamSelect_ChooseFirstUnit = MkUIString.Create("Hint_TeamSelect_ChooseFirstUnit", "Tap twice on one of the Heroes to add them to your team.");
	public static readonly MkUIString Hint_TeamSelect_ShowTeamSlots = MkUIString.Create("Hint_TeamSelect_ShowTeamSlots", "You will control three Heroes for this tutorial. Regular games vary from 2-5.");
	public static readonly MkUIString Hint_TeamSelect_FinishSelect = MkUIString.Create("Hint_TeamSelect_FinishSelect", "Complete your team by adding more Heroes.");
	public static readonly MkUIString Hint_TeamSelect_StartBattle = MkUIString.Create("Hint_TeamSelect_StartBattle", "Your team is complete. Start the Battle!");

	public static readonly MkUIString Hint_TutorialCombat_SelectUnit = MkUIString.Create("Hint_TutorialCombat_SelectUnit", "Choose a Hero to control.");
	public static readonly MkUIString Hint_TutorialCombat_MoveUnit = MkUIString.Create("Hint_TutorialCombat_MoveUnit", "Tap the spinning circle to move your Hero outside your base.");
	public static readonly MkUIString Hint_TutorialCombat_MultiSelect = MkUIString.Create("Hint_TutorialCombat_MultiSelect", "Good! You can control multiple Heroes at once. Drag or swipe across several buttons to select multiple Heroes now.");
	public static readonly MkUIString Hint_TutorialCombat_MiniMapDrop = MkUIString.Create("Hint_TutorialCombat_MiniMapDrop", "An Orb appeared! Orbs are shown on the minimap as yellow circles. (The green dots are your units.)");
	public static readonly MkUIString Hint_TutorialCombat_ClaimDrop = MkUIString.Create("Hint_TutorialCombat_ClaimDrop", "Orbs upgrade your Heroes. Tap the Orb (marked by the spinning circle). Your Hero will move to claim it.");
	public static readonly MkUIString Hint_TutorialCombat_ReturnDrop = MkUIString.Create("Hint_TutorialCombat_ReturnDrop", "Great, your Hero is carrying the Orb! Tap the circle in your base to carry the Orb home. Heroes move slowly while carrying Orbs.");
	public static readonly MkUIString Hint_TutorialCombat_OpenStash = MkUIString.Create("Hint_TutorialCombat_UseDrop", "The Orb created an item in your Stash! Open the Stash.");
	public static readonly MkUIString Hint_TutorialCombat_AssignDrop = MkUIString.Create("Hint_TutorialCombat_AssignDrop", "Choose a Hero then press Equip to upgrade them. Then return to battle.");
	public static readonly MkUIString Hint_TutorialCombat_Attack = MkUIString.Create("Hint_TutorialCombat_Attack", "Time to fight! An enemy is nearby. Move your Heroes to find them, then tap on the enemy to attack.");
	public static readonly MkUIString Hint_TutorialCombat_FirstKill = MkUIString.Create("Hint_TutorialCombat_FirstKill", "Great! Dead enemies are shown here. To win, you must kill all the enemy Heroes.");
	public static readonly MkUIString Hint_TutorialCombat_FOW = MkUIString.Create("Hint_TutorialCombat_FOW", "Enemies are hidden when they are far from your Heroes. Move a Hero to the circle. The enemy becomes visible when it is in your Hero's vision range.");
	public static readonly MkUIString Hint_TutorialCombat_FindAndKill2 = MkUIString.Create("Hint_TutorialCombat_FindAndKill2", "Kill this enemy. You can attack with multiple Heroes to do more damage.");
	public static readonly MkUIString Hint_TutorialCombat_FindAndKill3 = MkUIString.Create("Hint_TutorialCombat_FindAndKill3", "Excellent! Find and kill the last enemy to win the game. Move your Heroes until you can see the enemy.");
	public static readonly MkUIString Hint_TutorialCombat_SelectOrc = MkUIString.Create("Hint_TutorialCombat_SelectOrc", "Each Hero has three Abilities. Choose Var' Krug to use his abilities.");
	public static readonly MkUIString Hint_TutorialCombat_Cataclysm1 = MkUIString.Create("Hint_TutorialCombat_Cataclysm1", "Press and hold on Cataclysm to see the description.");
	public static readonly MkUIString Hint_TutorialCombat_Cataclysm2 = MkUIString.Create("Hint_TutorialCombat_Cataclysm2", "Good! Now drag the ground until you see an Enemy.");
	public static readonly MkUIString Hint_TutorialCombat_Cataclysm3 = MkUIString.Create("Hint_TutorialCombat_Cataclysm3", "Time to attack! Tap Cataclysm to start targeting.");
	public static readonly MkUIString Hint_TutorialCombat_Cataclysm3Miss = MkUIString.Create("Hint_TutorialCombat_Cataclysm3Miss", "You missed! Try again. Tap Cataclysm to start targeting.");
	public static readonly MkUIString Hint_TutorialCombat_Cataclysm4 = MkUIString.Create("Hint_TutorialCombat_Cataclysm4", "Tap near the Enemy to cast Cataclysm.");
	public static readonly MkUIString Hint_TutorialCombat_Cataclysm5 = MkUIString.Create("Hint_TutorialCombat_Cataclysm5", "You killed this enemy! But another enemy has appeared...");
	public static readonly MkUIString Hint_TutorialCombat_SelectDarkKnight = MkUIString.Create("Hint_TutorialCombat_SelectDarkKnight", "Switch to Karvall.");
	public static readonly MkUIString Hint_TutorialCombat_DarkProtection1 = MkUIString.Create("Hint_TutorialCombat_DarkProtection1", "Before attacking, cast Dark Protection. Most defensive Abilities just require one tap.");
	public static readonly MkUIString Hint_TutorialCombat_DarkSmash1 = MkUIString.Create("Hint_TutorialCombat_DarkSmash1", "Karvall is protected, time to attack! Tap Dark Smash.");
	public static readonly MkUIString Hint_TutorialCombat_DarkSmash2 = MkUIString.Create("Hint_TutorialCombat_DarkSmash2", "Tap on the Enemy to cast Dark Smash.");
	public static readonly MkUIString Hint_TutorialCombat_DarkSmash3 = MkUIString.Create("Hint_TutorialCombat_DarkSmash3", "Because the enemy is out of range, Karvall will move closer and then cast Dark Smash...");
	public static readonly MkUIString Hint_TutorialCombat_SelectWarlock = MkUIString.Create("Hint_TutorialCombat_SelectWarlock", "Excellent! One more enemy to defeat. Switch to Venedor.");
	public static readonly MkUIString Hint_TutorialCombat_DirectionalAbility1 = MkUIString.Create("Hint_TutorialCombat_DirectionalAbility1", "Tap Fire Strike!");
	public static readonly MkUIString Hint_TutorialCombat_DirectionalAbility2 = MkUIString.Create("Hint_TutorialCombat_DirectionalAbility2", "This Ability is directional. Drag to see the affected area, then release to cast.");

	public static readonly MkUIString Hint_Combat_ReturnOrb = MkUIString.Create("Hint_Combat_ReturnOrb", "Return the Orb to your base");
	public static readonly MkUIString Hint_Combat_HeroRespawn = MkUIString.Create("Hint_Combat_HeroRespawn", "Dead Heroes resurrect in your base. Each kill makes them stay dead longer");
	public static readonly MkUIString Hint_Combat_KillAllEnemies = MkUIString.Create("Hint_Combat_KillAllEnemies", "You win when all Enemies are dead! Enemies stay dead longer each time you get a kill");
	public static readonly MkUIString Hint_Combat_OpenStash = MkUIString.Create("Hint_Combat_OpenStash", "The Orb created an item in your Stash. Tap Stash button (left side) to upgrade a Hero");
	public static readonly MkUIString Hint_Combat_BaseBoost = MkUIString.Create("Hint_Combat_BaseBoost", "Heroes in their home base have boosted defense");

	public static readonly MkUIString Hint_RecommendTutorial = MkUIString.Create("Hint_RecommendTutorial", "Start with the tutorial, or you can Skip and do it later");
	public static readonly MkUIString Hint_UnitIsLocked = MkUIString.Create("Hint_UnitIsLocked", "That Hero is locked. Choose a free Hero (!) instead, or you can unlock the Hero with Gold or BP");
	public static readonly MkUIString Hint_UnlockFirstSkill = MkUIString.Create("Hint_UnlockFirstSkill", "You have earned enough BP to unlock the first Skill!");
	public static readonly MkUIString Hint_SkillTreeIntro1 = MkUIString.Create("Hint_SkillTreeIntro1", "These Skills enhance your Heroes. Every Skill you unlock automatically upgrades all your Heroes");
	public static readonly MkUIString Hint_SkillTreeIntro2 = MkUIString.Create("Hint_SkillTreeIntro2", "Skills must be unlocked in order. When the paths branch you choose which direction to unlock first");
	public static readonly MkUIString Hint_MatchQueue1 = MkUIString.Create("Hint_MatchQueue1", "You are in the queue. \"Match Found\" will appear when your game is ready. You can Cancel from the queue at any time");
	public static readonly MkUIString Hint_MatchQueue2 = MkUIString.Create("Hint_MatchQueue2", "While you wait you can use other parts of the game like Heroes and Skills");
	public static readonly MkUIString Hint_TryAutoMatchAny = MkUIString.Create("Hint_TryAutoMatchAny", "If you want to match faster, try setting Heroes to Any so you match more types of game");
	public static readonly MkUIString Hint_WelcomeBonus = MkUIString.Create("Hint_WelcomeBonus", "You have unlocked your Welcome Bonus!");
	public static readonly MkUIString Hint_ReferFriendFirstBonus = MkUIString.Create("Hint_ReferFriendFirstBonus", "Your first Refer-a-Friend bonus earns 500 BP! Check Awards for your total");

	public static readonly MkUIString DoNotShowAgain = MkUIString.Create("DoNotShowAgain", "Do not show again");

	public static readonly MkUIString TOS_Accept = MkUIString.Create("TOS_Accept", "By choosing a name, you agree to our <color=#468bffFF>Terms of Service</color> and <color=#468bffFF>Privacy Policy</color>");

	public static readonly MkUIString QuestTitle_Tutorial_1D = MkUIString.Create("QuestTitle_Tutorial", "Tutorial {0:d}");
	public static readonly MkUIString QuestTitle_Learn = MkUIString.Create("QuestTitle_Learn", "Learn");
	public static readonly MkUIString QuestTitle_Daily = MkUIString.Create("QuestTitle_Daily", "Daily");
	public static readonly MkUIString QuestTitle_Weekly = MkUIString.Create("QuestTitle_Weekly", "Weekly");
	public static readonly MkUIString QuestTitle_Challenge = MkUIString.Create("QuestTitle_Challenge", "Challenge");
	public static readonly MkUIString QuestTitle_EventMeetup = MkUIString.Create("QuestTitle_EventMeetup", "Warlord Meetup");
	public static readonly MkUIString QuestTitleLong_Daily = MkUIString.Create("QuestTitleLong_Daily", "Daily Goal");
	public static readonly MkUIString QuestTitleLong_Weekly = MkUIString.Create("QuestTitleLong_Weekly", "Weekly Goal");
	public static readonly MkUIString Event_MeetupTitleFuture_1S = MkUIString.Create("Event_MeetupTitleFuture", "Warlord Meetup\nNext: {0:s}");
	public static readonly MkUIString Event_MeetupTitleNow_1S = MkUIString.Create("Event_MeetupTitleNow", "Warlord Meetup\nNOW! {0:s}");
	public static readonly MkUIString GoToSkills = MkUIString.Create("GoToSkills", "Go to Skills");
	public static readonly MkUIString GoToHeroes = MkUIString.Create("GoToHeroes", "Go to Heroes");
	public static readonly MkUIString TutorialsRequiredBeforeMeetup = MkUIString.Create("TutorialsRequiredBeforeMeetup", "Please complete the Tutorials before joining a Warlord Meetup.");
	public static readonly MkUIString TapToClaim = MkUIString.Create("TapToClaim", "Tap to claim your reward!");
	private static readonly MkUIString QuestDetail_TutorialBasic = MkUIString.Create("QuestDetail_TutorialBasic", "Learn to Move and Fight");
	private static readonly MkUIString QuestDetail_TutorialAbilities = MkUIString.Create("QuestDetail_TutorialAbilities", "Learn Hero Abilities");
	private static readonly MkUIString QuestDetail_Win1Practice = MkUIString.Create("QuestDetail_Win1Practice", "Win a practice game");
	private static readonly MkUIString QuestDetail_Play1PvP = MkUIString.Create("QuestDetail_Play1PvP", "Play a game");
	private static readonly MkUIString QuestDetail_Unlock1Skills = MkUIString.Create("QuestDetail_Unlock1Skills", "Unlock a Skill");
	private static readonly MkUIString QuestDetail_Play1GameWithUnits_1S = MkUIString.Create("QuestDetail_Play1GameWithUnits", "Play game with {0:s}");
	private static readonly MkUIString QuestDetail_Play1PvPNUnits_1D = MkUIString.Create("QuestDetail_Play1PvPNUnits", "Play game with {0:d} Heroes");
	private static readonly MkUIString QuestDetail_UnlockHero = MkUIString.Create("QuestDetail_UnlockHero", "Unlock a Hero");
	private static readonly MkUIString QuestDetail_WatchSkillTree = MkUIString.Create("QuestDetail_WatchSkillTree", "Watch video: Skill Tree Basics");
	private static readonly MkUIString QuestDetail_EventMeetup = MkUIString.Create("QuestDetail_EventMeetup", "Challenge other players (no bots)");
	private static readonly MkUIString QuestDetail_PlayGame_1D = MkUIString.Create("QuestDetail_PlayGame", "Play {0:d} games");
	private static readonly MkUIString QuestDetail_WinPvP_1D = MkUIString.Create("QuestDetail_WinPvP", "Win {0:d} games");
	private static readonly MkUIString QuestDetail_PlayMeetup_1D = MkUIString.Create("QuestDetail_PlayMeetup", "Play {0:d} Meetup games");
	private static readonly MkUIString QuestDetail_WinMeetup_1D = MkUIString.Create("QuestDetail_WinMeetup", "Win {0:d} Meetup games");
	private static readonly MkUIString QuestDetail_UnlockSkills_1D = MkUIString.Create("QuestDetail_UnlockSkills", "Unlock {0:d} Skills");
	private static readonly MkUIString QuestDetail_WinPvPWithUnits_1D_1S = MkUIString.Create("QuestDetail_WinPvPWithUnits", "Win {0:d} games with {1:s}");
	private static readonly MkUIString QuestDetail_WinPvPNUnits_1D_1D = MkUIString.Create("QuestDetail_WinPvPNUnits", "Win {0:d} games with {1:d} Heroes");

	public static void UnityEditorInit() {
#if UNITY_EDITOR
		UnityEditor.MenuItem menuItem = null;
		object[] attrs = typeof(Mk.Common.Gamecore.MkAvatar).GetCustomAttributes(true);
		foreach (var attr in attrs) {
			if (typeof(UnityEditor.MenuItem) == attr.GetType()) {
				menuItem = (UnityEditor.MenuItem)attr;
				break;
			}
		}
		if (menuItem == null) {
			throw new System.Exception("Expected to find MenuItem Attribute for type MkAvatar");
		}

		if (!MkUIString.LoadStringsForUnityEditorDebug(true))
			log.Error("Couldn't load string localizations for Unity editor.");
#endif
	}

	public static string GetQuestTitle(MkDbQuest quest) {
		switch (quest.QuestCategory) {
			case MkDbQuestCategory.Tutorial:
				switch (quest.QuestType) {
					case MkDbQuestType.TutorialBasic: return QuestTitle_Tutorial_1D.Format(1);
					case MkDbQuestType.TutorialAbilities: return QuestTitle_Tutorial_1D.Format(2);
				}
				break;
			case MkDbQuestCategory.Learn:
				return QuestTitle_Learn.V;
			case MkDbQuestCategory.Daily:
				return QuestTitle_Daily.V;
			case MkDbQuestCategory.Weekly:
				return QuestTitle_Weekly.V;
			case MkDbQuestCategory.Challenge:
				return QuestTitle_Challenge.V;
			case MkDbQuestCategory.Event:
				switch (quest.QuestType) {
					case MkDbQuestType.EventMeetup: return QuestTitle_EventMeetup.V;
				}
				break;
		}
		log.Error("GetQuestTitle TODO Category ", quest.QuestCategory, " type ", quest.QuestType);
		return QuestTitle_Challenge.V;
	}

	public static string GetQuestTitleLong(MkDbQuest quest) {
		switch (quest.QuestCategory) {
			case MkDbQuestCategory.Daily:
				return QuestTitleLong_Daily.V;
			case MkDbQuestCategory.Weekly:
				return QuestTitleLong_Weekly.V;
		}
		return GetQuestTitle(quest);
	}

	public static string GetQuestDetail(MkDbQuest quest) {
		switch (quest.QuestType) {
			case MkDbQuestType.TutorialBasic:
				return QuestDetail_TutorialBasic.V;
			case MkDbQuestType.TutorialAbilities:
				return QuestDetail_TutorialAbilities.V;
			case MkDbQuestType.TutorialWin1Game:
				return QuestDetail_Win1Practice.V;
			case MkDbQuestType.Play1Game:
				return QuestDetail_Play1PvP.V;
			case MkDbQuestType.Play1GameNUnits:
				return QuestDetail_Play1PvPNUnits_1D.Format(quest.GetExtrasAsInt(3));
			case MkDbQuestType.Unlock1Skills:
				return QuestDetail_Unlock1Skills.V;
			case MkDbQuestType.UnlockHero:
				return QuestDetail_UnlockHero.V;
			case MkDbQuestType.Play1GameWithUnits:
				return QuestDetail_Play1GameWithUnits_1S.Format(MkUtil.Join<string>(quest.GetExtrasAsCharacterUINames(), ", ", false));
			case MkDbQuestType.WatchVideo_SkillTreeBasics:
				return QuestDetail_WatchSkillTree.V;
			case MkDbQuestType.EventMeetup:
				return QuestDetail_EventMeetup.V;
			case MkDbQuestType.Play5Games:
			case MkDbQuestType.Play5GamesNUnits:
			case MkDbQuestType.Play1GameWithUnits2X:
				return QuestDetail_PlayGame_1D.Format(quest.NRepeats);
			case MkDbQuestType.Win5Games:
			case MkDbQuestType.Win5GamesNUnits:
				return QuestDetail_WinPvP_1D.Format(quest.NRepeats);
			case MkDbQuestType.Play5GamesMeetup:
			case MkDbQuestType.Play5GamesNUnitsMeetup:
			case MkDbQuestType.Play5GamesWAllyX2_2_5_10_20_Horde:
			case MkDbQuestType.Play5GamesWAllyX2_2_3_4_5_Meetup:
				return QuestDetail_PlayMeetup_1D.Format(quest.NRepeats);
			case MkDbQuestType.Unlock2Skills:
			case MkDbQuestType.Unlock5Skills:
				return QuestDetail_UnlockSkills_1D.Format(quest.NRepeats);
			case MkDbQuestType.Win1GameWithUnits:
				return QuestDetail_WinPvPWithUnits_1D_1S.Format(quest.NRepeats, MkUtil.Join<string>(quest.GetExtrasAsCharacterUINames(), ", ", false));
			case MkDbQuestType.Win1GameNUnits:
				return QuestDetail_WinPvPNUnits_1D_1D.Format(quest.NRepeats, quest.GetExtrasAsInt(3));
			case MkDbQuestType.Win5GamesMeetup:
			case MkDbQuestType.Win5GamesNUnitsMeetup:
				return QuestDetail_WinMeetup_1D.Format(quest.NRepeats);
			default:
				log.Error("GetQuestDetail TODO ", quest.QuestType);
				return string.Empty;
		}
	}

	private static void CreateUnitName(string unityName, string uiName) {
		MkUIString.Create("Unit." + unityName + ".Name", uiName);
	}

	private static void CreateUnitDescription(string unityName, string uiDescription) {
		MkUIString.Create("Unit." + unityName + ".Desc", uiDescription);
	}

	private static void CreateAttackName(string unityName, string uiName) {
		MkUIString.Create("Attack." + unityName + ".Name", uiName);
	}

	private static void CreateAttackDescription(string unityName, string uiDescription) {
		MkUIString.Create("Attack." + unityName + ".Desc", uiDescription);
	}

	private static void CreateItemName(string unityName, string uiName) {
		MkUIString.Create("Item." + unityName + ".Name", uiName);
	}

	static Mks() {
		CreateUnitName("Alien1", "Oxuu");
		CreateUnitName("Lizard1", "Ozuhra");
		CreateUnitName("Hexapod", "Vexxel");
		CreateUnitName("Alien3", "Niff");
		CreateUnitName("DarkKnight", "Karvall");
		CreateUnitName("Minotaur", "Krim' Dar");
		CreateUnitName("Skeleton", "Klak");
		CreateUnitName("Orc", "Var' Krug");
		CreateUnitName("Thief1", "Baelor");
		CreateUnitName("Backpacker", "Dr. Thoom");
		CreateUnitName("MechGirl", "VAL - 3000");
		CreateUnitName("GoblinRanger1", "Zindo");
		CreateUnitName("Warlock", "Venedor");
		CreateUnitName("ElvenWitch1", "Carras");
		CreateUnitName("SciFiTrooper", "Dreygon");
		CreateUnitName("Mutant", "Falgon");
		CreateUnitName("SpaceMarine1", "Zayne");
		CreateUnitName("DevilGirl1", "Litras");
		CreateUnitName("Ratkin", "Tah 'Jaal");
		CreateUnitName("Viking1", "Gargos");

		CreateAttackName("ChaosSmash_Orc", "Chaos Smash");
		CreateAttackName("FlameStrike_Orc", "Flame Strike");
		CreateAttackName("Cataclysm_Orc", "Cataclysm");

		CreateAttackName("PhaseShift_Alien1", "Phase Shift");
		CreateAttackName("HyperSpeed_Alien1", "HyperSpeed");
		CreateAttackName("ZythOrbs_Alien1", "Zyth Orbs");

		CreateAttackName("TerraFlash_Lizard1", "Terra Flash");
		CreateAttackName("Fixate_Lizard1", "Fixate");
		CreateAttackName("SerpentGrasp_Lizard1", "Serpent Grasp");

		CreateAttackName("TerraStrike_Hexapod", "Terra Strike");
		CreateAttackName("Haste_Hexapod", "Haste");
		CreateAttackName("ExoShield_Hexapod", "ExoShield");

		CreateAttackName("Evade_Alien3", "Evade");
		CreateAttackName("CosmicFade_Alien3", "Cosmic Fade");
		CreateAttackName("GalacticScream_Alien3", "Galactic Scream");

		CreateAttackName("CelestialBolt_DarkKnight", "Celestial Bolt");
		CreateAttackName("DarkSmash_DarkKnight", "Dark Smash");
		CreateAttackName("DarkProtection_DarkKnight", "Dark Protection");

		CreateAttackName("RocketBoost_SpaceMarine1", "RocketBoost");
		CreateAttackName("Transmit_SpaceMarine1", "Transmit");
		CreateAttackName("ProximityBlast_SpaceMarine1", "Proximity Blast");

		CreateAttackName("Charge_Minotaur", "Charge");
		CreateAttackName("CarcassSmash_Minotaur", "Carcass Smash");
		CreateAttackName("PrimalFocus_Minotaur", "Primal Focus");

		CreateAttackName("PiercingGash_Thief1", "Piercing Gash");
		CreateAttackName("Unseen_Thief1", "Unseen");
		CreateAttackName("AllySnag_Thief1", "Ally Snag");

		CreateAttackName("Inferno_Warlock", "Inferno");
		CreateAttackName("FireStrike_Warlock", "Fire Strike");
		CreateAttackName("MeteorVortex_Warlock", "Meteor Vortex");

		CreateAttackName("MagmaWorms_DevilGirl1", "Magma Worms");
		CreateAttackName("VileAbduction_DevilGirl1", "Vile Abduction");
		CreateAttackName("CorruptForce_DevilGirl1", "Corrupt Force");

		CreateAttackName("DarkCyclone_Ratkin", "Dark Cyclone");
		CreateAttackName("VoodooGrasp_Ratkin", "Voodoo Grasp");
		CreateAttackName("NoxiousBlast_Ratkin", "Noxious Blast");

		CreateAttackName("FireBeast_Viking1", "Fire Beast");
		CreateAttackName("MacePummel_Viking1", "Mace Pummel");
		CreateAttackName("WarCry_Viking1", "War Cry");

		CreateAttackName("ElectricBlitz_Skeleton", "Electric Blitz");
		CreateAttackName("VoltStrike_Skeleton", "Volt Strike");
		CreateAttackName("Track_Skeleton", "Track");

		CreateAttackName("FireMine_Backpacker", "Fire Mine");
		CreateAttackName("TraumaCharge_Backpacker", "Trauma Charge");
		CreateAttackName("Tunnel_Backpacker", "Tunnel");

		CreateAttackName("ConcussionCharge_MechGirl", "Concussion Charge");
		CreateAttackName("ShockBomb_MechGirl", "Shock Bomb");
		CreateAttackName("ElectronStrike_MechGirl", "Electron Strike");

		CreateAttackName("DarkSalvation_GoblinRanger1", "Dark Salvation");
		CreateAttackName("Rescue_GoblinRanger1", "Rescue");
		CreateAttackName("IceBomb_GoblinRanger1", "Ice Bomb");

		CreateAttackName("DivinePath_ElvenWitch1", "Divine Path");
		CreateAttackName("SpiritGrasp_ElvenWitch1", "Spirit Grasp");
		CreateAttackName("Ascension_ElvenWitch1", "Ascension");

		CreateAttackName("PoisonGrenade_SciFiTrooper", "Poison Grenade");
		CreateAttackName("ShockCharge_SciFiTrooper", "Shock Charge");
		CreateAttackName("TechFocus_SciFiTrooper", "Tech Focus");

		CreateAttackName("PoisonGlob_Mutant", "Poison Glob");
		CreateAttackName("PlagueBlast_Mutant", "Plague Blast");
		CreateAttackName("ToxicWave_Mutant", "Toxic Wave");

		CreateUnitDescription("Hexapod", "{0:s}'s insectoid heritage is tough and aggressive. He uses his long range tunnel attack to intercept enemies carrying Orbs, then relies on speed and his tough exoskeleton to escape.");
		CreateAttackDescription("TerraStrike_Hexapod", "{0:s} tunnels quickly to any position, then bursts out causing stun and {4:s} damage to nearby enemies, forcing them to fumble carried Orbs.");
		CreateAttackDescription("Haste_Hexapod", "{0:s}'s adrenal burst increases his movement speed for {2:s} seconds.");
		CreateAttackDescription("ExoShield_Hexapod", "{0:s} stiffens his exoskeleton, protecting him from damage or stun for {2:s} seconds.");

		CreateUnitDescription("Alien1", "Existence on {0:s}'s home planet relies on speed and evasion. In combat his teleport enables rapid movement to key objectives. When threatened {0:s} can engage powerful speed boost and defensive abilities.");
		CreateAttackDescription("PhaseShift_Alien1", "{0:s} transforms to energy that moves him to any position on the map.");
		CreateAttackDescription("HyperSpeed_Alien1", "{0:s} sprints, moving much faster for {2:s} seconds.");
		CreateAttackDescription("ZythOrbs_Alien1", "For {2:s} seconds {0:s} leaves a trail of glowing orbs that slow enemy movement.");

		CreateUnitDescription("Lizard1", "{0:s}'s race evolved speed and resilience to survive on their desert world. {0:s} can run quickly to reach Orbs, then his specialized defensive abilities slow attackers and help him escape with his prize.");
		CreateAttackDescription("TerraFlash_Lizard1", "{0:s} quickly teleports up to range {3:s} without dropping any carried Orbs.");
		CreateAttackDescription("Fixate_Lizard1", "{0:s} reptilian brain provides immunity to stun, slow or taunt for {2:s} seconds.");
		CreateAttackDescription("SerpentGrasp_Lizard1", "{0:s} ensnares an enemy in range {3:s} preventing movement for {2:s} seconds.");

		CreateUnitDescription("Alien3", "{0:s} uses stolen tech for speed and stealth. He infiltrates key positions to claim Orbs or use his powerful team teleport to gather a strike force. He can escape close combat with stealth or personal long range teleport.");
		CreateAttackDescription("Evade_Alien3", "{0:s} teleports to any position.");
		CreateAttackDescription("CosmicFade_Alien3", "{0:s} becomes invisible for {2:s} seconds.");
		CreateAttackDescription("GalacticScream_Alien3", "All teammates are teleported to {0:s}'s position.");

		CreateUnitDescription("DarkKnight", "{0:s} was a noble warrior who chose to run from the path of Light. He moves suddenly to engage enemies and deliver a ferocious attack that stuns and causes heavy damage. His armor provides enhanced protection for key battles.");
		CreateAttackDescription("CelestialBolt_DarkKnight", "{0:s} transforms to black smoke then streaks to a selected enemy's position up to range {3:s}.");
		CreateAttackDescription("DarkSmash_DarkKnight", "{0:s} leaps and slams down on his enemy, causing {4:s} damage and a {2:s} second stun.");
		CreateAttackDescription("DarkProtection_DarkKnight", "Dark forces surround {0:s}, protecting him from damage or stun for {2:s} seconds.");

		CreateUnitDescription("Orc", "{0:s} was cast out from his tribe when he invoked forbidden fire spirits. His magic delivers massive damage at long range, and his comat skills allow him to directly attack enemy Orb carriers.");
		CreateAttackDescription("ChaosSmash_Orc", "{0:s} morphs into a fiery fist and launches in the target direction, stunning enemies he touches and forcing them to fumble carried Orbs.");
		CreateAttackDescription("FlameStrike_Orc", "{0:s} hurls a flaming axe inflicting {4:s} damage and a {2:s} second stun to the first enemy it hits.");
		CreateAttackDescription("Cataclysm_Orc", "{1:s} builds at the target position for several seconds then explodes, causing {4:s} damage and a {2:s} second stun to nearby enemies.");

		CreateUnitDescription("Thief1", "{0:s}'s name is a vile insult in his tongue, perhaps explaining his disdain for heroics. He sneaks unseen near his enemy, then stabs for huge damage. When threatened he can summon a teammate to fight with him.");
		CreateAttackDescription("PiercingGash_Thief1", "{0:s} leaps to strike a single devasting blow dealing {4:s} damage.");
		CreateAttackDescription("Unseen_Thief1", "{0:s} vanishes from enemy view for {2:s} seconds.");
		CreateAttackDescription("AllySnag_Thief1", "{0:s} chooses a teammate who vanishes in dust and reappears next to {0:s}'s position.");

		CreateUnitDescription("Warlock", "{0:s} is highly trained in battle magic. He prefers to fight behind more heavily armored teammates so he can throw lethal spells at the enemy without the risk of personal combat.");
		CreateAttackDescription("Inferno_Warlock", "The {1:s} has unlimited range and causes {4:s} damage and a {2:s} second stun to the first enemy hit.");
		CreateAttackDescription("FireStrike_Warlock", "{0:s} hurls a fireball range {3:s} that detonates when it strikes an enemy causing {4:s} blast damage to nearby enemies.");
		CreateAttackDescription("MeteorVortex_Warlock", "{0:s} throws a large flaming vortex with range {3:s} that does {5:s} damage per second to enemies within.");

		CreateUnitDescription("SpaceMarine1", "{0:s} earned the highest commendation of his planet's special forces. His heavy armor and high HP allow him to survive intense battles, which he joins by rocketing to help teammates. In close quarters he can grab enemies to protect his team.");
		CreateAttackDescription("RocketBoost_SpaceMarine1", "{0:s} engages his rockets to fly to any position.");
		CreateAttackDescription("Transmit_SpaceMarine1", "{1:s} grabs a selected enemy in range {3:s} and transports them to appear beside {0:s} causing a {2:s} second stun.");
		CreateAttackDescription("ProximityBlast_SpaceMarine1", "{0:s} triggers his external blast modules causing {4:s} damage and a {2:s} second stun to nearby enemies.");

		CreateUnitDescription("DevilGirl1", "{0:s} is a renegade from her race, now atoning for unspoken past acts. She defends teammates with targeted boosts and by tangling pursuing enemies. In critical battles she gathers enemies to fight her while her teammates escape.");
		CreateAttackDescription("MagmaWorms_DevilGirl1", "{0:s} creates a large pool of writhing worms at a position in range {3:s} that slows enemy movement.");
		CreateAttackDescription("VileAbduction_DevilGirl1", "{0:s} grabs all enemies in range {3:s} and pulls them to her position, causing a {2:s} second stun.");
		CreateAttackDescription("CorruptForce_DevilGirl1", "{0:s} boosts a selected teammate for {2:s} seconds increasing their speed and HP regeneration.");

		CreateUnitDescription("Ratkin", "{0:s}'s race scavenges a difficult life on a swampy, hot world. He uses his magic to travel to Orbs, then flees using unique defensive skills that discourage and damage attackers.");
		CreateAttackDescription("DarkCyclone_Ratkin", "{0:s} transforms to a whirling cyclone that carries him to any position.");
		CreateAttackDescription("VoodooGrasp_Ratkin", "{0:s}'s defensive magic causes attackers to recoil with a {2:s} second stun.");
		CreateAttackDescription("NoxiousBlast_Ratkin", "{0:s} expells a blast that causes {4:s} damage and a {2:s} second stun to nearby enemies.");

		CreateUnitDescription("Viking1", "{0:s}'s berserk anger drove him to lead his raider clan. Now he fights for Warlords, screaming while charging into battle where he stuns enemies and steals Orbs.");
		CreateAttackDescription("FireBeast_Viking1", "{0:s} morphs then appears at a new position causing {4:s} damage and a {2:s} second stun to nearby enemies, and forcing them to fumble carried Orbs.");
		CreateAttackDescription("MacePummel_Viking1", "{0:s} leaps and smashes an enemy with his mace causing {4:s} damage, a {2:s} second stun and forcing them to fumble carried Orbs.");
		CreateAttackDescription("WarCry_Viking1", "{0:s}'s thunderous War Cry causes {4:s} damage and a {2:s} second stun to nearby enemies.");

		CreateUnitDescription("Skeleton", "The reanimated remains of a famous mage, {0:s} uses his connection to the spiritual plane to reveal enemies, then joins battle to fight for Orbs and challenge enemies.");
		CreateAttackDescription("ElectricBlitz_Skeleton", "{0:s} sends an electric strike to any position that causes {4:s} damage and a {2:s} second stun to nearby units, and forces them to fumble carried Orbs.");
		CreateAttackDescription("VoltStrike_Skeleton", "{0:s} leaps to shock an enemy causing {4:s} damage and a {2:s} second stun.");
		CreateAttackDescription("Track_Skeleton", "{0:s} casts magic visibility for {2:s} seconds at any position on the map, revealing enemies and removing enemy invisibility.");

		CreateUnitDescription("MechGirl", "{0:s} is a hybrid organic mechanical who deserted her planet's paramilitary force. She scouts enemy terrain, hiding devices that blast unsuspecting forces while she attacks from a distance.");
		CreateAttackDescription("ConcussionCharge_MechGirl", "{0:s} places a hidden bomb that lasts {6:s} seconds. If an enemy approaches it explodes causing {4:s} damage and a {2:s} second stun that removes invisibility.");
		CreateAttackDescription("ShockBomb_MechGirl", "{1:s} gains charge at the target position for several seconds then explodes, causing {4:s} damage and a {2:s} second stun to nearby enemies.");
		CreateAttackDescription("ElectronStrike_MechGirl", "{0:s} throws an electric charge causing {4:s} damage and a {2:s} second stun to the first enemy it hits.");

		CreateUnitDescription("GoblinRanger1", "{0:s} mastered skills for fast deployment strike teams. His powerful transport magic increases his team's mobility when he transports to a teammate and then pulls a teammate to him.");
		CreateAttackDescription("DarkSalvation_GoblinRanger1", "{0:s} transports himself to appear beside a selected teammate.");
		CreateAttackDescription("Rescue_GoblinRanger1", "{1:s} transports a selected teammate from any position to appear beside {0:s}.");
		CreateAttackDescription("IceBomb_GoblinRanger1", "{0:s} throws ice for range {3:s} that freezes the first enemy hit for {2:s} seconds and causes {5:s} damage per second.");

		CreateUnitDescription("ElvenWitch1", "{0:s}'s race developed lethal attack magic to support their combat troops. {0:s} uses her movement ability to find a vantage to cast her most powerful offensive spells.");
		CreateAttackDescription("DivinePath_ElvenWitch1", "{0:s} creates a glowing path for {2:s} seconds that causes {5:s} damage per second to enemies. The path vanishes if {0:s} starts a new action or is stunned.");
		CreateAttackDescription("SpiritGrasp_ElvenWitch1", "{1:s} causes {4:s} damage to enemies near the target position and prevents movement for {2:s} seconds.");
		CreateAttackDescription("Ascension_ElvenWitch1", "{0:s} transforms to a spirit bird that flies to any position in range {3:s}.");

		CreateUnitDescription("SciFiTrooper", "From a technically advanced world, {0:s} uses chemical and electrical attacks to prevent enemies from reaching Orbs, then claims them and uses his suit defenses to escape.");
		CreateAttackDescription("PoisonGrenade_SciFiTrooper", "{0:s} throws a poison grenade causing {4:s} damage and a {2:s} second stun to the first enemy it hits.");
		CreateAttackDescription("ShockCharge_SciFiTrooper", "{0:s} triggers a large shock blast that causes {4:s} damage to enemies near the target position and prevents movement for {2:s} seconds.");
		CreateAttackDescription("TechFocus_SciFiTrooper", "{0:s}'s suit defenses are enabled for {2:s} seconds providing immunity to stun, slow or taunt.");

		CreateUnitDescription("Mutant", "{0:s} survives from a world ruined by centuries of toxic waste. {0:s} attacks and defends from distance, helping teammates by slowing enemy pursuit and inflicting damage to support battles.");
		CreateAttackDescription("PoisonGlob_Mutant", "{0:s} drops poison on a selected enemy at any position causing a {2:s} second stun.");
		CreateAttackDescription("PlagueBlast_Mutant", "{0:s} releases a large burst of biotoxins that cause {4:s} damage to enemies near the target position and prevents movement for {2:s} seconds.");
		CreateAttackDescription("ToxicWave_Mutant", "{0:s} throws a wave of toxic sludge range {3:s} that causes {5:s} damage per second to enemies and slows movement.");

		CreateUnitDescription("Backpacker", "Trained as an elite scout, {0:s} can move quickly through enemy territory, planting devices that detect steathed enemy movement and deliver high damage.");
		CreateAttackDescription("FireMine_Backpacker", "{0:s} places a hidden Fire Mine that lasts {6:s} seconds. If an enemy approaches it explodes causing {4:s} damage.");
		CreateAttackDescription("TraumaCharge_Backpacker", "{0:s} places a hidden charge that lasts {6:s} seconds. If an enemy approaches it explodes causing {4:s} damage and a {2:s} second stun that removes invisibility.");
		CreateAttackDescription("Tunnel_Backpacker", "{0:s} tunnels to travel to any position.");

		CreateItemName("RingArmor1", "Armor");
		CreateItemName("RingArmor2", "Major Armor");
		CreateItemName("RingMagicResist1", "Magic Resist");
		CreateItemName("RingMagicResist2", "Major Magic Resist");
		CreateItemName("RingMeleeDamage1", "Melee Damage");
		CreateItemName("RingMeleeDamage2", "Major Melee Damage");
		CreateItemName("RingRegen1", "Healing");
		CreateItemName("RingRegen2", "Major Healing");
		CreateItemName("RingSpeed1", "Speed");
		CreateItemName("RingSpeed2", "Major Speed");
		CreateItemName("RingSpellDamage1", "Magic Damage");
		CreateItemName("RingSpellDamage2", "Major Magic Damage");

		CreateItemName("RingRange2", "Major Range");
		CreateItemName("RingAttack2", "Major Attack");
		CreateItemName("RingHealth2", "Major Health");
		CreateItemName("AmuletMeleeDamage3", "Insane Melee Damage");
		CreateItemName("AmuletSpellDamage3", "Insane Magic Damage");
		CreateItemName("AmuletSpeed3", "Insane Speed");
		CreateItemName("AmuletRange3", "Insane Range");
	}

	public static string GetLabel(MkCharacterDifficulty difficulty) {
		switch (difficulty) {
			case MkCharacterDifficulty.Low:
				return Low.V;
			case MkCharacterDifficulty.Medium:
				return Medium.V;
			case MkCharacterDifficulty.High:
				return High.V;
		}
		log.Error("TODO GetLabel ", difficulty);
		return string.Empty;
	}

	public static MkUIString GetLabelOpponent(MkDbGame.MkGameFlags gameFlag) {
		switch (gameFlag) {
			case MkDbGame.MkGameFlags.GameFlagAllowBots:
				return Any;
			case MkDbGame.MkGameFlags.GameFlagNoBots:
				return NoBots;
			case MkDbGame.MkGameFlags.GameFlagOnlyBots:
				return OnlyBots;
			case MkDbGame.MkGameFlags.GameFlagFriend:
				return Friend;
			case MkDbGame.MkGameFlags.GameFlagAIDifficultyFlag | MkDbGame.MkGameFlags.GameFlagAIDifficultyDisabled:
				return AIDifficulty_Disabled;
		}
		log.Error("GetLabelOpponent TODO ", gameFlag);
		return Any;
	}

	public static MkUIString GetLabel(MkAISettings.AIDifficulty difficulty) {
		if (AIDifficultyToLabel == null) {
			AIDifficultyToLabel = new MkUIString[Enumerable.Max(MkUtil.GetValues<MkAISettings.AIDifficulty>(), x => (int)x) + 1];
			AIDifficultyToLabel[(int)MkAISettings.AIDifficulty.Tutorial] = AIDifficulty_Easy;
			AIDifficultyToLabel[(int)MkAISettings.AIDifficulty.Easy] = AIDifficulty_Easy;
			AIDifficultyToLabel[(int)MkAISettings.AIDifficulty.Normal] = AIDifficulty_Normal;
			AIDifficultyToLabel[(int)MkAISettings.AIDifficulty.Hard] = AIDifficulty_Hard;
			AIDifficultyToLabel[(int)MkAISettings.AIDifficulty.Insane] = AIDifficulty_Insane;
			AIDifficultyToLabel[(int)MkAISettings.AIDifficulty.Disabled] = AIDifficulty_Disabled;
			foreach (var value in MkUtil.GetValues<MkAISettings.AIDifficulty>()) {
				if (MkAISettings.AIDifficulty.Medium == value)
					continue;
				if (AIDifficultyToLabel[(int)value] == null)
					log.Error("GetLabel no label for ", value);
			}
		}
		int iDifficulty = (int)difficulty;
		if (difficulty == MkAISettings.AIDifficulty.Medium || iDifficulty < 0 || iDifficulty >= AIDifficultyToLabel.Length)
			throw new System.ArgumentException("GetLabel out of range " + difficulty);
		return AIDifficultyToLabel[iDifficulty];
	}

	public static MkUIString GetLabel(MkDbGame.MkMapId mapId) {
		switch (mapId) {
			case MkDbGame.MkMapId.MidnightOld5x9:
				return Midnight;
		}
		log.Error("GetLabel TODO mapId ", mapId);
		return Midnight;
	}

	public static MkUIString GetLabelSpeed(MkDbGame.MkGameFlags flags) {
		if ((flags & MkDbGame.MkGameFlags.GameFlagSpeedSlowest) != 0) {
			return Slow;
		} else if ((flags & MkDbGame.MkGameFlags.GameFlagSpeedFast) != 0) {
			return Fast;
		} else if ((flags & MkDbGame.MkGameFlags.GameFlagSpeedFastest) != 0) {
			return Fastest;
		} else {
			return Any;
		}
	}

	public static MkUIString GetLabel(MkDropType dropType) {
		switch (dropType) {
			case MkDropType.DropType1:
				return DropTypeMinor;
			case MkDropType.DropType2:
				return DropTypeMajor;
			case MkDropType.DropType3:
				return DropTypeInsane;
		}
		log.Error("GetLabel TODO dropType ", dropType);
		return Blank;
	}

	public static MkUIString GetLabel(MkDbProduct.MkDbItemType itemType) {
		switch (itemType) {
			case MkDbProduct.MkDbItemType.Boost:
				return ItemTypeBoost;
			case MkDbProduct.MkDbItemType.Character:
				return ItemTypeCharacter;
			case MkDbProduct.MkDbItemType.Skill:
				return ItemTypeSkill;
		}
		log.Error("GetLabel TODO itemType ", itemType);
		return Blank;
	}

	public static MkUIString GetLabel(MkStatCategory statCategory) {
		if (StatCategoryToLabel == null) {
			StatCategoryToLabel = new MkUIString[Enumerable.Max(MkUtil.GetValues<MkStatCategory>(), x => (int)x) + 1];
			StatCategoryToLabel[(int)MkStatCategory.Health] = StatCategory_Health;
			StatCategoryToLabel[(int)MkStatCategory.Defense] = StatCategory_Defense;
			StatCategoryToLabel[(int)MkStatCategory.Damage] = StatCategory_Damage;
			StatCategoryToLabel[(int)MkStatCategory.Range] = StatCategory_Range;
			StatCategoryToLabel[(int)MkStatCategory.Duration] = StatCategory_Duration;
			StatCategoryToLabel[(int)MkStatCategory.Speed] = StatCategory_Speed;
			StatCategoryToLabel[(int)MkStatCategory.Cooldown] = StatCategory_Cooldown;
			foreach (var value in MkUtil.GetValues<MkStatCategory>()) {
				if (MkStatCategory.None == value)
					continue;
				if (StatCategoryToLabel[(int)value] == null)
					log.Error("GetLabel no label for ", value);
			}
		}
		int iValue = (int)statCategory;
		if (statCategory == MkStatCategory.None || iValue < 0 || iValue >= StatCategoryToLabel.Length)
			throw new System.ArgumentException("GetLabel out of range " + statCategory);
		return StatCategoryToLabel[iValue];
	}

	public static MkUIString GetLabel(MkStatKey statKey) {
		if (StatKeyToLabel == null) {
			StatKeyToLabel = new MkUIString[Enumerable.Max(MkUtil.GetValues<MkStatKey>(), x => (int)x) + 1];
			StatKeyToLabel[(int)MkStatKey.HpBase] = Stat_HpBase;
			StatKeyToLabel[(int)MkStatKey.HpBaseBonus] = Stat_HpBaseBonus;
			StatKeyToLabel[(int)MkStatKey.HpRegen] = Stat_HpRegen;

			StatKeyToLabel[(int)MkStatKey.MoveSpeedBase] = Stat_MoveSpeedBase;
			StatKeyToLabel[(int)MkStatKey.MoveSpeedBonus] = Stat_MoveSpeedBonus;

			StatKeyToLabel[(int)MkStatKey.Armor] = Stat_Armor;
			StatKeyToLabel[(int)MkStatKey.MagicResist] = Stat_MagicResist;
			StatKeyToLabel[(int)MkStatKey.PhysicalDamageBase] = Stat_PhysicalDamageBase;
			StatKeyToLabel[(int)MkStatKey.PhysicalDamageBonus] = Stat_PhysicalDamageBonus;

			StatKeyToLabel[(int)MkStatKey.PhysicalCooldownBase] = Stat_PhysicalCooldownBase;
			StatKeyToLabel[(int)MkStatKey.PhysicalCooldownBonus] = Stat_PhysicalCooldownBonus;
			StatKeyToLabel[(int)MkStatKey.PhysicalSpeedBonus] = Stat_PhysicalSpeedBonus;

			StatKeyToLabel[(int)MkStatKey.SpellDamageBase] = Stat_SpellDamageBase;
			StatKeyToLabel[(int)MkStatKey.SpellDamageBonus] = Stat_SpellDamageBonus;
			StatKeyToLabel[(int)MkStatKey.SpellCooldownBase] = Stat_SpellCooldownBase;
			StatKeyToLabel[(int)MkStatKey.SpellCooldownBonus] = Stat_SpellCooldownBonus;
			StatKeyToLabel[(int)MkStatKey.SpellSpeedBonus] = Stat_SpellSpeedBonus;

			StatKeyToLabel[(int)MkStatKey.Accuracy] = Stat_Accuracy;
			StatKeyToLabel[(int)MkStatKey.Evasion] = Stat_Evasion;
			StatKeyToLabel[(int)MkStatKey.RangeBase] = Stat_RangeBase;
			StatKeyToLabel[(int)MkStatKey.RangeBonus] = Stat_RangeBonus;
			StatKeyToLabel[(int)MkStatKey.MeleeBaseRangeBonus] = Stat_MeleeBaseRangeBonus;
			StatKeyToLabel[(int)MkStatKey.LifeLeech] = Stat_LifeLeech;
			StatKeyToLabel[(int)MkStatKey.LifeCost] = Stat_LifeCost;

			StatKeyToLabel[(int)MkStatKey.RadiusBase] = Stat_RadiusBase;
			StatKeyToLabel[(int)MkStatKey.RadiusBonus] = Stat_RadiusBonus;

			StatKeyToLabel[(int)MkStatKey.DurationBase] = Stat_DurationBase;
			StatKeyToLabel[(int)MkStatKey.DurationBonus] = Stat_DurationBonus;
			StatKeyToLabel[(int)MkStatKey.StunOddsBonus] = Stat_StunOddsBonus;
			StatKeyToLabel[(int)MkStatKey.CriticalHitOddsBonus] = Stat_CriticalHitOddsBonus;
			StatKeyToLabel[(int)MkStatKey.BlockOddsBonus] = Stat_BlockOddsBonus;
			StatKeyToLabel[(int)MkStatKey.StunDurationBonus] = Stat_StunDurationBonus;
			StatKeyToLabel[(int)MkStatKey.SelfDurationBonus] = Stat_SelfDurationBonus;
			StatKeyToLabel[(int)MkStatKey.BuffDurationBonus] = Stat_BuffDurationBonus;
			StatKeyToLabel[(int)MkStatKey.BlastDamageBonus] = Stat_BlastDamageBonus;
			StatKeyToLabel[(int)MkStatKey.ProjectileDamageBonus] = Stat_ProjectileDamageBonus;
			StatKeyToLabel[(int)MkStatKey.ContinuousDamageBonus] = Stat_ContinuousDamageBonus;
			StatKeyToLabel[(int)MkStatKey.CriticalDamageBonus] = Stat_CriticalDamageBonus;
			StatKeyToLabel[(int)MkStatKey.ProjectileSpeedBonus] = Stat_ProjectileSpeedBonus;
			StatKeyToLabel[(int)MkStatKey.MoveCooldownBonus] = Stat_MoveCooldownBonus;
			StatKeyToLabel[(int)MkStatKey.BuffCooldownBonus] = Stat_BuffCooldownBonus;

			foreach (var value in MkUtil.GetValues<MkStatKey>()) {
				if (MkStatKey.None == value)
					continue;
				if (StatKeyToLabel[(int)value] == null)
					log.Error("GetLabel no label for ", value);
			}
		}
		int iValue = (int)statKey;
		if (statKey == MkStatKey.None || iValue < 0 || iValue >= StatKeyToLabel.Length)
			throw new System.ArgumentException("GetLabel out of range " + statKey);
		return StatKeyToLabel[iValue];
	}

	private const string URLGooglePlayStoreAndroidDevice = "market://details?id=com.example.game"; // See https://developer.android.com/distribute/tools/promote/linking.html
	private const string URLGooglePlayStoreHTTP = "https://play.google.com/store/apps/details?id=com.example.game";
	private const string URLAppleAppStoreHTTP = "https://itunes.apple.com/app/idYOUR_APP_ID";
	public static string GetURLOnDeviceAppStore() {
		switch (Application.platform) {
			case RuntimePlatform.Android:
				return URLGooglePlayStoreAndroidDevice;
			case RuntimePlatform.WindowsEditor:
			case RuntimePlatform.WindowsPlayer:
				return URLPlayWarlordStrike;
			case RuntimePlatform.IPhonePlayer:
				return URLAppleAppStoreHTTP;
			default:
				log.Error("GetURLAppStore TODO ", Application.platform);
				return URLPlayWarlordStrike;
		}
	}

	public static string TimeSpanToDHM(long ms, bool roundUp) {
		return TimeSpanToDHMS(ms, roundUp, false);
	}
	public static string TimeSpanToDHMS(long ms, bool roundUp) {
		return TimeSpanToDHMS(ms, roundUp, true);
	}
	private static string TimeSpanToDHMS(long ms, bool roundUp, bool showSeconds) {
		if (ms < 0)
			ms = 0;
		if (roundUp)
			ms += showSeconds ? 1000 - 1 : 60 * 1000 - 1;
		long days = ms / (86400 * 1000); ms -= days * 86400 * 1000;
		long hrs = ms / (3600 * 1000); ms -= hrs * 3600 * 1000;
		long mins = ms / (60 * 1000); ms -= mins * 60 * 1000;
		long secs = ms / 1000;

		var s = new StringBuilder();
		if (days > 0) {
			s.Append(NDaysAbbrev.Format(days) + " ");
		}
		s.Append(hrs.ToString());
		s.Append(":");
		s.Append(mins.ToString("00"));
		if (showSeconds) {
			s.Append(":");
			s.Append(secs.ToString("00"));
		}
		return s.ToString();
	}

	public static string TimeSpanToOneUnit(long ms, bool enableSeconds) {
		if (ms < 0)
			ms = 0;
		if (enableSeconds) {
			long secs = (ms + 1000 - 1) / 1000;
			if (secs <= 60)
				return secs == 1 ? One_Second.V : N_Seconds.Format(System.Math.Max(secs, 0));
		}
		long mins = (ms + 60 * 1000 - 1) / (60 * 1000);
		if (mins <= 90)
			return mins == 1 ? One_Minute.V : N_Minutes.Format(System.Math.Max(mins, 0));
		long hrs = (ms + 3600 * 1000 - 1) / (3600 * 1000);
		if (hrs <= 24)
			return hrs == 1 ? One_Hour.V : N_Hours.Format(hrs);
		long days = (ms + 86400 * 1000 - 1) / (86400 * 1000);
		return days == 1 ? One_Day.V : N_Days.Format(days);
	}

	public static string TimeSpanToOneUnit_Left(long ms, bool enableSeconds) {
		return TimeLeft.Format(TimeSpanToOneUnit(ms, enableSeconds));
	}
	public static string TimeSpanToOneUnit_Next(long ms, bool enableSeconds) {
		return TimeNextIn.Format(TimeSpanToOneUnit(ms, enableSeconds));
	}
}
