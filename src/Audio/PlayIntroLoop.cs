/*
 * Starts a named intro and then a named loop through the shared AudioManager, either on Awake when
 * playOnAwake is set or when Play is called. If no AudioManager is registered yet, nothing
 * happens.
 */
using UnityEngine;

namespace Deathrun.Audio
{
    public class PlayIntroLoop : MonoBehaviour
    {
        public string introSound;
        public string loopSound;
        
        public bool playOnAwake;

        private void Awake()
        {
            if (playOnAwake)
            {
                Play();
            }
        }

        public void Play()
        {
            if (GameManager.Instance && GameManager.Instance.AudioManager)
            {
                GameManager.Instance.AudioManager.StartLoop(introSound, loopSound);
            }
        }
    }
}
