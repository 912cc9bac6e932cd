/*
 * Describes one game's setup and its player slots, and derives from them the game's kind (AI, bot,
 * PvP, invited, matched, tutorial), its speed and its player counts. The factory methods build
 * two-slot requests with one player per team and the asking user in slot 0; the opponent slot's
 * match type decides how the game is filled. CreateQuest picks among these factories by quest
 * category. Most derived properties scan Slots or test Flags each time they are read, so they
 * follow any later change to either.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mk.Common {
    /** A game as the server and the clients share it: its slots, flags, map, region and start time (JSON). */
    public class MkDbGame {
        public enum MkGameRegion { NotSet, UsEast, UsWest, CanadaEast, SouthAmerica, Europe, Asia, Japan, Australia }

        public enum MkMapId { MidnightOld5x9 }

        /** Opponent, AI, speed and tutorial flags; the *Versus*, BotsOnly* names are the create-game modes. */
        [Flags]
        public enum MkGameFlags {
            None = 0,
            GameFlagAllowBots = 1 << 0,
            GameFlagNoBots = 1 << 1,
            GameFlagOnlyBots = 1 << 2,
            GameFlagFriend = 1 << 3,
            GameFlagAIDifficultyFlag = 1 << 4,
            GameFlagAIDifficultyDisabled = 1 << 5,
            GameFlagSpeedSlowest = 1 << 6,
            GameFlagSpeedFast = 1 << 7,
            GameFlagSpeedFastest = 1 << 8,
            TutorialOnBlue = 1 << 9,
            DefaultFlags = None,
            /// <summary>
            /// Groups the four opponent bits; each mode name below maps to one of them, so
            /// BotsOnly2v2 and BotsOnlyAI share a value.
            /// </summary>
            ModeMask = GameFlagAllowBots | GameFlagNoBots | GameFlagOnlyBots | GameFlagFriend,
            TutorialMask = TutorialOnBlue,
            AutoMatchVersus2PvP = GameFlagAllowBots,
            AIVersus2PvP = GameFlagNoBots,
            BotsOnly2v2 = GameFlagOnlyBots,
            BotsOnlyAI = GameFlagOnlyBots,
            FriendVersus2PvP = GameFlagFriend
        }

        public long GameId { get; set; }
        public string RoomName { get; set; }
        public long TGameStart { get; set; }
        public MkMapId MapId { get; set; }
        public MkGameRegion ServerRegion { get; set; }
        public int NTeams { get; set; }
        public int NPlayersPerTeam { get; set; }
        /** -1 is any */
        public int NUnitsPerTeam { get; set; }
        public MkGameFlags Flags { get; set; }
        public MkGameFlags FlagsRequired { get; set; }
        public MkDbQuestType QuestType { get; set; }
        public long QuestId { get; set; }
        /** Match state of the asking user, as the server answers it */
        public int SelfMatchState { get; set; }
        public List<MkPlayerSlot> Slots { get; set; } = new List<MkPlayerSlot>();
        public List<string> SelectedUnits { get; set; }

        public int NPlayers { get { return NTeams * NPlayersPerTeam; } }
        /// <summary>
        /// Splits the team's units among its players: with 6 units and 2 players per team, each
        /// player gets 3. The Max guards against a zero player count, and -1 (any) passes through
        /// unchanged.
        /// </summary>
        public int NUnitsPerPlayer { get { return NUnitsPerTeam == -1 ? -1 : NUnitsPerTeam / Math.Max(NPlayersPerTeam, 1); } }
        public bool IsAI { get { return Slots.Any(x => x.MatchType == MkPlayerSlot.MkMatchType.AI); } }
        public bool IsBot { get { return Slots.Any(x => x.MatchType == MkPlayerSlot.MkMatchType.Bot); } }
        /// <summary>
        /// A game is PvP whenever no slot is AI, so bot games count as PvP too; IsPvPNotBot leaves
        /// them out.
        /// </summary>
        public bool IsPvP { get { return !IsAI; } }
        public bool IsPvPNotBot { get { return IsPvP && !IsBot; } }
        /** Time scale of the speed flags */
        public float PlaySpeed {
            // Checked from fastest down, so when several speed bits are set the fastest wins: Fast
            // and Fastest together give 2.
            get { return IsFlagSet(MkGameFlags.GameFlagSpeedFastest) ? 2f : IsFlagSet(MkGameFlags.GameFlagSpeedFast) ? 1.5f : IsFlagSet(MkGameFlags.GameFlagSpeedSlowest) ? 0.5f : 1f; }
        }
        public bool IsInvitedGame { get { return Slots.Any(x => x.MatchType == MkPlayerSlot.MkMatchType.Invite); } }
        public bool IsMatched { get { return Slots.Any(x => x.MatchType == MkPlayerSlot.MkMatchType.AutoMatch); } }
        public bool IsTutorial { get { return (Flags & MkGameFlags.TutorialMask) != 0 || QuestType == MkDbQuestType.TutorialBasic || QuestType == MkDbQuestType.TutorialAbilities; } }

        /// <summary>
        /// Orders the newest game first: a start time of 200 sorts before one of 100.
        /// </summary>
        public static readonly IComparer<MkDbGame> CompareByTGameStartDesc = Comparer<MkDbGame>.Create((l, r) => r.TGameStart.CompareTo(l.TGameStart));

        /// <summary>
        /// True when any bit of flag is set, so a mask such as ModeMask matches any one of its
        /// modes, and None never matches.
        /// </summary>
        public bool IsFlagSet(MkGameFlags flag) {
            return (Flags & flag) != 0;
        }

        public int NHumanOrBotPlayers() {
            return Slots.Count(x => x.IsHumanOrBot);
        }

        /// <summary>
        /// Gives the slot number by user id, or -1 when the user has no slot.
        /// </summary>
        public int FindSlotNumber(IMkUser user) {
            return Slots.FindIndex(x => x.UserId == user.UserId);
        }

        public int GetInviteSlotUserId() {
            // The invited friend sits in the Friend slot; the result is 0 when there is none.
            MkPlayerSlot slot = Slots.FirstOrDefault(x => x.MatchType == MkPlayerSlot.MkMatchType.Friend);
            return slot != null ? (int)slot.UserId : 0;
        }

        public bool IsSameGame(MkDbGame other) {
            return other != null && other.GameId == GameId && other.RoomName == RoomName;
        }

        /** An "any" number of units becomes a number the game can start with. */
        public void ResolveWildcardMatchParameters() {
            if (NUnitsPerTeam == -1) {
                // Random.Next(3) yields 0 to 2, so a wildcard becomes 3, 4 or 5 units per team.
                NUnitsPerTeam = 3 + new Random().Next(3);
            }
        }

        private static MkDbGame Create(MkMapId map, MkGameFlags flags, MkGameFlags flagsRequired, int nUnitsPerTeam, MkGameRegion region, params MkPlayerSlot[] slots) {
            // Each slot is its own team with one player, so two slots give NTeams 2 and NPlayers
            // 2.
            return new MkDbGame { MapId = map, Flags = flags, FlagsRequired = flagsRequired, NUnitsPerTeam = nUnitsPerTeam,
                ServerRegion = region, NTeams = slots.Length, NPlayersPerTeam = 1, Slots = slots.ToList() };
        }

        /// <summary>
        /// The opponent slot has user id 0 and match type AI, which makes IsAI true and IsPvP
        /// false.
        /// </summary>
        public static MkDbGame Create2PvsAI(MkMapId map, MkGameFlags flags, MkGameFlags flagsRequired, IMkUser user, int nUnitsPerTeam) {
            return Create(map, flags, flagsRequired, nUnitsPerTeam, MkGameRegion.NotSet,
                new MkPlayerSlot(user.UserId, MkPlayerSlot.MkMatchType.Human), new MkPlayerSlot(0, MkPlayerSlot.MkMatchType.AI));
        }

        /// <summary>
        /// The AutoMatch slot holds no user yet, and its type makes IsMatched true.
        /// </summary>
        public static MkDbGame Create2PAutoMatchQueueRequest(MkMapId map, MkGameFlags flags, MkGameFlags flagsRequired, IMkUser user, int nUnitsPerTeam, MkGameRegion region) {
            return Create(map, flags, flagsRequired, nUnitsPerTeam, region,
                new MkPlayerSlot(user.UserId, MkPlayerSlot.MkMatchType.Human), new MkPlayerSlot(0, MkPlayerSlot.MkMatchType.AutoMatch));
        }

        /// <summary>
        /// The inviter takes an Invite slot and the friend a Friend slot, which IsInvitedGame and
        /// GetInviteSlotUserId look for.
        /// </summary>
        public static MkDbGame Create2PInviteQueueRequest(MkMapId map, MkGameFlags flags, MkGameFlags flagsRequired, IMkUser user, IMkUser invitedFriend, int nUnitsPerTeam, MkGameRegion region) {
            return Create(map, flags, flagsRequired, nUnitsPerTeam, region,
                new MkPlayerSlot(user.UserId, MkPlayerSlot.MkMatchType.Invite), new MkPlayerSlot(invitedFriend.UserId, MkPlayerSlot.MkMatchType.Friend));
        }

        /** Tutorial quests (the practice game too) are played against the AI, the others are auto-matched: events with players only, with the quest's number of heroes. */
        public static MkDbGame CreateQuest(MkDbQuest quest, IMkUser user, MkGameRegion region) {
            bool isVsAI = quest.QuestCategory == MkDbQuestCategory.Tutorial;
            // Event quests use the no-bots mode and other quests allow bots; ModeMask goes into
            // the required flags together with the chosen mode.
            MkGameFlags flags = quest.QuestCategory == MkDbQuestCategory.Event ? MkGameFlags.AIVersus2PvP : MkGameFlags.AutoMatchVersus2PvP;
            // Tutorials ignore the quest's hero count and region and always start with 3 units per
            // team and no region.
            MkDbGame game = isVsAI ?
                Create2PvsAI(MkMapId.MidnightOld5x9, MkGameFlags.DefaultFlags, MkGameFlags.None, user, 3) :
                Create2PAutoMatchQueueRequest(MkMapId.MidnightOld5x9, flags, MkGameFlags.ModeMask | flags, user, quest.NUnitsPerTeam, region);
            // Copying the quest type lets IsTutorial recognise tutorial quests even without the
            // tutorial flag.
            game.QuestType = quest.QuestType;
            game.QuestId = quest.QuestId;
            if (quest.QuestType == MkDbQuestType.TutorialAbilities) {
                // The abilities tutorial's steps lead the Orc, the DarkKnight and the Warlock, heroes 0 to 2
                game.SelectedUnits = new List<string> { "Orc", "DarkKnight", "Warlock" };
            }
            return game;
        }

        public override string ToString() {
            return "MkDbGame " + GameId + " " + RoomName + " " + Flags + " " + string.Join(",", Slots);
        }
    }
}
