/*
 * Integer codes for a player's match stage, from NotSet (0) to AwardNoneComplete (7); NotSet is
 * the value an int field holds before it is assigned.
 */
namespace Mk.Common.Json {
    /** A player's progress through a match, advanced by MkServerGames.AdvanceSelfMatchState. */
    public static class MkMatchState {
        public const int NotSet = 0;
        public const int InPlay = 1;
        public const int BattleAllJoined = 2;
        public const int Battle = 3;
        public const int AwardPending = 4;
        public const int AwardNoneCompletePending = 5;
        public const int AwardComplete = 6;
        public const int AwardNoneComplete = 7;
    }
}
