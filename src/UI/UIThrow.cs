/*
 * Shows a throw charge meter for the local runner. While WorldInteraction reports an interaction
 * with a carried object, the meter fades in and a charge sound plays. When the interaction ends,
 * the throw sound plays and the meter fades out half a second later. Every frame, the fill and the
 * charge pitch follow the current throw force over the maximum. Becoming any type other than
 * Runner drops the WorldInteraction reference and fades the meter out.
 */
using System.Collections;
using DG.Tweening;
using Deathrun.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Deathrun.UI
{
    public class UIThrow : MonoBehaviour
    {
        public Image fill;
        public CanvasGroup throwUI;

        private WorldInteraction _worldInteraction;
        private bool _visible;

        public AudioSource chargeSound;
        public AudioSource throwSound;

        // Start is called before the first frame update
        void Start()
        {
            _worldInteraction = GameManager.Instance.activePlayer.GetComponentInChildren<WorldInteraction>();
            throwUI.alpha = _visible ? 1 : 0;
            
            GameManager.Instance.activePlayer.onPlayerTypeChanged.AddListener(newType =>
            {
                if (newType == PlayerType.Runner)
                    _worldInteraction = GameManager.Instance.activePlayer.GetComponentInChildren<WorldInteraction>();
                else
                {
                    _worldInteraction = null;
                    _visible = false;
                    StartCoroutine(FadeOutLater());
                }
            });
        }

        // Update is called once per frame
        void Update()
        {
            // With no reference, e.g. after switching to builder, nothing here updates.
            if (!_worldInteraction)
                return;

            if (_worldInteraction.isInteracting && !_visible && _worldInteraction.carriedObject != null)
            {
                _visible = true;
                // Cancels a pending FadeOutLater, so a quick re-grab is not faded out mid-charge.
                StopAllCoroutines();
                
                // ChargeSound
                chargeSound.Play();
                
                throwUI.DOFade(1, 0.2f);
            }

            if (!_worldInteraction.isInteracting && _visible)
            {
                _visible = false;
                
                // ThrowSound
                chargeSound.Stop();
                throwSound.Play();
                
                StartCoroutine(FadeOutLater());
            }

            // Clamped to 0 to 1, so the pitch runs from 1.5 to 2.5; half charge gives 2.0.
            var ratio = Mathf.Clamp01(_worldInteraction.GetCurrentThrowForce() / _worldInteraction.getMaxThrowForce());
            chargeSound.pitch = ratio+1.5f;
            fill.fillAmount = ratio;
        }

        private IEnumerator FadeOutLater()
        {
            yield return new WaitForSeconds(0.5f);
            throwUI.DOFade(0, 0.2f);
        }
    }
}
