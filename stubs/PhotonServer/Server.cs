// Stand-in for the Photon game server: a loopback room server, one JSON message a line, written for this project's scripts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;

namespace PhotonServer
{
    /// <summary>
    /// Speaks one JSON object per line over a single TCP listener, while the Photon server uses its
    /// own binary protocol, mostly over UDP, with name, master and game servers.
    /// </summary>
    public class Server
    {
        private readonly TcpListener _listener;
        private readonly object _lock = new object();
        private readonly List<Room> _rooms = new List<Room>();

        public Server(IPAddress address, int port)
        {
            _listener = new TcpListener(address, port);
        }

        public int Start()
        {
            _listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
            return ((IPEndPoint)_listener.LocalEndpoint).Port;
        }

        private void AcceptLoop()
        {
            while (true)
            {
                var peer = new Peer { Client = _listener.AcceptTcpClient() };
                peer.Client.NoDelay = true;
                peer.Writer = new StreamWriter(peer.Client.GetStream()) { AutoFlush = true };
                new Thread(() => ReadLoop(peer)) { IsBackground = true }.Start();
            }
        }

        private void ReadLoop(Peer peer)
        {
            try
            {
                var reader = new StreamReader(peer.Client.GetStream());
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var msg = JsonNode.Parse(line).AsObject();
                    lock (_lock)
                    {
                        Handle(peer, msg);
                    }
                }
            }
            catch (Exception)
            {
                // The connection dropped: the player leaves below.
            }
            lock (_lock)
            {
                Leave(peer, false);
            }
            peer.Client.Close();
        }

        private void Handle(Peer peer, JsonObject msg)
        {
            var room = peer.Room;
            var op = (string)msg["op"];
            if (room == null && op is "props" or "room" or "level" or "ev")
                return;
            switch (op)
            {
                case "hello":
                    peer.User = Guid.NewGuid().ToString();
                    peer.Send(new JsonObject { ["op"] = "welcome", ["user"] = peer.User });
                    break;
                case "create":
                    var name = (string)msg["name"];
                    if (_rooms.Any(r => r.Name == name))
                    {
                        Fail(peer, "create", 32766, "A game with this name exists already.");
                        break;
                    }
                    room = new Room
                    {
                        Name = name, Max = (int)msg["max"], Visible = (bool)msg["visible"], Open = true,
                        Publish = (bool)msg["publish"]
                    };
                    _rooms.Add(room);
                    Join(peer, room, true);
                    break;
                case "join":
                    room = _rooms.FirstOrDefault(r => r.Name == (string)msg["name"]);
                    if (room == null)
                        Fail(peer, "join", 32758, "Game does not exist");
                    else if (!room.Open)
                        Fail(peer, "join", 32764, "Game closed");
                    else if (room.Max > 0 && room.Players.Count >= room.Max)
                        Fail(peer, "join", 32765, "Game full");
                    else
                        Join(peer, room, false);
                    break;
                case "random":
                    var max = (int)msg["max"];
                    var props = msg["props"] as JsonObject;
                    room = _rooms.FirstOrDefault(r => r.Visible && r.Open && (r.Max == 0 || r.Players.Count < r.Max)
                        && (max == 0 || r.Max == max) && (props == null || props.All(e => JsonNode.DeepEquals(r.Props[e.Key], e.Value))));
                    if (room == null)
                        Fail(peer, "random", 32760, "No match found");
                    else
                        Join(peer, room, false);
                    break;
                case "leave":
                    Leave(peer, true);
                    break;
                case "props":
                    var set = msg["set"].AsObject();
                    var expected = msg["expected"] as JsonObject;
                    // A failed expected-value check drops the change without any answer here; the
                    // Photon server sends the caller an error response instead.
                    if (expected != null && expected.Any(e => !JsonNode.DeepEquals(room.Props[e.Key], e.Value)))
                        break;
                    foreach (var pair in set)
                    {
                        if (pair.Value == null)
                            room.Props.Remove(pair.Key);
                        else
                            room.Props[pair.Key] = pair.Value.DeepClone();
                    }
                    Broadcast(room, null, new JsonObject { ["op"] = "props", ["set"] = set.DeepClone() });
                    break;
                case "room":
                    room.Open = (bool)msg["open"];
                    Broadcast(room, peer, msg);
                    break;
                case "level":
                    room.Level = (string)msg["name"];
                    Broadcast(room, peer, msg);
                    break;
                case "ev":
                    msg["from"] = peer.Actor;
                    var keep = (string)msg["keep"];
                    if (keep != null)
                    {
                        room.Kept.RemoveAll(k => k.Key == keep);
                        room.Kept.Add(new Kept { Key = keep, Owner = peer.Actor, Line = msg.ToJsonString() });
                    }
                    Broadcast(room, (string)msg["to"] == "all" ? null : peer, msg);
                    break;
            }
        }

        private static void Fail(Peer peer, string what, int code, string message)
        {
            peer.Send(new JsonObject { ["op"] = "fail", ["what"] = what, ["code"] = code, ["msg"] = message });
        }

        private void Join(Peer peer, Room room, bool created)
        {
            peer.Room = room;
            peer.Actor = ++room.LastActor;
            room.Players.Add(peer);
            var players = new JsonArray();
            foreach (var p in room.Players)
            {
                players.Add(Describe(room, p, peer));
            }
            peer.Send(new JsonObject
            {
                ["op"] = "joined", ["created"] = created, ["actor"] = peer.Actor, ["name"] = room.Name,
                ["open"] = room.Open, ["visible"] = room.Visible, ["props"] = room.Props.DeepClone(),
                ["level"] = room.Level, ["master"] = room.Master, ["players"] = players
            });
            foreach (var kept in room.Kept)
            {
                peer.SendLine(kept.Line);
            }
            foreach (var other in room.Players.Where(p => p != peer))
            {
                other.Send(new JsonObject { ["op"] = "enter", ["player"] = Describe(room, peer, other) });
            }
        }

        private static JsonObject Describe(Room room, Peer player, Peer to)
        {
            return new JsonObject { ["a"] = player.Actor, ["u"] = room.Publish || player == to ? player.User : null };
        }

        /// <summary>
        /// Removes the player at once and, with the last player gone, the room; the Photon server
        /// can keep a leaving actor inactive for the room's PlayerTtl and an empty room for its
        /// EmptyRoomTtl.
        /// </summary>
        private void Leave(Peer peer, bool answer)
        {
            var room = peer.Room;
            if (room == null)
                return;
            peer.Room = null;
            room.Players.Remove(peer);
            room.Kept.RemoveAll(k => k.Owner == peer.Actor);
            if (answer)
                peer.Send(new JsonObject { ["op"] = "left" });
            if (room.Players.Count == 0)
                _rooms.Remove(room);
            else
                Broadcast(room, null, new JsonObject { ["op"] = "gone", ["a"] = peer.Actor, ["master"] = room.Master });
        }

        private static void Broadcast(Room room, Peer except, JsonObject msg)
        {
            var line = msg.ToJsonString();
            foreach (var p in room.Players.Where(p => p != except))
            {
                p.SendLine(line);
            }
        }

        private class Peer
        {
            public TcpClient Client;
            public StreamWriter Writer;
            public string User;
            public Room Room;
            public int Actor;

            public void Send(JsonObject msg)
            {
                SendLine(msg.ToJsonString());
            }

            public void SendLine(string line)
            {
                try
                {
                    Writer.WriteLine(line);
                }
                catch (Exception)
                {
                    Client.Close();
                }
            }
        }

        private class Room
        {
            public string Name;
            public string Level;
            public bool Visible;
            public bool Open;
            public bool Publish;
            public int Max;
            public int LastActor;
            public JsonObject Props = new JsonObject();
            public List<Peer> Players = new List<Peer>();
            public List<Kept> Kept = new List<Kept>();
            public int Master => Players.Min(p => p.Actor);
        }

        private class Kept
        {
            public string Key;
            public int Owner;
            public string Line;
        }
    }
}
