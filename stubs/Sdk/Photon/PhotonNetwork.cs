// Stands in for Photon PUN classic's PhotonNetwork, NetworkingPeer, rooms and events (global namespace).
// Connecting and regions succeed at once on this machine. The rooms are kept by the relay that the
// game server stand-in hosts (PhotonRelay): joining a room opens a WebSocket to MK_SERVER_URL (ws://,
// the room's name as path), so the Players of this machine that use one server and join one room name
// share it. The room's player count is the relay's; an event raised goes to the room's other players,
// whose PhotonHandler passes it to OnEventCall on its next Update, in order, with the sender's actor
// number. Disconnect (GvePhoton2 also disconnects on a pause) or a lost relay leaves the room.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using UnityEngine;

public static class PhotonNetwork {
    public const string versionPUN = "stand-in";

    public delegate void EventCallback(byte eventCode, object content, int senderId);

    /** Called with each event raised in the room. */
    public static EventCallback OnEventCall;

    public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();

    public static readonly ServerSettings PhotonServerSettings = Resources.Load<ServerSettings>("PhotonServerSettings");

    /** The socket to the relay while in a room, and what it received, for PhotonHandler to deliver. */
    private class RelayConnection {
        public readonly ClientWebSocket Socket = new ClientWebSocket();
        public readonly ConcurrentQueue<KeyValuePair<WebSocketMessageType, byte[]>> Received = new ConcurrentQueue<KeyValuePair<WebSocketMessageType, byte[]>>();
    }

    private static RelayConnection relay;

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
            UnityEngine.Object.DontDestroyOnLoad(handler);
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

    /** Joins the room at the relay, or creates it there; Joined once the relay tells the room's player count. */
    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) {
        RelayConnection connection = new RelayConnection();
        try {
            connection.Socket.ConnectAsync(new UriBuilder(Environment.GetEnvironmentVariable("MK_SERVER_URL")) { Scheme = "ws", Path = roomName }.Uri,
                CancellationToken.None).GetAwaiter().GetResult();
        } catch (Exception e) {
            Debug.LogWarning("JoinOrCreateRoom " + roomName + " no relay at MK_SERVER_URL: " + e.Message);
            return false;
        }
        relay = connection;
        room = new Room(roomName, roomOptions);
        connectionStateDetailed = ClientState.Joining;
        new Thread(() => Receive(connection)) { IsBackground = true, Name = "Photon " + roomName }.Start();
        return true;
    }

    /** Queues what the relay sends, until the connection closes (marked by a Close message). */
    private static void Receive(RelayConnection connection) {
        try {
            KeyValuePair<WebSocketMessageType, byte[]> message;
            do {
                connection.Received.Enqueue(message = PhotonRelay.Receive(connection.Socket));
            } while (message.Key != WebSocketMessageType.Close);
        } catch (Exception) {
            connection.Received.Enqueue(new KeyValuePair<WebSocketMessageType, byte[]>(WebSocketMessageType.Close, null));
        }
        connection.Socket.Dispose();
    }

    /** Leaves the room: the relay tells the others. */
    public static void Disconnect() {
        if (relay != null) {
            relay.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            relay = null;
        }
        room = null;
        connectionStateDetailed = ClientState.Disconnected;
    }

    /** Sends the event (its content a byte array, as the client's are) to the room's other players; false outside a room. */
    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options) {
        if (relay == null) {
            return false;
        }
        try {
            relay.Socket.SendAsync(new ArraySegment<byte>(new[] { eventCode }.Concat((byte[])eventContent).ToArray()), WebSocketMessageType.Binary, true,
                CancellationToken.None).GetAwaiter().GetResult();
            return true;
        } catch (Exception) { // the relay is lost: the next Update disconnects
            return false;
        }
    }

    /** Events leave as they are raised; PhotonHandler delivers those received on its next Update. */
    public static void SendOutgoingCommands() {
    }

    /** Delivers what the relay sent: the room's player count, the others' events; a closed relay disconnects. */
    internal static void DispatchEvents() {
        RelayConnection connection = relay;
        KeyValuePair<WebSocketMessageType, byte[]> message;
        while (connection != null && connection == relay && connection.Received.TryDequeue(out message)) {
            if (message.Key == WebSocketMessageType.Close) {
                Disconnect();
            } else if (message.Key == WebSocketMessageType.Text) {
                room.playerCount = int.Parse(Encoding.UTF8.GetString(message.Value));
                connectionStateDetailed = ClientState.Joined;
            } else {
                OnEventCall?.Invoke(message.Value[4], message.Value.Skip(5).ToArray(), BitConverter.ToInt32(message.Value, 0));
            }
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
    public int playerCount { get; internal set; }
    public int maxPlayers { get; private set; }
    private readonly bool isOpen;
    private readonly bool isVisible;

    internal Room(string name, RoomOptions options) {
        this.name = name;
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
