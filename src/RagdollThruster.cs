/*
 * While EnableRagdollThruster is on (it starts off), pushes the attached rigidbody on each physics
 * step with a force of power along the impact point's forward direction.
 */
using UnityEngine;

namespace Deathrun
{
    public class RagdollThruster : MonoBehaviour
    {
        private void Start()
        {
            rigBody = GetComponent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            if (EnableRagdollThruster)
                rigBody.AddForce(impactPoint.forward * power);
            
            Debug.DrawRay(impactPoint.position, impactPoint.forward);
        }

        public bool EnableRagdollThruster{ get; set; } = false;
        private Rigidbody rigBody;
        [SerializeField]
        private float power;
        [SerializeField]
        private Transform impactPoint;
    }
}
