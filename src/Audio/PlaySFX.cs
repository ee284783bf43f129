/*
 * Forwards an effect name to the AudioManager's rate-limited SoundEffect. GameManager and
 * AudioManager must already exist.
 */
using UnityEngine;

namespace Deathrun.Audio
{
    public class PlaySFX : MonoBehaviour
    {
        public string effectName;

        public void Play()
        {
            GameManager.Instance.AudioManager.SoundEffect(effectName);
        }

        public void Play(string effect)
        {
            GameManager.Instance.AudioManager.SoundEffect(effect);
        }
    }
}
