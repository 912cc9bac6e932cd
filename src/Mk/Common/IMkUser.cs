namespace Mk.Common {
    /** A user as the client sees it: ids, currencies, referrals and account state. */
    public interface IMkUser {
        bool IsUserIdSet { get; }
        long UserId { get; }
        string Name { get; }
        int NGold { get; }
        /** BP */
        int NSilver { get; }
        /** BP earned in all */
        int silverTotal { get; }
        bool IsFirstAutoMatchWon { get; }
        long ReferrerUserId { get; }
        int ReferralCount { get; }
        int ReferralBP { get; }
        bool IsTester { get; }

        bool IsUnlockCodeRequired();
        bool IsAccountLocked(long tNow);
    }
}
