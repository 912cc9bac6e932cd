/*
 * Holds one player's entry in a game as a property bag: user id, match type code, match state and
 * award figures, with a derived award total. The parameterless constructor leaves every value at
 * zero or false.
 */
namespace Mk.Common {
    /** One player's place in a game, with the awards the server computed for it (JSON). */
    public class MkPlayerSlot {
        /// <summary>
        /// Integer codes stored in MatchType, which is a plain int rather than an enum.
        /// </summary>
        public static class MkMatchType {
            public const int Human = 0;
            public const int AI = 1;
            public const int Bot = 2;
            public const int AutoMatch = 3;
            public const int Invite = 4;
            public const int Friend = 5;
        }

        public MkPlayerSlot() {
        }

        public MkPlayerSlot(long userId, int matchType) {
            UserId = userId;
            MatchType = matchType;
        }

        public long UserId { get; set; }
        public int MatchType { get; set; }
        public int MatchState { get; set; }
        public int AwardBase { get; set; }
        public int AwardFirstWin { get; set; }
        public int AwardTotalBoost { get; set; }
        public bool AwardIsBoosted { get; set; }
        public long AwardTBoostExpires { get; set; }
        public long AwardTFirstWinReady { get; set; }

        /// <summary>
        /// Sum of the three award parts; AwardIsBoosted does not enter it, so 10 + 5 + 20 gives 35.
        /// </summary>
        public int AwardTotalEarned { get { return AwardBase + AwardFirstWin + AwardTotalBoost; } }
        /// <summary>
        /// True for every code except AI, so Human, Bot, AutoMatch, Invite, Friend and any unlisted
        /// value all count.
        /// </summary>
        public bool IsHumanOrBot { get { return MatchType != MkMatchType.AI; } }

        public override string ToString() {
            return UserId + ":" + MatchType;
        }
    }
}
