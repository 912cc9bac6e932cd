namespace Mk.Common.Json {
    /** Kind of game; the client only names it (GveGame_CombatUI.cs). */
    public static class MkGameType {
    }
}
