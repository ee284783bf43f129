/*
 * Registers its spawn transforms with the game manager on Awake, and draws a 0.1-radius wire
 * sphere at each point while the object is selected in the editor.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Deathrun.Game
{
    public class SpawnPoints : MonoBehaviour
    {
        public Transform[] spawnPoints;

        private void Awake()
        {
            GameManager.Instance.SetSpawnPoints(this);
        }

        public void DrawGizmos()
        {
            if (spawnPoints != null)
            {
                foreach (Transform spawnPoint in spawnPoints)
                {
                    Gizmos.DrawWireSphere(spawnPoint.position, 0.1f);
                }
            }
        }

        private void OnDrawGizmosSelected()
        {
            DrawGizmos();
        }
    }
}
