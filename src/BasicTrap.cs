/*
 * Trap that, while permaTriggered is set, kills every killable in its inherited list on each
 * physics step.
 */
using UnityEngine;

namespace Deathrun
{
    public class BasicTrap : Trap
    {
        private void FixedUpdate()
        {
            if (permaTriggered && Killables != null)
            {
                Triggered();
            }
        }

        [Tooltip("Soll die Falle dauerhaft auslösen?")]
        [SerializeField]
        private bool permaTriggered = true;
    }
}
