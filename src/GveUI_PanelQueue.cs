/*
 * Drives the matchmaking panel of a Unity start screen from the polled state of MkServerQueue.
 * Each frame, Update reads the queue state and sets the play/cancel button, the status and detail
 * labels, the match-found panel, its countdown clock, the music mode and the wait cursor. Click
 * handlers send accept, decline, rejoin or cancel requests back to MkServerQueue. The
 * notifications button syncs server messages and shows them one at a time: each dialog's close
 * callback calls CheckShowNotification again, which walks through the remaining messages. Create
 * must be used so that the playController and panelMatchFound references are set before Unity runs
 * Start.
 */
using System.Collections.Generic;
using System.Text;
using Mk.Common;
using Mk.Common.Gve;
using Mk.Common.Json;
using Mk.Common.Server;
using Mk.Common.Util;
using UnityEngine;
using UnityEngine.UI;

public class GveUI_PanelQueue : MonoBehaviour
{
	private static readonly MkLog log = new MkLog(typeof(GveUI_PanelQueue));
	private const bool Verbose = true;
	private const bool UseClock = true;
	private const bool EnableHome2 = true;
	private const int NotificationButtonFlashPeriodMs = 1000;
	private const bool EnableAverageWaitTime = false;
	private const int TMinShowMatchFoundToButtonClickMs = 400;
	/// <summary>
	/// How long the queue may stay in GameStart for a player-vs-player game before Update reports a
	/// ready timeout and cancels the launch.
	/// </summary>
	private const long GameReadyTimeoutMs = 40000L /* 40s */;

	public MkDbGame CreateGameInfo;
	private GveUI_Dialog.Context dialogContext;
	private GveUI_StartGame playController;
	private GameObject panelMatchFound;
	/// <summary>
	/// Update refreshes this every frame while the match panel is hidden. Once the panel shows, the
	/// value stops moving, so it marks when the panel appeared.
	/// </summary>
	private long TPanelMatchFoundLastInactive; // last time panelMatchFound was active=false, for timing Decline auto-press

	private GveUI_ImageButton ImageButtonPlayCancel;
	private RectTransform ImageButtonPlayTransform;
	private GveUI_TextButton TextButtonPlayCancel;
	private Text TextLabelStatus, TextLabelDetail, TextLabelAverageWait, TextLabelYourWait;
	/// <summary>
	/// A client-clock value, shifted back by however long the server says the player has already
	/// queued, so the displayed wait includes time spent before this client saw the queue.
	/// </summary>
	private long tElapsedClientQueueJoined; // 0 means not in queue
	/// <summary>
	/// Holds the remaining match time seen on the first countdown frame. It is the denominator for
	/// the clock fraction, and Update resets it to 0 whenever no countdown is running.
	/// </summary>
	private long TMatchStart; // 0 means not in readyToPlay state
	/// <summary>
	/// Compared with the current state each frame to detect the first frame of a new state;
	/// tQueueState records when that frame happened.
	/// </summary>
	private MkQueueState lastQueueState;
	private long tQueueState;

	private GveUI_ImageButton buttonSettings;
	private GveUI_ImageButton buttonNotifications;
	private Image buttonNotificationsImage;
	private Image buttonNotificationsImageMono;

	/// <summary>
	/// Set while a user-requested message sync is in flight. It blocks a second sync and makes
	/// Update show the wait cursor.
	/// </summary>
	private readonly MkAtomicBool lockSyncServerMessages = new MkAtomicBool();

	private Text TextLabelMatchCountdown;
	private GveCircleTimer ClockMatchCountdown;
	private Text TextLabelMatchFound, TextLabelMatchStatus;
	private GveUI_TextButton textButtonMatchRight, textButtonMatchLeft;

	/// <summary>
	/// Nonzero once the one-time silent message sync has started. Nothing in this class sets it
	/// back to 0, so that sync runs at most once per component.
	/// </summary>
	private long tElapsedLastSyncServerMessages; // in ms

	/// <summary>
	/// The component is added first, and then its references are set in the same call. Unity runs
	/// Start later, before the first Update, so panelMatchFound is already assigned when Start
	/// looks up its children.
	/// </summary>
	public static GveUI_PanelQueue Create(GveUI_StartGame playController, GameObject gameObject, 
		GameObject panelMatchFound)
	{
		var pq = gameObject.AddComponent<GveUI_PanelQueue>();
		pq.playController = playController;
		pq.panelMatchFound = panelMatchFound;
		return pq;
	}

	public GveUI_Flasher PlayButtonFlasher { get; private set; }

	/// <summary>
	/// Finds child objects and components by name under this object and under panelMatchFound.
	/// Update dereferences all of them every frame.
	/// </summary>
	private void Start()
	{
		dialogContext = new GveUI_Dialog.Context(gameObject);
		ImageButtonPlayCancel = GveUI_ImageButton.InitInstance(
			GveUtil.FindGameObject(gameObject, "ImageButtonPlay"), 
			false, OnClickPlayCancel);
		ImageButtonPlayTransform = GveUtil.FindGameObject(ImageButtonPlayCancel.gameObject, "Image").
			GetComponent<RectTransform>();
		ImageButtonPlayCancel.ShowImageBackground(true);

		PlayButtonFlasher = GveUI_Flasher.Create(ImageButtonPlayCancel.gameObject);

		TextLabelStatus = GveUtil.FindComponent<Text>(gameObject, "TextLabelStatus");
		TextLabelDetail = GveUtil.FindComponent<Text>(gameObject, "TextLabelDetail");
		TextLabelAverageWait = GveUtil.FindComponent<Text>(gameObject, "TextLabelAverageWait");
		TextLabelYourWait = GveUtil.FindComponent<Text>(gameObject, "TextLabelYourWait");

		buttonSettings = GveUI_ImageButton.InitInstance(
			GveUtil.FindGameObject(gameObject, "ButtonSettings"), 
			false, new GveUI_ImageButton.SimpleButtonHandler(OnClickSettings));
		buttonNotifications = GveUI_ImageButton.InitInstance(
			GveUtil.FindGameObject(gameObject, "ButtonNotifications"), 
			false, new GveUI_ImageButton.SimpleButtonHandler(OnClickNotifications));
		buttonNotificationsImage = GveUtil.FindComponent<Image>(buttonNotifications.gameObject, "Image");
		buttonNotificationsImageMono = GveUtil.FindComponent<Image>(buttonNotifications.gameObject, "ImageMono");

		TextLabelMatchCountdown = GveUtil.FindComponent<Text>(panelMatchFound, "TextLabelTime");
		ClockMatchCountdown = GveUtil.FindComponent<GveCircleTimer>(panelMatchFound, "CircleTimer");

		TextLabelMatchFound = GveUtil.FindComponent<Text>(panelMatchFound, "TextLabelMatchFound");
		TextLabelMatchStatus = GveUtil.FindComponent<Text>(panelMatchFound, "TextLabelMatchStatus");
		textButtonMatchRight = GveUI_TextButton.InitInstance(
			GveUtil.FindGameObject(panelMatchFound, "TextButtonMatchRight"), 
			new GveUI_ImageButton.SimpleButtonHandler(OnClickMatchRight));
		textButtonMatchLeft = GveUI_TextButton.InitInstance(
			GveUtil.FindGameObject(panelMatchFound, "TextButtonMatchLeft"), 
			new GveUI_ImageButton.SimpleButtonHandler(OnClickMatchLeft));

		// The text countdown is kept hidden and the circle clock visible; Update keeps this same
		// arrangement in both countdown branches.
		TextLabelMatchCountdown.gameObject.SetActive(false);
		ClockMatchCountdown.gameObject.SetActive(true);

		// The match panel starts hidden, so Update begins updating TPanelMatchFoundLastInactive on
		// its first frame.
		panelMatchFound.SetActive(false);
	}

	// Sometimes the queuing panel response goes straight through, showing readyStart, so we might create a game right when button is clicked. To prevent that, we ignore the clicks temporarily
	private bool IsTooSoonSinceMatchFoundShown()
	{
		// Example: the panel was last inactive at 10000 ms and a click arrives at 10300. The gap
		// is 300, which is under 400, so the click is ignored; a click at 10450 would go through.
		var ago = MkUtil.TimeElapsedMs - TPanelMatchFoundLastInactive;
		if (ago < TMinShowMatchFoundToButtonClickMs)
		{
			log.Warn("IsTooSoonSinceMatchFoundShown too soon " + ago);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only opens the create-game UI mode; no queue request is sent here. While queuing, the mode
	/// depends on whether the queued game is an invited game.
	/// </summary>
	private void OnClickPlayCancel()
	{
		var queueState = MkServerQueue.QueueState;
		switch (queueState)
		{
			case MkQueueState.Idle: 
				playController.SetUIMode(GveUI_StartGame.PlayUIMode.CreateGame);
				break;
			case MkQueueState.Queuing: 
				var game = MkServerQueue.QueueInfo.GameInfo;
				playController.SetUIMode(game != null && game.IsInvitedGame ? 
					GveUI_StartGame.PlayUIMode.CreateInviteGame : 
					GveUI_StartGame.PlayUIMode.CreateGame);
				break;
			default: 
				log.Warn("OnClickPlayCancel " + queueState + " ignored");
				break;
		}
	}

	/// <summary>
	/// The right button's meaning depends on the state: Accept while a match is found, OK on a
	/// declined or abandoned match, and New Match after another player declined.
	/// </summary>
	private void OnClickMatchRight()
	{
		if (IsTooSoonSinceMatchFoundShown())
		{
			return;
		}

        var queueState = MkServerQueue.QueueState;
		switch (queueState)
		{
			case MkQueueState.MatchFound: 
				// TextButton's don't change while clicked, so we have to imitate button press art
				textButtonMatchRight.IsStickyPressed = true;
				MkServerQueue.AcceptMatch();
				break;
			case MkQueueState.Declined: 
			case MkQueueState.Abandoned: 
				MkServerQueue.CancelQueue();
				break;
			case MkQueueState.MatchDeclined: 
				// Rejoins with the settings from the create-game screen. If the rejoin is refused,
				// the queue is cancelled so the panel still gets dismissed.
				if (MkServerQueue.RejoinQueue(CreateGameInfo))
				{
					textButtonMatchRight.IsStickyPressed = true;
				}
				else
				{
					MkServerQueue.CancelQueue();
				}
				break;
			default:
				log.Warn("OnClickAcceptMatch " + queueState + " ignored");
				break;
		}
	}

	/// <summary>
	/// The left button declines a found match, or acts as the OK dismiss after another player
	/// declined.
	/// </summary>
	private void OnClickMatchLeft()
	{
		if (IsTooSoonSinceMatchFoundShown())
		{
			return;
		}

		var queueState = MkServerQueue.QueueState;
		switch (queueState)
		{
			case MkQueueState.MatchFound: 
				textButtonMatchLeft.IsStickyPressed = true;
				MkServerQueue.DeclineMatch();
				break;
			case MkQueueState.MatchDeclined: 
				MkServerQueue.CancelQueue();
				break;
			default:
				log.Warn("OnClickDeclineMatch " + queueState + " ignored");
				break;
		}
	}

	private void Heartbeat()
	{
		MkServerQueue.UnityHeartbeat();
	}
		
	/// <summary>
	/// Called every frame in the non-Idle branches shown. While play is false, the icon spins about
	/// the Y axis at 300 degrees per second of frame time; when play is true, the rotation snaps
	/// back to identity.
	/// </summary>
	private void SetPlayButtonMode(bool play, bool isEnabled, bool isStickyPressed)
	{
		if (play)
		{
			ImageButtonPlayTransform.rotation = Quaternion.identity;
		}
		else
		{
			ImageButtonPlayTransform.Rotate(new Vector3(0, 1, 0), Time.deltaTime * 300);
		}

		ImageButtonPlayCancel.IsEnabled = isEnabled;
		ImageButtonPlayCancel.IsStickyPressed = isStickyPressed;
	}

	void Update()
	{
	    // Nothing is updated until the shared Unity initialisation is done, because the queue,
	    // login and message services are read below.
	    if (!MkUtil.IsUnityInitDone)
	    {
	        return;
	    }

        if (GveGameController.DbgShowDbgStrings)
		{
			// Converts the typical frame time in milliseconds into frames per second. For example,
			// 20 ms gives 1000 / 20 = 50.0.
			var fps = 1000 / playController.GameController.DbgFps.GetRecentTypicalFpsMs();
			playController.GameController.DbgPerformanceString0 = "FPS " + fps.ToString("0.0");
		}

		UpdateAnalyticsScreen();

		// update and heartbeat
		var tNow = MkUtil.TimeElapsedMs;
		var queueState = MkServerQueue.QueueState;
		// On the first frame of a new state, the state timer is restarted. This lets the GameStart
		// branch measure how long that one state has lasted.
		var isFirstStateFrame = queueState != lastQueueState;
		if (isFirstStateFrame)
		{
			tQueueState = tNow;
		}
		lastQueueState = queueState;
		var tQueueStateElapsed = tNow - tQueueState;
		var isInQueue = false;
		var isWaiting = false;
		var isCountdown = false;

		// sync server messages once, when the user is ready
		if (tElapsedLastSyncServerMessages == 0 && playController.PanelLogin.CheckIfUserReadySilent() != null)
		{
			tElapsedLastSyncServerMessages = MkUtil.TimeElapsedMs;
			MkServerMessages.Service.SyncToServer(false, true, status => 
					{ log.Debug("Update SyncToServer " + status); });
	    }

		// update notification flashing button
		if (MkServerMessages.Service.IsMessageWaiting)
		{
			// The remainder runs from 0 to 999 within each second, so alpha falls linearly from 1
			// toward 0.5 and jumps back to 1 at each period. For example, 1250 ms gives 250, so
			// alpha is 0.875.
			var msNow = MkUtil.TimeElapsedMs % NotificationButtonFlashPeriodMs;
			buttonNotificationsImage.gameObject.SetActive(true);
			buttonNotificationsImageMono.gameObject.SetActive(false);
			buttonNotificationsImage.color = new Color(1, 1, 1,
				Mathf.Lerp(1f, .5f, msNow * 0.001f));
		}
		else
		{
			buttonNotificationsImage.gameObject.SetActive(false);
			buttonNotificationsImageMono.gameObject.SetActive(true);
		}
			
		// While a user-requested message sync is running, the wait cursor is forced on and the
		// play button stops flashing.
		if (lockSyncServerMessages.V)
		{
			isWaiting = true;
		}

		var isQueuing = queueState == MkQueueState.Queuing || queueState == MkQueueState.MatchFound;
		// The in-queue music theme plays while queuing or when a match is found, and also when the
		// home panel reports a recently started event.
		GveGameController.GetGameController().Music.SetMode(playController.PanelHome.IsEventRecentlyStarted ?
			GveMusic.ThemeMode.InQueue : (isQueuing ? GveMusic.ThemeMode.InQueue : GveMusic.ThemeMode.Main));

		// Note this is server countdown, client is animation only
		var tMatchRemaining = MkServerQueue.QueueInfo.GetTMatchRemaining();
		// A remaining time of exactly 0 counts as expired. It disables Accept and triggers the
		// automatic decline in the MatchFound branch.
		var expired = tMatchRemaining == 0;

		switch (queueState) {
			// user can cancel
			case MkQueueState.Idle: {
				// When idle, the play button is enabled and shows unpressed, except on the
				// create-game screens where it is held pressed.
				switch (playController.UIMode) {
					case GveUI_StartGame.PlayUIMode.Home:
						SetPlayButtonMode(true, true, false);
						break;
					case GveUI_StartGame.PlayUIMode.CreateGame:
					case GveUI_StartGame.PlayUIMode.CreateInviteGame:
						SetPlayButtonMode(true, true, true);
						break;
					default:
						SetPlayButtonMode(true, true, false);
						break;
				}

				if (playController.UIMode == GveUI_StartGame.PlayUIMode.CreateGame ||
				    playController.UIMode == GveUI_StartGame.PlayUIMode.CreateInviteGame)
				{
					TextLabelDetail.text = GetGameUISummary(CreateGameInfo);
					TextLabelDetail.gameObject.SetActive(true);
				}
				else
				{
					TextLabelDetail.gameObject.SetActive(false);
				}
				TextLabelStatus.gameObject.SetActive(false);

				panelMatchFound.SetActive(false);
				break;
			}

			// request in progress
			case MkQueueState.Joining:
			{
				// While the join request is in flight, the button is disabled but shown pressed,
				// and the wait cursor is on.
				TextLabelDetail.text = GetGameUISummary(MkServerQueue.QueueInfo.GameInfo);
				TextLabelDetail.gameObject.SetActive(true);
				SetPlayButtonMode(true, false, true);
				isWaiting = true;
				Heartbeat ();
				break;
			}

			// in queue
			case MkQueueState.Queuing: {
				// A stored invite message is handled once: the game invite is accepted on the
				// server, and then the field is cleared so later Queuing frames skip this step.
				if (MkServerQueue.QueueInfo.MessageInvite != null)
				{
					if (MkServerQueue.QueueInfo.MessageInvite.MessageType == MkDbMessage.MkMessageType.GameInvite)
					{
						MkServerGames.InviteToGameAccept(MkServerQueue.QueueInfo.GameInfo, status => {
						log.Debug("InQueue InviteToGameAccept status " + status);});
					}
					else
					{
						log.Error("InQueue MessageInvite.MessageType " + MkServerQueue.QueueInfo.MessageInvite);
					}
					MkServerQueue.QueueInfo.MessageInvite = null;
				}
					
				// Sets the join time only on the first queuing or match-found frame; later frames
				// keep the stored value.
				UpdateTElapsedInQueue();

				// update text
				TextLabelStatus.text = (MkServerQueue.QueueInfo.GameInfo.IsInvitedGame ? 
					Mks.WaitingForInvitedPlayers : Mks.SearchingPvPMatch).V;
				TextLabelStatus.gameObject.SetActive(true);

				TextLabelDetail.text = GetGameUISummary(MkServerQueue.QueueInfo.GameInfo);
				TextLabelDetail.gameObject.SetActive(true);

				SetPlayButtonMode(false, true, false);
				panelMatchFound.SetActive(false);

				Heartbeat ();

				isInQueue = true;
				break;
			}

			// server waiting for timeout
			case MkQueueState.ClientStopped:
			case MkQueueState.MatchTimeout:
			case MkQueueState.ReadyTimeout:
			case MkQueueState.Disconnecting:
			{
				SetPlayButtonMode(false, false, false);
				isWaiting = true;
				Heartbeat ();

				// Of these waiting states, only MatchTimeout keeps the countdown clock running.
				if (queueState == MkQueueState.MatchTimeout)
				{
					isCountdown = true;
				}
				break;
			}

			// occurs once
			case MkQueueState.MatchFound:
			{
				UpdateTElapsedInQueue();

				// update text
				SetPlayButtonMode(false, false, false);

				TextLabelStatus.gameObject.SetActive(false);

				TextLabelDetail.text = GetGameUISummary(MkServerQueue.QueueInfo.GameInfo);
				TextLabelDetail.gameObject.SetActive(true);

				TextLabelMatchFound.text = Mks.MatchFound.V;
				TextLabelMatchStatus.gameObject.SetActive(false);

				panelMatchFound.SetActive(true);

				textButtonMatchRight.SetText(Mks.Accept);
				textButtonMatchLeft.SetText(Mks.Decline);

				textButtonMatchRight.gameObject.SetActive(true);
				textButtonMatchLeft.gameObject.SetActive(true);

				// Accept is disabled once the server countdown reaches 0, while Decline stays
				// available. Both sticky presses are cleared on every frame of this state.
				textButtonMatchRight.IsEnabled = !expired;
				textButtonMatchLeft.IsEnabled = true;
				textButtonMatchRight.IsStickyPressed = false;
				textButtonMatchLeft.IsStickyPressed = false;

				Heartbeat ();
				isCountdown = true;

				// An expired match is declined automatically on each frame that this state is
				// still reported with zero time left.
				if (expired)
				{
					log.Info("Matched game expired, auto-declining");
						MkServerQueue.DeclineMatch ();
				}

				// The sound plays only on the first frame of MatchFound, not on every frame.
				if (isFirstStateFrame)
				{
					GveGameController.SoundPlayGeneral("OpponentFound");
				}
				break;
			}

			// occurs once
			case MkQueueState.MatchFoundWaiting:
			{
				SetPlayButtonMode(false, false, false);
				TextLabelStatus.gameObject.SetActive(false);
				TextLabelDetail.text = GetGameUISummary(MkServerQueue.QueueInfo.GameInfo);
				TextLabelDetail.gameObject.SetActive(true);
				TextLabelMatchFound.text = Mks.MatchFound.V;
				TextLabelMatchStatus.text = Mks.WaitingForOthers.V;
				TextLabelMatchStatus.gameObject.SetActive(true);
				panelMatchFound.SetActive(true);
				textButtonMatchRight.SetText(Mks.Accept);
				textButtonMatchLeft.SetText(Mks.Decline);
				textButtonMatchRight.gameObject.SetActive(true);
				textButtonMatchLeft.gameObject.SetActive(true);
				// Both buttons stay disabled while the server waits for the other players to
				// answer.
				textButtonMatchRight.IsEnabled = false;
				textButtonMatchLeft.IsEnabled = false;
				textButtonMatchRight.IsStickyPressed = false;
				textButtonMatchLeft.IsStickyPressed = false;
				Heartbeat ();
				isCountdown = true;
				break;
			}

			// all players except self declined, note maybe someone else did too but server tells client self info only
			// activates CancelQueue
			case MkQueueState.Declined: {
				SetPlayButtonMode(false, false, false);
				TextLabelStatus.gameObject.SetActive(false);
				TextLabelDetail.text = GetGameUISummary(MkServerQueue.QueueInfo.GameInfo);
				TextLabelDetail.gameObject.SetActive(true);
				TextLabelMatchFound.text = Mks.Declined.V;
				TextLabelMatchStatus.text = Mks.YouDeclinedMatch.V;
				TextLabelMatchStatus.gameObject.SetActive(true);
				panelMatchFound.SetActive(true);
				textButtonMatchRight.SetText(Mks.OK);
				textButtonMatchRight.gameObject.SetActive(true);
				textButtonMatchRight.IsEnabled = true;
				textButtonMatchLeft.gameObject.SetActive(false);
				textButtonMatchRight.IsStickyPressed = false;
				textButtonMatchLeft.IsStickyPressed = false;
				break;
			}

			// all players accepted, this user ready
			case MkQueueState.Ready:
			case MkQueueState.GameStart: {
				SetPlayButtonMode(false, false, false);
				TextLabelStatus.gameObject.SetActive(false);
				TextLabelDetail.text = GetGameUISummary(MkServerQueue.QueueInfo.GameInfo);
				TextLabelDetail.gameObject.SetActive(true);
				TextLabelMatchFound.text = Mks.StartingGame.V;
				TextLabelMatchStatus.text = Mks.AllPlayersAccepted.V;
				TextLabelMatchStatus.gameObject.SetActive(true);
				isWaiting = true;
				var gameInfo = MkServerQueue.GetReadyGame();
				// The match panel is shown only for player-vs-player games, and both of its
				// buttons are disabled.
				panelMatchFound.SetActive(gameInfo.IsPvP);
					
				textButtonMatchRight.IsEnabled = false;
				textButtonMatchLeft.IsEnabled = false;
				textButtonMatchRight.IsStickyPressed = false;
				textButtonMatchLeft.IsStickyPressed = false;

				// if server reports startingGame, we know client ready, launch 
				if (queueState == MkQueueState.GameStart)
				{
					// Player-vs-player games against people launch through the Photon path. Bot
					// games and other games launch directly as AI games.
					if (gameInfo.IsPvP && !gameInfo.IsBot)
					{
						// if waiting too long, cancel and return to game queue from server point of view
						if (tQueueStateElapsed > GameReadyTimeoutMs)
						{
							MkServerQueue.GameReadyTimeout();
							CancelLaunchPvPGame();
						}
						else
						{
							// Called on every GameStart frame until the launch check passes,
							// because the queue is cancelled only after a successful launch.
							LaunchPvPGame(gameInfo);
						}
					}
					else
					{
						LaunchAIGame(gameInfo);
					}
				}
				break;
			}

			// declined, description, button to continue searching
			case MkQueueState.MatchDeclined: {
				SetPlayButtonMode(false, false, false);
				TextLabelStatus.gameObject.SetActive(false);
				TextLabelDetail.text = GetGameUISummary(MkServerQueue.QueueInfo.GameInfo);
				TextLabelDetail.gameObject.SetActive(true);
				TextLabelMatchFound.text = Mks.MatchDeclinedByOther.V;
				TextLabelMatchStatus.text = Mks.FindANewMatch.V;
				TextLabelMatchStatus.gameObject.SetActive(true);
				panelMatchFound.SetActive(true);
				textButtonMatchRight.SetText(Mks.NewMatch);
				textButtonMatchRight.IsEnabled = true;
				textButtonMatchRight.gameObject.SetActive(true);
				textButtonMatchLeft.SetText(Mks.OK);
				textButtonMatchLeft.IsEnabled = true;
				textButtonMatchLeft.gameObject.SetActive(true);
				textButtonMatchRight.IsStickyPressed = false;
				textButtonMatchLeft.IsStickyPressed = false;
				break;
			}

			// declined, description, button to dismiss
			case MkQueueState.Abandoned: {
				SetPlayButtonMode(false, false, false);
				TextLabelStatus.gameObject.SetActive(false);
				TextLabelDetail.text = GetGameUISummary(MkServerQueue.QueueInfo.GameInfo);
				TextLabelDetail.gameObject.SetActive(true);
				TextLabelMatchFound.text = Mks.MatchDeclinedByOther.V;
				TextLabelMatchStatus.gameObject.SetActive(false);
				panelMatchFound.SetActive(true);
				textButtonMatchRight.SetText(Mks.OK);
				textButtonMatchRight.IsEnabled = true;
				textButtonMatchRight.gameObject.SetActive(true);
				textButtonMatchLeft.gameObject.SetActive(false);
				textButtonMatchRight.IsStickyPressed = false;
				textButtonMatchLeft.IsStickyPressed = false;
				break;
			}
				
			case MkQueueState.ErrorFatal: {
					// A fatal error caused by the queue's own cancel is only logged; any other
					// status is shown to the user. In both cases the error is cleared.
					if (MkServerQueue.ErrorStatus == MkServerStatus.CancelQueue_Canceled)
					{
						log.Info("Update got " + MkServerQueue.ErrorStatus + " ClearError > Idle");
					}
					else
					{
						playController.PanelLogin.ShowServerError(MkServerQueue.ErrorStatus);
					}
					MkServerQueue.ClearError();
					break;
				}

			default: {
				// Any state not handled above is logged, and the queue error is cleared.
				log.Error("Update TODO queueState " + queueState);
				MkServerQueue.ClearError();
				break;
			}
		}
		if (isInQueue)
		{
			// Example: if tElapsedClientQueueJoined is 20000 and the client clock reads 95000, the
			// label shows a wait of 75000 ms, formatted as minutes and seconds.
			var ms = (tElapsedClientQueueJoined != 0) ? (MkUtil.TimeElapsedMs - tElapsedClientQueueJoined) : 0;
			TextLabelYourWait.text = Mks.ActualTime.Format(GveUI.TimeMsToMinutesSeconds(ms));
			TextLabelYourWait.gameObject.SetActive(true);
			TextLabelAverageWait.gameObject.SetActive(false);
		}
		else
		{
			// Leaving the queue clears the join time, so the next queue entry measures its wait
			// again.
			tElapsedClientQueueJoined = 0;
			TextLabelAverageWait.gameObject.SetActive(false);
			TextLabelYourWait.gameObject.SetActive(false);
		}
		if (isCountdown)
		{
			if (TMatchStart == 0)
			{
				TMatchStart = tMatchRemaining;
			}
			// Example: if the first countdown frame saw 20000 ms remaining and 5000 remain now,
			// the circle fraction is 0.25.
			ClockMatchCountdown.Fraction = ((float)tMatchRemaining)/(float)TMatchStart;
			TextLabelMatchCountdown.gameObject.SetActive(false);
			ClockMatchCountdown.gameObject.SetActive(true);
		}
		else
		{
			TMatchStart = 0;
			TextLabelMatchCountdown.gameObject.SetActive(false);
			ClockMatchCountdown.gameObject.SetActive(true);
			ClockMatchCountdown.Fraction = 0;
		}

		// This runs after the switch, so a panel shown this frame stops the timestamp from moving,
		// and the click guard starts counting from here.
		if (!panelMatchFound.activeSelf)
		{
			TPanelMatchFoundLastInactive = MkUtil.TimeElapsedMs;
		}

		// The play button flashes only on the home screen, when the queue is idle, nothing is
		// waiting, no wait cursor is shown, and no quest game is available.
		PlayButtonFlasher.IsFlashing = !isWaiting && !playController.PanelLogin.IsWaitCursor && 
			playController.UIMode == GveUI_StartGame.PlayUIMode.Home &&
			(!playController.PanelHome.IsQuestGameAvailable && MkServerQueue.QueueState == MkQueueState.Idle);
				
		playController.ShowWaitCursor(isWaiting);
	}

	private void UpdateTElapsedInQueue()
	{
		if (tElapsedClientQueueJoined == 0)
		{
			var serverTimeNow = MkLogin.GetServerTNow();
			if (serverTimeNow != 0)
			{
				// Example: the server clock reads 100000 and the queue was joined at 70000, so the
				// join was 30000 ms ago. With the client clock at 50000, the stored value becomes
				// 20000.
				tElapsedClientQueueJoined = MkUtil.TimeElapsedMs - (serverTimeNow - MkServerQueue.QueueInfo.TQueueJoined);
			}
			else
			{
				// Without server time, the wait counts from the client's first queuing frame.
				tElapsedClientQueueJoined = MkUtil.TimeElapsedMs;
			}
		}
	}

	// this includes more info for display of single game
	private string GetGameUISummary(MkDbGame gameInfo)
	{
		// Returns an empty summary when there is no game, for example when the queue has no game
		// info.
		if (gameInfo == null)
		{
			return string.Empty;
		}

		// A unit count of -1 displays as "any". The summary is the hero-count text, followed by ",
		// " and one text for each bot flag that is set.
		var details = new StringBuilder(Mks.NHeroes_1S.Format(gameInfo.NUnitsPerPlayer == -1 ? 
			Mks.Any.V : GveUI.IntToUI(gameInfo.NUnitsPerPlayer)));
		if (gameInfo.IsFlagSet(MkDbGame.MkGameFlags.GameFlagNoBots))
		{
			details.Append(", " + Mks.NoBots.V);
		}
		if (gameInfo.IsFlagSet(MkDbGame.MkGameFlags.GameFlagOnlyBots))
		{
			details.Append(", " + Mks.OnlyBots.V);
		}
		if (gameInfo.IsFlagSet(MkDbGame.MkGameFlags.GameFlagFriend))
		{
			var userId = gameInfo.GetInviteSlotUserId();
			// The invited friend's name is appended only when the invite slot holds a nonzero user
			// id and a profile is returned for it.
			var name = userId != 0 ? MkServerUsers.UserService.Service.GetUserProfile(userId) : null;
			if (name != null)
			{
				details.Append(", " + Mks.VsInvitedFriend_1S.Format(name.Name));
			}
		}
		return details.ToString();
	}

	private void LaunchPvPGame(MkDbGame game)
	{
		// The queue is cancelled only after the launch check passes; otherwise the GameStart state
		// stays and the launch is tried again next frame.
		if (playController.CheckPhotonLaunchGame(game))
		{
			log.Info("LaunchPvPGame launching");
			MkServerQueue.CancelQueue();
		}
	}

	private void CancelLaunchPvPGame()
	{
		log.Info("CancelLaunchPvPGame");
		playController.CancelPhotonLaunchGame();
	}

	/// <summary>
	/// AI games launch immediately and then clear the queue, so the GameStart branch does not
	/// launch them again.
	/// </summary>
	private void LaunchAIGame(MkDbGame game)
	{
		log.Info("LaunchAIGame launching");
		playController.LaunchGame(game);
		MkServerQueue.CancelQueue();
	}

	private void OnClickNotifications()
    {
		// GetAndSet returns the previous flag, so only the click that sets it starts a sync. The
		// completion callback is queued onto the Unity main thread before it touches the UI.
		if (!lockSyncServerMessages.GetAndSet())
		{
			MkServerMessages.Service.SyncToServer(true, false, status => 
				{ GveGameController.QueueUnityMainThreadActionStatic(()=> OnMessageSyncDone(status));});
		}
		else
		{
			log.Warn("OnClickNotifications already in progress");
		}
	}
		
	private void OnMessageSyncDone(MkServerStatus status)
	{
		// The lock is released before any dialog opens, whether the sync succeeded or failed.
		lockSyncServerMessages.Clear();
		if (status == MkServerStatus.OK)
		{
			if (!CheckShowNotification())
			{
				// An OK dialog appears only when the sync succeeded and no message could be shown.
				GveUI_Dialog.CreateOk(dialogContext, Mks.NoMessages);
			}
		}
		else
		{
			log.Warn("OnMessageSyncDone server message sync status " + status);
		}
	}
		
	// shows 1, deletes any not in display impl
	private bool CheckShowNotification()
	{
		// Only the first message in the known-type list is handled per call. Each dialog's close
		// callback calls this method again, so remaining messages are shown one at a time.
		var knownTypes = MkServerMessages.Service.GetServerMessagesWhereKnownType();
		if (knownTypes.Count > 0)
		{
			var oldestMessage = knownTypes[0];
			log.Debug("CheckShowNotification " + oldestMessage);
			switch (oldestMessage.MessageType)
			{
				case MkDbMessage.MkMessageType.FriendRequest:
					GveUI_Dialog.Create(dialogContext, Mks.Accept, Mks.Ignore,
						(isOk) => OnMessageDialogClosed(isOk, oldestMessage),
						Mks.MessageAddFriend, oldestMessage.FromName);
					return true;
				case MkDbMessage.MkMessageType.FriendAccepted:
					// Friend-accepted, reward and toast messages are deleted before their dialog
					// opens. Reopening this method from the dialog then moves on to the next
					// message.
					MkServerMessages.Service.DeleteMessages(new List<MkDbMessage> { oldestMessage });
					playController.RefreshFriends();
					GveUI_Dialog.CreateOk(dialogContext, (isOk) => CheckShowNotification(),
						Mks.FriendRequestAccepted, oldestMessage.FromName);
					return true;
				case MkDbMessage.MkMessageType.GameInvite:
				case MkDbMessage.MkMessageType.GameInviteAccepted:
					var gameInfo = oldestMessage.ParseDataJson<MkDbGame>();
					// An invite whose data does not parse returns false without deleting the
					// message.
					if (gameInfo == null)
					{
						return false;
					}
					GveUI_Dialog.Create(dialogContext, Mks.Accept, Mks.Ignore,
						(isOk) => JoinInvitedGame(oldestMessage, isOk, gameInfo),
						oldestMessage.MessageType == MkDbMessage.MkMessageType.GameInvite ?
							Mks.InvitedToGame : Mks.InvitedToGameAccepted,
						oldestMessage.FromName, GetGameUISummary (gameInfo));
					return true;
				case MkDbMessage.MkMessageType.RewardPlay:
					MkServerMessages.Service.DeleteMessages(new List<MkDbMessage> { oldestMessage });

					// requery awards
					MkLogin.Login(true, status => 
						{ if (status != MkServerStatus.OK) { log.Warn("Referral message clientMe refresh failed " + status); } });
					GveGameController.SoundPlayGeneral("AcquireSkillSmall");

					var info = oldestMessage.ParseDataJson<MkReferralInfo>();
					GveUI_Dialog.CreateOk(dialogContext, (isOk) => CheckShowNotification(),
						Mks.ReferralMessage_1S_1D, info.Name, info.AwardBP);
					return true;
				case MkDbMessage.MkMessageType.DisplayToast:
					MkServerMessages.Service.DeleteMessages(new List<MkDbMessage> { oldestMessage });
					GveUI_Dialog.CreateOk(dialogContext, (isOk) => CheckShowNotification(),
						Mks.DisplayMessage_2S, oldestMessage.FromName, oldestMessage.Data);
					return true;
				default:
					// A message of an unhandled type is deleted and logged, and false is returned
					// without checking later messages.
					MkServerMessages.Service.DeleteMessages(new List<MkDbMessage> { oldestMessage });
					log.Error("CheckShowNotification TODO " + oldestMessage.MessageType);
					break;
			}
		}
		return false;
	}

	private void JoinInvitedGame(MkDbMessage message, bool isOk, MkDbGame gameInfo)
	{
		log.Debug("JoinInvitedGame isOk ", isOk, " ", gameInfo);
		if (isOk)
		{
			// The invite message is deleted only when the join is accepted. If the queue refuses
			// the join, the user is asked to cancel first and the message is kept.
			if (MkServerQueue.JoinQueue(gameInfo, null))
			{
				MkServerMessages.Service.DeleteMessages(new List<MkDbMessage> { message });

				// if gameInvite (create invited game) destroy when queue has joined
				// if gameInviteAccepted (join invited game) destroy now
				if (message.MessageType == MkDbMessage.MkMessageType.GameInvite)
				{
					// Keeping the invite in the queue info lets the Queuing branch of Update
					// accept it on the server after joining.
					MkServerQueue.QueueInfo.MessageInvite = message;
				}
			}
			else
			{
				GveUI_Dialog.CreateOk(dialogContext, Mks.MustCancelBeforeAccept);
			}
		}
		else
		{
			// A declined invite is deleted, and the next message is shown.
			MkServerMessages.Service.DeleteMessages(new List<MkDbMessage> { message });
			CheckShowNotification();
		}
	}

	private void OnMessageDialogClosed(bool isOk, MkDbMessage m)
	{
		// Only friend-request dialogs are handled here. Accepting sends the request to the server
		// and continues on the main thread in OnFriendAccepted, while ignoring deletes the message
		// and shows the next one.
		switch (m.MessageType)
		{
			case MkDbMessage.MkMessageType.FriendRequest:
				if (isOk)
				{
					MkServerUsers.UserService.Service.AcceptFriendRequest(m, status => 
						{ GveGameController.QueueUnityMainThreadActionStatic(()=> OnFriendAccepted(status));});
				}
				else
				{
					MkServerMessages.Service.DeleteMessages(new List<MkDbMessage> { m });
					CheckShowNotification();
				}
				break;
			default:
				log.Error("OnMessageDialogClosed TODO " + m.MessageType);
				break;
		}
	}

	/// <summary>
	/// On success, the friend list is refreshed and a dialog is shown whose close callback
	/// continues with the next message. On failure, only an error dialog is shown.
	/// </summary>
	private void OnFriendAccepted(MkServerStatus status)
	{
		if (status == MkServerStatus.OK)
		{
			playController.RefreshFriends();
			GveUI_Dialog.CreateOk(dialogContext, (isOk) => CheckShowNotification(), Mks.FriendAdded);
			GveAnalytics.LogEvent("Social", "FriendAccepted", null, 1);
		}
		else
		{
			GveUI_Dialog.CreateOk(dialogContext, Mks.ErrorTryAgainLater);
		}
	}

	private void OnClickSettings()
	{
        // Settings open only when the play controller reports the game ready; otherwise that call
        // handles the retry.
        if (!playController.IsGameReadyElseRetryLogin())
	    {
	        return;
	    }

		playController.SettingsCanvas.Show(null, null);
	}

	/// <summary>
	/// Reports the current screen to analytics on every Update frame. Joining or queuing overrides
	/// the UI mode with an invite or auto-match name, and unknown modes report nothing.
	/// </summary>
	private void UpdateAnalyticsScreen()
	{
		// dynamic pages
		string screen;
		var state = MkServerQueue.QueueState;
		var gameInfo = MkServerQueue.QueueInfo.GameInfo;
		if (gameInfo != null && (state == MkQueueState.Queuing || state == MkQueueState.Joining))
		{
			screen = gameInfo.IsInvitedGame ? "Queue/Invite" : "Queue/AutoMatch";
		}
		else switch (playController.UIMode)
		{
			case GveUI_StartGame.PlayUIMode.Home: screen = "Home"; break;
			case GveUI_StartGame.PlayUIMode.Heroes: screen = "Heroes"; break;
			case GveUI_StartGame.PlayUIMode.SkillTree: screen = "SkillTree"; break;
			case GveUI_StartGame.PlayUIMode.Friends: screen = "Friends"; break;
			case GveUI_StartGame.PlayUIMode.CreateGame: screen = "CreateGame"; break;
			case GveUI_StartGame.PlayUIMode.CreateInviteGame: screen = "Invite"; break;
			default: screen = null; break;
		}

		// log new screen if not null
		if (screen != null)
		{
			GveAnalytics.LogScreen(screen);
		}
	}

}
