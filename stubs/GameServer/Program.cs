// Stands in for the game's server run on its own: `dotnet run --project stubs/GameServer` starts the
// server stand-in on a free port of 127.0.0.1, prints its URL and serves until stopped (Ctrl+C). A Player
// started with MK_SERVER_URL set to that URL uses it, so a restarted Player, or a second one, meets the
// same users. MK_UNLOCK_CODE_REQUIRED=1 asks new users for a beta unlock code (always refused).
using System;
using System.Threading;

namespace GameServer {
    public static class Program {
        public static void Main() {
            Console.WriteLine("MK_SERVER_URL=" + GameServerStandIn.Start().Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
