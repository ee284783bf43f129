/*
 * A popup that slides to x = -300 and destroys itself, either when ClosePopup is called or once
 * timespan passes 5 seconds.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Deathrun.UI
{
    public class UIPopup : MonoBehaviour
    {
        public TMP_Text message;
        public TMP_Text time;
        public float timespan;
        private bool _count;

        public void ClosePopup()
        {
            // _count blocks a second close while the slide tween is still running.
            if (_count)
                return;

            _count = true;
            gameObject.transform.DOMoveX(-300, 0.15f).onComplete += () => { Destroy(gameObject); };
        }

        private void Update()
        {
            timespan += Time.deltaTime;

            if (timespan > 5 && !_count)
            {
                ClosePopup();
            }
        }
    }
}
