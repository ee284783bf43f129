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
            _inputAction = InputActionReference.Create(TargetInputAction());
            bindingText.text = _inputAction.action.GetBindingDisplayString(BindingIndex);
        }

        public void StartRebinding()
        {
            // This prompt replaces the binding label until something writes it again.
            bindingText.text = "WARTE AUF EINGABE";
            
            // Only a disabled action is rebound; it is enabled again afterwards if it was, so its
            // map stays as it was.
            var action = _inputAction.action;
            var wasEnabled = action.enabled;
            action.Disable();
            action.PerformInteractiveRebinding(BindingIndex)
                .WithControlsExcluding("<Mouse>")
                .OnComplete(operation =>
                {
                    operation.Dispose();
                    if (wasEnabled)
                        action.Enable();
                    bindingText.text = action.GetBindingDisplayString(BindingIndex);
                })
                .Start();
        }

        private InputAction TargetInputAction()
        {
            switch (targetAction)
            {
                case PlayerActions.JUMP:
                    return _playerControls.PlayerMovement.Jump;
                case PlayerActions.THROW:
                    return _playerControls.PlayerMovement.Interact;
                case PlayerActions.WAVING:
                    return _playerControls.PlayerMovement.Hello;
                default:
                    return _playerControls.PlayerMovement.Movement;
            }
        }

        // FORWARD to RIGHT are the parts of the movement composite (binding 0) in its order up,
        // down, left, right; the other actions have a single binding.
        private int BindingIndex => targetAction <= PlayerActions.RIGHT ? (int) targetAction + 1 : 0;
    }
}
