/*
 * Trigger volume that sends a carryable back to the configured reset transform when it enters.
 */
using UnityEngine;

namespace Deathrun
{
    public class CarryableResetZone : MonoBehaviour
    {
        [SerializeField]
        private Transform resetPosition;

        private void OnTriggerEnter(Collider other)
        {
            // Trigger colliders are ignored, so only the object's solid collider starts a reset.
            if (!other.isTrigger)
            {
                ICarryable carryable = other.GetComponent<ICarryable>();
                if (carryable != null)
                {
                    carryable.TriggerLightReset(resetPosition);
                }
            }
        }
    }
}
