/*
 * Pings the game server and records whether it answered OK. CheckNetworkConnection returns the
 * test at once with Result at its default 0, Testing. The answer later sets ResultOK or
 * ResultNoConnection and passes the test to onDone on the answer's worker thread.
 */
using System;

namespace Mk.Common.Server {
    /** Checks that the game server answers. */
    public class MkServerConnectionTest {
        public static class TestResult {
            public const int Testing = 0;
            public const int ResultOK = 1;
            public const int ResultNoConnection = 2;
        }

        private const int TimeoutMs = 20000;

        private MkServerConnectionTest() {
            // The deadline is fixed at construction: with TimeElapsedMs 5000 it is 25000.
            TElapsedTimeout = MkUtil.TimeElapsedMs + TimeoutMs;
        }

        public int Result { get; private set; }
        /** MkUtil.TimeElapsedMs when the test gives up */
        public int TElapsedTimeout { get; private set; }

        public static MkServerConnectionTest CheckNetworkConnection(Action<MkServerConnectionTest> onDone) {
            MkServerConnectionTest test = new MkServerConnectionTest();
            MkServerHttp.Post("ping", null, (status, answer) => {
                test.Result = status == MkServerStatus.OK ? TestResult.ResultOK : TestResult.ResultNoConnection;
                if (onDone != null) {
                    onDone(test);
                }
            });
            return test;
        }
    }
}
