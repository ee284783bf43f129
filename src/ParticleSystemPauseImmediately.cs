/*
 * Pauses the sibling ParticleSystem whenever this object is enabled, so it stays frozen until
 * something resumes it.
 */
using UnityEngine;

namespace Deathrun
{
    /// <summary>
    /// ParticleSystemPauseImmediately Component
    /// </summary>
    [RequireComponent(typeof(ParticleSystem))]
    public class ParticleSystemPauseImmediately : MonoBehaviour
    {
        private void OnEnable()
        {
            var ps = this.GetComponent<ParticleSystem>();
            if (ps != null)
            {
                ps.Pause();
            }
        }
    }
}
