using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mk.Common.Server {
    /** Other users: profiles, friends and blocks. */
    public class MkServerUsers {
        public static class MkRefreshPolicy {
            public const int Force = 0;
            public const int GetCachedWhenPendingOrSoon = 1;
        }

        /** Profiles of the users this user knows, kept up to date from the server */
        public class UserService : MkServerService<UserService> {
            private readonly Dictionary<long, MkUserProfile> profiles = new Dictionary<long, MkUserProfile>();

            public MkUserProfile GetUserProfile(long userId) {
                lock (profiles) {
                    MkUserProfile profile;
                    return profiles.TryGetValue(userId, out profile) ? profile : null;
                }
            }

            /** The known profiles of these users, in their order */
            public List<MkUserProfile> GetUserProfiles(List<long> userIds) {
                return userIds.Select(GetUserProfile).Where(x => x != null).ToList();
            }

            public void GetUserProfiles(List<MkUserProfile> profilesOut) {
                lock (profiles) {
                    profilesOut.Clear();
                    profilesOut.AddRange(profiles.Values);
                }
            }

            public bool IsFriend(IMkUser user) {
                MkUserProfile profile = GetUserProfile(user.UserId);
                return profile != null && profile.IsFriend;
            }

            /** Fetches these users' profiles; with GetCachedWhenPendingOrSoon only those not known yet. */
            public void RequestUsers(List<long> userIds, int refreshPolicy) {
                List<long> ids = refreshPolicy == MkRefreshPolicy.Force ? userIds : userIds.Where(x => GetUserProfile(x) == null).ToList();
                if (ids.Count > 0) {
                    Post("users/get", new { UserIds = ids }, null);
                }
            }

            /** The friend gets a FriendRequest message. */
            public void InviteFriend(IMkUser user, Action<MkServerStatus> onDone) {
                Post("users/inviteFriend", new { user.UserId }, onDone);
            }

            /** Both become friends; the request is deleted. */
            public void AcceptFriendRequest(MkDbMessage message, Action<MkServerStatus> onDone) {
                MkServerMessages.Service.DeleteMessages(new List<MkDbMessage> { message });
                Post("users/acceptFriend", new { message.MessageId, UserId = message.FromUserId }, onDone);
            }

            public void BlockUser(IMkUser user) {
                Post("users/block", new { user.UserId }, null);
            }

            public void UnBlockUser(IMkUser user) {
                Post("users/unblock", new { user.UserId }, null);
            }

            protected override void Refresh(Action onDone) {
                Post("users/friends", null, status => onDone());
            }

            /** Every users call answers with the profiles it changed; a known profile is updated in place, as its readers hold it. */
            private void Post(string call, object request, Action<MkServerStatus> onDone) {
                MkServerHttp.Post(call, request, (status, answer) => {
                    if (status == MkServerStatus.OK) {
                        lock (profiles) {
                            foreach (JObject json in answer["Profiles"]) {
                                MkUserProfile profile = GetUserProfile((long)json["UserId"]) ?? (profiles[(long)json["UserId"]] = new MkUserProfile());
                                JsonConvert.PopulateObject(json.ToString(), profile);
                            }
                            version++;
                        }
                    }
                    if (onDone != null) {
                        onDone(status);
                    }
                });
            }
        }
    }
}
