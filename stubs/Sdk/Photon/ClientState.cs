// Stands in for Photon PUN classic's client states, cloud regions and region list entries (global namespace).

/** The state of the Photon client, as PhotonNetwork.connectionStateDetailed reports it. */
public enum ClientState {
    Uninitialized,
    PeerCreated,
    ConnectingToNameServer,
    ConnectedToNameServer,
    DisconnectingFromNameServer,
    Authenticating,
    Authenticated,
    ConnectingToMasterserver,
    ConnectedToMaster,
    JoinedLobby,
    DisconnectingFromMasterserver,
    ConnectingToGameserver,
    ConnectedToGameserver,
    Joining,
    Joined,
    Leaving,
    DisconnectingFromGameserver,
    QueuedComingFromGameserver,
    Disconnecting,
    Disconnected
}

/** A region of the Photon cloud; none is no region. */
public enum CloudRegionCode {
    none, us, usw, cae, sa, eu, asia, jp, au
}

/** A region the name server lists, with the ping measured to it (-1 until pinged). */
public class Region {
    public readonly CloudRegionCode Code;
    public int Ping = -1;

    public Region(CloudRegionCode code) {
        Code = code;
    }

    public override string ToString() {
        return Code + " " + Ping + "ms";
    }
}
