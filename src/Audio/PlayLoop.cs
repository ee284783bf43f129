/*
 * Checks every frame until GameManager and its AudioManager exist, then starts the named loop
 * exactly once and stops checking.
 */
using UnityEngine;

namespace Deathrun.Audio
{
    public class PlayLoop : MonoBehaviour
    {
        public string loopSound;
        
        private bool _once = false;

        private void Update()
        {
            if (!_once && GameManager.Instance && GameManager.Instance.AudioManager)
            {
                GameManager.Instance.AudioManager.StartLoop(loopSound);
                _once = true;
            }
            
        }
    }
}
