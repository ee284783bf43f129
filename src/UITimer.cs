/*
 * Shows the build timer as minutes and seconds each frame, and changes the title when a round
 * ends, depending on which side won.
 */
using Deathrun.Game;
using TMPro;
using UnityEngine;

namespace Deathrun
{
    public class UITimer : MonoBehaviour
    {
        public BuildTimer buildTimer;
        public TMP_Text timer;
        public TMP_Text title;
        
        private int _minutes;
        private int _seconds;

        private void Start()
        {
            GameManager.Instance.onStateChanged.AddListener((oldState, newState) =>
            {
                // Only these two transitions change the title; any other state change leaves it as
                // it is.
                if (oldState == GameState.BuilderWon && newState == GameState.RoundEnd)
                {
                    title.text = "Nächste Runde";
                }
                if (oldState == GameState.RunnerWon && newState == GameState.RoundEnd)
                {
                    title.text = "Bauzeit";
                }
            });
        }

        void Update()
        {
            // The time is rounded up first; for example 61.2 becomes 62 and shows "1:02", and 0.4
            // shows "0:01". Seconds are padded to two digits, minutes are not.
            _seconds = Mathf.CeilToInt(buildTimer.buildTime) % 60;
            _minutes = Mathf.CeilToInt(buildTimer.buildTime) / 60;
            timer.text = _minutes + ":" + (_seconds < 10 ? "0" + _seconds.ToString() : _seconds.ToString());
        }
    }
}
