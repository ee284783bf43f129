/*
 * Represents one participant in a Photon room and keeps their role in step across clients. A role
 * change is sent as the SetRoleNetwork RPC to all clients. Each client sets PlayerType, and a real
 * change raises onPlayerTypeChanged. That runs SetupPlayer to show or hide the runner body and, on
 * the owning client, switch between runner, builder and spectator cameras. Death and respawn
 * travel the same way: their RPCs play sounds and raise OnPlayerDied or OnPlayerSpawned, and after
 * a death the owner sends the spectator role. Level scene loads reapply the role, and the RoundEnd
 * to BuildTime change respawns owned non-builders.
 */
using System;
using System.Linq;
using Cinemachine;
using Deathrun;
using Deathrun.Data;
using Deathrun.UI;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Deathrun.Network
{

    public class NetworkPlayer : MonoBehaviour
    {
        /// <summary>
        /// Raised only when PlayerType actually changes; Awake attaches SetupPlayer to it.
        /// </summary>
        public UnityEvent<PlayerType> onPlayerTypeChanged;
        public RunnerInputManager inputManager;
        public GameObject runner;
        public Transform runnerTransform;
        public GameObject spectatorCam;
        public PlayerType PlayerType
        {
            get => _playerType;
            set
            {
                var oldType = _playerType;
                _playerType = value;
                if (oldType != _playerType)
                {
                    onPlayerTypeChanged.Invoke(value);
                }
            }
        }

        public bool IsBuilder => _playerType == PlayerType.Builder;

        private PhotonView _photonView;
        private CinemachineFreeLook _runnerCam;
        /// <summary>
        /// Starts as Runner, so setting Runner first raises no change event.
        /// </summary>
        private PlayerType _playerType = PlayerType.Runner;
        private PlayerManager _playerManager;
        public Teleporter teleporter;
        
        public UnityEvent OnPlayerDied;
        public UnityEvent OnPlayerSpawned;
        
        public AudioSource explosion;
        public AudioSource movementBase;

        private void Awake()
        {
            if (OnPlayerDied == null)
                OnPlayerDied = new UnityEvent();
            if (OnPlayerSpawned == null)
                OnPlayerSpawned = new UnityEvent();
            if (onPlayerTypeChanged == null)
                onPlayerTypeChanged = new UnityEvent<PlayerType>();

            // The player is re-parented under the registered NetworkManager and is destroyed along
            // with it. GameManager.Instance and its NetworkManager must already exist when this
            // Awake runs.
            transform.parent = GameManager.Instance.NetworkManager.transform;
            _photonView = GetComponent<PhotonView>();
            _runnerCam = GetComponentInChildren<CinemachineFreeLook>(true);
            _playerManager = GetComponentInChildren<PlayerManager>();
            // inputManager is flagged remote on every client except the owner's.
            inputManager.isRemote = !_photonView.IsMine;
            SceneManager.sceneLoaded += OnSceneLoaded;

            onPlayerTypeChanged.AddListener((newType) =>
            {
                SetupPlayer();
            });

            // Only the owner picks a spawn, and only if none is set yet. The index is the room's
            // player count minus one, so the third player to join gets index 2. The call is local,
            // not an RPC, so other clients do not record this spawn.
            if (!runnerTransform.GetComponent<PlayerManager>().spawnPoint && _photonView.IsMine)
            {
                SetSpawn(PhotonNetwork.CurrentRoom.PlayerCount - 1);
            }
            
        }

        // Start is called before the first frame update
        void Start()
        {
            GameManager.Instance.onStateChanged.AddListener(OnStateChanged);
        }

        private void OnStateChanged(GameState oldState, GameState newState)
        {
            if (oldState == GameState.RoundEnd && newState == GameState.BuildTime)
            {
                // Only the owner respawns, and builders are left out of the runner respawn.
                if (_photonView.IsMine && !IsBuilder){
                    Respawn();
                }
            }
        }

        // The manager outlives the player, so the listener goes with it.
        private void OnDestroy()
        {
            GameManager.Instance.onStateChanged.RemoveListener(OnStateChanged);
        }

        private void OnDisable()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            OnPlayerDied.RemoveListener(OnPlayerDead);
        }

        private void OnEnable()
        {
            // Registration is skipped when no GameManager exists.
            if(GameManager.Instance)
                GameManager.Instance.RegisterPlayer(this);
            
            // Paired with the RemoveListener in OnDisable, so disabling and re-enabling does not
            // attach OnPlayerDead twice.
            OnPlayerDied.AddListener(OnPlayerDead);

        }

        /// <summary>
        /// Death always turns the player into a spectator: its owner sends the SetRole RPC to every
        /// client.
        /// </summary>
        private void OnPlayerDead()
        {
            Debug.Log("AHHH: OnPlayerDied");
            if (_photonView.IsMine)
                SetRole(PlayerType.Spectator);
        }

        [PunRPC]
        public void SetSpawn(int spawnIndex)
        {
            
            Debug.Log("RPC: SetSpawn: " + GameManager.Instance.spawnPoints.gameObject.scene.name);
            var points = GameManager.Instance.spawnPoints.spawnPoints;
            // An index outside the spawn list is logged and ignored instead of throwing.
            if (points == null || spawnIndex < 0 || spawnIndex >= points.Count())
            {
                Debug.LogWarning("RPC: SetSpawn: spawn index " + spawnIndex + " out of range");
                return;
            }
            var spawn = points[spawnIndex];

            // Only the owning client moves the runner; every caller still records the spawn point
            // below.
            if (_photonView.IsMine)
            {
                runnerTransform.position = spawn.position;
            }
            
            Debug.Log("Setting " + runnerTransform.GetComponent<PlayerManager>().gameObject.name + " to " + spawn.gameObject.name);
            runnerTransform.GetComponent<PlayerManager>().spawnPoint = spawn;
            
            
        }

        /// <summary>
        /// Sends the respawn RPC to all clients including this one, resets locally through
        /// PlayerManager, then restores the Runner role unless this player builds.
        /// </summary>
        public void Respawn()
        {
            GetComponent<PhotonView>().RPC("NetworkedPlayerRespawned", RpcTarget.All);
            _playerManager.Respawn();
            
            if (!IsBuilder)
            {
                SetRole(PlayerType.Runner);
            }

        }

        [PunRPC]
        public void NetworkedPlayerDied()
        {
            // Runs on every client that receives it; the OnPlayerDied chain then has only the
            // owner send the spectator role.
            Debug.Log("RPC: NetworkedPlayerDied");
            explosion.Play();
            movementBase.Stop();
            if (OnPlayerDied != null)
            {
                Debug.Log("Invoke: OnPlayerDied");
                OnPlayerDied.Invoke();
                
            }
        }

        [PunRPC]
        public void NetworkedPlayerRespawned()
        {
            Debug.Log("RPC: NetworkedPlayerRespawned");
            movementBase.Play();
            if (OnPlayerSpawned != null)
            {
                Debug.Log("Invoke: OnPlayerSpawned");
                OnPlayerSpawned.Invoke();
                
            }
        }

        public bool IsLocalPlayer()
        {
            return GetComponent<PhotonView>().IsMine;
        }
        
        /// <summary>
        /// Runner and Builder swap and Nothing becomes Runner; a Spectator is left unchanged
        /// because no case matches.
        /// </summary>
        public void SwitchRole()
        {
            
            switch (_playerType)
            {
                case PlayerType.Runner:
                    Debug.Log("BHHH: SwitchRole Runner");
                    SetRole(PlayerType.Builder);
                    break;
                case PlayerType.Builder:
                    Debug.Log("BHHH: SwitchRole Builder");
                    SetRole(PlayerType.Runner);
                    break;
                case PlayerType.Nothing:
                    Debug.Log("BHHH: SwitchRole Nothing");
                    SetRole(PlayerType.Runner);
                    break;
            }
        }

        public void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Entering any level scene reapplies the current role, even though PlayerType itself
            // did not change.
            if (GameManager.Instance.sceneCollection.levels.Any(reference => reference.ScenePath == scene.path))
            {
                SetupPlayer();
            }
            
            // In the lobby the runner body is shown and its camera priority dropped to 0, whatever
            // the role.
            if (GameManager.Instance.sceneCollection.lobbyScene.ScenePath.Equals(scene.path))
            {
                runner.SetActive(true);
                _runnerCam.Priority = 0;
            }
            
           
        }

        private void SetupPlayer()
        {
            // Body visibility changes on every client; cameras change only on the owner.
            // Cinemachine shows the live camera with the highest priority, so 100 against 0 picks
            // the runner or builder view, and a missing builder camera is skipped. Spectator
            // enables the spectator camera without hiding the body, and Nothing changes nothing.
            switch (_playerType)
            {
                case PlayerType.Runner:
                    runner.SetActive(true);
                    if (IsLocalPlayer())
                    {
                        spectatorCam.SetActive(false);
                        _runnerCam.Priority = 100;
                        if (GameManager.Instance.builderCam)
                            GameManager.Instance.builderCam.GetComponent<BuilderCamController>().builderCam.Priority = 0;
                    }

                    break;
                case PlayerType.Builder:
                    runner.SetActive(false);
                    if (IsLocalPlayer())
                    {
                        spectatorCam.SetActive(false);
                        _runnerCam.Priority = 0;
                        if (GameManager.Instance.builderCam)
                            GameManager.Instance.builderCam.GetComponent<BuilderCamController>().builderCam.Priority = 100;
                    }

                    break;
                case PlayerType.Spectator:
                    if (IsLocalPlayer())
                    {
                        spectatorCam.SetActive(true);
                    }

                    break;
            }
        }

        public void SetRole(PlayerType newType)
        {
            // RpcTarget.All includes this client, so the local PlayerType also changes through the
            // RPC. The global input type is switched here on the calling client only.
            _photonView.RPC("SetRoleNetwork", RpcTarget.All, newType);
            GameManager.Instance.InputManager.SetPlayerInputType(newType);
        }

        [PunRPC]
        public void SetRoleNetwork(PlayerType newType)
        {
            Debug.Log("RPC: SetRoleNetwork");
            PlayerType = newType;
        }
        
        public void HideUFO(bool hide)
        {
            Debug.Log("UFO: hideUFO");
            _photonView.RPC("HideUFONetwork", RpcTarget.All, hide);
        }

        [PunRPC]
        public void HideUFONetwork(bool hide)
        {
            Debug.Log("UFO: networkUFO");
            
            // A leading slash makes GameObject.Find match only root objects. Each of the two UIs
            // that is present gets updated, and a missing one is skipped.
            if (GameObject.Find("/UIBuilder"))
            {
                GameObject.Find("/UIBuilder").GetComponentInChildren<UIMapProgress>().ToggleUFOVisibility(hide);
            }
            
            if (GameObject.Find("/UIRunner"))
            {
                GameObject.Find("/UIRunner").GetComponentInChildren<UIMapProgress>().ToggleUFOVisibility(hide);
            }
        }

        public void SetFace(Faces.FaceType type)
        {
            // Only the owner sets its face; on a copy of another player the call does nothing.
            if (_photonView.IsMine)
            {
                GetComponentInChildren<Faces>().ActiveFace = type;
            }
        }
        
    }
}
