using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Mk.Common.Json;
using Mk.Common.Server;
using Newtonsoft.Json.Linq;

namespace Mk.Common {
    /** Sign-in and the user's session with the game server. Results are called back on a worker thread. */
    public static class MkLogin {
        public delegate void MkLoginOnResult(bool success);
        public delegate void MkLoginOnDone();
        public delegate void MkUnityQueuedAction();

        private const string RandomNamePrefix = "Player";
        private static readonly Regex randomName = new Regex("^" + RandomNamePrefix + "[0-9]{4}$");

        private static readonly MkLog log = new MkLog(typeof(MkLogin));
        private static readonly List<MkLoginAuthority> authorities = new List<MkLoginAuthority>();
        private static readonly MkAtomicBool isFirstLoginStarted = new MkAtomicBool(false);
        private static IMkGameController gameController;
        private static MkUser clientMe;
        private static string betaUnlockCode;

        /** Server time minus local time, ms; set by each answer */
        private static long dtServer;
        private static bool isServerTimeSet;

        public static void RegisterGameController(IMkGameController controller) {
            gameController = controller;
        }

        /** Starts each authority; once all have initialised the game controller starts the first login. */
        public static void RegisterLoginAuthorities(List<MkLoginAuthority> newAuthorities) {
            lock (authorities) {
                authorities.AddRange(newAuthorities);
            }
            foreach (MkLoginAuthority authority in newAuthorities) {
                authority.Init(true);
            }
            OnAuthorityInitDone();
        }

        internal static void OnAuthorityInitDone() {
            if (IsAllLoginAuthoritiesInitialized() && gameController != null && !isFirstLoginStarted.GetAndSet()) {
                gameController.StartFirstLogin();
            }
        }

        public static bool IsAllLoginAuthoritiesInitialized() {
            lock (authorities) {
                return authorities.All(x => x.IsInitialized);
            }
        }

        public static bool IsAuthorityLoggedIn() {
            return FindLoggedInAuthority() != null;
        }

        private static MkLoginAuthority FindLoggedInAuthority() {
            lock (authorities) {
                return authorities.FirstOrDefault(x => x.IsInitialized && x.GetAccessToken() != null);
            }
        }

        public static MkLoginAuthority FindAuthority(string key) {
            lock (authorities) {
                return authorities.FirstOrDefault(x => x.GetAuthority() == key);
            }
        }

        public static IMkUser ReadClientMe() {
            return clientMe;
        }

        public static void WriteClientMe(MkUser user) {
            clientMe = user;
        }

        /** Server time in epoch ms, 0 until the server has answered */
        public static long GetServerTNow() {
            return isServerTimeSet ? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + dtServer : 0;
        }

        internal static void SetServerTNow(long tServer) {
            dtServer = tServer - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            isServerTimeSet = true;
        }

        public static long GetAccountLockoutTRemaining() {
            MkUser me = clientMe;
            return me != null ? Math.Max(0, me.TLockedUntil - GetServerTNow()) : 0;
        }

        public static bool IsItemInventoryCurrent(IMkUser user) {
            MkCloudSync<MkDbItem> items = MkStore.GetItemInventorySnapshot();
            return items != null && items.UserId == user.UserId && !items.IsInvalid();
        }

        /** Signs in to the server with the signed-in authority's token; the server makes a new user the first time. */
        public static void Login(bool force, Action<MkServerStatus> onDone) {
            MkLoginAuthority authority = FindLoggedInAuthority();
            if (authority == null) {
                log.Warn("Login no authority logged in");
                onDone(MkServerStatus.ErrorRetry);
                return;
            }
            string unlockCode = betaUnlockCode;
            betaUnlockCode = null;
            MkServerHttp.Post("login", new { Authority = authority.GetAuthority(), Token = authority.GetAccessToken(),
                UnlockCode = unlockCode,
                Notifications = MkSettings.Notifications, Invites = MkSettings.Invites }, MkServerHttp.StatusOnly(onDone));
        }

        /** Brings the user, items and quests up to date. */
        public static void Sync(bool force, Action<MkServerStatus> onDone) {
            MkServerHttp.Post("sync", null, MkServerHttp.StatusOnly(onDone));
        }

        /** ErrorUnavailable when another user has the name. */
        public static void SetScreenName(string newScreenName, Action<MkServerStatus> onDone) {
            MkServerHttp.Post("screenName", new { Name = newScreenName }, MkServerHttp.StatusOnly(onDone));
        }

        /** Sent with the next Login. */
        public static void SetBetaUnlockCode(string code) {
            betaUnlockCode = code;
        }

        public static string GetRandomName() {
            return RandomNamePrefix + MkUtil.RandomInt(10000).ToString("0000");
        }

        public static bool IsRandomName(string name) {
            return name != null && randomName.IsMatch(name);
        }

        /** Users by screen name or e-mail; an empty list when none or on error. */
        public static void FindUsers(string searchString, Action<List<MkUser>> onDone) {
            MkServerHttp.Post("findUsers", new { Search = searchString }, (status, answer) =>
                onDone(status == MkServerStatus.OK ? answer["Users"].ToObject<List<MkUser>>() : new List<MkUser>()));
        }

        /** Names the user who referred this one; both earn BP. */
        public static void WelcomeBonus(MkUser referrer, Action<MkServerStatus> onDone) {
            MkServerHttp.Post("welcomeBonus", new { ReferrerUserId = referrer.UserId }, MkServerHttp.StatusOnly(onDone));
        }
    }
}
