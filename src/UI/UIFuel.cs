/*
 * Fuel gauge for the local runner. Each frame it sizes the bar to the current fuel fraction, fades
 * the gauge in as soon as fuel drops below full, and fades it out one second after fuel is full
 * again. When the player turns into any other type, the locomotion reference is dropped and the
 * gauge is hidden, and Update stops until the player becomes a runner again and the reference is
 * fetched anew.
 */
using System.Collections;
using DG.Tweening;
using Deathrun.Data;
using UnityEngine;

namespace Deathrun.UI
{
    public class UIFuel : MonoBehaviour
    {
        private GameManager _gameManager;

        public RectTransform bar;
        public CanvasGroup fuelUI;

        private bool _visible;

        private PlayerLocomotion _playerLocomotion;
        private bool _fuelFull;

        void Start()
        {
            _gameManager = GameManager.Instance;
            _playerLocomotion = _gameManager.activePlayer.GetComponentInChildren<PlayerLocomotion>();

            _gameManager.activePlayer.onPlayerTypeChanged.AddListener((newType) =>
            {
                if (newType == PlayerType.Runner)
                {
                    _playerLocomotion =
                        _gameManager.activePlayer.GetComponentInChildren<PlayerLocomotion>();
                    return;
                }

                _playerLocomotion = null;

                _visible = false;
                StartCoroutine(FadeOutLater());
            });

            // _visible is still false at this point unless the listener has already run, so the
            // gauge starts hidden.
            fuelUI.alpha = _visible ? 1 : 0;
        }

        void Update()
        {
            // Null while the player is not a runner.
            if (!_playerLocomotion) return;
            var fuelPercentage = _playerLocomotion.currentFuel / _playerLocomotion.maxFuel;

            _fuelFull = _playerLocomotion.currentFuel >= _playerLocomotion.maxFuel;

            if (!_fuelFull && !_visible)
            {
                _visible = true;
                // Cancels a pending FadeOutLater, so draining fuel right after a refill does not
                // fade out the gauge that was just shown again.
                StopAllCoroutines();
                fuelUI.DOFade(1, 0.2f);
            }

            if (_fuelFull && _visible)
            {
                _visible = false;
                StartCoroutine(FadeOutLater());
            }

            fuelPercentage = Mathf.Clamp01(fuelPercentage);
            // Height runs from 434 when empty to 434 + 13485 = 13919 when full; at half fuel it is
            // 434 + 6742.5 = 7176.5.
            bar.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 434 + (13485 * fuelPercentage));
        }

        private IEnumerator FadeOutLater()
        {
            yield return new WaitForSeconds(1);
            fuelUI.DOFade(0, 0.2f);
        }
    }
}
