namespace Mk.Common {
    /** One client of a real-time game as this client knows it. */
    public class MkRealTimeClient {
        private int priorServerNResends;
        private int recentServerNResends;

        public MkRealTimeClient(int clientNumber) {
            ClientNumber = clientNumber;
        }

        public int ClientNumber { get; private set; }

        /** MkClientState. */
        public int ClientState { get; set; }

        public bool IsPaused { get; set; }

        /** Real time (MkUtil.TimeElapsedMs) the client last changed its pause, or was last heard from. */
        public long TPauseChanged { get; set; }
        public long TLastHeard { get; set; }

        public int PingMs { get; set; }

        /** Paused, or resumed less than hysteresisMs ago. */
        public bool isPaused(long tNow, long hysteresisMs) {
            return IsPaused || tNow - TPauseChanged < hysteresisMs;
        }

        public void SetServerNResends(int nResends) {
            recentServerNResends = nResends - priorServerNResends;
            priorServerNResends = nResends;
        }

        /** Resends counted since the previous server stats. */
        public int GetRecentServerNResends() {
            return recentServerNResends;
        }
    }
}
