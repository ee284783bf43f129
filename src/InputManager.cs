/*
 * Input singleton that registers with GameManager on enable, creating PlayerControls and enabling
 * the global map, and destroys its object if another input manager is already registered. It
 * restores world-interaction and build permission on each change to the Lobby state. It switches
 * between the movement and builder action maps according to the active player's type.
 */
using Deathrun.Data;
using UnityEngine;

namespace Deathrun
{
    public class InputManager : MonoBehaviour
    {
        public PlayerControls PlayerControls { get; private set; }
        public bool canInteractWithWorld = true;
        public bool canBuild = true;
        public PlayerType CurrentType => GameManager.Instance.activePlayer.PlayerType;

        private void OnEnable()
        {
            if (GameManager.Instance.RegisterInputManager(this))
            {
                Debug.Log("Instance set");
            }
            else
            {
                Destroy(gameObject);
                return;
            }
            
            
            if (PlayerControls == null)
            {
                PlayerControls = new PlayerControls();
                PlayerControls.GlobalControls.Enable();
                Debug.Log("Player controls set");
            }
        }

        private void Start()
        {
            GameManager.Instance.onStateChanged.AddListener((oldState, newState) =>
            {
                if(newState == GameState.Lobby)
                {
                    canInteractWithWorld = true;
                    canBuild = true;
                }
            });
        }

        public void SetPlayerInputType(PlayerType type)
        {
            // All maps are disabled first, so only the map for the active player's current type
            // stays on, plus the global map.
            PlayerControls.Disable();

            switch (CurrentType)
            {
                case PlayerType.Runner:
                    PlayerControls.PlayerMovement.Enable();
                    break;
                case PlayerType.Builder:
                    PlayerControls.BuilderControl.Enable();
                    break;
                case PlayerType.Spectator:
                    break;
                case PlayerType.Nothing:
                    break;
            }

            PlayerControls.GlobalControls.Enable();
        }
    }
}
