// Stands in for the game's server: the HTTP API that the client's server API (MkLogin, MkStore,
// Mk.Common.Server.*) calls at MK_SERVER_URL, a POST with a JSON body per call, answered with JSON.
// Plain and in memory, no persistence, no security: users by sign-in authority and token, the product
// catalogue (Data/products.json) and purchases with gold or BP, quests (Data/quests.json) and scheduled
// events (Data/events.json) with their claims, the match queue, games and their match states, friends,
// blocks, presence, messages and recently played games. It refuses every beta unlock code; real-money
// gold is the billing stand-in's part.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mk.Common;
using Mk.Common.Json;
using Mk.Common.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Purchasing;

namespace GameServer {
    public class GameServerStandIn {
        private class User {
            public MkUser Record;
            public readonly HashSet<long> Friends = new HashSet<long>();
            /** Users this one asked to be friends */
            public readonly HashSet<long> Pending = new HashSet<long>();
            public readonly HashSet<long> Blocked = new HashSet<long>();
            public readonly List<MkDbItem> Items = new List<MkDbItem>();
            public long ItemsVersion = 1;
            /** Progress on quests and events, by QuestId */
            public readonly Dictionary<long, MkDbQuest> Quests = new Dictionary<long, MkDbQuest>();
            public long QuestsVersion = 1;
            public readonly List<MkDbMessage> Messages = new List<MkDbMessage>();
            public readonly List<long> RecentGames = new List<long>();
            public long TFirstWinReady;
            public bool Invites = true;

            public long Id { get { return Record.UserId; } }
        }

        private class QueueEntry {
            public User User;
            public MkDbGame Game;
            public MkQueueState State = MkQueueState.Queuing;
            public long TJoined;
            public long TMatchExpires;
            public bool IsAccepted;
            public List<QueueEntry> Match;
        }

        private const long SnapshotValidMs = 3600000L;
        private const long FirstWinIntervalMs = 24 * 3600000L;
        private const int NBots = 3;

        private static readonly JsonSerializer json = new JsonSerializer();

        private readonly HttpListener listener = new HttpListener();
        private readonly PhotonRelay photonRelay = new PhotonRelay();
        private readonly Dictionary<string, Func<User, JObject, JObject>> calls;
        private readonly Dictionary<long, User> users = new Dictionary<long, User>();
        private readonly Dictionary<string, User> usersByLogin = new Dictionary<string, User>();
        private readonly Dictionary<long, MkDbGame> games = new Dictionary<long, MkDbGame>();
        private readonly List<QueueEntry> queue = new List<QueueEntry>();
        private readonly List<JObject> errorReports = new List<JObject>();
        private readonly HashSet<string> goldTransactions = new HashSet<string>();
        private readonly List<MkDbProduct> products;
        private readonly List<MkDbQuest> quests;
        private readonly JArray events;
        private readonly JObject rules;
        private long nextUserId = 1000;
        private long nextGameId = 1;
        private int nextMessageId = 1;

        /** http://127.0.0.1:port/ */
        public string Url { get; private set; }
        /** New users must give a beta unlock code, which is always refused (MK_UNLOCK_CODE_REQUIRED=1 where it starts) */
        public bool UnlockCodeRequired { get; set; }
        /** How long an auto-match that allows bots waits for a human before a bot fills it */
        public int BotWaitMs { get; set; } = 10000;
        /** Where the events' schedule starts, epoch ms (a test may start one now) */
        public long TEventsStart { get; set; }
        /** How long a match found waits for the players to accept */
        public int MatchAcceptMs { get; set; } = 15000;

        private GameServerStandIn() {
            string data = Path.Combine(AppContext.BaseDirectory, "Data");
            rules = JObject.Parse(File.ReadAllText(Path.Combine(data, "products.json")));
            products = rules["Products"].ToObject<List<MkDbProduct>>();
            JToken skills = rules["Skills"];
            for (int n = (int)skills["First"]; n <= (int)skills["Last"]; n++) {
                products.Add(new MkDbProduct { ProductId = MkSkill.GetProductId(n), ItemType = MkDbProduct.MkDbItemType.Skill,
                    Gold = (int)skills["Gold"], Silver = (int)skills["Silver"],
                    Inventory = { new MkDbProduct.InventoryItem { Id = new MkDbProduct.ItemId { SkillNumber = n } } } });
            }
            quests = JsonConvert.DeserializeObject<List<MkDbQuest>>(File.ReadAllText(Path.Combine(data, "quests.json")));
            events = JArray.Parse(File.ReadAllText(Path.Combine(data, "events.json")));
            for (int i = 1; i <= NBots; i++) {
                NewUser(null).Record.Bot = true;
            }
            calls = new Dictionary<string, Func<User, JObject, JObject>> {
                { "ping", (me, req) => Answer() },
                { "login", Login },
                { "sync", (me, req) => Answer("User", me.Record, "Items", ItemsOf(me), "Quests", QuestsOf(me)) },
                { "screenName", SetScreenName },
                { "findUsers", FindUsers },
                { "welcomeBonus", WelcomeBonus },
                { "products", (me, req) => Answer("Products", new MkCloudSync<MkDbProduct>(me.Id, 1, TNow + SnapshotValidMs, products)) },
                { "buyProduct", BuyProduct },
                { "redeemGold", RedeemGold },
                { "quests/complete", CompleteQuest },
                { "quests/claim", ClaimQuest },
                { "queue/startAI", StartAIGame },
                { "queue/join", JoinQueue },
                { "queue/heartbeat", (me, req) => QueueAnswer(FindEntry(me)) },
                { "queue/accept", AcceptMatch },
                { "queue/decline", DeclineMatch },
                { "queue/cancel", CancelQueue },
                { "games/advance", AdvanceMatchState },
                { "games/invite", InviteToGame },
                { "games/inviteAccept", InviteToGameAccept },
                { "games/recent", (me, req) => Answer("Games", me.RecentGames.Select(x => games[x]).ToList()) },
                { "users/get", (me, req) => Profiles(me, req["UserIds"].ToObject<List<long>>()) },
                { "users/friends", (me, req) => Profiles(me, me.Friends.Concat(me.Pending).Concat(me.Blocked).Distinct()) },
                { "users/inviteFriend", InviteFriend },
                { "users/acceptFriend", AcceptFriend },
                { "users/block", (me, req) => { me.Blocked.Add((long)req["UserId"]); return Profiles(me, new[] { (long)req["UserId"] }); } },
                { "users/unblock", (me, req) => { me.Blocked.Remove((long)req["UserId"]); return Profiles(me, new[] { (long)req["UserId"] }); } },
                { "messages/sync", (me, req) => Answer("Messages", me.Messages) },
                { "messages/delete", DeleteMessages },
                { "errorReport", (me, req) => { errorReports.Add(req); return Answer(); } }
            };
        }

        /** Starts the server on a free port of 127.0.0.1. */
        public static GameServerStandIn Start() {
            GameServerStandIn server = new GameServerStandIn();
            server.UnlockCodeRequired = Environment.GetEnvironmentVariable("MK_UNLOCK_CODE_REQUIRED") == "1";
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server.Url = "http://127.0.0.1:" + port + "/";
            server.listener.Prefixes.Add(server.Url);
            server.listener.Start();
            new Thread(server.Serve) { IsBackground = true, Name = "GameServerStandIn" }.Start();
            return server;
        }

        public void Stop() {
            listener.Close();
        }

        private void Serve() {
            while (listener.IsListening) {
                HttpListenerContext context;
                try {
                    context = listener.GetContext();
                } catch (Exception) { // stopped
                    return;
                }
                if (context.Request.IsWebSocketRequest) {
                    photonRelay.Join(context);
                    continue;
                }
                JObject answer;
                try {
                    JObject request = JObject.Parse(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd());
                    lock (users) {
                        answer = Call(context.Request.Url.AbsolutePath.Trim('/'), request);
                    }
                } catch (Exception e) {
                    Console.Error.WriteLine("GameServerStandIn " + context.Request.Url + " threw " + e);
                    answer = Answer(MkServerStatus.ErrorCrash);
                }
                answer["TNow"] = TNow;
                byte[] body = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private JObject Call(string path, JObject request) {
            Func<User, JObject, JObject> call;
            User me = null;
            if (!calls.TryGetValue(path, out call)) {
                return Answer(MkServerStatus.ErrorUnavailable);
            }
            if (path != "login" && path != "ping" && (request["SessionUserId"] == null || !users.TryGetValue((long)request["SessionUserId"], out me))) {
                return Answer(MkServerStatus.ErrorRetry);
            }
            return call(me, request);
        }

        private static long TNow { get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); } }

        /** An answer with Status OK and these names and values */
        private static JObject Answer(params object[] namesAndValues) {
            return Answer(MkServerStatus.OK, namesAndValues);
        }

        private static JObject Answer(MkServerStatus status, params object[] namesAndValues) {
            JObject answer = new JObject { ["Status"] = (int)status };
            for (int i = 0; i < namesAndValues.Length; i += 2) {
                answer[(string)namesAndValues[i]] = namesAndValues[i + 1] != null ? JToken.FromObject(namesAndValues[i + 1], json) : JValue.CreateNull();
            }
            return answer;
        }

        private static JObject Refuse() {
            return Answer(MkServerStatus.ErrorUnavailable);
        }

        // ---- users

        private User NewUser(string login) {
            User user = new User { Record = new MkUser { UserId = nextUserId++, NGold = (int)rules["NewUserGold"], NSilver = (int)rules["NewUserSilver"],
                UnlockCodeRequired = UnlockCodeRequired, Presence = MkUserPresence.Available } };
            if (login == null) {
                user.Record.Name = "Bot" + user.Id;
            } else {
                usersByLogin[login] = user;
            }
            users[user.Id] = user;
            foreach (MkDbQuest quest in quests) {
                user.Quests[quest.QuestId] = quest;
            }
            return user;
        }

        private JObject Login(User me, JObject req) {
            string login = (string)req["Authority"] + (string)req["Token"];
            if (!usersByLogin.TryGetValue(login, out me)) {
                me = NewUser(login);
            }
            // No beta unlock code is ever valid here: a user who needs one keeps needing one.
            me.Invites = (bool)req["Invites"];
            me.Record.Presence = MkUserPresence.Available;
            return Answer("User", me.Record);
        }

        private JObject SetScreenName(User me, JObject req) {
            string name = (string)req["Name"];
            if (!MkUser.IsValidScreenName(name) || users.Values.Any(x => x != me && string.Equals(x.Record.Name, name, StringComparison.OrdinalIgnoreCase))) {
                return Refuse();
            }
            me.Record.Name = name;
            return Answer("User", me.Record);
        }

        private static MkUser PublicRecord(User user) {
            return new MkUser { UserId = user.Id, Name = user.Record.Name, Bot = user.Record.Bot, League = user.Record.League };
        }

        private JObject FindUsers(User me, JObject req) {
            string search = (string)req["Search"];
            return Answer("Users", users.Values.Where(x => string.Equals(x.Record.Name, search, StringComparison.OrdinalIgnoreCase)).Select(PublicRecord).ToList());
        }

        private JObject WelcomeBonus(User me, JObject req) {
            User referrer;
            if (me.Record.ReferrerUserId != 0 || !users.TryGetValue((long)req["ReferrerUserId"], out referrer) || referrer == me || referrer.Record.Bot) {
                return Refuse();
            }
            me.Record.ReferrerUserId = referrer.Id;
            Earn(me, (int)rules["WelcomeBonusBP"]);
            int referralBP = (int)rules["ReferralBP"];
            Earn(referrer, referralBP);
            referrer.Record.ReferralCount++;
            referrer.Record.ReferralBP += referralBP;
            Send(referrer, me, MkDbMessage.MkMessageType.RewardPlay, new MkReferralInfo { Name = me.Record.Name, AwardBP = referralBP });
            return Answer("User", me.Record);
        }

        private static void Earn(User user, int bp) {
            user.Record.NSilver += bp;
            user.Record.silverTotal += bp;
        }

        private MkUserProfile ProfileOf(User me, User user) {
            return new MkUserProfile { UserId = user.Id, Name = user.Record.Name, Bot = user.Record.Bot, League = user.Record.League,
                Presence = user.Record.Presence, IsFriend = me.Friends.Contains(user.Id), IsFriendPending = me.Pending.Contains(user.Id),
                IsBlocked = me.Blocked.Contains(user.Id) };
        }

        private JObject Profiles(User me, IEnumerable<long> userIds) {
            return Answer("Profiles", userIds.Where(users.ContainsKey).Select(x => ProfileOf(me, users[x])).ToList());
        }

        private JObject InviteFriend(User me, JObject req) {
            User friend;
            if (!users.TryGetValue((long)req["UserId"], out friend) || friend == me || friend.Record.Bot || friend.Blocked.Contains(me.Id)) {
                return Refuse();
            }
            me.Pending.Add(friend.Id);
            Send(friend, me, MkDbMessage.MkMessageType.FriendRequest, null);
            return Profiles(me, new[] { friend.Id });
        }

        private JObject AcceptFriend(User me, JObject req) {
            User inviter;
            if (!users.TryGetValue((long)req["UserId"], out inviter) || !inviter.Pending.Remove(me.Id)) {
                return Refuse();
            }
            inviter.Friends.Add(me.Id);
            me.Friends.Add(inviter.Id);
            Send(inviter, me, MkDbMessage.MkMessageType.FriendAccepted, null);
            return Profiles(me, new[] { inviter.Id });
        }

        // ---- messages

        private void Send(User to, User from, MkDbMessage.MkMessageType type, object data) {
            to.Messages.Add(new MkDbMessage { MessageId = nextMessageId++, MessageType = type, FromUserId = from.Id, FromName = from.Record.Name,
                Data = data != null ? JsonConvert.SerializeObject(data) : null });
        }

        private JObject DeleteMessages(User me, JObject req) {
            List<int> ids = req["MessageIds"].ToObject<List<int>>();
            me.Messages.RemoveAll(x => ids.Contains(x.MessageId));
            return Answer();
        }

        // ---- store

        private MkCloudSync<MkDbItem> ItemsOf(User user) {
            return new MkCloudSync<MkDbItem>(user.Id, user.ItemsVersion, TNow + SnapshotValidMs, user.Items);
        }

        private JObject BuyProduct(User me, JObject req) {
            MkDbProduct product = products.FirstOrDefault(x => x.ProductId == (string)req["ProductId"]);
            if (product == null || (product.ItemType != MkDbProduct.MkDbItemType.Boost && me.Items.Any(x => x.ProductId == product.ProductId))) {
                return Refuse();
            }
            MkDbProduct.Price price = product.GetPrice(TNow);
            bool withGold = (bool)req["WithGold"];
            int cost = withGold ? price.Gold : price.Silver;
            int balance = withGold ? me.Record.NGold : me.Record.NSilver;
            if (!price.IsFree && (cost == 0 || balance < cost)) {
                return Refuse();
            }
            if (withGold) {
                me.Record.NGold -= cost;
            } else {
                me.Record.NSilver -= cost;
            }
            me.Items.Add(new MkDbItem { ProductId = product.ProductId, TExpires = product.ExpirationDurationMs != 0 ? TNow + product.ExpirationDurationMs : 0 });
            me.ItemsVersion++;
            Progress(me, product.ItemType == MkDbProduct.MkDbItemType.Character ? (Func<MkDbQuest, bool>)(q => q.QuestType == MkDbQuestType.UnlockHero)
                : q => q.QuestAction == MkDbQuestAction.GotoChangeSkills && product.ItemType == MkDbProduct.MkDbItemType.Skill);
            return Answer("User", me.Record, "Items", ItemsOf(me), "Quests", QuestsOf(me));
        }

        /** A gold pack the platform store (the billing stand-in) answered as paid is credited, once per transaction. */
        private JObject RedeemGold(User me, JObject req) {
            JToken pack = rules["GoldProducts"].FirstOrDefault(x => (string)x["ProductId"] == (string)req["ProductId"]);
            if (pack == null || !StoreController.IsPaid((string)req["ProductId"], (string)req["TransactionId"]) || !goldTransactions.Add((string)req["TransactionId"])) {
                return Refuse();
            }
            me.Record.NGold += (int)pack["Gold"] + (int)pack["Bonus"];
            return Answer("User", me.Record);
        }

        // ---- quests and events

        /** The user's quests, and the events now running and the next ones, each with the user's progress */
        private MkCloudSync<MkDbQuest> QuestsOf(User user) {
            List<MkDbQuest> list = user.Quests.Values.Where(x => MkDbQuest.GetCategory(x.QuestType) != MkDbQuestCategory.Event).ToList();
            foreach (JToken rule in events) {
                long every = (long)rule["EveryHours"] * 3600000L;
                long duration = (long)rule["DurationHours"] * 3600000L;
                for (long tStart = TEventsStart + (TNow - TEventsStart) / every * every; tStart < TNow + 3 * every; tStart += every) {
                    MkDbQuest progress;
                    user.Quests.TryGetValue(tStart, out progress);
                    list.Add(progress ?? new MkDbQuest(tStart, rule["QuestType"].ToObject<MkDbQuestType>(), (int)rule["NRepeats"], 0, false, tStart,
                        tStart + duration, null, rule["Awards"].ToObject<List<MkDbAward>>()));
                }
            }
            return new MkCloudSync<MkDbQuest>(user.Id, user.QuestsVersion, TNow + SnapshotValidMs, list.Where(x => !x.IsExpired(TNow)).ToList());
        }

        private MkDbQuest FindQuest(User user, long questId) {
            return QuestsOf(user).Data.FirstOrDefault(x => x.QuestId == questId);
        }

        private static MkDbQuest WithProgress(MkDbQuest q, int nCompleted, bool isClaimed) {
            return new MkDbQuest(q.QuestId, q.QuestType, q.NRepeats, nCompleted, isClaimed, q.TStart, q.TExpires, q.Extras, q.Awards);
        }

        /** One more repeat done of each active quest that counts */
        private void Progress(User user, Func<MkDbQuest, bool> counts) {
            foreach (MkDbQuest quest in QuestsOf(user).Data.Where(x => x.IsActive(TNow) && !x.IsCompleted && counts(x))) {
                user.Quests[quest.QuestId] = WithProgress(quest, quest.NCompleted + 1, quest.IsClaimed);
                user.QuestsVersion++;
            }
        }

        private JObject CompleteQuest(User me, JObject req) {
            MkDbQuest quest = FindQuest(me, (long)req["QuestId"]);
            if (quest == null || quest.QuestAction != MkDbQuestAction.GiveHint || quest.IsCompleted || !quest.IsActive(TNow)) {
                return Refuse();
            }
            Progress(me, x => x.QuestId == quest.QuestId);
            return Answer("Quests", QuestsOf(me));
        }

        private JObject ClaimQuest(User me, JObject req) {
            MkDbQuest quest = FindQuest(me, (long)req["QuestId"]);
            if (quest == null || !quest.IsCompleted || quest.IsClaimed) {
                return Refuse();
            }
            foreach (MkDbAward award in quest.Awards) {
                if (award.IsGold) {
                    me.Record.NGold += award.Quantity;
                } else {
                    Earn(me, award.Quantity);
                }
            }
            me.Quests[quest.QuestId] = WithProgress(quest, quest.NCompleted, true);
            me.QuestsVersion++;
            return Answer("User", me.Record, "Quests", QuestsOf(me));
        }

        // ---- queue and games

        private MkDbGame NewGame(MkDbGame game) {
            game.GameId = nextGameId++;
            game.RoomName = "Game" + game.GameId;
            game.TGameStart = TNow;
            games[game.GameId] = game;
            return game;
        }

        private void AddToRecentlyPlayed(MkDbGame game) {
            foreach (MkPlayerSlot slot in game.Slots.Where(x => users.ContainsKey(x.UserId))) {
                users[slot.UserId].RecentGames.Add(game.GameId);
            }
        }

        private JObject StartAIGame(User me, JObject req) {
            MkDbGame game = NewGame(req["Game"].ToObject<MkDbGame>());
            game.QuestId = (long)req["QuestId"];
            AddToRecentlyPlayed(game);
            return QueueAnswer(new QueueEntry { User = me, Game = game, State = MkQueueState.GameStart, TJoined = TNow });
        }

        private QueueEntry FindEntry(User user) {
            QueueEntry entry = queue.FirstOrDefault(x => x.User == user);
            MatchQueue();
            return entry;
        }

        private static JObject QueueAnswer(QueueEntry entry) {
            return entry == null ? Answer("QueueState", MkQueueState.Idle, "Game", null) :
                Answer("QueueState", entry.State, "Game", entry.Game, "TQueueJoined", entry.TJoined, "TMatchExpires", entry.TMatchExpires);
        }

        private JObject JoinQueue(User me, JObject req) {
            LeaveQueue(me);
            MkDbGame game = req["Game"].ToObject<MkDbGame>();
            game.QuestId = (long)req["QuestId"];
            QueueEntry entry = new QueueEntry { User = me, Game = game, TJoined = TNow };
            queue.Add(entry);
            MatchQueue();
            return QueueAnswer(entry);
        }

        /** Ends matches not accepted in time, pairs invited players with each other, auto-matches with each other, and with bots where the game allows and none came. */
        private void MatchQueue() {
            foreach (QueueEntry entry in queue) {
                if (entry.Match != null && entry.State != MkQueueState.GameStart && TNow > entry.TMatchExpires) {
                    foreach (QueueEntry e in entry.Match) {
                        e.State = e.IsAccepted ? MkQueueState.MatchDeclined : MkQueueState.Abandoned;
                        e.Match = null;
                    }
                }
            }
            List<QueueEntry> waiting = queue.Where(x => x.State == MkQueueState.Queuing).ToList();
            foreach (QueueEntry entry in waiting.Where(x => x.Match == null)) {
                QueueEntry other = waiting.FirstOrDefault(x => x != entry && x.Match == null && IsMatch(entry, x));
                if (other != null) {
                    MkDbGame game = entry.Game.GameId != 0 ? games[entry.Game.GameId] : NewMatchedGame(entry, other);
                    List<QueueEntry> match = new List<QueueEntry> { entry, other };
                    foreach (QueueEntry e in match) {
                        e.Match = match;
                        e.Game = game;
                        e.State = MkQueueState.MatchFound;
                        e.TMatchExpires = TNow + MatchAcceptMs;
                    }
                } else if (entry.Game.GameId == 0 && entry.Game.IsFlagSet(MkDbGame.MkGameFlags.GameFlagAllowBots) && TNow - entry.TJoined >= BotWaitMs) {
                    User bot = users.Values.First(x => x.Record.Bot);
                    entry.Game.Slots[1] = new MkPlayerSlot(bot.Id, MkPlayerSlot.MkMatchType.Bot);
                    entry.Game = NewGame(entry.Game);
                    entry.Game.ResolveWildcardMatchParameters();
                    entry.State = MkQueueState.GameStart;
                    AddToRecentlyPlayed(entry.Game);
                }
            }
        }

        private static bool IsMatch(QueueEntry a, QueueEntry b) {
            if (a.Game.GameId != 0 || b.Game.GameId != 0) {
                return a.Game.GameId == b.Game.GameId;
            }
            return a.Game.IsMatched && b.Game.IsMatched && !a.User.Blocked.Contains(b.User.Id) && !b.User.Blocked.Contains(a.User.Id)
                && (a.Game.NUnitsPerTeam == b.Game.NUnitsPerTeam || a.Game.NUnitsPerTeam == -1 || b.Game.NUnitsPerTeam == -1);
        }

        private MkDbGame NewMatchedGame(QueueEntry a, QueueEntry b) {
            MkDbGame game = JsonConvert.DeserializeObject<MkDbGame>(JsonConvert.SerializeObject(a.Game));
            game.Slots[1].UserId = b.User.Id;
            if (game.NUnitsPerTeam == -1) {
                game.NUnitsPerTeam = b.Game.NUnitsPerTeam;
            }
            game.ResolveWildcardMatchParameters();
            return NewGame(game);
        }

        private JObject AcceptMatch(User me, JObject req) {
            QueueEntry entry = FindEntry(me);
            if (entry == null || entry.State != MkQueueState.MatchFound) {
                return QueueAnswer(entry);
            }
            entry.IsAccepted = true;
            entry.State = MkQueueState.MatchFoundWaiting;
            if (entry.Match.All(x => x.IsAccepted)) {
                entry.Game.TGameStart = TNow;
                AddToRecentlyPlayed(entry.Game);
                foreach (QueueEntry e in entry.Match) {
                    e.State = MkQueueState.GameStart;
                }
            }
            return QueueAnswer(entry);
        }

        private JObject DeclineMatch(User me, JObject req) {
            QueueEntry entry = FindEntry(me);
            if (entry != null && entry.Match != null) {
                EndMatch(entry);
                entry.State = MkQueueState.Declined;
            }
            return QueueAnswer(entry);
        }

        /** The others of a match not started go to MatchDeclined. */
        private static void EndMatch(QueueEntry entry) {
            if (entry.Match != null && entry.State != MkQueueState.GameStart) {
                foreach (QueueEntry other in entry.Match.Where(x => x != entry)) {
                    other.State = MkQueueState.MatchDeclined;
                    other.Match = null;
                }
            }
            entry.Match = null;
        }

        private void LeaveQueue(User me) {
            foreach (QueueEntry entry in queue.Where(x => x.User == me)) {
                EndMatch(entry);
            }
            queue.RemoveAll(x => x.User == me);
        }

        private JObject CancelQueue(User me, JObject req) {
            LeaveQueue(me);
            return QueueAnswer(null);
        }

        private JObject InviteToGame(User me, JObject req) {
            MkDbGame game = req["Game"].ToObject<MkDbGame>();
            User friend;
            if (!users.TryGetValue(game.Slots[1].UserId, out friend) || friend.Blocked.Contains(me.Id) || !friend.Invites) {
                return Answer(MkServerStatus.ErrorGameNotAvailable);
            }
            NewGame(game);
            Send(friend, me, MkDbMessage.MkMessageType.GameInvite, game);
            return Answer("Game", game);
        }

        private JObject InviteToGameAccept(User me, JObject req) {
            MkDbGame game;
            if (!games.TryGetValue((long)req["GameId"], out game)) {
                return Answer(MkServerStatus.ErrorGameNotAvailable);
            }
            User inviter = users[game.Slots[0].UserId];
            if (!queue.Any(x => x.User == inviter && x.Game.GameId == game.GameId)) {
                Send(inviter, me, MkDbMessage.MkMessageType.GameInviteAccepted, game);
            }
            return Answer();
        }

        /** The user's state in the game moves on; its awards are reckoned while pending and paid when complete. */
        private JObject AdvanceMatchState(User me, JObject req) {
            MkDbGame game;
            if (!games.TryGetValue((long)req["GameId"], out game)) {
                return Answer(MkServerStatus.ErrorGameNotAvailable);
            }
            MkPlayerSlot slot = game.Slots.First(x => x.UserId == me.Id);
            int state = (int)req["MatchState"];
            bool isVictory = state == MkMatchState.AwardPending || state == MkMatchState.AwardComplete;
            if (slot.MatchState < MkMatchState.AwardComplete && state >= slot.MatchState) {
                if (slot.MatchState < MkMatchState.AwardPending && state >= MkMatchState.AwardPending) { // the game is over
                    me.Record.IsFirstAutoMatchWon |= isVictory && game.IsMatched;
                    Progress(me, q => (q.QuestId == game.QuestId || q.QuestType.ToString().StartsWith("Play")
                        || (isVictory && (q.QuestType.ToString().StartsWith("Win") || q.QuestType == MkDbQuestType.TutorialWin1Game)))
                        && (q.NUnitsPerTeam == -1 || q.NUnitsPerTeam == game.NUnitsPerTeam));
                }
                slot.MatchState = state;
                me.Record.Presence = state >= MkMatchState.AwardPending ? MkUserPresence.Available : game.IsAI ? MkUserPresence.InGameVsAI : MkUserPresence.InGamePvP;
                if (state == MkMatchState.AwardPending || state == MkMatchState.AwardNoneCompletePending) {
                    Award(me, game, slot, isVictory);
                } else if (state >= MkMatchState.AwardComplete) {
                    Earn(me, slot.AwardTotalEarned);
                    me.TFirstWinReady = slot.AwardFirstWin > 0 ? TNow + FirstWinIntervalMs : me.TFirstWinReady;
                }
            }
            MkDbGame mine = JsonConvert.DeserializeObject<MkDbGame>(JsonConvert.SerializeObject(game));
            mine.SelfMatchState = slot.MatchState;
            return Answer("Game", mine, "User", me.Record, "Quests", QuestsOf(me));
        }

        private void Award(User me, MkDbGame game, MkPlayerSlot slot, bool isVictory) {
            MkDbItem boost = me.Items.Where(x => x.ProductId.StartsWith("Boost") && x.TExpires > TNow).OrderBy(x => x.TExpires).LastOrDefault();
            slot.AwardBase = game.IsTutorial ? 0 : (int)rules[isVictory ? "AwardWinBP" : "AwardLossBP"];
            slot.AwardFirstWin = isVictory && game.IsMatched && !game.IsTutorial && TNow >= me.TFirstWinReady ? (int)rules["AwardFirstWinBP"] : 0;
            slot.AwardIsBoosted = boost != null;
            slot.AwardTotalBoost = boost != null ? slot.AwardBase : 0;
            slot.AwardTBoostExpires = boost != null ? boost.TExpires : 0;
            slot.AwardTFirstWinReady = me.TFirstWinReady;
        }
    }
}
