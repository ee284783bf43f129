/*
 * Reveals the direction sprite by enabling this object's SpriteRenderer.
 */
using UnityEngine;

namespace Deathrun
{
    public class TrapDirection : MonoBehaviour
    {
        public void ShowDirection()
        {
            GetComponent<SpriteRenderer>().enabled = true;
        }
    }
}
