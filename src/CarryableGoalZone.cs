/*
 * Trigger volume that reports goal reached to an entering carryable, skipping any carryable
 * already reporting itself in the goal.
 */
using UnityEngine;

namespace Deathrun
{
    public class CarryableGoalZone : MonoBehaviour
    {
        private void OnTriggerEnter(Collider other)
        {
            ICarryable carryable = other.GetComponent<ICarryable>();
            if (carryable != null && !carryable.GetInGoal())
            {
                carryable.TriggerGoalReached();
            }
        }
    }
}
