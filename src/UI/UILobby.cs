/*
 * Runs the lobby's ready countdown and starts the game across the room. Each frame, Update shows a
 * waiting, ready or countdown label, based on the player count and on whether the local player is
 * in lobbyManager.readyPlayers. Only the master client lowers _timer, and OnPhotonSerializeView
 * streams that value to the others. GameManager state changes set _allready, and NotReady resets
 * the timer. At zero the master calls TimeUp, which sends TimeUpNetwork to every client. Each
 * client then freezes movement and runs StartGame, which plays the teleporters, switches to
 * GameState.StartGame after two seconds and hides the lobby.
 */
using System.Collections;
using Deathrun.Data;
using Deathrun.Network;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;

namespace Deathrun.UI
{
    public class UILobby : MonoBehaviour, IPunObservable
    {
        public LobbyManager lobbyManager;
        public TMP_Text text;
        public TMP_Text playerCounter;
        public TMP_Text lobbyCode;
        public TMP_Text copyButtonText;
        public float waitTime = 3f;
        /// <summary>
        /// Starts at 3 whatever waitTime holds, until the first NotReady state resets it to
        /// waitTime.
        /// </summary>
        private float _timer = 3f;
        private bool timerDone;
        private bool _timerPlaying;
        private bool _allready;
        private Coroutine _copyReset;
        public AudioSource timerSound;

        // Start is called before the first frame update
        void Start()
        {
            GameManager.Instance.onStateChanged.AddListener(OnStateChanged);
            lobbyCode.text = PhotonNetwork.CurrentRoom.Name;
        }

        void OnStateChanged(GameState oldState, GameState newState)
        {
            if (newState == GameState.AllReady)
            {
                _allready = true;
            }
            else if (newState == GameState.NotReady)
            {
                // Stops every coroutine on this component, including a running StartGame or a
                // pending copy-label reset.
                StopAllCoroutines();
                _allready = false;
                _timer = waitTime;
            }
        }

        private void Update()
        {
            if (!lobbyManager)
                return;

            // In the editor one player is enough to leave the waiting state; a build needs two, so
            // a lone player in a build keeps the counter hidden.
            if (GameManager.Instance.allPlayers.Count < (Application.isEditor ? 1 : 2))
            {
                text.text = "Warte auf Spieler";
                playerCounter.alpha = 0;
            }
            else
            {
                if (lobbyManager.readyPlayers.Contains(GameManager.Instance.activePlayer))
                {
                    if (PhotonNetwork.IsMasterClient)
                    {
                        // Non-master clients never count down themselves; their _timer comes from
                        // the serialized stream, so their label follows the master's value.
                        if (_allready && _timer > 0)
                        {
                            _timer -= Time.deltaTime;
                        }
                    }

                    if (_timer > 0)
                    {
                        // Mathf.Ceil shows whole seconds: a _timer of 2.3 reads 3. Once _timer is
                        // 0 or less, the label keeps its last text until TimeUpNetwork replaces
                        // it.
                        text.text = _allready ? "Spiel startet in: " + Mathf.Ceil(_timer).ToString() : "Bereit";
                    }

                    if (_allready)
                    {
                        // _timerPlaying makes the sound start once per ready phase instead of
                        // restarting every frame, and stop once when readiness is lost.
                        if (!_timerPlaying)
                        {
                            _timerPlaying = true;
                            timerSound.Play();
                        }
                    }
                    else
                    {
                        if (_timerPlaying)
                        {
                            _timerPlaying = false;
                            timerSound.Stop();
                        }
                    }
                }
                else
                {
                    text.text = "Zum Starten in Teleporter begeben";
                }


                playerCounter.alpha = 1;
                // Shows ready players over all players, e.g. 2 of 4 as "2/4".
                playerCounter.text = lobbyManager.GetReadyPlayer().ToString() + "/" +
                                     GameManager.Instance.allPlayers.Count.ToString();
            }

            // TimeUp sets timerDone, so the master sends the start once; the RPC sets it on the
            // other clients.
            if (_timer <= 0 && !timerDone && PhotonNetwork.IsMasterClient)
                TimeUp();
        }

        void TimeUp()
        {
            timerDone = true;
            // AllViaServer routes the call through the server, so the master also receives it and
            // runs the same start sequence as everyone else.
            this.GetComponent<PhotonView>().RPC("TimeUpNetwork", RpcTarget.AllViaServer);
        }

        [PunRPC]
        public void TimeUpNetwork()
        {
            timerDone = true;
            StartCoroutine(StartGame());
            // Movement stays frozen on every client until StartGame lets non-builders move again.
            GameManager.Instance.activePlayer.GetComponentInChildren<PlayerManager>().stopMovement = true;
            GameManager.Instance.InputManager.PlayerControls.PlayerMovement.Disable();
            text.text = "Spiel wird gestartet";
        }

        public void CopyToClipboard()
        {
            GUIUtility.systemCopyBuffer = PhotonNetwork.CurrentRoom.Name;
            copyButtonText.text = "Kopiert";
            // Cancels a pending label reset so repeated clicks restart the one-second window.
            if (_copyReset != null)
                StopCoroutine(_copyReset);
            _copyReset = StartCoroutine(ChangeBackToCopy());
        }

        IEnumerator ChangeBackToCopy()
        {
            yield return new WaitForSeconds(1);
            copyButtonText.text = "Kopieren";
        }

        private void OnDisable()
        {
            GameManager.Instance.onStateChanged.RemoveListener(OnStateChanged);
        }

        IEnumerator StartGame()
        {
            // 1. Start Teleporter
            foreach (var player in GameManager.Instance.allPlayers)
            {
                player.teleporter.teleport.Play();
                player.teleporter.allReady = true;
                // Teleporters of players who will become builders also switch on the error glitch
                // light.
                if (player.teleporter.willBeType == PlayerType.Builder)
                    player.teleporter.lightErrorGlitch.SetError(true);
            }

            yield return new WaitForSeconds(2);

            // 2. GameState: Start Game
            GameManager.Instance.ChangeState(GameState.StartGame);

            // Deactivating the object also runs OnDisable, which unsubscribes from GameManager
            // state changes.
            this.gameObject.SetActive(false);
            
            if (!GameManager.Instance.activePlayer.IsBuilder)
            {
                GameManager.Instance.activePlayer.GetComponentInChildren<PlayerManager>().stopMovement = false;
            }
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            // Only the writing side sends _timer; reading sides overwrite theirs with it, which is
            // how other clients see the countdown.
            if (stream.IsWriting)
            {
                stream.SendNext(_timer);
            }
            else
            {
                _timer = (float)stream.ReceiveNext();
            }
        }
    }
}
