using System;

namespace Mk.Common.Server {
    /** A service that keeps data from the server for its readers: refreshed when a reader looks and it is a minute old. */
    public abstract class MkServerService<TService> where TService : MkServerService<TService>, new() {
        /** Tells one reader when the data has changed */
        public class Monitor {
            private long versionSeen = -1;

            public TService Service { get { return MkServerService<TService>.Service; } }

            public bool UpdateIsDirty() {
                Service.RefreshIfStale();
                long version = Service.version;
                bool isDirty = version != versionSeen;
                versionSeen = version;
                return isDirty;
            }
        }

        private const int RefreshIntervalMs = 60000;

        public static TService Service { get; } = new TService();

        private readonly MkAtomicBool isRefreshing = new MkAtomicBool(false);
        protected long version;
        private int tElapsedLastRefresh = -RefreshIntervalMs;

        /** Asks the server for the data; onDone when the answer is in. */
        protected abstract void Refresh(Action onDone);

        /** Asks the server for the data now, unless a refresh is on its way. */
        public void RefreshNow() {
            tElapsedLastRefresh = MkUtil.TimeElapsedMs - RefreshIntervalMs;
            RefreshIfStale();
        }

        private void RefreshIfStale() {
            if (MkLogin.ReadClientMe() == null || MkUtil.TimeElapsedMs - tElapsedLastRefresh < RefreshIntervalMs || isRefreshing.GetAndSet()) {
                return;
            }
            tElapsedLastRefresh = MkUtil.TimeElapsedMs;
            Refresh(isRefreshing.Clear);
        }
    }
}
