/*
 * A runner's marker on the progress map. SetNetworkPlayer has to be called before Start, which
 * picks the live or dead look based on whether the player is a spectator, caches the runner's
 * PlayerManager and places the slider. Update then eases the slider toward the runner's map
 * position. SetColor tints both fill images with the player's color, and RunnerDied switches
 * between the live and dead look.
 */
using Deathrun.Data;
using Deathrun.Network;
using UnityEngine;
using UnityEngine.UI;

namespace Deathrun
{
    public class UIMapRunner : MonoBehaviour
    {
        public Image fill;
        public Image deadFill;
        public Slider slider;

        public GameObject liveUI;
        public GameObject deadUI;

        private NetworkPlayer _networkPlayer;
        private PlayerManager _playerManager;

        private bool _listener;

        private void Update()
        {
            if (!_playerManager) return;

            // Same easing as the MacGuffin marker: each frame closes 4 × deltaTime of the gap.
            var sliderDist = _playerManager.GetMapPosition() - slider.value;
            slider.value += sliderDist * Time.deltaTime * 4;
        }

        private void Start()
        {
            // Without a network player nothing is set up; _playerManager stays null and Update
            // does nothing.
            if (!_networkPlayer) return;

            if (_networkPlayer.PlayerType == PlayerType.Spectator)
            {
                RunnerDied(true);
            }
            else
            {
                RunnerDied(false);
            }

            _playerManager = _networkPlayer.runner.GetComponentInChildren<PlayerManager>();
            
            slider.value = _playerManager.GetMapPosition();
        }

        public void RunnerDied(bool dead)
        {
            liveUI.SetActive(!dead);
            deadUI.SetActive(dead);
        }

        public void SetColor(PlayerColor.ColorType colorType)
        {
            // Only fill is checked; deadFill is used without a check.
            if (!fill) return;
            
            // Red is the fallback for a color not listed below; the Red case sets its own shade.
            Color newColor = Color.red;

            switch (colorType)
            {
                case PlayerColor.ColorType.Blue:
                    newColor = new Color(0.0f, 0.07f, 0.61f);
                    break;
                case PlayerColor.ColorType.Cyan:
                    newColor = new Color(0.35f, 0.65f, 1.0f);
                    break;
                case PlayerColor.ColorType.Green:
                    newColor = new Color(0.16f, 0.67f, 0.35f);
                    break;
                case PlayerColor.ColorType.Purple:
                    newColor = new Color(0.27f, 0.07f, 0.41f);
                    break;
                case PlayerColor.ColorType.Red:
                    newColor = new Color(0.84f, 0.2f, 0.2f);
                    break;
                case PlayerColor.ColorType.Yellow:
                    newColor = new Color(0.73f, 0.84f, 0.2f);
                    break;
            }

            fill.color = newColor;
            deadFill.color = newColor;
        }

        public void SetNetworkPlayer(NetworkPlayer networkPlayer)
        {
            _networkPlayer = networkPlayer;
        }

        private void OnDisable()
        {
        }
    }
}
