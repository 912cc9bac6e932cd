namespace Mk.Common {
    /** What starting a quest does (MkDbQuest.QuestAction). */
    public static class MkDbQuestAction {
        public const int PlayGame = 0;
        /** A game quest is played as a random battle */
        public const int RandomBattle = PlayGame;
        public const int GiveHint = 1;
        public const int GotoChangeSkills = 2;
        public const int GotoCreateHero = 3;
    }
}
