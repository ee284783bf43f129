// Stand-in for Photon PUN's PhotonNetwork: a client of the loopback server stand-in, dispatching on the main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Photon.Pun
{
    public static class PhotonHost
    {
        public static void RegisterPrefab(string name, GameObject prefab) => PhotonNetwork.Prefabs[name] = prefab;
    }

    public static class PhotonNetwork
    {
        private enum State { Disconnected, Connecting, Master, Joining, Joined, Leaving, ToMaster }

        private sealed class Conn
        {
            public TcpClient Client = new TcpClient();
            public StreamWriter Writer;
            public bool Welcomed;
        }

        internal static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();
        internal static readonly Dictionary<int, PhotonView> Views = new Dictionary<int, PhotonView>();
        private static readonly List<(GameObject root, int creator)> _spawned = new List<(GameObject, int)>();
        private static readonly List<object> _targets = new List<object>();
        private static readonly ConcurrentQueue<(Conn conn, JsonObject msg)> _inbox = new ConcurrentQueue<(Conn, JsonObject)>();
        private static Conn _conn;
        private static State _state;
        private static bool _hooked;
        private static string _waitScene, _loadedScene;
        private static float _masterAt, _serializeAt;
        private static int _lastViewId;

        public static bool AutomaticallySyncScene;

        static PhotonNetwork()
        {
            EngineHost.AddStage(FrameStage.Network, Service);
            EngineHost.Resetting += Reset;
        }

        public static Room CurrentRoom { get; private set; }
        public static Player LocalPlayer { get; private set; } = new Player(-1, null, true);
        public static Player MasterClient => CurrentRoom == null ? null : GetPlayer(CurrentRoom.MasterClientId);
        public static Player[] PlayerList => CurrentRoom == null ? new Player[0] : CurrentRoom.Players.Values.OrderBy(p => p.ActorNumber).ToArray();
        public static bool IsConnected => _state != State.Disconnected;
        public static bool IsConnectedAndReady => _state == State.Master || _state == State.Joined;
        public static bool InRoom => _state == State.Joined;
        public static bool IsMasterClient => InRoom && CurrentRoom.MasterClientId == LocalPlayer.ActorNumber;

        public static void AddCallbackTarget(object target)
        {
            if (!_targets.Contains(target))
                _targets.Add(target);
        }

        public static void RemoveCallbackTarget(object target) => _targets.Remove(target);

        public static bool ConnectUsingSettings()
        {
            if (_state != State.Disconnected)
                return false;
            _state = State.Connecting;
            var conn = _conn = new Conn();
            new Thread(() => Run(conn)) { IsBackground = true }.Start();
            return true;
        }

        private static void Run(Conn conn)
        {
            try
            {
                // The host and port come from the PHOTON_HOST and PHOTON_PORT environment
                // variables, and the server speaks one JSON object per line. Photon PUN instead
                // reads its server settings asset and uses its own protocol.
                var host = Environment.GetEnvironmentVariable("PHOTON_HOST") ?? "127.0.0.1";
                var port = int.Parse(Environment.GetEnvironmentVariable("PHOTON_PORT") ?? "5055");
                if (!conn.Client.ConnectAsync(host, port).Wait(3000))
                    throw new TimeoutException();
                conn.Client.NoDelay = true;
                conn.Client.ReceiveTimeout = 3000;
                var stream = conn.Client.GetStream();
                conn.Writer = new StreamWriter(stream) { AutoFlush = true };
                conn.Writer.WriteLine(new JsonObject { ["op"] = "hello" }.ToJsonString());
                var reader = new StreamReader(stream);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (!conn.Welcomed)
                        conn.Client.ReceiveTimeout = 0;
                    conn.Welcomed = true;
                    _inbox.Enqueue((conn, JsonNode.Parse(line).AsObject()));
                }
            }
            catch (Exception)
            {
                // Refused, silent or lost: reported below as the disconnect cause.
            }
            conn.Client.Close();
            // Any failure before the server's first line reports ClientTimeout, and any later one
            // reports ServerTimeout, whatever the socket error was. Photon also reports other
            // causes, such as ExceptionOnConnect for a refused connection.
            var cause = conn.Welcomed ? DisconnectCause.ServerTimeout : DisconnectCause.ClientTimeout;
            _inbox.Enqueue((conn, new JsonObject { ["op"] = "disc", ["cause"] = (int)cause }));
        }

        internal static void Send(JsonObject msg)
        {
            var writer = _conn?.Writer;
            if (writer == null)
                return;
            try
            {
                lock (writer)
                {
                    writer.WriteLine(msg.ToJsonString());
                }
            }
            catch (Exception)
            {
                _conn.Client.Close();
            }
        }

        public static void Disconnect()
        {
            if (_conn == null)
                return;
            _conn.Client.Close();
            _conn = null;
            _inbox.Enqueue((null, new JsonObject { ["op"] = "disc", ["cause"] = (int)DisconnectCause.DisconnectByClientLogic }));
        }

        public static bool CreateRoom(string roomName, RoomOptions roomOptions)
        {
            if (_state != State.Master)
                return false;
            _state = State.Joining;
            Send(new JsonObject
            {
                ["op"] = "create", ["name"] = roomName, ["max"] = roomOptions.MaxPlayers, ["visible"] = roomOptions.IsVisible,
                ["publish"] = roomOptions.PublishUserId
            });
            return true;
        }

        public static bool JoinRoom(string roomName)
        {
            if (_state != State.Master)
                return false;
            _state = State.Joining;
            Send(new JsonObject { ["op"] = "join", ["name"] = roomName });
            return true;
        }

        public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, int expectedMaxPlayers)
        {
            if (_state != State.Master)
                return false;
            _state = State.Joining;
            Send(new JsonObject { ["op"] = "random", ["max"] = expectedMaxPlayers, ["props"] = Wire.Encode(expectedCustomRoomProperties) });
            return true;
        }

        public static bool LeaveRoom()
        {
            if (_state != State.Joined)
                return false;
            _state = State.Leaving;
            Send(new JsonObject { ["op"] = "leave" });
            return true;
        }

        public static void LoadLevel(string levelName)
        {
            if (IsMasterClient)
                Send(new JsonObject { ["op"] = "level", ["name"] = levelName });
            Load(levelName);
        }

        private static void Load(string levelName)
        {
            _waitScene = levelName;
            SceneManager.LoadScene(levelName);
        }

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation)
        {
            // No room check is made here, unlike Photon PUN, which logs an error and returns null
            // when the client is not in a room. The prefab comes from the table filled by
            // RegisterPrefab, so an unregistered name throws instead of being loaded from
            // Resources.
            var ids = new JsonArray();
            foreach (var unused in Prefabs[prefabName].GetComponentsInChildren<PhotonView>(true))
            {
                ids.Add(LocalPlayer.ActorNumber * 1000 + ++_lastViewId);
            }
            var msg = new JsonObject
            {
                ["op"] = "ev", ["to"] = "others", ["keep"] = "inst" + ids[0], ["k"] = "inst", ["p"] = prefabName, ["ids"] = ids,
                ["pos"] = Wire.Encode(position), ["rot"] = Wire.Encode(rotation)
            };
            Send(msg);
            return Spawn(msg, LocalPlayer);
        }

        private static GameObject Spawn(JsonObject msg, Player owner)
        {
            var ids = msg["ids"].AsArray();
            var go = EngineHost.InstantiateWith(Prefabs[(string)msg["p"]], (Vector3)Wire.Decode(msg["pos"]),
                (Quaternion)Wire.Decode(msg["rot"]), copy =>
                {
                    var views = copy.GetComponentsInChildren<PhotonView>(true);
                    for (var i = 0; i < views.Length; i++)
                    {
                        views[i].ViewID = (int)ids[i];
                        views[i].CreatorActorNr = owner.ActorNumber;
                        views[i].SetOwner(owner);
                    }
                });
            _spawned.Add((go, owner.ActorNumber));
            return go;
        }

        internal static Player GetPlayer(int actor) => CurrentRoom != null && CurrentRoom.Players.TryGetValue(actor, out var p) ? p : null;

        private static void Call<T>(Action<T> callback)
        {
            foreach (var target in _targets.ToArray())
            {
                if (target is T t)
                    Engine.Guard(() => callback(t));
            }
        }

        private static void Service()
        {
            if (!_hooked)
                SceneManager.sceneLoaded += OnSceneLoaded;
            _hooked = true;
            var count = _inbox.Count;
            while (count-- > 0 && _waitScene == null && _inbox.TryDequeue(out var item))
            {
                if (item.conn != null && item.conn != _conn)
                    continue;
                try
                {
                    Handle(item.msg);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            if (_state == State.ToMaster && Time.time >= _masterAt)
            {
                _state = State.Master;
                Call<IConnectionCallbacks>(t => t.OnConnectedToMaster());
            }
            if (InRoom && Time.time >= _serializeAt)
            {
                _serializeAt = Time.time + 0.1f;
                var data = new JsonArray();
                foreach (var view in Views.Values.Where(v => v && v.IsMine && v.isActiveAndEnabled && v.ObservedComponents.Count > 0).ToList())
                {
                    var stream = new PhotonStream(true, new List<object>());
                    view.Serialize(stream);
                    data.Add(new JsonArray(view.ViewID, Wire.Encode(stream.Values.ToArray())));
                }
                if (data.Count > 0)
                    Send(new JsonObject { ["op"] = "ev", ["to"] = "others", ["k"] = "ser", ["s"] = data });
            }
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            _loadedScene = scene.name;
            if (_waitScene == scene.name)
                _waitScene = null;
        }

        private static void Handle(JsonObject msg)
        {
            switch ((string)msg["op"])
            {
                case "welcome":
                    _state = State.Master;
                    LocalPlayer = new Player(-1, (string)msg["user"], true);
                    // Only OnConnectedToMaster is called. Photon PUN also calls OnConnected on its
                    // IConnectionCallbacks targets once the connection is made.
                    Call<IConnectionCallbacks>(t => t.OnConnectedToMaster());
                    break;
                case "joined":
                    _state = State.Joined;
                    _lastViewId = 0;
                    CurrentRoom = new Room(msg);
                    foreach (var p in msg["players"].AsArray())
                    {
                        var player = new Player((int)p["a"], (string)p["u"], (int)p["a"] == (int)msg["actor"]);
                        CurrentRoom.Players[player.ActorNumber] = player;
                        if (player.IsLocal)
                            LocalPlayer = player;
                    }
                    if ((bool)msg["created"])
                        Call<IMatchmakingCallbacks>(t => t.OnCreatedRoom());
                    Call<IMatchmakingCallbacks>(t => t.OnJoinedRoom());
                    var level = (string)msg["level"];
                    if (AutomaticallySyncScene && level != null && level != _loadedScene)
                        Load(level);
                    break;
                case "fail":
                    _state = State.Master;
                    var code = (short)(int)msg["code"];
                    var text = (string)msg["msg"];
                    if ((string)msg["what"] == "create")
                        Call<IMatchmakingCallbacks>(t => t.OnCreateRoomFailed(code, text));
                    else if ((string)msg["what"] == "join")
                        Call<IMatchmakingCallbacks>(t => t.OnJoinRoomFailed(code, text));
                    else
                        Call<IMatchmakingCallbacks>(t => t.OnJoinRandomFailed(code, text));
                    break;
                case "enter":
                    var entered = new Player((int)msg["player"]["a"], (string)msg["player"]["u"], false);
                    CurrentRoom.Players[entered.ActorNumber] = entered;
                    Call<IInRoomCallbacks>(t => t.OnPlayerEnteredRoom(entered));
                    break;
                case "gone":
                    var actor = (int)msg["a"];
                    var gone = GetPlayer(actor);
                    CurrentRoom.Players.Remove(actor);
                    DestroySpawned(actor);
                    foreach (var view in Views.Values.Where(v => v.CreatorActorNr == 0 && v.OwnerActorNr == actor).ToList())
                    {
                        view.SetOwner(null);
                    }
                    CurrentRoom.MasterClientId = (int)msg["master"];
                    Call<IInRoomCallbacks>(t => t.OnPlayerLeftRoom(gone));
                    break;
                case "left":
                    LeftRoom();
                    _state = State.ToMaster;
                    _masterAt = Time.time + 0.5f;
                    Call<IMatchmakingCallbacks>(t => t.OnLeftRoom());
                    break;
                case "disc":
                    var wasInRoom = CurrentRoom != null;
                    LeftRoom();
                    _state = State.Disconnected;
                    _conn = null;
                    if (wasInRoom)
                        Call<IMatchmakingCallbacks>(t => t.OnLeftRoom());
                    Call<IConnectionCallbacks>(t => t.OnDisconnected((DisconnectCause)(int)msg["cause"]));
                    break;
                case "props":
                    var changed = new Hashtable();
                    foreach (var pair in msg["set"].AsObject())
                    {
                        changed[pair.Key] = Wire.Decode(pair.Value);
                        if (pair.Value == null)
                            CurrentRoom.CustomProperties.Remove(pair.Key);
                        else
                            CurrentRoom.CustomProperties[pair.Key] = changed[pair.Key];
                    }
                    Call<IInRoomCallbacks>(t => t.OnRoomPropertiesUpdate(changed));
                    break;
                case "room":
                    CurrentRoom.SetOpen((bool)msg["open"], false);
                    break;
                case "level":
                    if (AutomaticallySyncScene && (string)msg["name"] != _loadedScene)
                        Load((string)msg["name"]);
                    break;
                case "ev":
                    HandleEvent(msg, GetPlayer((int)msg["from"]));
                    break;
            }
        }

        private static void HandleEvent(JsonObject msg, Player sender)
        {
            var kind = (string)msg["k"];
            if (kind == "inst")
            {
                Spawn(msg, sender);
            }
            else if (kind == "ser")
            {
                foreach (var entry in msg["s"].AsArray())
                {
                    if (Views.TryGetValue((int)entry[0], out var view) && view && !view.IsMine)
                        view.Serialize(new PhotonStream(false, ((object[])Wire.Decode(entry[1])).ToList()));
                }
            }
            else if (!Views.TryGetValue((int)msg["v"], out var view) || !view)
            {
                Debug.LogWarning("Received " + kind + " for view " + msg["v"] + " but this PhotonView does not exist");
            }
            else if (kind == "rpc")
            {
                view.Execute((string)msg["m"], (object[])Wire.Decode(msg["a"]));
            }
            else
            {
                view.SetOwner(GetPlayer((int)msg["o"]));
            }
        }

        private static void DestroySpawned(int creator)
        {
            foreach (var spawned in _spawned.Where(s => creator == 0 || s.creator == creator).ToList())
            {
                UnityEngine.Object.Destroy(spawned.root);
                _spawned.Remove(spawned);
            }
        }

        private static void LeftRoom()
        {
            DestroySpawned(0);
            CurrentRoom = null;
            LocalPlayer = new Player(-1, LocalPlayer.UserId, true);
        }

        private static void Reset()
        {
            _conn?.Client.Close();
            _conn = null;
            _inbox.Clear();
            _state = State.Disconnected;
            _hooked = false;
            _waitScene = _loadedScene = null;
            _masterAt = _serializeAt = 0;
            _targets.Clear();
            Views.Clear();
            _spawned.Clear();
            Prefabs.Clear();
            CurrentRoom = null;
            LocalPlayer = new Player(-1, null, true);
            AutomaticallySyncScene = false;
        }
    }

    internal static class Wire
    {
        /// <summary>
        /// Only these types can travel in RPC arguments, observed values and properties, and an
        /// enum arrives as an int. Photon's own serializer also carries types such as byte, short,
        /// long, double, Vector2 and Player.
        /// </summary>
        internal static JsonNode Encode(object o) => o switch
        {
            null => null,
            bool b => new JsonArray("b", b),
            int i => new JsonArray("i", i),
            float f => new JsonArray("f", f),
            string s => new JsonArray("s", s),
            Enum e => new JsonArray("i", Convert.ToInt32(e)),
            Vector3 v => new JsonArray("v", v.x, v.y, v.z),
            Quaternion q => new JsonArray("q", q.x, q.y, q.z, q.w),
            Hashtable h => new JsonObject(h.Select(p => KeyValuePair.Create(p.Key.ToString(), Encode(p.Value)))),
            Array a => new JsonArray(a.Cast<object>().Select(Encode).Prepend((JsonNode)"a").ToArray()),
            _ => throw new ArgumentException("Cannot send a " + o.GetType())
        };

        internal static object Decode(JsonNode n)
        {
            if (n == null)
                return null;
            var a = n.AsArray();
            return (string)a[0] switch
            {
                "b" => (bool)a[1],
                "i" => (int)a[1],
                "f" => (float)a[1],
                "s" => (string)a[1],
                "v" => new Vector3((float)a[1], (float)a[2], (float)a[3]),
                "q" => new Quaternion((float)a[1], (float)a[2], (float)a[3], (float)a[4]),
                _ => a.Skip(1).Select(Decode).ToArray()
            };
        }

        internal static object To(object value, Type type) => type.IsEnum && value != null ? Enum.ToObject(type, value) : value;
    }
}
