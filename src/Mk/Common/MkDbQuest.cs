/*
 * Holds a quest as the server sends it, together with the user's progress, and derives its
 * category, action, completion and time window from those fields. Quest types are numbered in
 * blocks of 100, one block per category. The extras list carries parameters that depend on the
 * type (a number, hero names, a link), which the GetExtras helpers read. Snapshot wraps one synced
 * list of quests with its sync version.
 */
using System.Collections.Generic;
using System.Linq;
using Gve;
using Newtonsoft.Json;

namespace Mk.Common {
    /** A quest or scheduled event with the user's progress on it (JSON). */
    public class MkDbQuest {
        /** The quests of one sync, versioned */
        public class Snapshot {
            public Snapshot(MkCloudSync<MkDbQuest> syncInfo) {
                SyncInfo = syncInfo;
            }

            public MkCloudSync<MkDbQuest> SyncInfo { get; private set; }
            /// <summary>
            /// Reads through to the sync's data, which may be null; ToString guards against that.
            /// </summary>
            public IList<MkDbQuest> Quests { get { return SyncInfo.Data; } }

            public override string ToString() {
                return "Quests v" + SyncInfo.Version + " n " + (Quests != null ? Quests.Count : 0);
            }
        }

        /// <summary>
        /// Json.NET matches these parameters to the JSON keys by name. Null lists become empty, so
        /// the extras and awards helpers never see null.
        /// </summary>
        [JsonConstructor]
        public MkDbQuest(long questId, MkDbQuestType questType, int nRepeats, int nCompleted, bool isClaimed, long tStart, long tExpires, List<string> extras, List<MkDbAward> awards) {
            QuestId = questId;
            QuestType = questType;
            NRepeats = nRepeats;
            NCompleted = nCompleted;
            IsClaimed = isClaimed;
            TStart = tStart;
            TExpires = tExpires;
            Extras = extras ?? new List<string>();
            Awards = awards ?? new List<MkDbAward>();
        }

        public long QuestId { get; private set; }
        public MkDbQuestType QuestType { get; private set; }
        public int NRepeats { get; private set; }
        public int NCompleted { get; private set; }
        public bool IsClaimed { get; private set; }
        public long TStart { get; private set; }
        /** 0 never expires */
        public long TExpires { get; private set; }
        public List<string> Extras { get; private set; }
        public List<MkDbAward> Awards { get; private set; }

        [JsonIgnore] public MkDbQuestCategory QuestCategory { get { return GetCategory(QuestType); } }
        /// <summary>
        /// With NRepeats 0 a quest counts as completed at once; with 3 it needs three completions.
        /// </summary>
        [JsonIgnore] public bool IsCompleted { get { return NCompleted >= NRepeats; } }
        [JsonIgnore] public bool IsRepeated { get { return NRepeats > 1; } }
        [JsonIgnore] public bool isTimeLimited { get { return TExpires != 0; } }
        /** The number of heroes a game needs to count for a quest that names one (…NUnits…, in the extras), else -1: any */
        [JsonIgnore] public int NUnitsPerTeam { get { return QuestType.ToString().Contains("NUnits") ? GetExtrasAsInt(3) : -1; } }

        /// <summary>
        /// Skill-unlock quests lead to changing skills, the hero unlock to creating a hero, and the
        /// video quest to a hint; every other type means playing a game.
        /// </summary>
        [JsonIgnore] public int QuestAction {
            get {
                switch (QuestType) {
                    case MkDbQuestType.Unlock1Skills:
                    case MkDbQuestType.Unlock2Skills:
                    case MkDbQuestType.Unlock5Skills:
                        return MkDbQuestAction.GotoChangeSkills;
                    case MkDbQuestType.UnlockHero:
                        return MkDbQuestAction.GotoCreateHero;
                    case MkDbQuestType.WatchVideo_SkillTreeBasics:
                        return MkDbQuestAction.GiveHint;
                    default:
                        return MkDbQuestAction.PlayGame;
                }
            }
        }

        public static MkDbQuestCategory GetCategory(MkDbQuestType type) {
            // Integer division picks the hundreds: type 205 gives category 2.
            return (MkDbQuestCategory)((int)type / 100);
        }

        public bool IsExpired(long tNow) {
            // A TExpires of 0 never expires; otherwise expiry includes the instant TExpires.
            return TExpires != 0 && tNow >= TExpires;
        }

        /** Started, not expired and not claimed yet */
        public bool IsActive(long tServerNow) {
            // Completion is not checked, so a completed but unclaimed quest still counts as
            // active.
            return tServerNow >= TStart && !IsExpired(tServerNow) && !IsClaimed;
        }

        public int GetExtrasAsInt(int defaultValue) {
            int value;
            // Only the first extra is parsed; an empty list or a non-number gives defaultValue.
            return Extras.Count > 0 && int.TryParse(Extras[0], out value) ? value : defaultValue;
        }

        /** The extras name heroes */
        public IEnumerable<string> GetExtrasAsCharacterUINames() {
            // Names GveDb does not know are skipped, so the result may be shorter than Extras.
            return Extras.Select(x => GveDb.FindCharacter(x)).Where(x => x != null).Select(x => x.UIName);
        }

        public string GetExtrasAsURL(string defaultURL) {
            // The first extra starting with http wins, and defaultURL is used when none does.
            return Extras.FirstOrDefault(x => x.StartsWith("http")) ?? defaultURL;
        }

        public override string ToString() {
            return "MkDbQuest " + QuestId + " " + QuestType + " " + NCompleted + "/" + NRepeats + (IsClaimed ? " claimed" : "");
        }
    }
}
