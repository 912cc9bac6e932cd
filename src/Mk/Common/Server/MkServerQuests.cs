using System;

namespace Mk.Common.Server {
    /** The user's quests and scheduled events; the snapshot comes with MkLogin.Sync and every quest call. */
    public static class MkServerQuests {
        private static MkDbQuest.Snapshot quests = new MkDbQuest.Snapshot(new MkCloudSync<MkDbQuest>(0, 0, 0, null));

        public static MkDbQuest.Snapshot GetQuests() {
            return quests;
        }

        internal static void SetQuests(MkCloudSync<MkDbQuest> syncInfo) {
            quests = new MkDbQuest.Snapshot(syncInfo);
        }

        /** Counts one more repeat of a quest done outside a game (a hint read, a video watched). */
        public static void CompleteQuest(MkDbQuest quest, Action<MkServerStatus> onDone) {
            MkServerHttp.Post("quests/complete", new { quest.QuestId }, MkServerHttp.StatusOnly(onDone));
        }

        /** Takes a completed quest's awards, once. */
        public static void ClaimReward(MkDbQuest quest, Action<MkServerStatus> onDone) {
            MkServerHttp.Post("quests/claim", new { quest.QuestId }, MkServerHttp.StatusOnly(onDone));
        }
    }
}
