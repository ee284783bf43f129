/*
 * Counts down a start delay once the game manager reports every player ready, and shows the
 * remaining whole seconds or a prompt on a text label. A switch back to NotReady stops the
 * countdown and refills it. Reaching zero requests StartGame and disables this object.
 */
using TMPro;
using UnityEngine;

namespace Deathrun.Game
{
    public class AllReadyTimer : MonoBehaviour
    {
        public float waitTime = 5;

        private float _timer = 5;
        
        public TMP_Text timerText;


        private bool _allready;
        // Start is called before the first frame update
        void Start()
        {
            _timer = waitTime;
            GameManager.Instance.onStateChanged.AddListener((oldState, newState) =>
            {
                if (newState == GameState.AllReady)
                {
                    _allready = true;
                }
                else if (newState == GameState.NotReady)
                {
                    _allready = false;
                    _timer = waitTime;
                }
            });
        }

        // Update is called once per frame
        void Update()
        {
            // The countdown only runs while all are ready, and the display rounds up, so 4.2
            // seconds left shows "Starting in: 5".
            if (_allready && _timer > 0)
            {
                _timer -= Time.deltaTime;
            }

            timerText.text = _allready ? "Starting in: " + Mathf.Ceil(_timer).ToString() : "Step into teleporter to start";

            if (_timer <= 0)
            {
                GameManager.Instance.ChangeState(GameState.StartGame);
                gameObject.SetActive(false);
            }
        }
    }
}
