// Stand-in for Photon Realtime's rooms, players, callbacks and ExitGames' Hashtable, written for this project's scripts.
using System.Collections.Generic;
using System.Text.Json.Nodes;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get => TryGetValue(key, out var value) ? value : null;
            set => base[key] = value;
        }
    }
}

namespace Photon.Realtime
{
    /// <summary>
    /// Three causes only; Photon Realtime's DisconnectCause has many more, such as
    /// ExceptionOnConnect and MaxCcuReached.
    /// </summary>
    public enum DisconnectCause { ServerTimeout, ClientTimeout, DisconnectByClientLogic }

    public interface IConnectionCallbacks
    {
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
    }

    public interface IMatchmakingCallbacks
    {
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnJoinRandomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
    }

    public class Player
    {
        public Player(int actorNumber, string userId, bool isLocal)
        {
            ActorNumber = actorNumber;
            UserId = userId;
            IsLocal = isLocal;
        }

        public int ActorNumber { get; }
        public string UserId { get; }
        public bool IsLocal { get; }
        public override bool Equals(object other) => other is Player p && p.ActorNumber == ActorNumber;
        public override int GetHashCode() => ActorNumber;
    }

    public class RoomOptions
    {
        public int MaxPlayers;
        public bool IsVisible = true;
        public bool PublishUserId;
        public int PlayerTtl;
    }

    public class RoomInfo
    {
        protected bool isOpen;
        protected bool isVisible;
        public string Name { get; protected set; }
        public bool IsOpen => isOpen;
        public bool IsVisible => isVisible;
        public Hashtable CustomProperties { get; } = new Hashtable();
    }

    public class Room : RoomInfo
    {
        public readonly Dictionary<int, Player> Players = new Dictionary<int, Player>();

        internal Room(JsonObject msg)
        {
            Name = (string)msg["name"];
            isOpen = (bool)msg["open"];
            isVisible = (bool)msg["visible"];
            MasterClientId = (int)msg["master"];
            foreach (var pair in msg["props"].AsObject())
            {
                CustomProperties[pair.Key] = Wire.Decode(pair.Value);
            }
        }

        public int MasterClientId { get; internal set; }
        public int PlayerCount => Players.Count;

        public new bool IsOpen
        {
            get => isOpen;
            set => SetOpen(value, true);
        }

        internal void SetOpen(bool open, bool send)
        {
            if (send && open != isOpen)
                PhotonNetwork.Send(new JsonObject { ["op"] = "room", ["open"] = open });
            isOpen = open;
        }

        /// <summary>
        /// Returns true in every case in this stub, whereas Realtime reports whether the operation
        /// could be sent.
        /// </summary>
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedProperties = null)
        {
            PhotonNetwork.Send(new JsonObject
            {
                ["op"] = "props", ["set"] = Wire.Encode(propertiesToSet), ["expected"] = Wire.Encode(expectedProperties)
            });
            return true;
        }
    }
}
