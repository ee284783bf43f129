/*
 * Animates a menu button. SlideIn and SlideOut tween the background image along local X between
 * two set positions using DOTween, and SlideIn also plays a named sound effect. BoldIn and BoldOut
 * switch the text to bold and back. The hover cursor is set when the pointer enters an
 * interactable button and reset when it leaves. The text color follows whether the button is
 * interactable, and disabling the object snaps the background and font back to their resting
 * state.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Deathrun.UI
{
    public class UIButton : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler, IPointerExitHandler
    {
        public float backgroundDuration = 0.3f;
        public Color defaultColor = Color.white;
        public Color disabledColor = new Color(1.0f, 1.0f, 1.0f, 0.3f);

        public Image background;
        public float backgroundStartPosition;
        public float backgroundEndPosition;

        public TMP_Text buttonText;

        private Button _button;

        /// <summary>
        /// Only acts on an interactable button, so a disabled button neither slides nor plays a
        /// sound.
        /// </summary>
        public void SlideIn(string soundEffect)
        {
            if (_button.interactable)
            {
                background.rectTransform.DOLocalMoveX(backgroundEndPosition, backgroundDuration).SetEase(Ease.InOutCirc);
                GameManager.Instance.AudioManager.SoundEffect(soundEffect);
            }
        }

        public void SlideOut()
        {
            if (_button.interactable)
            {
                background.rectTransform.DOLocalMoveX(backgroundStartPosition, backgroundDuration).SetEase(Ease.InOutCirc);
            }
        }

        public void BoldIn()
        {
            // UpperCase is kept in both styles, so only the boldness changes.
            buttonText.fontStyle = FontStyles.Bold | FontStyles.UpperCase;
        }

        public void BoldOut()
        {
            buttonText.fontStyle = FontStyles.UpperCase;
        }

        /// <summary>
        /// Setting interactable through this method, rather than on the Button directly, keeps the
        /// text color in step with it; the text reference is optional.
        /// </summary>
        public void SetInteractable(bool interactable)
        {
            _button.interactable = interactable;
            if (buttonText)
            {
                buttonText.color = interactable ? defaultColor : disabledColor;
            }
        }

        private void Awake()
        {
            _button = gameObject.GetComponent<Button>();
            // Awake and OnEnable both re-apply the current state, so the text color matches even
            // if interactable changed while the object was inactive.
            SetInteractable(_button.interactable);
        }

        private void OnEnable()
        {
            SetInteractable(_button.interactable);
        }

        /// <summary>
        /// The background is placed directly, without a tween, so a button hidden in mid-hover
        /// shows up again at its start position with plain text; the cursor is reset here too, as
        /// it is when the pointer leaves.
        /// </summary>
        private void OnDisable()
        {
            CursorController.Instance.Default();
            if (background)
            {
                background.rectTransform.localPosition = new Vector3
                (
                    backgroundStartPosition,
                    background.rectTransform.localPosition.y,
                    background.rectTransform.localPosition.z
                );
            }

            if (buttonText)
            {
                buttonText.fontStyle = FontStyles.UpperCase;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_button.interactable)
            {
                CursorController.Instance.Hover();
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            CursorController.Instance.Default();
        }
    }
}
