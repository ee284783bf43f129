/*
 * Trigger volume that keeps the Trap on this object or a parent informed of the killables inside
 * it. It adds them on enter and removes them on exit, so the trap kills only what is currently in
 * range.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Deathrun
{
    [RequireComponent(typeof(Rigidbody))]
    [RequireComponent(typeof(Collider))]
    public class TrapKillZone : MonoBehaviour
    {
        private Trap correspondingTrap;

        public bool waterZone = false;

        private void Awake()
        {
            correspondingTrap = GetComponentInParent<Trap>();
        }

        private void OnTriggerEnter(Collider other)
        {           
            // Trigger colliders are skipped, so only a killable's solid collider counts for
            // entering and leaving.
            if (!other.isTrigger)
            {
                IKillable killable = other.GetComponent<IKillable>();
                        
                if (killable != null)
                {
                    correspondingTrap.AddKillable(killable);
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.isTrigger)
            {
                IKillable killable = other.GetComponent<IKillable>();
                        
                if (killable != null)
                {
                    correspondingTrap.RemoveKillable(killable);  
                }
            }
        }
    }
}
