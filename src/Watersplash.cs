/*
 * Plays the splash sound when a killable's solid, non-trigger collider enters this trigger.
 */
using UnityEngine;

namespace Deathrun
{
    public class Watersplash : MonoBehaviour
    {

        private void OnTriggerEnter(Collider other)
        {
            if (!other.isTrigger && other.GetComponent<IKillable>() != null)
            {
                splash.Play();
            }
        }

        public AudioSource splash;
    }
}
