/*
 * Destroys any object with the configured tag, Decoration by default, that stays inside this
 * object's trigger collider.
 */
using UnityEngine;

namespace Deathrun
{
    [RequireComponent(typeof(Collider))]
    public class TrapDecorationRemover : MonoBehaviour
    {
        [SerializeField]
        private string removeObjectsWithTag = "Decoration";

        private void OnTriggerStay(Collider other)
        {
            if (other.CompareTag(removeObjectsWithTag))
            {
                Destroy(other.gameObject);
            }
        }
    }
}
