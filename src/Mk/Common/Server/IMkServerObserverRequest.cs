namespace Mk.Common.Server {
    /** One request an IMkServerObserver waits for. */
    public interface IMkServerObserverRequest {
        MkServerStatus Status { get; }
        void OnResult(MkServerStatus status);
    }
}
