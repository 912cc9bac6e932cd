/*
 * Runs the network status overlay for PvP battles as a connection state machine that the owner
 * advances by calling UpdateConnectionStatus repeatedly. Each call reads pause, leaving and
 * battle-result flags from the real-time clients and measures how long the peer has been
 * unresponsive, which gives a warn, error or test level. It then moves the state and drives the
 * corner status icon, the stats text and the announce dialog from the new state. The dialog button
 * sends the current state to ExitGame, which either leaves the game or declares victory or defeat.
 * SuspendConnectionWarnings and SetGameOver are the outside inputs that shift the timing or end
 * the machine.
 */
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.Gve;
using Mk.Common.Server;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Network UI is sometimes shown overlay with play panel and sometimes instead of.
/// </summary>
public class GveUI_Network
{
    /// <summary>
    /// Shared by all instances; messages are short tags followed by the state or values involved.
    /// </summary>
    static readonly MkLog log = new MkLog(typeof(GveUI_Network));

    /// <summary>Value used debouncing is lower to hide inaccurate 'yellow' intermediary which looks unprofessional</summary>
    const int MaxDtMsConnectionStatusError = 2000;
    /// <summary>
    /// Thresholds in milliseconds of continuous peer unresponsiveness: 500 gives the yellow
    /// warning, 2000 the red icon without a dialog, and 4000 (below) starts a connection test with
    /// a dialog.
    /// </summary>
    const int MaxDtMsConnectionStatusWarn = 500;

    /// <summary>
    /// Show non-blocking dialog about connection for testing if longer than this time and it clears in this time.
    /// </summary>
    const int MaxDtMsConnectionStatusErrorDialog = 4000;
    /// <summary>
    /// Resend count at which the warning shows even if the peer has not been unresponsive for 500
    /// ms; compared against the highest recent count over all clients.
    /// </summary>
    const int MaxRecentServerNResendsWarn = 5;

    /// <summary>
    /// When we detect peer gone or we are gone, we wait a certain time before ending game.
    /// If peer reconnects in this time, gameplay starts again.
    /// </summary>
    const long StateWaitBeforeQuitGame = 15000;

    /// <summary>
    /// How long a time must be give between toggling icon to ignore noise can fluctuate above/below 200ms.
    /// </summary>
    const long PauseHysteresisMs = 500;

    /// <summary>
    /// Throws ArgumentException if game, mkGame or realTimeMessaging is null; the two panels are
    /// not checked but are used right away to find their children by name, so they must contain
    /// ButtonNetwork, TextStats, TextAnnounce and TextButton.
    /// </summary>
    public GveUI_Network(
        GveGame game, MkGame mkGame, IMkRealTimeMessaging realTimeMessaging, GameObject panelNetworkStatus, GameObject panelNetworkDialog)
    {
        if (game == null || mkGame == null || realTimeMessaging == null)
        {
            throw new ArgumentException("Init game or LockStep is null");
        }
        this.game = game;
        this.mkGame = mkGame;
        this.RealTimeMessaging = realTimeMessaging;

        this.panelNetworkStatus = panelNetworkStatus;
        this.networkButton = GveUI_ImageButton.InitInstance(GveUtil.FindChild(panelNetworkStatus, "ButtonNetwork"), false, OnClickNetworkButton);
        this.networkTextStats = GveUtil.FindComponent<Text>(panelNetworkStatus, "TextStats");

        this.panelNetworkDialog = panelNetworkDialog;
        this.TextAnnounce = GveUtil.FindComponent<Text>(panelNetworkDialog, "TextAnnounce");
        this.TextButton = GveUI_TextButton.InitInstance(GveUtil.FindChild(panelNetworkDialog, "TextButton"), OnClickDialogTextButton);
        this.PanelWaitCursor = GveUI_Login.SpinWaitCursor.FindAndInit(panelNetworkDialog);

        iconPause = GveGameController.GetUIAsset<Sprite>("Icons/Pause");
        iconNetwork = GveGameController.GetUIAsset<Sprite>("Icons/Network");

        // Both panels start hidden, and nothing shows until UpdateConnectionStatus decides a state
        // needs them.
        panelNetworkStatus.SetActive(false);
        panelNetworkDialog.SetActive(false);
        // Moving from NotSet to Play records tStateSet, so timers measured from the state start
        // from construction.
        SetState(ConnectionState.Play);
    }

    private void OnClickNetworkButton()
    {
        // In the peer-paused states the icon shows the pause symbol and no stats text, so the tap
        // is ignored there; elsewhere it flips whether warn and error states show the stats text
        // on the next update.
        if (state != ConnectionState.PeerPausedWait && state != ConnectionState.PeerPausedEnd)
        {
            enableTextStats = !enableTextStats;
        }
    }

    /// <summary>
    /// NotSet is only the field's value before the constructor runs; every other member is reached
    /// through SetState in this class.
    /// </summary>
    enum ConnectionState
    {
        NotSet,
        Play,
        SelfPaused,
        SelfReconnectWait,
        SelfReconnectEnd,
        SelfReconnectResume,
        PeerPausedWait,
        PeerPausedEnd,
        ConnectionWarn,
        ConnectionError,
        ConnectionError_Test,
        ConnectionError_OpponentWait,
        ConnectionError_OpponentEnd,
        ConnectionError_You,
        OpponentQuit,
        GameOver,
    }

    static readonly Color networkIconYellow = new Color(1, 0.92f, 0.016f, 0.7f);
    static readonly Color networkIconRed = new Color(1, 0, 0, 0.8f);

    readonly GveGame game;
    readonly MkGame mkGame;
    readonly IMkRealTimeMessaging RealTimeMessaging;
    readonly GameObject panelNetworkStatus;
    readonly GveUI_ImageButton networkButton;
    readonly Text networkTextStats;
    readonly GameObject panelNetworkDialog;
    readonly Text TextAnnounce;
    readonly GveUI_TextButton TextButton;
    readonly GameObject PanelWaitCursor;
    readonly Sprite iconPause, iconNetwork;

    /// <summary>
    /// Current state, read by the update, the dialog button handler and the network button handler.
    /// </summary>
    ConnectionState state = ConnectionState.NotSet;
    /// <summary>
    /// Time of the last real state change; the 15 s waits and the countdown seconds in the dialog
    /// are measured from it.
    /// </summary>
    long tStateSet;
    bool enableTextStats = true;
    /// <summary>
    /// Latched true once a peer reports battle complete or failed and never cleared here; they only
    /// show up in the SetState log line.
    /// </summary>
    bool isPeerVictory, isPeerDefeat;

    MkServerConnectionTest currentConnectionTest;

    long dbgTLastExecuteTurn;
    /// <summary>
    /// -1 while the peer is responsive; otherwise the time the current unresponsive stretch began.
    /// </summary>
    long tPeerUnresponsiveStart = -1;
    /// <summary>
    /// Either the time until which warnings are suppressed or, once past, the baseline that caps
    /// how long the peer counts as unresponsive.
    /// </summary>
    long tSuspendConnectionWarnings = -1;

    public void SuspendConnectionWarnings(int durationMs)
    {
        log.Debug("SCW ", durationMs);
        // Example: called with 3000 at t=10000, warnings are suppressed until 13000; if the peer
        // has been unresponsive since 9000, at t=15000 only 2000 ms count, so the test dialog
        // (4000) cannot start before t=17000.
        tSuspendConnectionWarnings = MkUtil.TimeElapsedMs + durationMs;
    }

    /// <summary>
    /// GameOver hides both panels on every later update and no case leaves it, so this ends the
    /// network UI for the battle.
    /// </summary>
    public void SetGameOver()
    {
        log.Debug("SGO");
        SetState(ConnectionState.GameOver);
    }

    private void SetState(ConnectionState newState)
    {
        // The time is only reset on a real change, so calling this every update with the same
        // state keeps the 15 s timeouts and the countdown running.
        if (state != newState)
        {
            log.Debug("SetState ", newState, (isPeerVictory ? " PeerVictory" : string.Empty), (isPeerDefeat ? " PeerDefeat" : string.Empty));
            state = newState;
            tStateSet = MkUtil.TimeElapsedMs;
        }
    }

    private void StartConnectionTest()
    {
        log.Debug("Start test");
        // Replaces any earlier test; its Result and TElapsedTimeout are polled by the
        // ConnectionError_Test state and its dialog.
        currentConnectionTest = MkServerConnectionTest.CheckNetworkConnection(null);
    }

    public void UpdateConnectionStatus()
    {
        // Bot games and non-PvP games have no peer to watch, so the state and the panels are left
        // as they are.
        if (mkGame.GameInfo.IsBot || !mkGame.GameInfo.IsPvP)
        {
            return;
        }
        var TimeMs = MkUtil.TimeElapsedMs;

        bool isPeerGone = false;
        bool isPeerPaused = false; // other client stopped responding
        // Every client other than this one counts as a peer; paused and leaving are worked out
        // afresh on each call, while victory and defeat stay latched.
        foreach (var r in RealTimeMessaging.RealTimeClients.Clients)
        {
            if (r.ClientNumber != mkGame.ClientNumber)
            {
                if (r.isPaused(TimeMs, PauseHysteresisMs))
                {
                    isPeerPaused = true;
                }
                if (r.ClientState == MkClientState.Leaving) // isPeerGone
                {
                    isPeerGone = true;
                }
                if (r.ClientState == MkClientState.InBattleComplete)
                {
                    isPeerVictory = true;
                }
                if (r.ClientState == MkClientState.InBattleFailed)
                {
                    isPeerDefeat = true;
                }
            }
        }

        bool isSelfPaused = RealTimeMessaging.RealTimeClients.ThisClient.isPaused(TimeMs, PauseHysteresisMs);
        // While this client is paused the suppression baseline keeps moving to now, so after the
        // pause ends the unresponsive time is counted from the last paused moment and not from
        // before the pause.
        if (isSelfPaused && tSuspendConnectionWarnings < TimeMs)
        {
            tSuspendConnectionWarnings = TimeMs;
        }
        // Highest recent resend count over all clients, this one included; the client list must
        // not be empty, since Max throws on an empty sequence.
        int nResends = RealTimeMessaging.RealTimeClients.Clients.Max(x => x.GetRecentServerNResends());

        // show info icon in top-left corner and then need to tap to see network quality info (it's not interesting enough to show by default)
        int dtMsConnectionStatus; // time for status to be in current status (error/warn/ok)
        // Measures continuous unresponsiveness: the first call that sees it stores the start,
        // later calls subtract it, and the first responsive call resets it to -1 and the duration
        // to 0.
        if (RealTimeMessaging.IsPeerUnresponsive)
        {
            if (tPeerUnresponsiveStart == -1)
            {
                tPeerUnresponsiveStart = TimeMs;
            }
            dtMsConnectionStatus = (int)(TimeMs - tPeerUnresponsiveStart);
        }
        else
        {
            tPeerUnresponsiveStart = -1;
            dtMsConnectionStatus = 0;
        }

        long dtSinceWarnings = TimeMs - tSuspendConnectionWarnings; // when warnings are suspended, we ignore seconds from start and if peer is or is not slow and then start the error dialog only now, like quitting an app we were just playing that should always be there
        // Example: peer unresponsive since t=1000, suppression baseline at t=6000, now t=7000, so
        // 6000 ms is capped to 1000 ms and only a warning can follow.
        if (dtMsConnectionStatus > dtSinceWarnings)
        {
            dtMsConnectionStatus = (int)dtSinceWarnings;
        }

        // The three levels never hold together and none holds while the peer is paused: test from
        // 4000 ms, error 2000 to 3999 ms, warn 500 to 1999 ms or at 5 or more resends. For
        // example, 2500 ms gives error and 300 ms with 6 resends gives warn.
        bool isConnectionError_Test = !isPeerPaused && dtMsConnectionStatus >= MaxDtMsConnectionStatusErrorDialog;
        bool isConnectionError = !isPeerPaused && !isConnectionError_Test && dtMsConnectionStatus >= MaxDtMsConnectionStatusError;
        bool isConnectionWarn = !isPeerPaused && !isConnectionError_Test && !isConnectionError
            && (dtMsConnectionStatus >= MaxDtMsConnectionStatusWarn || nResends >= MaxRecentServerNResendsWarn);

        if (MkGame.DbgSlowMo || MkGame.DbgHideDebugInfo)
        {
            // Debug modes clear every level and also the peer pause, so the slow-motion or
            // hidden-info runs do not trigger these dialogs.
            isConnectionWarn = isConnectionError = isConnectionError_Test = isPeerPaused = false;
        }

        if (TimeMs < tSuspendConnectionWarnings) // this is currently meant for game start after reconnect, needed with customized quit/surrender scenarios specific to cloud gaming when it's used which may take the same time as some startup connectivity delay that we may then then erroneously warn about
        {
            if (isConnectionWarn || isConnectionError || isConnectionError_Test)
            {
                isConnectionError_Test = isConnectionError = isConnectionWarn = false;
            }
        }

        // Time spent in the current state, compared with StateWaitBeforeQuitGame by the waiting
        // states.
        long dtMsStateTrans = TimeMs - tStateSet;
        switch (state)
        {
            // Returning here skips all of the icon and dialog logic below, so nothing can show
            // again after game over.
            case ConnectionState.GameOver:
                panelNetworkStatus.SetActive(false);
                panelNetworkDialog.SetActive(false);
                return;

            case ConnectionState.SelfPaused:
                // As soon as this client is no longer paused it must confirm it has reconnected,
                // whatever the peer is doing.
                if (!isSelfPaused)
                {
                    SetState(ConnectionState.SelfReconnectWait);
                }
                break;
            case ConnectionState.SelfReconnectWait:
                // We wait until we reconnect or 'quit' if that fails.
                if (game.RealTimeMessaging.IsConnectedSinceResume())
                {
                    log.Debug("UCS state ", state, " ICSR true");
                    SetState(ConnectionState.SelfReconnectResume);
                }
                else if (dtMsStateTrans > StateWaitBeforeQuitGame)
                {
                    SetState(ConnectionState.SelfReconnectEnd);
                }
                break;
            case ConnectionState.SelfReconnectEnd:
                if (game.RealTimeMessaging.IsConnectedSinceResume())
                {
                    log.Debug("UCS state ", state, " ICSR true");
                    SetState(ConnectionState.SelfReconnectResume);
                }
                break;

            // Stays until the player presses the victory button; the peer cannot come back from
            // leaving.
            case ConnectionState.OpponentQuit:
                break;

            case ConnectionState.Play:
            case ConnectionState.SelfReconnectResume:
            case ConnectionState.PeerPausedWait:
            case ConnectionState.PeerPausedEnd:
            case ConnectionState.ConnectionWarn:
            case ConnectionState.ConnectionError:
                // Causes are checked in priority order: peer gone, self paused, peer paused, then
                // the connection levels, and Play when nothing holds. SelfReconnectResume is in
                // this group, so it lasts one update before being re-evaluated.
                if (isPeerGone)
                {
                    SetState(ConnectionState.OpponentQuit);
                }
                else if (isSelfPaused)
                {
                    SetState(ConnectionState.SelfPaused);
                }
                else if (isPeerPaused)
                {
                    // Entering from any other state starts the 15 s wait; staying paused past it
                    // moves to End, which holds while the peer stays paused but falls back to the
                    // branches above and below once it resumes.
                    switch (state)
                    {
                        default:
                            SetState(ConnectionState.PeerPausedWait);
                            break;
                        case ConnectionState.PeerPausedWait:
                            if (dtMsStateTrans > StateWaitBeforeQuitGame)
                            {
                                SetState(ConnectionState.PeerPausedEnd);
                            }
                            break;
                        case ConnectionState.PeerPausedEnd:
                            break;
                    }
                }
                else if (isConnectionWarn)
                {
                    SetState(ConnectionState.ConnectionWarn);
                }
                else if (isConnectionError)
                {
                    SetState(ConnectionState.ConnectionError);
                }
                else if (isConnectionError_Test)
                {
                    // The test starts on entry so that the ConnectionError_Test case has a result
                    // to poll on later calls.
                    StartConnectionTest();
                    SetState(ConnectionState.ConnectionError_Test);
                }
                else
                {
                    SetState(ConnectionState.Play);
                }
                break;
            case ConnectionState.ConnectionError_Test:
                if (currentConnectionTest == null)
                {
                    log.Error("UCS state ", state, " but test not running? Start it");
                    StartConnectionTest();
                }
                // A working connection on this side means the fault is the opponent's; no
                // connection means it is ours; while Testing the state holds.
                switch (currentConnectionTest.Result)
                {
                    case MkServerConnectionTest.TestResult.Testing:
                        break;
                    case MkServerConnectionTest.TestResult.ResultOK:
                        SetState(ConnectionState.ConnectionError_OpponentWait);
                        break;
                    case MkServerConnectionTest.TestResult.ResultNoConnection:
                        SetState(ConnectionState.ConnectionError_You);
                        break;
                    default:
                        log.Error("TODO test result ", currentConnectionTest.Result);
                        break;
                }
                break;

            case ConnectionState.ConnectionError_You:
                // Once the unresponsiveness drops below the test level, messaging is resumed and
                // the usual reconnect wait confirms the rejoin.
                if (!isConnectionError_Test)
                {
                    // rejoin game and then via reconnect wait state and resume
                    game.RealTimeMessaging.Resume();
                    SetState(ConnectionState.SelfReconnectWait);
                }
                break;
            case ConnectionState.ConnectionError_OpponentWait:
            case ConnectionState.ConnectionError_OpponentEnd:
                // When the condition clears play resumes through SelfReconnectResume; otherwise
                // Wait turns to End after 15 s, and End holds until the condition clears.
                if (!isConnectionError_Test)
                {
                    SetState(ConnectionState.SelfReconnectResume);
                }
                else if (state == ConnectionState.ConnectionError_OpponentWait && dtMsStateTrans > StateWaitBeforeQuitGame)
                {
                    SetState(ConnectionState.ConnectionError_OpponentEnd);
                }
                break;

            default:
                log.Error("TODO UCS state ", state);
                break;
        }
        bool showStatusIcon = false;
        bool showStatsText = false;
        bool showDialog = false;
        switch (state)
        {
            case ConnectionState.Play:
                break;

            case ConnectionState.OpponentQuit:
                showDialog = true;
                break;

            case ConnectionState.SelfPaused:
            // The pause icon is red; peer-pause states also show the dialog with a countdown or
            // the victory button.
            case ConnectionState.PeerPausedWait:    // low-impact overlay
            case ConnectionState.PeerPausedEnd:     // partial or full screen, user decides to exit game
                showStatusIcon = true;
                showDialog = true;
                networkButton.SetIconImage(iconPause);
                networkButton.SetImageColorFilter(networkIconRed);
                break;
            case ConnectionState.ConnectionWarn:
                showStatusIcon = true;
                networkButton.SetIconImage(iconNetwork);
                networkButton.SetImageColorFilter(networkIconYellow);
                // Warnings show the yellow network icon and no dialog; the stats text follows the
                // player's toggle.
                showStatsText = enableTextStats;
                break;
            case ConnectionState.ConnectionError:   // full screen dialog because game is probably unplayable because gameplay has to be sent
            case ConnectionState.ConnectionError_Test:
            case ConnectionState.ConnectionError_OpponentWait:
            case ConnectionState.ConnectionError_OpponentEnd:
            case ConnectionState.ConnectionError_You:
                showStatusIcon = true;
                showDialog = state != ConnectionState.ConnectionError; // but if warning (yellow) is transition to error (red), prefer not to show non-blocking dialog at first. We assume we're in 'warn' if we're not blocked or hidden, or 'true_error' if we are here.
                networkButton.SetIconImage(iconNetwork);
                networkButton.SetImageColorFilter(networkIconRed);
                showStatsText = enableTextStats;
                break;
            case ConnectionState.SelfReconnectWait: // accept error, quit game
            case ConnectionState.SelfReconnectEnd:
            case ConnectionState.SelfReconnectResume:
                // Reconnect states show only the dialog, with no icon.
                showStatusIcon = false;
                showDialog = true;
                break;

            default:
                log.Error("TODO network UI for state ", state);
                break;
        }

        // The stats text shows with the icon, for the states that ask for it.
        if (showStatusIcon)
        {
            // When the icon is hidden the whole status panel is hidden below, so the stats text is
            // left as it was.
            networkTextStats.gameObject.SetActive(showStatsText);
        }
        panelNetworkStatus.SetActive(showStatusIcon);

        if (showDialog)
        {
            long dtMsWaitConnect = TimeMs - tStateSet; // time spent since last event

            // Seconds left, rounded up and never below zero: 3200 ms in gives (15000 - 3200 + 999)
            // / 1000 = 12, 14999 ms gives 1, 15000 or more gives 0.
            int sWaitLeft = (int)Math.Max(0, (StateWaitBeforeQuitGame - dtMsWaitConnect + 999) / 1000); // second waiting left
            var waitEventCanHappen = dtMsWaitConnect >= StateWaitBeforeQuitGame;

            switch (state)
            {
                case ConnectionState.OpponentQuit:
                    TextAnnounce.text = Mks.OpponentQuit.V;
                    PanelWaitCursor.SetActive(false);
                    // Opponent leaving ends the waiting, so the victory button is enabled at once.
                    TextButton.SetText(Mks.VICTORY);
                    TextButton.IsEnabled = true;
                    break;
                case ConnectionState.SelfPaused:
                    TextAnnounce.text = Mks.SelfPaused.V;
                    PanelWaitCursor.SetActive(true);
                    TextButton.SetText(Mks.QuitGame);
                    // The button is enabled only in states that OnClickDialogTextButton handles,
                    // so a disabled button never reaches its error log.
                    TextButton.IsEnabled = false;
                    break;
                case ConnectionState.PeerPausedWait:
                    TextAnnounce.text = Mks.OpponentPausedWait.V + "\n" + sWaitLeft.IntToUI();
                    PanelWaitCursor.SetActive(true);
                    TextButton.SetText(Mks.VICTORY);
                    TextButton.IsEnabled = false;
                    break;
                case ConnectionState.PeerPausedEnd:
                    TextAnnounce.text = Mks.OpponentPausedEnd.V;
                    PanelWaitCursor.SetActive(false);
                    TextButton.SetText(Mks.VICTORY);
                    TextButton.IsEnabled = true;
                    break;

                case ConnectionState.ConnectionError_Test:
                    // Seconds until the test times out, rounded up; TElapsedTimeout is an absolute
                    // time on the same millisecond clock as TimeMs.
                    var sTest = (int)((currentConnectionTest.TElapsedTimeout - TimeMs + 999) / 1000); // test timeout
                    TextAnnounce.text = Mks.CheckingConnection.V + "\n" + sTest.IntToUI();
                    PanelWaitCursor.SetActive(true);
                    TextButton.SetText(Mks.EndGame);
                    TextButton.IsEnabled = false;
                    break;
                case ConnectionState.ConnectionError_OpponentWait:
                    TextAnnounce.text = Mks.OpponentNoConnectionWait.V + "\n" + sWaitLeft.IntToUI();
                    PanelWaitCursor.SetActive(true);
                    TextButton.SetText(Mks.VICTORY);
                    TextButton.IsEnabled = false;
                    break;
                case ConnectionState.ConnectionError_OpponentEnd:
                    TextAnnounce.text = Mks.OpponentNoConnectionEnd.V;
                    PanelWaitCursor.SetActive(false);
                    TextButton.SetText(Mks.VICTORY);
                    TextButton.IsEnabled = true;
                    break;
                case ConnectionState.ConnectionError_You:
                    TextAnnounce.text = Mks.YouNoConnection.V;
                    PanelWaitCursor.SetActive(false);
                    TextButton.SetText(Mks.QuitGame);
                    TextButton.IsEnabled = true;
                    break;

                case ConnectionState.SelfReconnectWait:
                    TextAnnounce.text = Mks.ReconnectingToGameWait.V + "\n" + sWaitLeft.IntToUI();
                    PanelWaitCursor.SetActive(true);
                    TextButton.SetText(Mks.QuitGame);
                    TextButton.IsEnabled = true;
                    break;
                case ConnectionState.SelfReconnectEnd:
                    TextAnnounce.text = Mks.ReconnectingToGameEnd.V;
                    PanelWaitCursor.SetActive(false);
                    TextButton.SetText(Mks.QuitGame);
                    TextButton.IsEnabled = true;
                    break;
                case ConnectionState.SelfReconnectResume:
                    // only briefly show panel when game is resumed
                    TextAnnounce.text = string.Empty;
                    PanelWaitCursor.SetActive(false);
                    TextButton.SetText(Mks.QuitGame);
                    TextButton.IsEnabled = false;
                    break;

                default:
                    log.Error("TODO dialog UI for state ", state);
                    break;
            }
        }

        // Set on every call, so the dialog closes as soon as a state no longer needs it.
        panelNetworkDialog.SetActive(showDialog);
    }

    private void OnClickDialogTextButton()
    {
        // The button is enabled only in these states, and the state can change between display and
        // click, so other states are logged and ignored.
        switch (state)
        {
            case ConnectionState.OpponentQuit:
                // Opponent quit the game.
                // Button shown: Victory
                ExitGame(isVictory: true, networkDefault: false);
                break;

            case ConnectionState.PeerPausedEnd:
            case ConnectionState.ConnectionError_OpponentEnd:
                // Opponent presumed quit
                // Show: Victory
                ExitGame(isVictory: true, networkDefault: true);
                break;

            case ConnectionState.SelfReconnectWait:
            case ConnectionState.SelfReconnectEnd:
            case ConnectionState.ConnectionError_You:
                // We are paused and opponent may have quit - we are meant to lose
                ExitGame(isVictory: false, networkDefault: true);
                break;

            default:
                log.Error("OnClickDialogTextButton wrong state ", state, ", race condition? Ignored");
                break;
        }
    }

    private void ExitGame(bool isVictory, bool networkDefault)
    {
        log.Debug("ExitGame isVictory ", isVictory);

        // Only a network-default defeat leaves through game.ExitGame; every victory, and a defeat
        // without the network flag, goes through ExecuteVictoryDefeat with both flags passed on.
        if (!isVictory && networkDefault)
        {
            game.ExitGame();
        }
        else // auto-declare victory / defeat regardless of actual situation
        {
            game.ExecuteVictoryDefeat(isVictory, networkDefault, 0);
        }
    }
}
