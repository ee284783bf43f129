/*
 * Marker component whose only behaviour is asking the parent SpawnPoints to draw its gizmos when
 * selected in the editor.
 */
using UnityEngine;
using Deathrun.Game;

namespace Deathrun
{
    public class SpawnPoint : MonoBehaviour
    {
        private void Start()
        {
        }

        private void Update()
        {
        }

        private void OnDrawGizmosSelected()
        {
            var spawnPoints = GetComponentInParent<SpawnPoints>();
            if (spawnPoints)
            {
                spawnPoints.DrawGizmos();
            }
        }
    }
}
