// Stands in for the UTNotifications push notification plugin: a self-creating manager component.
// Off mobile there is no push service: initialisation fails, nothing is registered, and neither
// event is ever raised.
using System.Collections.Generic;
using UnityEngine;

namespace UTNotifications {
    public class ReceivedNotification {
        public readonly IDictionary<string, string> userData;

        public ReceivedNotification(IDictionary<string, string> userData) {
            this.userData = userData;
        }
    }

    public class Manager : MonoBehaviour {
        public delegate void OnNotificationsReceivedHandler(IList<ReceivedNotification> receivedNotifications);

        public delegate void OnSendRegistrationIdHandler(string providerName, string registrationId);

#pragma warning disable CS0067 // raised only by a push service, which this machine has not
        public event OnNotificationsReceivedHandler OnNotificationsReceived;
        public event OnSendRegistrationIdHandler OnSendRegistrationId;
#pragma warning restore CS0067

        private static Manager instance;

        public static Manager Instance {
            get {
                if (instance == null) {
                    var go = new GameObject("UTNotificationsManager");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<Manager>();
                }
                return instance;
            }
        }

        /** False: there is no push service off mobile, so nothing is registered. */
        public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false) {
            return false;
        }
    }
}
