using System;
using System.Collections.Generic;
using Mk.Common.Server;

namespace Mk.Common {
    /** Sign-in and the user's session with the game server. */
    public static class MkLogin {
        public delegate void MkLoginOnResult(bool success);
        public delegate void MkLoginOnDone();
        public delegate void MkUnityQueuedAction();

        /** Server time minus local time, ms; set by each answer */
        private static long dtServer;
        private static bool isServerTimeSet;

        /** Server time in epoch ms, 0 until the server has answered */
        public static long GetServerTNow() {
            return isServerTimeSet ? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + dtServer : 0;
        }

        internal static void SetServerTNow(long tServer) {
            dtServer = tServer - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            isServerTimeSet = true;
        }
    }
}
