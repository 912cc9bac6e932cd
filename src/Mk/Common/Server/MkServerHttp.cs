using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mk.Common.Server {
    /** Sends a call to the game server at MK_SERVER_URL: an HTTP POST of a JSON body, answered with JSON that
     * holds the call's "Status", the server's time "TNow" and, where they changed, the user's own "User",
     * "Items" and "Quests", which are taken in before the caller hears, unless the session the call was
     * sent for has ended. Answers come on a worker thread. */
    internal static class MkServerHttp {
        private static readonly MkLog log = new MkLog(typeof(MkServerHttp));
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        public static void Post(string call, object request, Action<MkServerStatus, JObject> onAnswer) {
            IMkUser me = MkLogin.ReadClientMe();
            Task.Run(() => {
                MkServerStatus status;
                JObject answer = null;
                try {
                    JObject body = request != null ? JObject.FromObject(request) : new JObject();
                    if (me != null) {
                        body["SessionUserId"] = me.UserId;
                    }
                    string url = Environment.GetEnvironmentVariable("MK_SERVER_URL").TrimEnd('/') + "/" + call;
                    using (var content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json"))
                    using (HttpResponseMessage response = http.PostAsync(url, content).GetAwaiter().GetResult()) {
                        answer = JObject.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                    }
                    status = answer["Status"].ToObject<MkServerStatus>();
                    // An answer sent for a session that has since signed out or in again changes nothing
                    if (MkLogin.ReadClientMe()?.UserId == me?.UserId) {
                        TakeIn(answer);
                    }
                } catch (TaskCanceledException) {
                    status = MkServerStatus.TIMEOUT;
                } catch (Exception e) {
                    log.Warn("Post ", call, " failed: ", e.Message);
                    status = MkServerStatus.ErrorNetwork;
                }
                if (status != MkServerStatus.OK) {
                    log.Debug("Post ", call, " status ", status);
                }
                if (onAnswer != null) {
                    try {
                        onAnswer(status, answer);
                    } catch (Exception e) {
                        log.Error("Post ", call, " answer threw ", e);
                    }
                }
            });
        }

        private static void TakeIn(JObject answer) {
            if (answer["TNow"] != null) {
                MkLogin.SetServerTNow((long)answer["TNow"]);
            }
            if (answer["User"] != null) {
                MkLogin.WriteClientMe(answer["User"].ToObject<MkUser>());
            }
            if (answer["Items"] != null) {
                MkStore.SetItemInventorySnapshot(answer["Items"].ToObject<MkCloudSync<MkDbItem>>());
            }
            if (answer["Quests"] != null) {
                MkServerQuests.SetQuests(answer["Quests"].ToObject<MkCloudSync<MkDbQuest>>());
            }
        }

        /** The callback, or nothing, for a call that answers with its status only */
        public static Action<MkServerStatus, JObject> StatusOnly(Action<MkServerStatus> onDone) {
            return (status, answer) => {
                if (onDone != null) {
                    onDone(status);
                }
            };
        }
    }
}
