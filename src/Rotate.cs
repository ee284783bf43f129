/*
 * Spins this object about its local Y axis at rotationSpeed degrees per second, independent of
 * frame rate.
 */
using UnityEngine;

namespace Deathrun
{
    public class Rotate : MonoBehaviour
    {
        [Range(0,500)]
        public float rotationSpeed = 100f;
        void Update()
        {
            transform.Rotate(new Vector3(0, rotationSpeed, 0) * Time.deltaTime);
        }
    }
}
