namespace Mk.Common.Json {
    /** Kind of game; the client only names it (GveGame.3.cs). */
    public static class MkGameType {
    }
}
