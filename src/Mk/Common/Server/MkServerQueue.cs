using System;
using Mk.Common.Gve;
using Newtonsoft.Json.Linq;

namespace Mk.Common.Server {
    /** The client's side of the match queue. AI games start at once; a queued game is followed by
     * UnityHeartbeat until the server has matched it, the players have accepted, and it starts. */
    public static class MkServerQueue {
        /** The game queued for, as the server last answered it */
        public class MkQueueInfo {
            internal long TMatchExpires;

            public MkDbGame GameInfo { get; internal set; }
            public MkDbQuest QuestInfo { get; internal set; }
            /** The invite this game was joined from, until the queue panel has accepted it */
            public MkDbMessage MessageInvite { get; set; }
            /** Server time of joining */
            public long TQueueJoined { get; internal set; }

            /** Time left to accept a match found, 0 when none or expired */
            public long GetTMatchRemaining() {
                return TMatchExpires == 0 ? 0 : Math.Max(0, TMatchExpires - MkLogin.GetServerTNow());
            }
        }

        private const int HeartbeatIntervalMs = 1000;

        private static readonly object sync = new object();
        private static readonly MkAtomicBool isHeartbeatPending = new MkAtomicBool(false);
        /** Each new request makes the answers to older ones void */
        private static int serial;
        private static int tElapsedLastHeartbeat;

        public static MkQueueState QueueState { get; private set; }
        public static MkQueueInfo QueueInfo { get; private set; } = new MkQueueInfo();
        public static MkServerStatus ErrorStatus { get; private set; }

        public static bool JoinQueue(MkDbGame game) {
            return JoinQueue(game, null);
        }

        /** False unless idle */
        public static bool JoinQueue(MkDbGame game, MkDbQuest quest) {
            if (!Start("queue/join", game, quest)) {
                return false;
            }
            LogQueue("QueueJoin");
            return true;
        }

        public static bool StartAIGame(MkDbGame game) {
            return StartAIGame(game, null);
        }

        public static bool StartAIGame(MkDbGame game, MkDbQuest quest) {
            return Start("queue/startAI", game, quest);
        }

        private static bool Start(string call, MkDbGame game, MkDbQuest quest) {
            lock (sync) {
                if (QueueState != MkQueueState.Idle) {
                    return false;
                }
                QueueState = MkQueueState.Joining;
                QueueInfo = new MkQueueInfo { GameInfo = game, QuestInfo = quest };
                Send(call, new { Game = game, QuestId = quest != null ? quest.QuestId : 0 });
            }
            return true;
        }

        /** Logs a queue event of the game queued for, with the time since it was joined. */
        private static void LogQueue(string eventAction) {
            long tJoined = QueueInfo.TQueueJoined;
            GveAnalytics.LogEventQueue(QueueInfo.GameInfo, eventAction, tJoined != 0 ? MkLogin.GetServerTNow() - tJoined : 0);
        }

        /** Sends a queue call whose answer sets the queue state, unless a later call was sent meanwhile. */
        private static void Send(string call, object request) {
            int mySerial = ++serial;
            MkServerHttp.Post(call, request, (status, answer) => {
                lock (sync) {
                    if (mySerial == serial) {
                        TakeAnswer(status, answer);
                    }
                }
                if (call == "queue/heartbeat") {
                    isHeartbeatPending.Clear();
                }
            });
        }

        private static void TakeAnswer(MkServerStatus status, JObject answer) {
            if (status != MkServerStatus.OK) {
                ErrorStatus = status;
                QueueState = MkQueueState.ErrorFatal;
                return;
            }
            // The queue panel reads the state unlocked, then the game and its expiry: a game comes in before its state
            MkQueueState state = answer["QueueState"].ToObject<MkQueueState>();
            if (state != MkQueueState.Idle && answer["Game"].Type != JTokenType.Null) {
                QueueInfo.GameInfo = answer["Game"].ToObject<MkDbGame>();
                QueueInfo.TQueueJoined = (long)answer["TQueueJoined"];
                QueueInfo.TMatchExpires = (long)answer["TMatchExpires"];
            }
            QueueState = state;
            if (QueueState == MkQueueState.Idle) {
                QueueInfo = new MkQueueInfo();
            }
        }

        /** Asks the server how the queued game is doing, at most once a second. */
        public static void UnityHeartbeat() {
            lock (sync) {
                bool isWaitingForServer = QueueState != MkQueueState.Idle && QueueState != MkQueueState.Joining
                    && QueueState != MkQueueState.ErrorFatal;
                if (isWaitingForServer && MkUtil.TimeElapsedMs - tElapsedLastHeartbeat >= HeartbeatIntervalMs && !isHeartbeatPending.GetAndSet()) {
                    tElapsedLastHeartbeat = MkUtil.TimeElapsedMs;
                    Send("queue/heartbeat", null);
                }
            }
        }

        public static void AcceptMatch() {
            lock (sync) {
                LogQueue("QueueAccept");
                Send("queue/accept", null);
            }
        }

        public static void DeclineMatch() {
            lock (sync) {
                LogQueue("QueueDecline");
                Send("queue/decline", null);
            }
        }

        /** Leaves the queue at once; a join still on its way reports CancelQueue_Canceled. */
        public static void CancelQueue() {
            lock (sync) {
                if (QueueState == MkQueueState.Idle) {
                    return;
                }
                if (QueueState != MkQueueState.GameStart) { // else the game is launched, not cancelled
                    LogQueue("QueueCancel");
                }
                if (QueueState == MkQueueState.Joining) {
                    ErrorStatus = MkServerStatus.CancelQueue_Canceled;
                    QueueState = MkQueueState.ErrorFatal;
                } else {
                    QueueState = MkQueueState.Idle;
                    QueueInfo = new MkQueueInfo();
                }
                ++serial;
                MkServerHttp.Post("queue/cancel", null, null);
            }
        }

        /** Queues the signed-in user again for the game whose match another player declined: a queued quest's own game, else game. */
        public static bool RejoinQueue(MkDbGame game) {
            MkDbQuest quest;
            lock (sync) {
                quest = QueueInfo.QuestInfo;
                QueueState = MkQueueState.Idle;
            }
            IMkUser me = MkLogin.ReadClientMe();
            if (quest != null) {
                game = MkDbGame.CreateQuest(quest, me, game.ServerRegion);
            }
            game.Slots[0].UserId = me.UserId;
            return JoinQueue(game, quest);
        }

        public static MkDbGame GetReadyGame() {
            return QueueInfo.GameInfo;
        }

        /** The started game was not joined in time: leave it and the queue. */
        public static void GameReadyTimeout() {
            lock (sync) {
                QueueState = MkQueueState.ReadyTimeout;
                Send("queue/cancel", null);
            }
        }

        public static void ClearError() {
            lock (sync) {
                ErrorStatus = MkServerStatus.OK;
                QueueState = MkQueueState.Idle;
                QueueInfo = new MkQueueInfo();
            }
        }
    }
}
