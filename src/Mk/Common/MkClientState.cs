namespace Mk.Common {
    /** A battle client's state as its peers see it over real-time messaging. */
    public static class MkClientState {
        public const int Connected = 1;
        public const int InBattleComplete = 2;
        public const int InBattleFailed = 3;
        public const int Leaving = 4;
    }
}
