/*
 * Makes a mesh pulse red while an error flag is set. Each pulse tweens the material colour from
 * black to full red and back, 0.2 s each way, and a new pulse starts only after the previous one
 * ends. Clearing the flag lets the current pulse finish.
 */
using DG.Tweening;
using UnityEngine;

namespace Deathrun
{
    public class LightErrorGlitch : MonoBehaviour
    {
        private MeshRenderer _meshRenderer;
        private bool _isError;
        private bool _isBlinking;

        private void Awake()
        {
            _meshRenderer = GetComponent<MeshRenderer>();
        }

        public void SetError(bool error = true)
        {
            _isError = error;
        }

        private void Update()
        {
            if (_isError && !_isBlinking)
            {
                // Set before tweening so Update does not start overlapping pulses during the 0.4 s
                // cycle.
                _isBlinking = true;

                var tween = DOTween.To(value =>
                    {
                        var colorNow = new Color(value, 0, 0);
                        _meshRenderer.material.color = colorNow;
                    },
                    0, 1, 0.2f);

                tween.onComplete += () =>
                {
                    tween = DOTween.To(value =>
                        {
                            var colorNow = new Color(value, 0, 0);
                            _meshRenderer.material.color = colorNow;
                        },
                        1, 0, 0.2f);

                    tween.onComplete += () => { _isBlinking = false; };
                };
            }
        }
    }
}
