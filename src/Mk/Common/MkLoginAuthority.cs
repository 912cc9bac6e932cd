namespace Mk.Common {
    /** A sign-in provider (Facebook, Google, Apple, test) whose token signs the user in to the game server. */
    public abstract class MkLoginAuthority {
        public bool IsInitialized { get; private set; }

        public abstract void Init(bool isActive);
        /** The tag the server keeps users by, e.g. "F:" */
        public abstract string GetAuthority();
        /** null while not signed in */
        public abstract string GetAccessToken();
        public abstract void StartLogin(MkLogin.MkLoginOnResult onResult);
        public abstract void Logout(MkLogin.MkLoginOnDone onDone);
        public abstract void RefreshAccessToken(MkLogin.MkLoginOnResult onResult);

        public virtual string GetEmail() {
            return null;
        }

        /** Init calls this when the provider is ready, on any thread. */
        protected void OnInitDone() {
            IsInitialized = true;
            MkLogin.OnAuthorityInitDone();
        }
    }
}
