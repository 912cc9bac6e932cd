using System.Collections.Generic;
using System.Linq;

namespace Mk.Common {
    /** All clients of a real-time game, this one among them. */
    public class MkRealTimeClients {
        public MkRealTimeClients(int nClients, int thisClientNumber) {
            Clients = Enumerable.Range(0, nClients).Select(x => new MkRealTimeClient(x)).ToList().AsReadOnly();
            ThisClient = Clients[thisClientNumber];
        }

        public IList<MkRealTimeClient> Clients { get; private set; }

        public MkRealTimeClient ThisClient { get; private set; }

        /** The ping and the resent commands the network layer measures for this client. */
        public void SetServerStats(int pingMs, int nResends) {
            ThisClient.PingMs = pingMs;
            ThisClient.SetServerNResends(nResends);
        }
    }
}
