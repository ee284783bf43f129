/*
 * Gates joining a room on the input field holding exactly characterLimit characters. Each text
 * change turns the submit button's UIButton on or off. Pressing the global Enter action while the
 * field is focused and full calls the network manager's join with this field. The limit is also
 * copied onto the field in Start.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Deathrun.UI
{
    public class UIInputCheck : MonoBehaviour
    {
        public int characterLimit = 5;
        private TMP_InputField _inputField;
        public Button submitButton;

        // Start is called before the first frame update
        void Start()
        {
            _inputField = this.gameObject.GetComponent<TMP_InputField>();
            _inputField.onValueChanged.AddListener(delegate { CheckInput(_inputField); });

            // The field takes no more characters than the code has.
            _inputField.characterLimit = characterLimit;

            GameManager.Instance.InputManager.PlayerControls.GlobalControls.Enter.performed += ctx =>
            {
                // The Enter action fires whatever has focus, so this check applies the same length
                // rule as the button before joining.
                if (_inputField.isFocused && _inputField.text.Length == characterLimit)
                    GameManager.Instance.NetworkManager.OnButtonJoinRoom(_inputField);
            };
        }

        void CheckInput(TMP_InputField inputField)
        {
            if (inputField.text.Length == characterLimit)
            {
                submitButton.GetComponent<UIButton>().SetInteractable(true);
            }
            else
            {
                submitButton.GetComponent<UIButton>().SetInteractable(false);
            }
        }

        // Update is called once per frame
        void Update()
        {
        }
    }
}
