/*
 * Tracks which players stand on ready teleporters and moves the game state between NotReady and
 * AllReady as the count changes. When everyone is ready, the master client picks one random runner
 * and closes the room. On StartGame the master applies each player's chosen role, switches to
 * Loading and loads "Level1". Listeners are added in Start and removed in OnDisable.
 */
using System.Collections.Generic;
using Deathrun.Data;
using Deathrun.Network;
using Photon.Pun;
using UnityEngine;

namespace Deathrun
{
    public class LobbyManager : MonoBehaviour
    {
        public List<Teleporter> teleporter;
        public List<NetworkPlayer> readyPlayers;
        private int _rdyPlayer;
        private void Start()
        {
            foreach (var tp in teleporter)
            {
                tp.onPlayerReady.AddListener(PlayerReady);
            }

            GameManager.Instance.onStateChanged.AddListener(OnStateChanged);
        }

        private void OnStateChanged(GameState oldState, GameState newState)
        {
            if (newState == GameState.AllReady)
            {
                Debug.Log("allReady");
                if (PhotonNetwork.IsMasterClient)
                {
                    // The int overload of Random.Range excludes the upper bound, so with 4 players
                    // this yields 0 to 3. That index becomes Runner and every other player becomes
                    // Builder.
                    var randomRunner = Random.Range(0, GameManager.Instance.allPlayers.Count);
                    for (var i = 0; i < GameManager.Instance.allPlayers.Count; i++)
                    {
                        GameManager.Instance.allPlayers[i].teleporter.willBeType = 
                            (randomRunner == i ? PlayerType.Runner : PlayerType.Builder);
                    }
                    PhotonNetwork.CurrentRoom.IsOpen = false;
                }
            }

            if (newState == GameState.NotReady)
            {
                PhotonNetwork.CurrentRoom.IsOpen = true;
            }

            if (newState == GameState.StartGame && PhotonNetwork.IsMasterClient)
            {
                for (var i = 0; i < GameManager.Instance.allPlayers.Count; i++)
                {
                    NetworkPlayer player = GameManager.Instance.allPlayers[i];
                    Debug.Log("BHHH: LobbyManager");
                    player.SetRole(player.teleporter.willBeType);
                }
                GameManager.Instance.ChangeState(GameState.Loading);
                PhotonNetwork.LoadLevel("Level1");
            }
        }

        public int GetReadyPlayer()
        {
            return _rdyPlayer;
        }

        private void PlayerReady(bool rdy, GameObject player, Teleporter tp)
        {
            // Counts up on ready and down on unready; the check below compares this count, not
            // readyPlayers, against allPlayers.
            _rdyPlayer += rdy ? 1 : -1;

            if (rdy)
            {
                readyPlayers.Add(player.GetComponentInParent<NetworkPlayer>());
                // Remembering the teleporter lets the AllReady and StartGame handlers read and
                // apply willBeType for each player.
                player.GetComponentInParent<NetworkPlayer>().teleporter = tp;
            }
            else
            {
                readyPlayers.Remove(player.GetComponentInParent<NetworkPlayer>());
                player.GetComponentInParent<NetworkPlayer>().teleporter = null;
            }

            if (GameManager.Instance)
            {
                // Example with 3 players: the third ready event makes the count 3 and raises
                // AllReady. A later unready drops it to 2 and raises NotReady, which reopens the
                // room.
                if (GameManager.Instance.allPlayers.Count == _rdyPlayer)
                {
                    GameManager.Instance.ChangeState(GameState.AllReady);
                }
                else
                {
                    GameManager.Instance.ChangeState(GameState.NotReady);
                }
            }
        }

        private void OnDisable()
        {
            foreach (var tp in teleporter)
            {
                tp.onPlayerReady.RemoveListener(PlayerReady);
            }
            GameManager.Instance.onStateChanged.RemoveListener(OnStateChanged);
        }
    }
}
