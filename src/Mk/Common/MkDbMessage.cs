/*
 * Carries one user message, built either from JSON or from a push notification's string fields.
 * Its payload stays raw text until a caller parses it into the type it expects.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Mk.Common {
    /** A message to the user: friend request, game invite, reward, toast (JSON). */
    public class MkDbMessage {
        public enum MkMessageType { Unknown, FriendRequest, FriendAccepted, GameInvite, GameInviteAccepted, RewardPlay, DisplayToast }

        public int MessageId { get; set; }
        public MkMessageType MessageType { get; set; }
        public long FromUserId { get; set; }
        public string FromName { get; set; }
        /** JSON of the message's record, or a text */
        public string Data { get; set; }

        /// <summary>
        /// Enum.IsDefined rejects numbers cast in from outside, such as a notification type of 99,
        /// which the enum can hold but does not name.
        /// </summary>
        [JsonIgnore] public bool IsKnownType { get { return MessageType != MkMessageType.Unknown && Enum.IsDefined(typeof(MkMessageType), MessageType); } }

        public T ParseDataJson<T>() {
            // A missing payload gives the type's default, which is null for classes.
            return Data != null ? JsonConvert.DeserializeObject<T>(Data) : default(T);
        }

        /** A message sent as a push notification; null if it carries none */
        public static MkDbMessage CreateFromNotification(IDictionary<string, string> userData) {
            string messageId, messageType, fromName, data;
            // Both the id and the type keys must be present; FromName and Data may be missing and
            // then stay null.
            if (userData == null || !userData.TryGetValue("MessageId", out messageId) || !userData.TryGetValue("MessageType", out messageType)) {
                return null;
            }
            userData.TryGetValue("FromName", out fromName);
            userData.TryGetValue("Data", out data);
            int id, type;
            // An unparsable number leaves 0, so a bad type becomes Unknown; FromUserId is not read
            // here and stays 0.
            int.TryParse(messageId, out id);
            int.TryParse(messageType, out type);
            return new MkDbMessage { MessageId = id, MessageType = (MkMessageType)type, FromName = fromName, Data = data };
        }

        public override string ToString() {
            return "MkDbMessage " + MessageId + " " + MessageType + " from " + FromName;
        }
    }
}
