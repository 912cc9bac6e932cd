/*
 * Fans each analytics call out to every registered Service. Every dispatch goes through
 * StartedServices, which, under the lock, lets each service check its init and then returns a
 * snapshot that the caller loops over outside the lock. A service starts at most once: on the
 * first dispatch after a signed-in user with a set id is known. LogScreen also stores the title
 * that services read back. LogFunnel drops repeated steps through a shared set.
 */
using System.Collections.Generic;
using System.Text;

namespace Mk.Common.Gve {
    /**
     * The game's analytics: every log call goes to each registered Service (Unity Analytics,
     * Flurry …). A service starts once a signed-in user is known, with that user's id, and sends
     * only after it reports its init done.
     */
    public static class GveAnalytics {
        private static readonly List<Service> services = new List<Service>();
        /// <summary>
        /// Null until the first LogScreen call; after that, every service reads the latest title
        /// through CurrentScreenTitle.
        /// </summary>
        private static string currentScreenTitle;
        /// <summary>
        /// LogFunnel adds each step under this set's lock, and no member of the class removes one,
        /// so a step is sent at most once.
        /// </summary>
        private static readonly HashSet<FunnelEvents> loggedFunnelSteps = new HashSet<FunnelEvents>();

        /**
         * Steps of the funnels: Login (Log…), Tutorial (Tut…), Assisted (Assisted…) and Battle
         * (the rest).
         */
        public enum FunnelEvents {
            /// <summary>
            /// The name prefixes matter because LogFunnel picks the funnel from the step's name as
            /// a string, so renaming a member can move it to another funnel.
            /// </summary>
            LoginReady, LogIn,
            TutTeamSelectStart, TutCombatStart, TutAttack, TutFirstKill, TutSecondKill,
            TutDrop2, TutDrop3, TutDrop4, TutDrop5, Tutorial1BattleWin, Tutorial1BattleLoss, FunnelTutorialEnd,
            AssistedTutStart, AssistedKill1, AssistedKill2, AssistedMiss1,
            AssistedDarkKnightKill1, AssistedDarkKnightKill2, AssistedDarkKnightKill3,
            /// <summary>
            /// Tutorial2BattleWin and Tutorial2BattleLoss also start with "Tut", but LogFunnel
            /// tests "Tutorial2" first, so they go to Assisted.
            /// </summary>
            AssistedWarlockKill1, AssistedWarlockKill3, Tutorial2BattleWin, Tutorial2BattleLoss,
            /// <summary>
            /// From here on, no name matches a tested prefix, so every step falls to Battle.
            /// </summary>
            NormalTeamSelectStart, NormalCombatStart, PvPTeamSelectStart, PvPCombatStart,
            BattleWinPvp, BattleWinPve, BattleLossPvp, BattleLossPve,
        }

        /** One analytics back end. */
        public abstract class Service {
            /// <summary>
            /// Set before DoInit runs, so DoInit is called at most once, even if it throws or never
            /// calls OnInitDone.
            /// </summary>
            private bool isInitStarted;

            /** Set once the back end has started, see OnInitDone. */
            public bool IsEnabled { get; private set; }

            public bool IsTester { get; private set; }

            public string CurrentScreenTitle { get { return currentScreenTitle; } }

            /// <summary>
            /// Runs on every dispatch. It does nothing until a user with a set id is read, and
            /// starts init only the first time.
            /// </summary>
            internal void CheckInit() {
                IMkUser me = MkLogin.ReadClientMe();
                if (!isInitStarted && me != null && me.IsUserIdSet) {
                    isInitStarted = true;
                    IsTester = me.IsTester;
                    DoInit(me.UserId.ToString());
                }
            }

            /// <summary>
            /// Receives the user id as text. An implementation calls OnInitDone when its back end
            /// is ready, which may happen later.
            /// </summary>
            protected abstract void DoInit(string userId);

            protected void OnInitDone() {
                IsEnabled = true;
            }

            public abstract void DoHeartbeat();
            public abstract void LogScreen(string title);
            public abstract void LogEvent(string eventCategory, string eventAction, string eventLabel, long value);
            public abstract void LogCurrencyPurchase(MkProductIAP iapProduct, string iapTransactionId);
            public abstract void LogEventCharacter(IEnumerable<MkCharacter> characters, string eventAction, long value);
            public abstract void DoLogFunnel(string funnelName, string stepName);

            /// <summary>
            /// Empty by default, so a service that does not override it ignores queue events; the
            /// same holds for product purchases below.
            /// </summary>
            public virtual void LogEventQueue(MkDbGame gameInfo, string eventAction, long tElapsedMs) {
            }

            public virtual void LogEventProductPurchase(MkDbProduct product, MkDbProduct.Price price, bool payWithGold) {
            }

            /** Appends the kind of game and its size, e.g. "PvP 2x3". */
            public void AppendGameInfo(StringBuilder sb, MkDbGame gameInfo) {
                sb.Append(GameKind(gameInfo)).Append(' ').Append(gameInfo.NPlayers).Append('x').Append(gameInfo.NUnitsPerPlayer);
            }
        }

        /// <summary>
        /// Adds to the services already registered. Registering the same service twice makes it
        /// receive every call twice.
        /// </summary>
        public static void RegisterServices(List<Service> newServices) {
            lock (services) {
                services.AddRange(newServices);
            }
        }

        private static Service[] StartedServices() {
            lock (services) {
                // Init is checked inside the lock, so two threads cannot both start the same
                // service.
                services.ForEach(x => x.CheckInit());
                // A copy is returned, so callers loop without holding the lock and a later
                // registration cannot disturb their loop.
                return services.ToArray();
            }
        }

        private static string GameKind(MkDbGame gameInfo) {
            return gameInfo.IsTutorial ? "Tutorial" : gameInfo.IsPvP ? "PvP" : "PvE";
        }

        public static void Heartbeat() {
            foreach (var service in StartedServices()) service.DoHeartbeat();
        }

        public static void LogScreen(string screen) {
            // Stored before dispatch, so services already see the new title during their own
            // LogScreen.
            currentScreenTitle = screen;
            foreach (var service in StartedServices()) service.LogScreen(screen);
        }

        /** The screen of a game, e.g. "PvP/Battle" for "/Battle". */
        public static void LogScreenGame(MkDbGame gameInfo, string screen) {
            LogScreen(GameKind(gameInfo) + screen);
        }

        public static void LogEvent(string eventCategory, string eventAction, string eventLabel, long value) {
            foreach (var service in StartedServices()) service.LogEvent(eventCategory, eventAction, eventLabel, value);
        }

        public static void LogEventGame(MkDbGame gameInfo, string eventAction) {
            LogEvent("Game", eventAction, GameKind(gameInfo), 1);
        }

        public static void LogEventQuestLaunch(MkDbQuest quest) {
            LogEvent("Quest", "Launch", quest.QuestType.ToString(), 1);
        }

        public static void LogEventQuestAward(MkDbQuest quest) {
            LogEvent("Quest", "Award", quest.QuestType.ToString(), 1);
        }

        public static void LogCurrencyPurchase(MkProductIAP iapProduct, string iapTransactionId) {
            foreach (var service in StartedServices()) service.LogCurrencyPurchase(iapProduct, iapTransactionId);
        }

        /** A queue event of the game (e.g. "QueueJoin"), with the time spent in the queue. */
        public static void LogEventQueue(MkDbGame gameInfo, string eventAction, long tElapsedMs) {
            foreach (var service in StartedServices()) service.LogEventQueue(gameInfo, eventAction, tElapsedMs);
        }

        public static void LogEventProductPurchase(MkDbProduct product, MkDbProduct.Price price, bool payWithGold) {
            foreach (var service in StartedServices()) service.LogEventProductPurchase(product, price, payWithGold);
        }

        public static void LogEventCharacter(IEnumerable<MkCharacter> characters, string eventAction, long value) {
            foreach (var service in StartedServices()) service.LogEventCharacter(characters, eventAction, value);
        }

        /** Logs each step once a run; callers may report a step every frame while it holds. */
        public static void LogFunnel(FunnelEvents step) {
            lock (loggedFunnelSteps) {
                // Add returns false for a step that is already in the set, so a repeat returns
                // here before any service is touched.
                if (!loggedFunnelSteps.Add(step)) {
                    return;
                }
            }
            string stepName = step.ToString();
            // Example: AssistedKill1 and Tutorial2BattleWin give "Assisted", TutAttack and
            // FunnelTutorialEnd give "Tutorial", LogIn gives "Login", and BattleWinPvp gives
            // "Battle".
            string funnelName = stepName.StartsWith("Log") ? "Login"
                : stepName.StartsWith("Assisted") || stepName.StartsWith("Tutorial2") ? "Assisted"
                : stepName.StartsWith("Tut") || step == FunnelEvents.FunnelTutorialEnd ? "Tutorial"
                : "Battle";
            // The step was already marked as logged, so if no service has started yet, it is not
            // sent again later.
            foreach (var service in StartedServices()) service.DoLogFunnel(funnelName, stepName);
        }
    }
}
