// Stands in for Google Play Games for Unity (GooglePlayGames, GooglePlayGames.BasicApi): signing in
// succeeds at once as the account named by USER, and the server auth code is a token made from it.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi {
    public enum CommonStatusCodes {
        Success,
        SuccessCached,
        SignInRequired,
        InternalError
    }

    public struct PlayGamesClientConfiguration {
        public class Builder {
            public PlayGamesClientConfiguration Build() {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}

namespace GooglePlayGames {
    public class PlayGamesPlatform : ISocialPlatform {
        private static PlayGamesPlatform instance;

        /** The signed-in account, null when signed out. */
        private string user;

        public static bool DebugLogEnabled { get; set; }

        public ILocalUser localUser { get; private set; }

        static PlayGamesPlatform() {
            PlayerLoop.Resetting += () => { instance = null; Social.Active = null; };
        }

        private PlayGamesPlatform() {
            localUser = new LocalUser(this);
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) {
            instance = new PlayGamesPlatform();
        }

        /** Makes this platform the one Social uses. */
        public static PlayGamesPlatform Activate() {
            instance ??= new PlayGamesPlatform();
            Social.Active = instance;
            return instance;
        }

        /** Signs in as the account named by USER; fails when USER is not set. */
        public void Authenticate(Action<bool> callback, bool silent) {
            user = Sdk.SignIn.User;
            callback(user != null);
        }

        public bool IsAuthenticated() {
            return user != null;
        }

        public void SignOut() {
            user = null;
        }

        public void GetServerAuthCode(Action<CommonStatusCodes, string> callback) {
            if (user == null) {
                callback(CommonStatusCodes.SignInRequired, null);
            } else {
                callback(CommonStatusCodes.Success, Sdk.SignIn.Token("gpg", user));
            }
        }

        private sealed class LocalUser : ILocalUser {
            private readonly PlayGamesPlatform platform;

            public LocalUser(PlayGamesPlatform platform) {
                this.platform = platform;
            }

            public void Authenticate(Action<bool> callback) {
                platform.Authenticate(callback, false);
            }
        }
    }
}
