/*
 * Points a free-look spectator camera at runners, cycling through them in allPlayers order.
 * Enabling the component jumps to a runner. When the followed player becomes a spectator the
 * camera moves on by itself, because the CurrentTarget setter moves the type-changed listener onto
 * each new target.
 */
using System.Collections.Generic;
using Cinemachine;
using Deathrun.Data;
using Deathrun.Network;
using Photon.Pun;
using UnityEngine;

namespace Deathrun
{
    public class SpectatorCam : MonoBehaviour
    {
        private NetworkPlayer _currentTarget;
        public CinemachineFreeLook spectatorCam;
        /// <summary>
        /// Rebuilt from the game manager on every access, so it reflects any type changes since the
        /// last call.
        /// </summary>
        private List<NetworkPlayer> ActiveRunners
        {
            get
            {
                var newList = new List<NetworkPlayer>();
                foreach (var player in GameManager.Instance.allPlayers)
                {
                    if (player.PlayerType == PlayerType.Runner)
                    {
                        newList.Add(player);
                    }
                }

                return newList;
            }
        }

        public NetworkPlayer CurrentTarget
        {
            get => _currentTarget;
            set
            {
                // Unhooks the previous target so that only the currently followed player can
                // trigger a switch.
                if (_currentTarget != null)
                {
                    _currentTarget.onPlayerTypeChanged.RemoveListener(NextPlayer);
                }

                _currentTarget = value;
                _currentTarget.onPlayerTypeChanged.AddListener(NextPlayer);
            }
        }

        private void OnEnable()
        {
            NextPlayer();
        }
        
        private void NextPlayer(PlayerType newType)
        {
            if (newType == PlayerType.Spectator)
            {
                NextPlayer();
            }
        }

        public void NextPlayer()
        {
            var activePlayers = ActiveRunners;
            // IndexOf on the freshly built list gives -1 when there is no target yet or when the
            // target has stopped being a runner.
            var currenTargetIndex = activePlayers.IndexOf(CurrentTarget);
            
            if(currenTargetIndex >= 0) // if CurrentTarget is still part of activePlayers list
            {
                int nextPlayerIndex = currenTargetIndex + 1;
                // Wraps past the end: with runners A, B and C, following C moves to A.
                if (nextPlayerIndex > activePlayers.Count - 1)
                {
                    nextPlayerIndex = 0;
                }
                CurrentTarget = activePlayers[nextPlayerIndex];
                spectatorCam.Follow = activePlayers[nextPlayerIndex].runnerTransform;
                spectatorCam.LookAt = activePlayers[nextPlayerIndex].runnerTransform;
            }
            else // if currenTargetIndex isn't part of activePlayers
            {
                // With no runners left, the camera keeps its current follow target.
                if (activePlayers.Count > 0) // check if it's not empty
                {
                    CurrentTarget = activePlayers[0];
                    spectatorCam.Follow = activePlayers[0].runnerTransform;
                    spectatorCam.LookAt = activePlayers[0].runnerTransform;
                }
            }
        }
    }
}
