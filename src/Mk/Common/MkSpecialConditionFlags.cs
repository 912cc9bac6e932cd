namespace Mk.Common {
    /** Bits of the conditions a unit is in (MkUnitSnapshot.IsConditionSet). */
    public static class MkSpecialConditionFlags {
        /** Hidden from enemies. */
        public const int Invisible = 1;
        public const int UNTARGETABLE = 2;
        /** Sees invisible enemies. */
        public const int IsSuperAwake = 4;
        /** Can't move or attack. */
        public const int Stunned = 8;
        /** Takes no damage and no stun. */
        public const int Protected = 16;
        /** Can't move. */
        public const int Rooted = 32;
        /** Moves at half speed. */
        public const int Slowed = 64;
        /** Moves at double speed. */
        public const int Hasted = 128;
    }
}
