namespace Mk.Common {
    /** How hard a hero is to play. */
    public enum MkCharacterDifficulty {
        Low,
        Medium,
        High,
    }
}
