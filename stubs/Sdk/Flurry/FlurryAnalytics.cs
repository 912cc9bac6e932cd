// Stands in for the KHD Flurry Analytics plugin (namespace KHD): a self-creating component kept across
// scenes that keeps the session settings and logs each event it is given.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace KHD {
    /// <summary>
    /// Events and session settings are only logged through Debug.Log; StartSession ignores both API
    /// keys and sendErrorsToFlurry, where the real plugin starts a Flurry session with the
    /// platform's key.
    /// </summary>
    public class SingletonCrossSceneAutoCreate<T> : MonoBehaviour where T : MonoBehaviour {
        private static T instance;

        public static T Instance {
            get {
                if (instance == null) {
                    var go = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<T>();
                }
                return instance;
            }
        }
    }

    public class FlurryAnalytics : SingletonCrossSceneAutoCreate<FlurryAnalytics> {
        private string userId;
        private string appVersion;
        private bool debugLogEnabled;

        public void SetUserId(string userId) {
            this.userId = userId;
        }

        public void SetAppVersion(string appVersion) {
            this.appVersion = appVersion;
        }

        public void SetDebugLogEnabled(bool enabled) {
            debugLogEnabled = enabled;
        }

        public void StartSession(string iOSApiKey, string androidApiKey, bool sendErrorsToFlurry) {
            Debug.Log("Flurry session user " + userId + " version " + appVersion + " debug log " + debugLogEnabled);
        }

        public void LogEvent(string eventName) {
            Debug.Log("Flurry " + userId + " " + eventName);
        }

        public void LogEventWithParameters(string eventName, Dictionary<string, string> parameters) {
            Debug.Log("Flurry " + userId + " " + eventName + " " + string.Join(", ", parameters.Select(e => e.Key + "=" + e.Value)));
        }
    }
}
