namespace Mk.Common {
    public enum MkUserPresence { NotSet, Available, Unavailable, Offline, InGameVsAI, InGamePvP }

    /** Another user as this user sees them: friend, pending, blocked (JSON). */
    public class MkUserProfile : MkUser {
        public bool IsFriend { get; set; }
        public bool IsFriendPending { get; set; }
        public bool IsBlocked { get; set; }

        public new bool IsBot { get { return base.IsBot(); } }
        public bool IsProfileSet { get { return Name != null; } }
    }
}
