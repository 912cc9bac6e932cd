// Stands in for Unity Analytics (UnityEngine.Analytics): logs the user id and each event it is given.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics {
    /// <summary>
    /// Only logs and always returns Ok; Unity Analytics sends user ids and events to its service.
    /// </summary>
    public enum AnalyticsResult {
        Ok,
        TooManyRequests
    }

    public static class Analytics {
        private static string userId;

        public static AnalyticsResult SetUserId(string userId) {
            Analytics.userId = userId;
            Debug.Log("Analytics user " + userId);
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult CustomEvent(string customEventName) {
            return CustomEvent(customEventName, null);
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) {
            string data = eventData == null ? "" : " " + string.Join(", ", eventData.Select(e => e.Key + "=" + e.Value));
            Debug.Log("Analytics " + userId + " " + customEventName + data);
            return AnalyticsResult.Ok;
        }
    }
}
