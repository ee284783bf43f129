/*
 * The contract for an object that a carrier can pick up, drop with a force, reset, and bring to a
 * goal.
 */
using UnityEngine;

namespace Deathrun
{
    public interface ICarryable
    {
        bool GetInGoal();
        
        bool Pickup(Transform newParent, WorldInteraction newCarrier);

        bool Drop(Vector3 appliedForce);

        void TriggerLightReset(Transform resetPoint);
        void TriggerGoalReached();

        Rigidbody GetCurrentMainRigidbody();
    }
}
