using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

namespace Deathrun.UI
{
    /// <summary>
    /// One rebinding row in the settings.
    /// </summary>
    public class KeyRebinding : MonoBehaviour
    {
        public enum PlayerActions
        {
            FORWARD,
            BACKWARD,
            LEFT,
            RIGHT,
            JUMP,
            THROW,
            WAVING
        }
        
        public PlayerActions targetAction;
        private InputActionReference _inputAction;
        private PlayerControls _playerControls;

        public Button button;
        public TMP_Text bindingText;

        
        private void Start()
        {
            // Caches the shared PlayerControls, so GameManager and its InputManager must exist by
            // Start.
            _playerControls = GameManager.Instance.InputManager.PlayerControls;
        }

        public void StartRebinding()
        {
            // This prompt replaces the binding label until something writes it again.
            bindingText.text = "WARTE AUF EINGABE";
            
        }
    }
}
