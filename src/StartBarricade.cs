/*
 * Component with an empty Start and no other behaviour.
 */
using UnityEngine;

namespace Deathrun
{
    public class StartBarricade : MonoBehaviour
    {
        private void Start()
        {
        }
    }
}
