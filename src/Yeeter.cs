/*
 * Pushes players that collide with this object while its animator is in the triggered state on
 * layer 0. It does so by calling StartPushBack on their PlayerLocomotion with the configured
 * direction, power and duration.
 */
using UnityEngine;

namespace Deathrun
{
    [RequireComponent(typeof(Collider))]
    public class Yeeter : MonoBehaviour
    {
        [SerializeField]
        private Animator animator;
        [SerializeField]
        private Transform yeetDirection;
        [SerializeField]
        private float yeetPower;
        [SerializeField]
        private string triggeredState = "Triggered";
        [SerializeField]
        private float yeetDuration = 2f;

        private void OnCollisionEnter(Collision collision)
        {
            Debug.Log("Coll " + collision.gameObject.name);
            if (animator.GetCurrentAnimatorStateInfo(0).IsName(triggeredState))
            {
                // PlayerLocomotion is looked up on the hit object or its parents, so touching any
                // child collider of the player counts.
                if (collision.gameObject.GetComponentInParent<PlayerLocomotion>() != null)
                {
                    Debug.Log("YEET");
                    collision.gameObject.GetComponentInParent<PlayerLocomotion>().StartPushBack(yeetDirection.forward, yeetPower, yeetDuration);
                }
            }
        }
    }
}
