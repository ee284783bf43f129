/*
 * Runs the Photon PUN session: it connects with the project settings, creates or joins rooms of up
 * to five players from menu buttons, and drives GameManager state as scenes load. Start registers
 * this instance with GameManager, and an instance that fails registration destroys itself, which
 * is why OnDisable only tears down the registered one. After joining, the master client loads the
 * lobby scene; with AutomaticallySyncScene on, the other clients follow. Scene loads then switch
 * the game state and spawn the networked player. Room properties named COL_ plus a colour name
 * record which user claimed each colour, and are set to "free" when the room is created or the
 * claiming user leaves.
 */
using System.Collections.Generic;
using System.Linq;
using Deathrun;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Random = System.Random;

namespace Deathrun.Network
{
    public class NetworkManager : MonoBehaviourPunCallbacks
    {

        /// <summary>
        /// Instantiated through PhotonNetwork by its name, so the prefab must be loadable by that
        /// name from Photon's prefab source, a Resources folder by default.
        /// </summary>
        public GameObject networkPlayerPrefab;
        /// <summary>
        /// Local networked player, set when the lobby scene first loads. While it is non-null,
        /// later lobby loads spawn no second one.
        /// </summary>
        public NetworkPlayer networkPlayer;
        public bool isLocalReady;

        public string lobbyScene = "LobbyShip";
        public string menuScene = "ShowcaseScene";

        /// <summary>
        /// Receives every user-facing message; LogToConsole is attached in Start, so each message
        /// also goes to the Unity log.
        /// </summary>
        public UnityEvent<string> notificationEvent;
        public UnityEvent connectionEstablished;
        public UnityEvent connectionTimedOut;

        /// <summary>
        /// Latest room list from OnRoomListUpdate, used only to avoid reusing a room name. It stays
        /// empty until the first update.
        /// </summary>
        private List<RoomInfo> _roomList;

        private void Awake()
        {
            // Events left unassigned in the Inspector are created here, so Start and the callbacks
            // can add listeners and invoke them without null checks.
            if (notificationEvent == null)
                notificationEvent = new UnityEvent<string>();
            if (connectionEstablished == null)
                connectionEstablished = new UnityEvent();
            if (connectionTimedOut == null)
                connectionTimedOut = new UnityEvent();

            _roomList = new List<RoomInfo>();
        }

        void Start()
        {
            // A false return means another manager is already registered, so this copy removes
            // itself before hooking events or connecting.
            if (!GameManager.Instance.RegisterNetworkManager(this))
            {
                Destroy(gameObject);
                return;
            }
            notificationEvent.AddListener(LogToConsole);
            SceneManager.sceneLoaded += OnsceneLoaded;
            // With this on, every client in the room follows the master client's
            // PhotonNetwork.LoadLevel.
            PhotonNetwork.AutomaticallySyncScene = true;
            Connect();
        }

        public override void OnDisable()
        {
            base.OnDisable();
            // A duplicate destroyed in Start also gets OnDisable. This check keeps it from
            // unhooking or disconnecting the registered manager's session.
            if (!GameManager.Instance.NetworkManager.Equals(this))
            {
                return;
            }
            
            notificationEvent.RemoveListener(LogToConsole);
            SceneManager.sceneLoaded -= OnsceneLoaded;
            PhotonNetwork.Disconnect();
            
        }

        void OnsceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // In the lobby scene the room is reopened for joining, and the local networked player
            // is created once through PhotonNetwork.Instantiate so it appears on every client.
            if (scene.path.Equals(GameManager.Instance.sceneCollection.lobbyScene.ScenePath))
            {
                GameManager.Instance.ChangeState(GameState.Lobby);
                PhotonNetwork.CurrentRoom.IsOpen = true;
                if (networkPlayer == null)
                {
                    var instance = PhotonNetwork.Instantiate(this.networkPlayerPrefab.name, Vector3.zero, Quaternion.identity );
                    networkPlayer = instance.GetComponent<NetworkPlayer>();
                }
               
            }

            // Any scene listed as a level starts the build phase.
            if (GameManager.Instance.sceneCollection.levels.Any(reference => reference.ScenePath.Equals(scene.path)))
            {
                GameManager.Instance.ChangeState(GameState.BuildTime);
            }
        }

        [HideInInspector]
        public override void OnConnectedToMaster()
        {
            connectionEstablished.Invoke();
        }

        public override void OnDisconnected(DisconnectCause cause)
        {
            // Only the two timeout causes raise connectionTimedOut; other disconnect causes raise
            // nothing here.
            switch (cause)
            {
                case DisconnectCause.ServerTimeout:
                    connectionTimedOut.Invoke();
                    break;
                case DisconnectCause.ClientTimeout:
                    connectionTimedOut.Invoke();
                    break;
            }
        }



        public override void OnJoinedRoom()
        {
            // Only the master loads the lobby; other clients get the scene through automatic scene
            // sync and just see a message.
            if (PhotonNetwork.IsMasterClient)
            {
                GameManager.Instance.ChangeState(GameState.Loading);
                PhotonNetwork.LoadLevel(lobbyScene);
            }
            else
            {
                notificationEvent.Invoke("Spiel gefunden. Trete bei...");
            }
        }

        public override void OnLeftRoom()
        {
            Debug.Log("Leaving...");
            GameManager.Instance.ChangeState(GameState.Menu);
            GameManager.Instance.Reset(); 
            // Loaded with the plain SceneManager because, after leaving, there is no room to sync
            // the scene with.
            SceneManager.LoadScene(menuScene);
        }

        public override void OnCreatedRoom()
        {
            // Each member X of PlayerColor.ColorType gets a key COL_X marked free. This runs only
            // on the client that created the room.
            var hash = new Hashtable();
            var names = System.Enum.GetNames(typeof(PlayerColor.ColorType));
            foreach (var name in names)
            {
                hash["COL_" + name] = "free";
                Debug.Log("Adding: COL_" + name);
            }

            PhotonNetwork.CurrentRoom.SetCustomProperties(hash);
        }

        public override void OnJoinedLobby()
        {
        }

        public override void OnCreateRoomFailed(short returnCode, string message)
        {
        }

        public override void OnJoinRandomFailed(short returnCode, string message)
        {
            // With no matching room to join, a new visible room is created so later random joins
            // can find it.
            CreateRandomRoom();
        }

        public override void OnJoinRoomFailed(short returnCode, string message)
        {
            notificationEvent.Invoke("Dieses Spiel existiert nicht!");
        }

        public override void OnPlayerEnteredRoom(Player newPlayer)
        {
            notificationEvent.Invoke("Ein Spieler ist dem Spiel beigetreten!");
        }

        public override void OnPlayerLeftRoom(Player otherPlayer)
        {
            var allPlayers = new List<NetworkPlayer>();

            // allPlayers is rebuilt without the leaving player's objects; entries without a
            // PhotonView are dropped too.
            foreach (var networkPlayer in GameManager.Instance.allPlayers)
            {
                if (networkPlayer.GetComponent<PhotonView>() != null &&
                    networkPlayer.GetComponent<PhotonView>().Owner != otherPlayer)
                {
                    allPlayers.Add(networkPlayer);
                }
            }

            GameManager.Instance.allPlayers = allPlayers;

            // Only the master writes the colour release, so the property is set once per
            // departure.
            if (PhotonNetwork.IsMasterClient)
            {
                var colorList = new Hashtable();

                // Finds the COL_ property whose value is the leaving user's id; PublishUserId on
                // created rooms makes that id available. Photon's Hashtable is a dictionary, so no
                // match yields a default pair with a null Key, which the next check skips.
                var colorEntry = PhotonNetwork.CurrentRoom.CustomProperties.FirstOrDefault(pair =>
                    pair.Key.ToString().StartsWith("COL_") && pair.Value.ToString() == otherPlayer.UserId);
                if (colorEntry.Key != null && colorEntry.Key.ToString().StartsWith("COL_"))
                {
                    colorList[colorEntry.Key] = "free";
                    PhotonNetwork.CurrentRoom.SetCustomProperties(colorList);
                }

            }
        }


        public override void OnRoomListUpdate(List<RoomInfo> roomList)
        {
            _roomList = roomList;
        }

        public void OnButtonJoinRandom()
        {
            if (PhotonNetwork.IsConnectedAndReady)
            {
                if (PhotonNetwork.InRoom)
                {
                    notificationEvent.Invoke("Du bist bereits in einem Spiel!");
                }
                else
                {
                    // expectedMaxPlayers 5 matches only rooms created with MaxPlayers 5, as both
                    // room-creating methods set.
                    PhotonNetwork.JoinRandomRoom(null, 5);
                }
            }
            else
            {
                notificationEvent.Invoke("Keine Verbindung!");
            }
        }

        public void OnButtonCreateRoom(TMP_InputField codeField)
        {
            // The code field is not read; the room gets a generated name.
            OnButtonCreateRoom();
        }

        private void CreateRandomRoom()
        {
            if (PhotonNetwork.IsConnectedAndReady)
            {
                if (PhotonNetwork.InRoom)
                {
                    notificationEvent.Invoke("Du bist bereits in einem Spiel!");
                }
                else
                {
                    // A visible room that random joins can reach. PlayerTtl 0 removes a leaving
                    // player at once instead of keeping an inactive slot.
                    RoomOptions roomOptions = new RoomOptions();
                    roomOptions.IsVisible = true;
                    roomOptions.MaxPlayers = 5;
                    roomOptions.PublishUserId = true;
                    roomOptions.PlayerTtl = 0;
                    PhotonNetwork.CreateRoom(GetUniqeLobbyName(), roomOptions);
                }
            }
            else
            {
                notificationEvent.Invoke("Keine Verbindung!");
            }

        }

        public void OnButtonCreateRoom()
        {
            if (PhotonNetwork.IsConnectedAndReady)
            {
                if (PhotonNetwork.InRoom)
                {
                    notificationEvent.Invoke("Du bist bereits in einem Spiel!");
                }
                else
                {
                    RoomOptions roomOptions = new RoomOptions();
                    // Hidden from random matchmaking, so it can only be joined by entering its
                    // generated name in the join field.
                    roomOptions.IsVisible = false;
                    roomOptions.MaxPlayers = 5;
                    roomOptions.PublishUserId = true;
                    roomOptions.PlayerTtl = 0;
                    PhotonNetwork.CreateRoom(GetUniqeLobbyName(), roomOptions);
                }
            }
            else
            {
                notificationEvent.Invoke("Keine Verbindung!");
            }
        }

        /// <summary>
        /// Draws five-character names until one is absent from _roomList; only names present in
        /// that list are avoided.
        /// </summary>
        private string GetUniqeLobbyName()
        {
            var lobbyName = RandomString(5);
            while (_roomList.Any(info => info.Name.Equals(lobbyName)))
            {
                lobbyName = RandomString(5);
            }

            return lobbyName;
        }

        /// <summary>
        /// Returns the first listed room that is both visible and open, otherwise a fresh name
        /// picked the same way as GetUniqeLobbyName.
        /// </summary>
        private string GetRandomLobbyName()
        {
            foreach (var room in _roomList)
            {
                if (room.IsVisible && room.IsOpen)
                    return room.Name;
            }

            var lobbyName = RandomString(5);
            while (_roomList.Any(info => info.Name.Equals(lobbyName)))
            {
                lobbyName = RandomString(5);
            }

            return lobbyName;
        }

        /// <summary>
        /// Each character is drawn from 26 letters and 10 digits, so five characters give 36^5 =
        /// 60,466,176 possible names.
        /// </summary>
        public static string RandomString(int length)
        {
            Random random = new Random();
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            return new string(Enumerable.Repeat(chars, length)
                .Select(s => s[random.Next(s.Length)]).ToArray());
        }

        public void OnButtonJoinRoom(TMP_InputField codeField)
        {
            if (PhotonNetwork.IsConnectedAndReady)
            {
                if (PhotonNetwork.InRoom)
                {
                    notificationEvent.Invoke("Du bist bereits in einem Spiel!");
                }
                else
                {
                    // Upper-cased because generated names use only capital letters and digits, so
                    // a code typed in lower case still matches.
                    JoinRoom(codeField.text.ToUpper());
                }
            }
            else
            {
                notificationEvent.Invoke("Keine Verbindung!");
            }
        }

        public void OnButtonLeaveRoom()
        {
            if (PhotonNetwork.IsConnectedAndReady)
            {
                if (!PhotonNetwork.InRoom)
                {
                    notificationEvent.Invoke("Du bist in keinem Spiel!");
                }
                else
                {
                    LeaveRoom();
                }
            }
            else
            {
                notificationEvent.Invoke("Keine Verbindung!");
            }
        }

        public void OnButtonRetryConnect()
        {
            Connect();
        }

        private void JoinRoom(string lobbyName)
        {
            PhotonNetwork.JoinRoom(lobbyName);
        }

        private void LeaveRoom()
        {
            PhotonNetwork.LeaveRoom();
        }

        /// <summary>
        /// Starts a connection only when not already connected. The logged value is whether
        /// ConnectUsingSettings accepted the request; OnConnectedToMaster reports the actual
        /// connection later.
        /// </summary>
        private void Connect()
        {
            if (!PhotonNetwork.IsConnected)
                Debug.Log("Connected: " + PhotonNetwork.ConnectUsingSettings());
        }

        private void LogToConsole(string s)
        {
            Debug.Log(s);
        }

        /// <summary>
        /// Lets other components post a message through the same event the UI listens to.
        /// </summary>
        public void LogToMessage(string message)
        {
            notificationEvent.Invoke(message);
        }
    }
}
