/*
 * Persistent singleton holding the game state, the registered players and the audio, network and
 * input managers, each of which registers itself once. ChangeState records the new state and
 * raises onStateChanged with the old and new values; entering RoundEnd schedules a switch to
 * BuildTime one second later. Every player added through RegisterPlayer is watched for type
 * changes, and when one becomes a spectator while no runner remains, BuilderWon is set.
 * SetSpawnPoints stores the spawn points and, on the master client, sends each player a spawn
 * index by RPC.
 */
using System.Collections;
using System.Collections.Generic;
using Deathrun.Audio;
using Deathrun.Data;
using Deathrun.Game;
using Deathrun.Network;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

namespace Deathrun
{
    public sealed class GameManager : MonoBehaviour
    {
        public static GameManager Instance { get; private set; }
        public AudioManager AudioManager { get; private set; }
        public NetworkManager NetworkManager { get; private set; }
        public InputManager InputManager { get; private set; }

        public SceneCollection sceneCollection;

        public GameState GameState { get; private set; }
        public GameObject builderCam;
        public NetworkPlayer activePlayer;
        public List<NetworkPlayer> allPlayers;

        public UnityEvent<GameState, GameState> onStateChanged;
        public UnityEvent onOnePlayerTypeChanged;

        private void Awake()
        {
            // The first instance becomes Instance and survives scene loads; a later instance
            // returns here with its setup skipped.
            if (!Instance)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                return;
            }

            allPlayers = new List<NetworkPlayer>();

            if (onStateChanged == null)
                onStateChanged = new UnityEvent<GameState, GameState>();
            
            if(onOnePlayerTypeChanged == null)
                onOnePlayerTypeChanged = new UnityEvent();

            onStateChanged.AddListener(OnStateChanged);
        }

        //Player Internal Updates
        public void ChangeState(GameState newState)
        {
            // The old state is captured first so listeners receive both values; setting the same
            // state again still notifies them.
            var oldState = GameState;
            GameState = newState;

            onStateChanged.Invoke(oldState, newState);
        }

        private void OnStateChanged(GameState oldState, GameState newState)
        {
            if (newState == GameState.RoundEnd)
            {
                StartCoroutine(StartNextRound());
            }
        }

        private IEnumerator StartNextRound()
        {
            yield return new WaitForSeconds(1f);
            ChangeState(GameState.BuildTime);
        }

        //Multiplayer Internal Updates

        public void RegisterPlayer(NetworkPlayer player)
        {
            allPlayers.Add(player);
            // The local player's object becomes activePlayer, which UIManager and InputManager
            // read.
            if (player.IsLocalPlayer())
            {
                activePlayer = player;
            }

            player.onPlayerTypeChanged.AddListener(OnPlayerTypeChange);
        }

        private void OnPlayerTypeChange(PlayerType newType)
        {
            onOnePlayerTypeChanged.Invoke();

            // Runs on every switch to spectator. E.g. with two runners, the first becoming a
            // spectator leaves one runner and nothing happens; when the second follows, BuilderWon
            // is set.
            if (newType == PlayerType.Spectator)
            {
                foreach (var player in allPlayers)
                {
                    if (player.PlayerType == PlayerType.Runner)
                    {
                        return;
                    }
                }

                ChangeState(GameState.BuilderWon);
            }
        }

        public void SetSpawnPoints(SpawnPoints spawnPoints)
        {
            this.spawnPoints = spawnPoints;

            if (PhotonNetwork.IsMasterClient)
            {
                // Indexes follow this client's registration order, 0, 1, 2 and so on; AllViaServer
                // routes the RPC through the server to every client, this one included.
                int n = 0;
                foreach (var player in allPlayers)
                {
                    player.GetComponent<PhotonView>().RPC("SetSpawn", RpcTarget.AllViaServer, n++);
                }
            }
        }

        public SpawnPoints spawnPoints;

        public bool RegisterAudioManager(AudioManager manager)
        {
            // Each Register method keeps the first manager and returns false for later ones;
            // InputManager destroys its own object on false.
            if (AudioManager)
            {
                return false;
            }

            AudioManager = manager;
            return true;
        }

        public bool RegisterNetworkManager(NetworkManager manager)
        {
            if (NetworkManager)
            {
                return false;
            }

            NetworkManager = manager;
            return true;
        }

        public bool RegisterInputManager(InputManager manager)
        {
            if (this.InputManager)
            {
                return false;
            }

            this.InputManager = manager;
            return true;
        }

        /// <summary>
        /// Build time, running and the win and game-over states count as in-game; menu, loading,
        /// lobby and start phases, and any other value including RoundEnd, do not.
        /// </summary>
        public bool IsIngame()
        {
            switch (GameState)
            {
                case GameState.Menu:
                    return false;
                case GameState.Loading:
                    return false;
                case GameState.Lobby:
                    return false;
                case GameState.AllReady:
                    return false;
                case GameState.NotReady:
                    return false;
                case GameState.StartGame:
                    return false;
                case GameState.BuildTime:
                    return true;
                case GameState.Running:
                    return true;
                case GameState.BuilderWon:
                    return true;
                case GameState.RunnerWon:
                    return true;
                case GameState.Gameover:
                    return true;
                default:
                    return false;
            }
        }

        private void OnDisable()
        {
        }

        /// <summary>
        /// Drops player and camera references; the state, spawn points and managers are kept.
        /// </summary>
        public void Reset()
        {
            allPlayers.Clear();
            activePlayer = null;
            builderCam = null;
        }
    }
}
