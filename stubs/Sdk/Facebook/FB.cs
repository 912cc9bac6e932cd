// Stands in for the Facebook SDK for Unity (Facebook.Unity): FB.Init calls back at once, logging in
// signs in at once as the account named by USER with a token made from it, and the Graph API answers
// "me" for the signed-in account. As the SDK keeps its token on the device, the token is kept in the file
// "facebook-token" under Application.persistentDataPath: written at sign-in, read at FB.Init and at a
// restart (PlayerLoop.Reset) while it is USER's and not expired, removed at LogOut. A start as another
// account begins signed out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Facebook.Unity {
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod {
        GET
    }

    public interface IResult {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult {
    }

    public interface IGraphResult : IResult {
    }

    public class AccessToken {
        /** How long a token made at sign-in stays valid. */
        private static readonly TimeSpan Lifetime = TimeSpan.FromDays(60);

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public DateTime ExpirationTime { get; private set; }

        internal static string StoredPath {
            get { return Path.Combine(UnityEngine.Application.persistentDataPath, "facebook-token"); }
        }

        internal AccessToken(string userId) : this(userId, DateTime.UtcNow + Lifetime) {
        }

        private AccessToken(string userId, DateTime expirationTime) {
            UserId = userId;
            TokenString = Sdk.SignIn.Token("fb", userId);
            ExpirationTime = expirationTime;
        }

        /** Keeps the token on the device. */
        internal void Store() {
            File.WriteAllLines(StoredPath, new[] { UserId, ExpirationTime.ToString("o", CultureInfo.InvariantCulture) });
        }

        /** The token kept on the device, while it is USER's and not expired; else null. */
        internal static AccessToken Stored() {
            if (!File.Exists(StoredPath)) {
                return null;
            }
            string[] lines = File.ReadAllLines(StoredPath);
            DateTime expirationTime = DateTime.Parse(lines[1], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return lines[0] == Sdk.SignIn.User && expirationTime > DateTime.UtcNow ? new AccessToken(lines[0], expirationTime) : null;
        }
    }

    public sealed class FB {
        static FB() {
            // The game initialises the SDK once a process (GveGameController), so a new run reads the token
            // kept on the device, as a new process's FB.Init does.
            UnityEngine.PlayerLoop.Resetting += () => AccessToken.CurrentAccessToken = AccessToken.Stored();
        }

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn {
            get { return AccessToken.CurrentAccessToken != null && AccessToken.CurrentAccessToken.ExpirationTime > DateTime.UtcNow; }
        }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null) {
            IsInitialized = true;
            AccessToken.CurrentAccessToken = AccessToken.Stored();
            onInitComplete?.Invoke();
        }

        /** Signs in as the account named by USER; an error when FB is not initialised or USER is not set. */
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) {
            string user = Sdk.SignIn.User;
            Result result;
            if (!IsInitialized) {
                result = new Result("FB.Init has not been called");
            } else if (user == null) {
                result = new Result("no account: USER is not set");
            } else {
                AccessToken.CurrentAccessToken = new AccessToken(user);
                AccessToken.CurrentAccessToken.Store();
                result = new Result(new Dictionary<string, object> {
                    { "user_id", user }, { "access_token", AccessToken.CurrentAccessToken.TokenString }
                });
            }
            callback?.Invoke(result);
        }

        public static void LogOut() {
            AccessToken.CurrentAccessToken = null;
            File.Delete(AccessToken.StoredPath);
        }

        /** Answers the query "me" (the signed-in account's id and first name) with GET. */
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null) {
            Result result;
            if (!IsLoggedIn) {
                result = new Result("not logged in");
            } else if (query != "me") {
                result = new Result("unknown path " + query);
            } else {
                string user = AccessToken.CurrentAccessToken.UserId;
                result = new Result(new Dictionary<string, object> { { "id", user }, { "first_name", user } });
            }
            callback?.Invoke(result);
        }

        private sealed class Result : ILoginResult, IGraphResult {
            public string Error { get; private set; }
            public bool Cancelled { get { return false; } }
            public string RawResult { get; private set; }
            public IDictionary<string, object> ResultDictionary { get; private set; }

            public Result(string error) {
                Error = error;
                RawResult = JsonSerializer.Serialize(new Dictionary<string, string> { { "error", error } });
            }

            public Result(IDictionary<string, object> data) {
                ResultDictionary = data;
                RawResult = JsonSerializer.Serialize(data);
            }
        }
    }
}
