// Stands in for the Photon cloud's game servers (global namespace): the rooms of the Players of this
// machine, hosted by the game server stand-in's listener (GameServerStandIn.Start). A WebSocket to
// MK_SERVER_URL whose path is a room's name joins that room (PhotonNetwork.JoinOrCreateRoom). The relay
// numbers a room's players as they join (actor numbers 1, 2, … never reused in the room), tells them all
// the room's player count in a text message whenever it changes, and passes each binary message (an
// event: its code, then its content) to the room's other players, the sender's actor number in front,
// in the order it came. A player whose socket closes (Disconnect, a pause, a process that ended) leaves
// the room; an empty room is gone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;

public class PhotonRelay {
    private class Actor {
        public int Number;
        public WebSocket Socket;
    }

    private class RelayRoom {
        public readonly List<Actor> Actors = new List<Actor>();
        public int NextNumber = 1;
    }

    private readonly Dictionary<string, RelayRoom> rooms = new Dictionary<string, RelayRoom>();

    /** Takes the WebSocket request to the listener: the player joins the room its path names. */
    public void Join(HttpListenerContext context) {
        string name = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/'));
        new Thread(() => Serve(name, context.AcceptWebSocketAsync(null).Result.WebSocket)) { IsBackground = true, Name = "PhotonRelay " + name }.Start();
    }

    private void Serve(string name, WebSocket socket) {
        RelayRoom room;
        Actor me;
        lock (rooms) {
            if (!rooms.TryGetValue(name, out room)) {
                rooms[name] = room = new RelayRoom();
            }
            me = new Actor { Number = room.NextNumber++, Socket = socket };
            room.Actors.Add(me);
            SendPlayerCount(room);
        }
        try {
            KeyValuePair<WebSocketMessageType, byte[]> message;
            while ((message = Receive(socket)).Key == WebSocketMessageType.Binary) {
                byte[] e = BitConverter.GetBytes(me.Number).Concat(message.Value).ToArray();
                lock (rooms) {
                    foreach (Actor other in room.Actors.Where(x => x != me)) {
                        Send(other.Socket, WebSocketMessageType.Binary, e);
                    }
                }
            }
        } catch (Exception) { // the player's connection is lost
        }
        lock (rooms) {
            room.Actors.Remove(me);
            if (room.Actors.Count == 0) {
                rooms.Remove(name);
            } else {
                SendPlayerCount(room);
            }
        }
        socket.Dispose();
    }

    private static void SendPlayerCount(RelayRoom room) {
        byte[] count = Encoding.UTF8.GetBytes(room.Actors.Count.ToString());
        foreach (Actor actor in room.Actors) {
            Send(actor.Socket, WebSocketMessageType.Text, count);
        }
    }

    /** A socket that fails here is left to its own Serve, which ends when its player's connection is lost. */
    private static void Send(WebSocket socket, WebSocketMessageType type, byte[] message) {
        try {
            socket.SendAsync(new ArraySegment<byte>(message), type, true, CancellationToken.None).Wait();
        } catch (Exception) {
        }
    }

    /** Reads one whole message; throws when the connection is lost. */
    internal static KeyValuePair<WebSocketMessageType, byte[]> Receive(WebSocket socket) {
        MemoryStream message = new MemoryStream();
        byte[] buffer = new byte[4096];
        WebSocketReceiveResult result;
        do {
            result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).GetAwaiter().GetResult();
            message.Write(buffer, 0, result.Count);
        } while (!result.EndOfMessage);
        return new KeyValuePair<WebSocketMessageType, byte[]>(result.MessageType, message.ToArray());
    }
}
