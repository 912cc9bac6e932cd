namespace Mk.Common.Server {
    /** Shows the client waiting for server requests and their errors. */
    public interface IMkServerObserver {
        IMkServerObserverRequest RegisterObserver(string dbgName = null);
    }
}
