namespace Mk.Common {
    /** Bits of MkAttack.SummaryAttackFlags. */
    public static class MkAttackFlag {
        /** The attacker first moves until the target is in range. */
        public const int MoveToAttack = 1;
        /** Hit units drop the orbs they carry. */
        public const int Fumble = 2;
        /** Only the first enemy hit is affected. */
        public const int FirstHit = 4;
        /** The attacker moves to the target position. */
        public const int Teleport = 8;
        /** The targets are moved beside the attacker. */
        public const int Pull = 16;
    }
}
