// Stands in for Photon PUN classic's PhotonNetwork, NetworkingPeer, rooms and events (global namespace).
// The Photon cloud is this process: connecting, regions and rooms succeed at once, events raised go
// to this process's listeners, and no other machine ever joins a room.
using System.Collections.Generic;
using UnityEngine;

public static class PhotonNetwork {
    public const string versionPUN = "stand-in";

    public delegate void EventCallback(byte eventCode, object content, int senderId);

    /** Called with each event raised in the room. */
    public static EventCallback OnEventCall;

    public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();

    public static readonly ServerSettings PhotonServerSettings = Resources.Load<ServerSettings>("PhotonServerSettings");

    /** This client's actor number in its room: it is always the only one there. */
    private const int LocalActor = 1;

    private static readonly Queue<KeyValuePair<byte, object>> events = new Queue<KeyValuePair<byte, object>>();

    static PhotonNetwork() {
        PlayerLoop.Resetting += () => {
            Disconnect();
            PhotonHandler.BestRegionCodeCurrently = PhotonHandler.BestRegionCodeInPreferences = CloudRegionCode.none;
        };
    }

    /** Connecting starts the client's handler, which runs from then on (also after a reset destroyed it). */
    internal static void Connect(ClientState state) {
        if (PhotonHandler.SP == null) {
            var handler = new GameObject("PhotonMono");
            Object.DontDestroyOnLoad(handler);
            PhotonHandler.SP = handler.AddComponent<PhotonHandler>();
        }
        connectionStateDetailed = state;
    }

    public static bool autoJoinLobby { get; set; } = true;

    public static ClientState connectionStateDetailed { get; internal set; } = ClientState.PeerCreated;

    public static bool connected {
        get { return connectionStateDetailed != ClientState.PeerCreated && connectionStateDetailed != ClientState.Disconnected; }
    }

    public static Room room { get; private set; }

    /** The server is this process, so nothing is ever resent. */
    public static int ResentReliableCommands {
        get { return 0; }
    }

    /** The round trip to this process's server, in ms. */
    public static int GetPing() {
        return 0;
    }

    public static bool ConnectToRegion(CloudRegionCode region, string gameVersion) {
        Connect(autoJoinLobby ? ClientState.JoinedLobby : ClientState.ConnectedToMaster);
        return true;
    }

    public static bool JoinLobby() {
        room = null;
        connectionStateDetailed = ClientState.JoinedLobby;
        return true;
    }

    /** Creates the room and joins it as its only player: no other machine ever joins. */
    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) {
        room = new Room(roomName, roomOptions);
        connectionStateDetailed = ClientState.Joined;
        return true;
    }

    public static void Disconnect() {
        room = null;
        events.Clear();
        connectionStateDetailed = ClientState.Disconnected;
    }

    /** Queues the event for this process's listeners; false outside a room. */
    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options) {
        if (room == null) {
            return false;
        }
        events.Enqueue(new KeyValuePair<byte, object>(eventCode, eventContent));
        return true;
    }

    /** Events leave at once in this process; PhotonHandler delivers them on its next Update. */
    public static void SendOutgoingCommands() {
    }

    internal static void DispatchEvents() {
        while (events.Count > 0) {
            var e = events.Dequeue();
            OnEventCall?.Invoke(e.Key, e.Value, LocalActor);
        }
    }
}

public class NetworkingPeer {
    public string AppId;

    public List<Region> AvailableRegions { get; private set; }

    public bool ConnectToNameServer() {
        PhotonNetwork.Connect(ClientState.ConnectedToNameServer);
        return true;
    }

    /** Every region of the cloud is served here. */
    public bool GetRegions() {
        AvailableRegions = new List<Region>();
        foreach (CloudRegionCode code in System.Enum.GetValues(typeof(CloudRegionCode))) {
            if (code != CloudRegionCode.none) {
                AvailableRegions.Add(new Region(code));
            }
        }
        return true;
    }
}

public class RoomInfo {
}

public class Room : RoomInfo {
    public string name { get; private set; }
    public int playerCount { get; private set; }
    public int maxPlayers { get; private set; }
    private readonly bool isOpen;
    private readonly bool isVisible;

    internal Room(string name, RoomOptions options) {
        this.name = name;
        playerCount = 1;
        maxPlayers = options.maxPlayers;
        isOpen = options.isOpen;
        isVisible = options.isVisible;
    }

    public override string ToString() {
        return "Room '" + name + "' " + playerCount + "/" + maxPlayers + (isOpen ? " open" : " closed") + (isVisible ? " visible" : " hidden");
    }
}

public class RoomOptions {
    public bool isOpen { get; set; } = true;
    public bool isVisible { get; set; } = true;
    public byte maxPlayers { get; set; }
}

public class TypedLobby {
    public static readonly TypedLobby Default = new TypedLobby();
}

public class RaiseEventOptions {
    public static readonly RaiseEventOptions Default = new RaiseEventOptions();
}

/** The Photon settings asset (Resources/PhotonServerSettings). */
public class ServerSettings : ScriptableObject {
    public string AppID;
}
