/*
 * Runs the lockstep loop: each TickConnected turns game time into turn numbers, moves every local
 * client's queued actions into that turn's bundle, files it with Receive and sends this client's
 * own bundle to the others. HandleMessage files remote bundles the same way and records when and
 * what each peer last reported. ExecuteReadyTurns then runs complete turns strictly in order. The
 * table of received bundles is shared by both paths under lockReceived, and the queued actions
 * under a lock on pending. Stop ends ticking and execution.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Mk.Common.Gamecore {
    /**
     * Deterministic lockstep between the clients of a game. Each client bundles its commands into
     * turns of TurnMs game time, DelayTurns ahead of its own clock, and sends every turn (empty or
     * not) to the others; a turn executes, on every client alike, once the bundles of all clients
     * are in. AI clients are local: their bundles come from this client. Each turn message also
     * tells the turn its sender executes next; a peer that stays behind has lost bundles (it was
     * not listening yet) and gets them again.
     */
    public class MkLockStep : IMkRealTimeMessaging {
        private static readonly MkLog log = new MkLog(typeof(MkLockStep));
        public const int TurnMs = 100;
        public const int DelayTurns = 2;
        /// <summary>
        /// A remote client not heard from for longer than this makes IsPeerUnresponsive true.
        /// </summary>
        private const long UnresponsiveMs = 2000;
        /** Turns a peer may lag before this client sends it its bundles again. */
        private const int ResendAfterTurns = 10;
        /// <summary>
        /// Every message starts with one of these kinds, then the sender's client number as a byte.
        /// </summary>
        private const byte MessageTurn = 1, MessageBeacon = 2, MessagePing = 3;

        /// <summary>
        /// With allClientsLocal every entry is true, so RemoteClients is empty and nothing waits on
        /// the network.
        /// </summary>
        private readonly bool[] isLocal;
        private readonly Func<long> getGameTime;
        private readonly Action sendFlush;
        private readonly MkGame.SendMessageToOthers sendMessageToOthers;
        private readonly Action<int, List<MkAction>> executeTurn;
        /// <summary>
        /// Per-client actions for the next turn; Send adds and TickConnected swaps under a lock on
        /// this array.
        /// </summary>
        private readonly List<MkAction>[] pending;
        /// <summary>
        /// Turn to one slot per client; a null slot means that client's bundle for the turn has not
        /// arrived.
        /// </summary>
        private readonly Dictionary<int, List<MkAction>[]> received = new Dictionary<int, List<MkAction>[]>();
        private readonly object lockReceived = new object();
        private int nextSendTurn;
        /// <summary>
        /// This client's own bundles by turn, kept for resending until every peer has executed past
        /// them.
        /// </summary>
        private readonly SortedDictionary<int, List<MkAction>> sent = new SortedDictionary<int, List<MkAction>>();
        /// <summary>
        /// Only ever raised (Math.Max), so an older message arriving late cannot move a peer back.
        /// </summary>
        private readonly int[] peerNextExecuteTurn;
        private int nextResendTurn;
        private int nextExecuteTurn;
        /// <summary>
        /// Stays -1 until the first tick; IsPeerUnresponsive is false until then.
        /// </summary>
        private long tStart = -1;
        private long tResume = -1;
        private bool isStopped;

        public MkLockStep(int nClients, int thisClientNumber, bool allClientsLocal, Func<long> getGameTime, Action sendFlush,
                MkGame.SendMessageToOthers sendMessageToOthers, Action<int, List<MkAction>> executeTurn) {
            RealTimeClients = new MkRealTimeClients(nClients, thisClientNumber);
            isLocal = Enumerable.Range(0, nClients).Select(x => allClientsLocal || x == thisClientNumber).ToArray();
            pending = Enumerable.Range(0, nClients).Select(x => new List<MkAction>()).ToArray();
            peerNextExecuteTurn = new int[nClients];
            this.getGameTime = getGameTime;
            this.sendFlush = sendFlush;
            this.sendMessageToOthers = sendMessageToOthers;
            this.executeTurn = executeTurn;
        }

        public MkRealTimeClients RealTimeClients { get; private set; }

        /** Queues a command of a local client for its next turn. */
        public void Send(MkAction action) {
            if (!isLocal[action.ClientNumber]) {
                throw new ArgumentException("Send from remote client " + action);
            }
            lock (pending) {
                pending[action.ClientNumber].Add(action);
            }
        }

        public void TickConnected() {
            if (isStopped) {
                return;
            }
            long t = getGameTime();
            if (tStart < 0) {
                tStart = t;
            }
            // Sends DelayTurns ahead of the clock: at 350 ms since the first tick, turns up to 3 +
            // 2 = 5 go out. The first tick sends turns 0 to 2.
            int lastTurnToSend = (int)((t - tStart) / TurnMs) + DelayTurns;
            for (; nextSendTurn <= lastTurnToSend; nextSendTurn++) {
                for (int c = 0; c < isLocal.Length; c++) {
                    if (isLocal[c]) {
                        List<MkAction> bundle;
                        // Swapping in a fresh list means actions sent meanwhile land in the next
                        // bundle rather than being lost or sent twice.
                        lock (pending) {
                            bundle = pending[c];
                            pending[c] = new List<MkAction>();
                        }
                        Receive(nextSendTurn, c, bundle);
                        // Only this client's bundle goes over the network and into sent; other
                        // local clients' bundles are only filed here.
                        if (c == RealTimeClients.ThisClient.ClientNumber) {
                            sent[nextSendTurn] = bundle;
                            SendTurn(nextSendTurn, bundle);
                        }
                    }
                }
            }
            // Resends are queued before the flush so they leave in the same batch as the new
            // turns.
            ResendToLaggingPeers();
            if (sendFlush != null) {
                sendFlush();
            }
            // With only local clients, a turn executes in the same tick it is bundled.
            ExecuteReadyTurns();
        }

        private void SendTurn(int turn, List<MkAction> bundle) {
            Send(MessageTurn, w => {
                w.Write(turn);
                // Tells peers how far this client has executed, which drives their resends and
                // their pruning of sent.
                w.Write(nextExecuteTurn);
                // The field order must match the reads in HandleMessage's MessageTurn case.
                w.Write(bundle.Count);
                foreach (MkAction action in bundle) {
                    action.Write(w);
                }
            });
        }

        /** Sends the bundles a peer that fell behind is missing, once in a while; forgets those all peers have. */
        private void ResendToLaggingPeers() {
            List<MkRealTimeClient> peers = RemoteClients().ToList();
            if (peers.Count == 0) {
                return;
            }
            // Bundles below the slowest peer's next turn have been executed everywhere and can be
            // dropped.
            int behind = peers.Min(x => peerNextExecuteTurn[x.ClientNumber]);
            foreach (int turn in sent.Keys.Where(x => x < behind).ToList()) {
                sent.Remove(turn);
            }
            // With nextSendTurn 30 and a peer at 15, 15 < 20 so everything in sent is resent, and
            // not again until nextSendTurn reaches 40.
            if (behind < nextSendTurn - ResendAfterTurns && nextSendTurn >= nextResendTurn) {
                nextResendTurn = nextSendTurn + ResendAfterTurns;
                foreach (KeyValuePair<int, List<MkAction>> bundle in sent) {
                    SendTurn(bundle.Key, bundle.Value);
                }
            }
        }

        private void Receive(int turn, int clientNumber, List<MkAction> bundle) {
            lock (lockReceived) {
                // Late or repeated bundles for executed turns are ignored; a repeat for a pending
                // turn just overwrites the same slot.
                if (turn < nextExecuteTurn) {
                    return;
                }
                List<MkAction>[] bundles;
                if (!received.TryGetValue(turn, out bundles)) {
                    received[turn] = bundles = new List<MkAction>[isLocal.Length];
                }
                bundles[clientNumber] = bundle;
            }
        }

        private void ExecuteReadyTurns() {
            while (!isStopped) {
                List<MkAction> actions;
                lock (lockReceived) {
                    List<MkAction>[] bundles;
                    // Waits on the first incomplete turn, so later complete turns never run ahead
                    // of it.
                    if (!received.TryGetValue(nextExecuteTurn, out bundles) || bundles.Any(x => x == null)) {
                        return;
                    }
                    received.Remove(nextExecuteTurn);
                    // Concatenated in client-number order, giving every client the same action
                    // order.
                    actions = bundles.SelectMany(x => x).ToList();
                }
                // Runs outside the lock so HandleMessage can keep filing bundles meanwhile.
                executeTurn(nextExecuteTurn++, actions);
            }
        }

        public void HandleMessage(byte[] message) {
            BinaryReader r = new BinaryReader(new MemoryStream(message));
            byte kind = r.ReadByte();
            MkRealTimeClient client = RealTimeClients.Clients[r.ReadByte()];
            // Set for every kind, so pings alone keep a peer from counting as unresponsive.
            client.TLastHeard = MkUtil.TimeElapsedMs;
            switch (kind) {
                case MessageTurn:
                    int turn = r.ReadInt32();
                    peerNextExecuteTurn[client.ClientNumber] = Math.Max(peerNextExecuteTurn[client.ClientNumber], r.ReadInt32());
                    int n = r.ReadInt32();
                    List<MkAction> bundle = new List<MkAction>(n);
                    for (int i = 0; i < n; i++) {
                        bundle.Add(MkAction.Read(r));
                    }
                    Receive(turn, client.ClientNumber, bundle);
                    break;
                case MessageBeacon:
                    client.ClientState = r.ReadInt32();
                    bool isPaused = r.ReadBoolean();
                    if (isPaused != client.IsPaused) {
                        client.IsPaused = isPaused;
                        // The change time is only updated when the pause state actually flips.
                        client.TPauseChanged = client.TLastHeard;
                    }
                    break;
                case MessagePing:
                    break;
                default:
                    log.Error("HandleMessage unknown message ", kind);
                    break;
            }
        }

        /** Sends to the other clients, when there are any to send to. */
        private void Send(byte kind, Action<BinaryWriter> write) {
            if (sendMessageToOthers == null) {
                return;
            }
            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            w.Write(kind);
            w.Write((byte)RealTimeClients.ThisClient.ClientNumber);
            write(w);
            w.Flush();
            // GetBuffer can be longer than the data written, hence the explicit length.
            sendMessageToOthers(true, stream.GetBuffer(), (int)stream.Length);
        }

        public void SendPing(int pingId) {
            Send(MessagePing, w => w.Write(pingId));
        }

        public void SetAndSendBeacon(int clientState) {
            MkRealTimeClient me = RealTimeClients.ThisClient;
            me.ClientState = clientState;
            Send(MessageBeacon, w => {
                w.Write(me.ClientState);
                w.Write(me.IsPaused);
            });
        }

        public void SetAndSendImmediate(int clientState) {
            SetAndSendBeacon(clientState);
            if (sendFlush != null) {
                sendFlush();
            }
        }

        public bool IsPeerUnresponsive {
            get {
                long tNow = MkUtil.TimeElapsedMs;
                return tStart >= 0 && RemoteClients().Any(x => tNow - x.TLastHeard > UnresponsiveMs);
            }
        }

        public bool IsConnectedSinceResume() {
            // True when every remote client has been heard at or after the last Resume.
            return RemoteClients().All(x => x.TLastHeard >= tResume);
        }

        private IEnumerable<MkRealTimeClient> RemoteClients() {
            return RealTimeClients.Clients.Where(x => !isLocal[x.ClientNumber]);
        }

        public void Pause() {
            SetPaused(true);
        }

        public void Resume() {
            // Set before the beacon goes out, so IsConnectedSinceResume waits for replies heard
            // after this point.
            tResume = MkUtil.TimeElapsedMs;
            SetPaused(false);
        }

        private void SetPaused(bool isPaused) {
            MkRealTimeClient me = RealTimeClients.ThisClient;
            me.IsPaused = isPaused;
            me.TPauseChanged = MkUtil.TimeElapsedMs;
            // Sends a beacon carrying the new pause flag and flushes it at once.
            SetAndSendImmediate(me.ClientState);
        }

        public void Stop() {
            // HandleMessage still files bundles afterwards, but ticks and execution stop.
            isStopped = true;
        }
    }
}
