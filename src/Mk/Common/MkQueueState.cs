namespace Mk.Common {
    /** The client's place in the match queue (MkServerQueue.QueueState). */
    public enum MkQueueState {
        Idle,
        Joining,
        Queuing,
        MatchFound,
        MatchFoundWaiting,
        Declined,
        MatchDeclined,
        Abandoned,
        MatchTimeout,
        Ready,
        GameStart,
        ReadyTimeout,
        ClientStopped,
        Disconnecting,
        ErrorFatal
    }
}
