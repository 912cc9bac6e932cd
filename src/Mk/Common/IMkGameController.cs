namespace Mk.Common {
    /** The client's game controller as the server API calls it back. */
    public interface IMkGameController {
        /** All sign-in authorities have initialised. */
        void StartFirstLogin();
    }
}
