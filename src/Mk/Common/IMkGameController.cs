using Mk.Common.Server;

namespace Mk.Common {
    /** The client's game controller as the server API calls it back. */
    public interface IMkGameController {
        void QueueUnityMainThreadAction(MkLogin.MkUnityQueuedAction action);
        void StartFirstLogin();
        void ShowServerError(MkServerStatus errorStatus);
    }
}
