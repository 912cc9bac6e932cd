/*
 * Outcomes of server calls: MkServerHttp sets TIMEOUT on a timeout and ErrorNetwork on other
 * failures; all others come from the answer.
 */
namespace Mk.Common.Server {
    /** Result of a server call; OK is 0. */
    public enum MkServerStatus {
        OK = 0,
        REQUEST,
        TIMEOUT,
        ErrorNetwork,
        ErrorTryAgainLater,
        ErrorCrash,
        ErrorRetry,
        ErrorUpdateApp,
        ErrorAccountLocked,
        ErrorUnavailable,
        ErrorGameNotAvailable,
        CancelQueue_Canceled
    }
}
