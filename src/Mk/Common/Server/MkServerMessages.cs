/*
 * Keeps the user's messages in one shared list, guarded by locking on the list itself.
 * SyncToServer posts messages/sync and merges the answer's messages by MessageId. DeleteMessages
 * drops messages locally at once, then tells the server without waiting for an answer. Readers get
 * copies filtered to known types, so messages of unknown types stay stored but unseen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mk.Common.Server {
    /** The user's messages: friend requests, game invites, rewards, toasts. */
    public static class MkServerMessages {
        public class MessageService {
            private readonly List<MkDbMessage> messages = new List<MkDbMessage>();

            public bool IsMessageWaiting {
                get {
                    lock (messages) {
                        return messages.Any(x => x.IsKnownType);
                    }
                }
            }

            /** Oldest first */
            public List<MkDbMessage> GetServerMessagesWhereKnownType() {
                lock (messages) {
                    return messages.Where(x => x.IsKnownType).OrderBy(x => x.MessageId).ToList();
                }
            }

            /** Fetches the messages waiting on the server. */
            public void SyncToServer(bool force, bool silent, Action<MkServerStatus> onDone) {
                MkServerHttp.Post("messages/sync", null, (status, answer) => {
                    if (status == MkServerStatus.OK) {
                        AddNotificationMessages(answer["Messages"].ToObject<List<MkDbMessage>>());
                    }
                    // Called for every status, errors included.
                    onDone(status);
                });
            }

            public void DeleteMessages(List<MkDbMessage> toDelete) {
                lock (messages) {
                    messages.RemoveAll(x => toDelete.Any(d => d.MessageId == x.MessageId));
                }
                // The local list changes before the server call, so the messages vanish at once
                // even if the delete does not go through; no callback is given.
                MkServerHttp.Post("messages/delete", new { MessageIds = toDelete.Select(x => x.MessageId).ToList() }, null);
            }

            /** Adds the messages not here yet. */
            public void AddNotificationMessages(List<MkDbMessage> newMessages) {
                lock (messages) {
                    // Skips any message whose MessageId is already held, so repeated syncs add
                    // nothing twice.
                    messages.AddRange(newMessages.Where(x => !messages.Any(m => m.MessageId == x.MessageId)));
                }
            }
        }

        public static MessageService Service { get; } = new MessageService();
    }
}
