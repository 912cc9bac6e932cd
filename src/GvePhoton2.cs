/*
 * Drives a Photon client, frame by frame, toward a requested target state: disconnected, joined to
 * a specific game room, or measuring the best cloud region. Public setters only record the target
 * and its timestamp. Update then reads Photon's detailed client state each frame and issues the
 * single next call (connect, join, disconnect), recomputing IsTargetState and JoinedGame. An
 * attached IMkRealTimeMessaging handler receives incoming lockstep byte events and, while the
 * matching room is joined, gets ticks and periodic Connected beacons. Application pause forces a
 * disconnect until resume, after which Update reconnects toward the unchanged target.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;

using UnityEngine;

using Facebook.Unity;
using Mk.Common;
using Mk.Common.Json;
using Mk.Common.Util;

public class GvePhoton2 : Photon.MonoBehaviour
{
    /// <summary>
    /// Static so the static region helpers can log as well as instance code.
    /// </summary>
    private static readonly MkLog log = new MkLog(typeof(GvePhoton2));

    private const bool Verbose = true;
    private const bool DbgPhotonConnectSuperVerbose = false;

    ///
    /// Constants
    ///

    private const bool DbgVerbose = true;
    private const bool EnableLobby = false;
    private const bool DbgForceLongPingRegion = false; 
    private const int PingIntervalMs = 1000; // how frequently we ping server in milliseconds

    private const int ClientStateBeaconIntervalMs = 2000; // how frequently StateBeacon is sent from client

    // A tag associated with net messages, forwarded by Photon.
    private const byte GveLockStepEventCode = 1;
    /// <summary>
    /// OnEventHandler has no case for this code, so such events reach its default branch and are
    /// logged as unknown.
    /// </summary>
    private const byte TestMessageEventCode = 2;

    private const string PhotonCustomRoomPropertyGameInfo = "g";

    private const CloudRegionCode DefaultPhotonCloudRegion = CloudRegionCode.us;

    /// <summary>
    /// Every value in this table is distinct, so GetPhotonRegionCode can scan it backwards to get a
    /// unique key; none and NotSet pair up as the "no region" values.
    /// </summary>
    private static readonly Dictionary<CloudRegionCode, MkDbGame.MkGameRegion> crcToGameRegion = new Dictionary<CloudRegionCode, MkDbGame.MkGameRegion>()
    {
        { CloudRegionCode.asia, MkDbGame.MkGameRegion.Asia },
        { CloudRegionCode.au, MkDbGame.MkGameRegion.Australia },
        { CloudRegionCode.cae, MkDbGame.MkGameRegion.CanadaEast },
        { CloudRegionCode.eu, MkDbGame.MkGameRegion.Europe },
        { CloudRegionCode.jp, MkDbGame.MkGameRegion.Japan },
        { CloudRegionCode.none, MkDbGame.MkGameRegion.NotSet },
        { CloudRegionCode.sa, MkDbGame.MkGameRegion.SouthAmerica },
        { CloudRegionCode.us, MkDbGame.MkGameRegion.UsEast },
        { CloudRegionCode.usw, MkDbGame.MkGameRegion.UsWest },
    };

    ///
    /// Fields
    ///
    
    private bool forceDisconnect = false;
    /// <summary>
    /// Written by OnApplicationPause; while true, SendClientStateBeaconConnected sends nothing.
    /// </summary>
    private bool isPaused = false;

    // Used only for logging Photon client state transitions.
    private ClientState _dbgPhotonPeerState = ClientState.Uninitialized;

    /// <summary>
    /// When null, incoming lockstep events are dropped with a warning and no ticks or beacons are
    /// sent. SetTargetStateDisconnect, StartFindBestRegion and SetTargetStateJoinGame all clear it,
    /// so SetLockstep must be called after them.
    /// </summary>
    private IMkRealTimeMessaging realTimeMessaging; // lockStep

    /// <summary>
    /// Elapsed-time stamp of the last beacon; starting at 0 means the first beacon goes out once
    /// TimeElapsedMs reaches the interval.
    /// </summary>
    private long tLastClientStateBeacon = 0; // in ms

    // these are for testing and inspector only
    private bool dbgDisableMessageSend = false;
    private bool dbgDisableMessageReceive = false;

    /// <summary>
    /// Last message printed by logNoDup, used to suppress an immediate repeat.
    /// </summary>
    private string priorLogMessage = null;
    /// <summary>
    /// Each ping takes the next value from this counter as its id.
    /// </summary>
    private readonly MkAtomicInt pingIdCounter = new MkAtomicInt();

    // GAME

    private sealed class MkTargetState
    {
        /// <summary>
        /// The connection goals Update can steer toward; only JoinGame carries a game.
        /// </summary>
        public enum StateName
        {
            NotSet = 0,
            Disconnect = 1,
            Lobby = 2,
            JoinGame = 3,
            FindBestRegion = 4,
            PingingBestRegion = 5
        };

        public readonly StateName State;
        public readonly MkDbGame GameInfo;
        public readonly RoomOptions RoomOptions;

        /// <summary>
        /// Shared instances: the class does not override Equals, so Equals and comparisons against
        /// these fields match by reference, and only these exact objects count as Disconnect,
        /// FindBestRegion or PingingBestRegion.
        /// </summary>
        public static readonly MkTargetState Disconnect = new MkTargetState(StateName.Disconnect, null);
        public static readonly MkTargetState Lobby = null; // lobby disabled
        public static readonly MkTargetState FindBestRegion = new MkTargetState(StateName.FindBestRegion, null);
        public static readonly MkTargetState PingingBestRegion = new MkTargetState(StateName.PingingBestRegion, null);

        /// <summary>
        /// Rejects Lobby outright and rejects a game on any non-JoinGame state, so GameInfo is
        /// non-null only for JoinGame targets made through CreateJoinGame.
        /// </summary>
        private MkTargetState(StateName State, MkDbGame GameInfo)
        {
            if (State == StateName.Lobby)
            {
                throw new ArgumentException("MkTargetState " + State + " is disabled");
            }

            if (State != StateName.JoinGame && GameInfo != null)
            {
                throw new ArgumentException("MkTargetState " + State + " with non-null GameInfo " + GameInfo);
            }

            this.State = State;
            this.GameInfo = GameInfo;
            // Room options are built once, here, so the same settings are reused by every
            // JoinOrCreateRoom retry for this target.
            this.RoomOptions = GameInfo == null ? null : BuildPhotonRoomOptions(GameInfo);
        }

        public static MkTargetState CreateJoinGame(MkDbGame GameInfo)
        {
            return new MkTargetState(StateName.JoinGame, GameInfo);
        }

        public override string ToString()
        {
            // For JoinGame the game is appended, so the logged target change shows which room is
            // wanted.
            return State == StateName.JoinGame ? (State.ToString() + " " + GameInfo) : State.ToString();
        }
    } // end class MkTargetState

    /// <summary>
    /// Starts as Disconnect, so before any request Update only reports being at target once Photon
    /// is disconnected.
    /// </summary>
    private MkTargetState targetState = MkTargetState.Disconnect;
    /// <summary>
    /// Timestamp from MkUtil.TimeElapsedMs when the target was last set; Update subtracts it to
    /// time out the region ping.
    /// </summary>
    private long tSetTargetState = -1;
    /// <summary>
    /// Last target printed by Update, used only to log target changes once.
    /// </summary>
    private MkTargetState _dbgPriorTargetState = MkTargetState.Disconnect;

    // True when the Photon client state matches the target state.
    public bool IsTargetState { get; private set; }

    /// <summary>
    /// Non-null only for a frame where Update found Photon joined to the target room with every
    /// seat filled; reset to null on every other frame Update evaluates.
    /// </summary>
    public MkDbGame JoinedGame { get; private set; }

    // for matching UI
    public ReadOnlyCollection<MkDbGame> LobbyGames { get; private set; }

    // for pinging region
    // LAST refresh time, from MkUtil.TimeElapsedMs
    private static long tElapsedLastFindBestRegion = -1;

    ///
    /// Region and room helpers
    ///

    private static RoomOptions BuildPhotonRoomOptions(MkDbGame gameInfo)
    {
        // The room accepts players, is hidden from lobby listings so it can only be joined by its
        // exact name, and has one seat per human or bot player; the byte cast keeps just the low 8
        // bits, so the count must stay within 0 to 255.
        return new RoomOptions()
        {
            isOpen = true,
            maxPlayers = (byte) gameInfo.NHumanOrBotPlayers(),
            isVisible = false
        };
    }

    /// <summary>
    /// Comparison for sorting games: earlier TGameStart first, with RoomName as the tie-breaker so
    /// games starting together still get a fixed order.
    /// </summary>
    private static int CompareGamesByTStart(MkDbGame gameL, MkDbGame gameR)
    {
        if (gameL.TGameStart != gameR.TGameStart)
        {
            return gameL.TGameStart.CompareTo(gameR.TGameStart);
        }

        return gameL.RoomName.CompareTo(gameR.RoomName);
    }

    /// <summary>
    /// Maps a cloud region to the game's region; an unmapped code is logged and becomes NotSet
    /// rather than throwing.
    /// </summary>
    private static MkDbGame.MkGameRegion ParsePhotonRegionCode(CloudRegionCode crc)
    {
        try
        {
            return crcToGameRegion[crc];
        }
        catch (KeyNotFoundException)
        {
            log.Error("ParsePhotonRegionCode unknown " + crc);
            return MkDbGame.MkGameRegion.NotSet;
        }
    }

    /// <summary>
    /// Reverse lookup by linear scan of crcToGameRegion. NotSet returns none quietly because that
    /// pair is in the table; any region missing from the table logs an error and also returns none.
    /// </summary>
    private static CloudRegionCode GetPhotonRegionCode(MkDbGame.MkGameRegion region)
    {
        foreach (var entry in crcToGameRegion)
        {
            if (entry.Value == region)
            {
                return entry.Key;
            }
        }

        log.Error("GetPhotonRegionCode unknown " + region);
        return CloudRegionCode.none;
    }

    /// <summary>
    /// Reads the best region Photon saved in preferences. Example: with nothing saved the code is
    /// none, so it falls back to us, which parses to UsEast; an unmapped saved code also ends at
    /// UsEast.
    /// </summary>
    public static MkDbGame.MkGameRegion GetPreferredRegion()
    {
        CloudRegionCode bestRegion = PhotonHandler.BestRegionCodeInPreferences;
        if (bestRegion == CloudRegionCode.none)
        {
            log.Warn("GetPreferredRegion BestRegionCodeInPreferences not set, using default");
            bestRegion = DefaultPhotonCloudRegion;
        }

        MkDbGame.MkGameRegion region = ParsePhotonRegionCode(bestRegion);
        if (region == MkDbGame.MkGameRegion.NotSet)
        {
            log.Error("GetPreferredRegion no match for " + bestRegion + ", using default");
            region = ParsePhotonRegionCode(DefaultPhotonCloudRegion);
        }

        return region;
    }

    ///
    /// BEGIN MonoBehaviour method overrides
    ///

    private void Awake()
    {
    }

    /// <summary>
    /// Turning off automatic lobby join makes a region connection stop at ConnectedToMaster, where
    /// Update issues JoinOrCreateRoom.
    /// </summary>
    private void Start()
    {
        log.Info("Start");

        this.forceDisconnect = false;

        PhotonNetwork.autoJoinLobby = false;

        // Paired with the removal in OnDestroy so a destroyed component stops receiving Photon
        // events.
        PhotonNetwork.OnEventCall += this.OnEventHandler;
    }

    private void OnDestroy()
    {
        log.Info("OnDestroy");

        // Disconnects before unsubscribing, so Photon is told to close while this object still
        // owns the connection.
        SetTargetStateDisconnect();

        PhotonNetwork.OnEventCall -= this.OnEventHandler;

        this.realTimeMessaging = null;
    }

    ///
    /// END MonoBehaviour method overrides
    ///

    /// Sets the state into disconnect.
    /// Safe for repeated calls.
    public void SetTargetStateDisconnect()
    {
        // Sets the target first and then disconnects immediately instead of waiting for Update;
        // calling it again while disconnected just repeats these steps.
        this.SetTargetState(MkTargetState.Disconnect);

        PhotonNetwork.Disconnect();
        this.realTimeMessaging = null;
    }

    // Starts a best region search unless one was done recently.
    public void CheckFindBestRegion()
    {
        // Example: a search finished at elapsed time 1,000 ms; another starts only once the
        // elapsed time exceeds 21,601,000 ms, six hours later. The timestamp is static, so all
        // instances share it, and -1 means no search has finished.
        var tElapsedSinceLastFindBestRegion = MkUtil.TimeElapsedMs - tElapsedLastFindBestRegion;

        if (tElapsedLastFindBestRegion == -1 || tElapsedSinceLastFindBestRegion > FindBestRegionTRefreshMs)
        {
            StartFindBestRegion();
        }
        else
        {
            log.Debug("CheckFindBestRegion too soon, tElapsedSinceLastPing " + tElapsedSinceLastFindBestRegion);
        }
    }

    /// Starts the best region search.
    /// Aborts if the targetState is not Disconnect.
    private void StartFindBestRegion()
    {
        // Only starts from an idle Disconnect target, so a pending join or a running search is
        // never replaced.
        if (!MkTargetState.Disconnect.Equals(this.targetState))
        {
            log.Warn("StartFindBestRegion ignored in state " + this.targetState);
            return;
        }

        log.Debug("StartFindBestRegion");

        SetTargetState(MkTargetState.FindBestRegion);

        this.realTimeMessaging = null;
    }

    // DISABLED
    public void SetTargetStateLobby()
    {
        // Lobby mode is turned off, so callers get an exception instead of a state change.
        throw new InvalidOperationException("SetTargetStateLobby lobby disabled");
    }

    // Called when the user picks a game to join.
    public void SetTargetStateJoinGame(MkDbGame gameInfo)
    {
        var tState = this.targetState;
        // Asking again for the game already targeted is a no-op, so the lockstep handler and the
        // target timestamp stay as they were.
        if (MkTargetState.StateName.JoinGame == tState.State && tState.GameInfo.IsSameGame(gameInfo))
        {
            return;
        }

        // JoinedGame will be set to null in Update
        SetTargetState(MkTargetState.CreateJoinGame(gameInfo));

        // Dropped because it belonged to the previous connection; attach the new handler with
        // SetLockstep after this call.
        this.realTimeMessaging = null;
    }

    // Called on matching cancel / timeout
    public void CancelTargetStateJoinGame()
    {
        // Only an outstanding join is cancelled; a region search or an idle target is left alone
        // and a warning is logged.
        if (this.targetState.State == MkTargetState.StateName.JoinGame)
        {
            this.SetTargetStateDisconnect();
        }
        else
        {
            log.Warn("CancelTargetStateJoinGame ignored in state " + this.targetState);
        }
    }

    private void SetTargetState(MkTargetState targetState)
    {
        log.Info("SetTargetState " + targetState);
        this.targetState = targetState;
        this.tSetTargetState = MkUtil.TimeElapsedMs;
        // Cleared at once so callers never see a stale true for the new target before Update has
        // checked it.
        this.IsTargetState = false;
    }

    public void SetLockstep(IMkRealTimeMessaging lockStep)
    {
        // Attaches the handler used for incoming lockstep messages, ticks and beacons; later
        // target changes clear it again.
        this.realTimeMessaging = lockStep;
    }

    ///
    /// START DEBUG API
    ///

    public void DbgEnableNetwork(bool enableSend, bool enableReceive)
    {
        log.Info("DbgEnableNetwork send " + enableSend + " receive " + enableReceive);

        // Flags are stored inverted, so the default false on both means sending and receiving are
        // on.
        this.dbgDisableMessageSend = !enableSend;
        this.dbgDisableMessageReceive = !enableReceive;
    }

    ///
    /// END DEBUG API
    ///

    ///
    /// client to server protocol
    ///

    private long tLastPing = 0; // in ms
    /// <summary>
    /// Rate-limits pings to one per PingIntervalMs. Example: last ping at 5,000 ms; a call at 5,600
    /// sends nothing, a call at 6,000 sends the next id and moves the stamp to 6,000.
    /// </summary>
    private void SendLockstepPing(IMkRealTimeMessaging rtm, long tNow)
    {
        long tElapsedSinceLastPing = tNow - tLastPing; // in ms
        if (tElapsedSinceLastPing >= PingIntervalMs)
        {
            rtm.SendPing(pingIdCounter.Increment());
            tLastPing = tNow;
        }
    }

    /// <summary>
    /// Sends a Connected beacon at most once per ClientStateBeaconIntervalMs, and not at all while
    /// paused; a skipped call does not advance the stamp.
    /// </summary>
    private void SendClientStateBeaconConnected(IMkRealTimeMessaging rtm, long tNow)
    {
        if (!isPaused)
        {
            long tElapsedSinceLastBeacon = tNow - tLastClientStateBeacon;
            if (tElapsedSinceLastBeacon >= ClientStateBeaconIntervalMs)
            {
                rtm.SetAndSendBeacon(MkClientState.Connected);
                tLastClientStateBeacon = tNow;
            }
        }
    }

    ///
    /// update
    ///

    private const long FindBestRegionTRefreshMs = 6L * 60 * 60 * 1000; // 6 hours

    /// <summary>
    /// Limit on how long Update waits in PingingBestRegion for a result before giving up.
    /// </summary>
    private const long PingingBestRegionTimeoutMs = 60L * 1000; // 1 minute

    /// <summary>
    /// Runs every frame: under a forced disconnect it only makes sure Photon is disconnected;
    /// otherwise it compares Photon's client state with the target, issues at most one step toward
    /// it, and publishes IsTargetState and JoinedGame.
    /// </summary>
    private void Update()
    {
        if (this.forceDisconnect)
        {
            logNoDup("Update forceDisconnect");

            // Under forceDisconnect IsTargetState and JoinedGame are not touched, so they keep
            // their last values until the pause ends.
            if (PhotonNetwork.connected == true)
            {
                PhotonNetwork.Disconnect();
            }
        }
        else // else if not forceDisconnect
        {
            var lockstep = this.realTimeMessaging;
            if (lockstep != null)
            {
                // Pushes Photon's round-trip ping and resent reliable command count to the
                // lockstep clients every frame.
                lockstep.RealTimeClients.SetServerStats(PhotonNetwork.GetPing(), PhotonNetwork.ResentReliableCommands);
            }

            // Get fresh values for use in logic below
            MkTargetState tState = this.targetState;
            // Read once so every branch below judges with the same snapshot of target, age and
            // client state.
            long tSinceStateSet = MkUtil.TimeElapsedMs - tSetTargetState;
            ClientState clientState = PhotonNetwork.connectionStateDetailed;


            // logging state changes
            if (!MkTargetState.Equals(_dbgPriorTargetState, tState))
            {
                // The static object.Equals compares these instances by reference, so any target
                // change is logged once.
                log.Info("Update targetState " + _dbgPriorTargetState + " > " + tState + " current PhotonNetwork.room " + PhotonNetwork.room);
                _dbgPriorTargetState = tState;
            }
            if (_dbgPhotonPeerState != clientState)
            {
                log.Info("Update clientState " + _dbgPhotonPeerState + " > " + clientState);
                _dbgPhotonPeerState = clientState;
            }

            // Both results start at their defaults each frame; only the branches that confirm the
            // target set them.
            bool tmpIsTargetState = false;
            MkDbGame tmpJoinedGame = null;

            switch (clientState)
            {
                case ClientState.Uninitialized:
                    break;

                // Photon is between states; wait for it to settle, leaving IsTargetState false.
                case ClientState.Authenticated:
                case ClientState.DisconnectingFromMasterserver:
                case ClientState.ConnectingToGameserver:
                case ClientState.ConnectedToGameserver:
                case ClientState.Joining:
                case ClientState.Leaving:
                case ClientState.DisconnectingFromGameserver:
                case ClientState.ConnectingToMasterserver:
                case ClientState.QueuedComingFromGameserver:
                case ClientState.Disconnecting:
                case ClientState.ConnectingToNameServer:
                case ClientState.DisconnectingFromNameServer:
                case ClientState.Authenticating:
                    // we are transitioning between states, do nothing
                    break;

                // Idle client: this is the starting point for both a region search and a game
                // join.
                case ClientState.PeerCreated:
                case ClientState.Disconnected:
                    switch (tState.State)
                    {
                        case MkTargetState.StateName.Disconnect:
                            tmpIsTargetState = true; // normal
                            break;

                        case MkTargetState.StateName.FindBestRegion:
                            // The application id is copied before connecting, since a name-server
                            // connection is made directly rather than through a region connect.
                            PhotonNetwork.networkingPeer.AppId = PhotonNetwork.PhotonServerSettings.AppID;
                            PhotonNetwork.networkingPeer.ConnectToNameServer();
                            break;

                        case MkTargetState.StateName.PingingBestRegion:
                            // Being disconnected mid-ping means the search was cut off, for
                            // example by a pause, so the target drops back to Disconnect and a
                            // later CheckFindBestRegion can start over.
                            log.Warn("PingingBestRegion with client state " + clientState + ", maybe app was paused or unexpectedly disconnected? Clear target state to abort ping");
                            this.SetTargetStateDisconnect();
                            break;

                        case MkTargetState.StateName.Lobby:
                        case MkTargetState.StateName.JoinGame:
                            // Turns the game's region into a cloud code; a NotSet region or one
                            // missing from the table falls back to us, so the join always has a
                            // region to connect to.
                            CloudRegionCode photonRegion = CloudRegionCode.none;
                            if (tState.GameInfo.ServerRegion != MkDbGame.MkGameRegion.NotSet)
                            {
                                photonRegion = GetPhotonRegionCode(tState.GameInfo.ServerRegion);
                                if (photonRegion == CloudRegionCode.none)
                                {
                                    log.Error("Update Region.Parse failed for " + tState.GameInfo.ServerRegion + " versionPUN " + PhotonNetwork.versionPUN);
                                    photonRegion = CloudRegionCode.us;
                                }
                            }
                            else
                            {
                                log.Error("Update game region is NotSet? " + tState.GameInfo);
                                photonRegion = CloudRegionCode.us;
                            }

                            logNoDup("Update " + clientState + " ConnectionToRegion " + photonRegion + " for " + tState.GameInfo);
                            PhotonNetwork.ConnectToRegion(photonRegion, "0.21-0.11-1.0-P");
                            break;

                        default:
                            log.Error("Update unknown target state " + tState);
                            break;
                    }

                    break;

                case ClientState.ConnectedToNameServer:
                    switch (tState.State)
                    {
                        case MkTargetState.StateName.FindBestRegion:
                            log.Debug("ConnectedToNameServer FindBestRegion starting GetRegions and Ping");

                            // The target changes before the pings start, so later frames take the
                            // polling branch below instead of starting again.
                            SetTargetState(MkTargetState.PingingBestRegion);

                            PhotonNetwork.networkingPeer.GetRegions();

                            // Region pinging runs as a coroutine on Photon's handler object, so
                            // Update only polls for its result.
                            PhotonHandler.SP.StartCoroutine(PhotonHandler.SP.PingAvailableRegionsCoroutine(false));
                            break;

                        // Polled each frame. Example: after 61,000 ms without a result the search
                        // is abandoned; once Photon reports a current best region, the finish time
                        // is recorded and the client disconnects.
                        case MkTargetState.StateName.PingingBestRegion:
                            // Wait until the results resolve.
                            if (tSinceStateSet > PingingBestRegionTimeoutMs)
                            {
                                log.Error("ConnectedToNameServer PingingBestRegion timeout after " + tSinceStateSet + ", force disconnect");
                                SetTargetStateDisconnect();
                            }
                            else if (PhotonHandler.BestRegionCodeCurrently != CloudRegionCode.none)
                            {
                                log.Info("PingingBestRegion test done in " + tSinceStateSet + " best " + PhotonHandler.BestRegionCodeInPreferences
                                    + " AvailableRegions " + MkUtil.Join(PhotonNetwork.networkingPeer.AvailableRegions, ", ", true)
                                );
                                // Recorded only on success, so a timed-out search leaves the old
                                // stamp and CheckFindBestRegion may try again.
                                tElapsedLastFindBestRegion = MkUtil.TimeElapsedMs;

                                SetTargetStateDisconnect();
                            }

                            break;

                        default:
                            log.Warn("ConnectedToNameServer target state " + tState + " causing Disconnect");
                            // Any other target does not belong on the name server, so the client
                            // disconnects and Update starts from Disconnected next frame.
                            PhotonNetwork.Disconnect();
                            break;
                    }

                    break;

                case ClientState.ConnectedToMaster:
                    // After ConnectToRegion, Before ConnectedToGameserver
                    switch (tState.State)
                    {
                        case MkTargetState.StateName.Disconnect:
                            logNoDup("Update ConnectedToMaster/Disconnect calling Disconnect from " + clientState);
                            PhotonNetwork.Disconnect();
                            break;

                        case MkTargetState.StateName.JoinGame:
                            logNoDup("Update ConnectedToMaster/JoinGame calling JoinOrCreateRoom from " + clientState);
                            // Joins the room named by the game, creating it with the prebuilt
                            // options if absent, so every player who targets the same name meets
                            // in one room.
                            PhotonNetwork.JoinOrCreateRoom(tState.GameInfo.RoomName, tState.RoomOptions, TypedLobby.Default);
                            break;

                        case MkTargetState.StateName.FindBestRegion:
                        case MkTargetState.StateName.PingingBestRegion:
                            log.Error("Update ConnectedToMaster/ unexpected target state " + tState + ", Disconnect");
                            PhotonNetwork.Disconnect();
                            break;

                        default:
                            log.Error("Update ConnectedToMaster/ unknown target state " + tState);
                            break;
                    }

                    break;

                // Handled like ConnectedToMaster: disconnect, or join the target room straight
                // from the lobby.
                case ClientState.JoinedLobby:
                    switch (tState.State)
                    {
                        case MkTargetState.StateName.Disconnect:
                            logNoDup("Update calling Disconnect from " + clientState);
                            PhotonNetwork.Disconnect();
                            break;

                        case MkTargetState.StateName.Lobby:
                            tmpIsTargetState = true;
                            break;

                        case MkTargetState.StateName.JoinGame:
                            logNoDup("Update calling JoinOrCreateRoom from " + clientState);
                            PhotonNetwork.JoinOrCreateRoom(tState.GameInfo.RoomName, tState.RoomOptions, TypedLobby.Default);
                            break;

                        case MkTargetState.StateName.FindBestRegion:
                        case MkTargetState.StateName.PingingBestRegion:
                            log.Error("JoinedLobby unexpected target state " + tState + ", Disconnect");
                            PhotonNetwork.Disconnect();
                            break;

                        default:
                            log.Error("Update unknown target state " + tState);
                            break;
                    }

                    break;

                // Inside a room: either confirm it is the target room or leave it.
                case ClientState.Joined:
                    switch (tState.State)
                    {
                        case MkTargetState.StateName.Disconnect:
                            logNoDup("Update Joined/Disconnect calling Disconnect from " + clientState);
                            PhotonNetwork.Disconnect();
                            break;

                        case MkTargetState.StateName.Lobby:
                            logNoDup("Update Joined/Lobby calling JoinLobby from " + clientState);
                            PhotonNetwork.JoinLobby();
                            break;

                        case MkTargetState.StateName.JoinGame:
                        MkDbGame targetGame = tState.GameInfo;

						Room room = PhotonNetwork.room; // a Room or null
                            
                        // Being in some room is not enough; a different or missing room causes a
                        // disconnect, and the join is retried from Disconnected.
                        if (room == null ||
                            !targetGame.RoomName.Equals(room.name))
                        {
                            logNoDup("Update Joined/JoinGame " + tState + " does not match PhotonNetwork.room " + room +", Disconnect to restart connection");

                            PhotonNetwork.Disconnect();
                        }
                        else // PhotonNetwork.room is not null and it is the room we expect
                        {
                            logNoDup("Update Joined/JoinGame PhotonNetwork.room " + room + " priorIsTargetState " + IsTargetState + " tState " + tState + " matches PhotonNetwork.room, we are in the correct room: tmpIsTargetState = true");
                            tmpIsTargetState = true;
                            // Example: a game with 4 human or bot players sets maxPlayers to 4;
                            // with 3 present only IsTargetState is true, and at 4 JoinedGame is
                            // published too.
                            if (room.playerCount == room.maxPlayers)
                            {
                                tmpJoinedGame = tState.GameInfo;
                            }

                            // Ticking and beaconing happen only here, so the lockstep handler
                            // hears nothing while the room is wrong or the client is reconnecting.
                            if (realTimeMessaging != null)
                            {
                                realTimeMessaging.TickConnected();
                                SendClientStateBeaconConnected(realTimeMessaging, MkUtil.TimeElapsedMs);
                            }
                        }
                        break;

                        case MkTargetState.StateName.FindBestRegion:
                        case MkTargetState.StateName.PingingBestRegion:
                            log.Error("Joined/(FindBestRegion|PingingBestRegion) unexpected target state " + tState + ", Disconnect");
                            PhotonNetwork.Disconnect();
                            break;

                        default:
                            log.Error("Update Joined/ unknown target state " + tState);
                            break;
                    }

                    break;

                default:
                    log.Error("Update unknown ClientState " + clientState + ", tState " + tState);
                    break;

            } // end switch (clientState)

            // Logs only on a change, to keep per-frame output quiet.
            if (IsTargetState != tmpIsTargetState)
            {
                if (tmpIsTargetState)
                {
                    log.Info("Update IsTargetState true for " + tState);
                }
                else if (!tmpIsTargetState)
                {
                    log.Info("Update IsTargetState false");
                }
            }

            // Published together at the end of the frame, so readers always see values from the
            // same evaluation.
            this.IsTargetState = tmpIsTargetState;
            this.JoinedGame = tmpJoinedGame;
        } // end else if not forceDisconnect
    } // end Update()

    // Lobby is disabled
    private void UpdateLobbyRooms(RoomInfo[] roomInfos)
    {
        // Lobby support is turned off, so this throws if called.
        throw new InvalidOperationException("Lobby disabled");
    } // end UpdateLobbyRooms

    // Lobby is disabled
    private void ClearLobbyRooms()
    {
        throw new InvalidOperationException("Lobby disabled");
    }

    // Lobby is disabled
    private MkDbGame FindLobbyGame(string roomName)
    {
        throw new InvalidOperationException("Lobby disabled");
    }

#region not commented
    /// <summary>
    /// Pausing pauses lockstep, forces a disconnect, and makes Update only enforce that disconnect;
    /// resuming resumes lockstep and clears the flag so Update reconnects toward the target that
    /// was kept.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        log.Info("OnApplicationPause " + pause);
        isPaused = pause;

        var lockstep = realTimeMessaging;
        if (pause)
        {
            if (lockstep != null)
            {
                realTimeMessaging.Pause();
            }

            // Set before the disconnect so Update does not start a reconnect while the app is
            // paused.
            forceDisconnect = true;
            PhotonNetwork.Disconnect();
        }
        else
        {
            if (lockstep != null)
            {
                realTimeMessaging.Resume();
            }
            forceDisconnect = false; // reset to allow connect
        }
    }
#endregion

    ////
    //// server to client protocol
    ////

    public virtual void OnEventHandler(byte eventCode, object content, int senderId)
    {
        // Only lockstep events are handled; their content must be a byte array, and they are
        // dropped while no handler is attached or the receive debug flag is off.
        switch (eventCode)
        {
            case GveLockStepEventCode:
                var lockstep = this.realTimeMessaging;
                if (lockstep != null)
                {
                    if (content is byte[])
                    {
                        if (this.dbgDisableMessageReceive == false)
                        {
                            lockstep.HandleMessage((byte[])content);
                        }
                        // else drop packet
                    }
                    else
                    {
                        log.Error("OnEventHandler wrong content type " + content);
                    }
                }
                else
                {
                    log.Warn("OnEventHandler null lockstep, ignoring message in clientState " + PhotonNetwork.connectionStateDetailed);
                }
                break;

            default:
                log.Error("OnEventHandler unknown eventCode " + eventCode);
                break;
        } // end switch (eventCode)
    } // end OnEventHandler

    /// Class user calls this to send arbitrary messages to other players.
    public void SendMessageToOthers(bool sendReliable, byte[] bytes, int length)
    {
        // Copies just the first length bytes, so the caller may reuse a larger buffer;
        // ConstrainedCopy throws if length is beyond the array and writes nothing in that case.
        var copy = new byte[length];
        Array.ConstrainedCopy(bytes, 0, copy, 0, length);

        SendMessageToOthersNoLength(sendReliable, copy);
    }

    /// Private implementation of public API.
    private void SendMessageToOthersNoLength(bool sendReliable, byte[] bytes)
    {
        // Only a warning: the event is still raised even when Update has not confirmed the target
        // room.
        if (!this.IsTargetState)
        {
            log.Warn("SMTONL not in target state, clientState " + PhotonNetwork.connectionStateDetailed);
        }
        
        if (this.dbgDisableMessageSend == false)
        {
            // Raised with the lockstep event code to the other players in the room; a false return
            // is logged and nothing is retried.
            bool success = PhotonNetwork.RaiseEvent(GveLockStepEventCode, bytes, sendReliable, RaiseEventOptions.Default);
            if (!success)
            {
                log.Warn("SMTONL failed");
            }
        }
    }

    public void SendFlush()
    {
        try
        {
            // Pushes queued Photon commands out now instead of waiting for the next regular send;
            // an ArgumentException is logged and does not reach the caller.
            PhotonNetwork.SendOutgoingCommands();
        }
        catch (ArgumentException e)
        {
            log.Warn("SendFlush PhotonNetwork.SendOutgoingCommands threw " + e);
        }
    }

    // Logs a debug message unless it repeats the previous one.
    private void logNoDup(string s)
    {
        // Skips null and an exact repeat of the previous message only; alternating messages A, B,
        // A are all printed.
        if (s != null && !s.Equals(this.priorLogMessage))
        {
            log.Debug(s);
            this.priorLogMessage = s;
        }
    }
} // end class GvePhoton2
