/*
 * Drives the player's jump effects and ground light. Start caches the animator, the rigidbody and
 * the particle systems' initial rate, speed and colours. On each physics step while the animator's
 * isJumping flag is set, it doubles emission, raises start speed and shifts the colours toward the
 * power colours according to vertical velocity; otherwise it restores the cached values. A
 * downward raycast then places the bottom light just above the ground hit and dims it with the
 * square of the distance.
 */
using System;
using UnityEngine;

namespace Deathrun
{
    public class PlayerVFXManager : MonoBehaviour
    {
        private void Start()
        {
            playerLocomotion = GetComponentInParent<PlayerLocomotion>();
            _animator = GetComponentInParent<AnimatorManager>().animator;
            // Baselines are read before any FixedUpdate changes them; this takes the constant
            // value of the rate curve.
            defaultParticleRate = vfxParticles.emission.rateOverTime.constant;
            startIntensity = bottomLight.intensity;
            startColor = vfx.main.startColor.color;
            startColorParticles = vfxParticles.main.startColor.color;
            // MainModule is a struct whose setters write straight to the particle system, so
            // assigning through the stored copy later changes the live effect.
            mainParticleSettings = vfx.main;
            startSpeed = vfx.main.startSpeed.constant;
            secondaryParticleSettings = vfxParticles.main;
            rigBody = GetComponentInParent<Rigidbody>();
        }

        [Obsolete]
        private void FixedUpdate()
        {
            if (_animator.GetBool("isJumping"))
            {
                vfxParticles.emissionRate = defaultParticleRate * 2;
                mainParticleSettings.startSpeed = startSpeed * 1.8f;
                // Lerp t is 1 - vy/4, clamped to 0..1 by Color.Lerp: rising at 4 or faster keeps
                // the start colour, rising at 2 gives halfway, and resting or falling gives the
                // full power colour.
                mainParticleSettings.startColor = Color.Lerp(startColor, fullPowerColor, 1 - rigBody.velocity.y / maxExpectedVelocity);
                secondaryParticleSettings.startColor = Color.Lerp(startColorParticles, particlePowerColor, 1 - rigBody.velocity.y / maxExpectedVelocity);
            }
            else
            {
                vfxParticles.emissionRate = defaultParticleRate;
                mainParticleSettings.startSpeed = startSpeed;
                mainParticleSettings.startColor = startColor;
                secondaryParticleSettings.startColor = startColorParticles;
            }

            Debug.DrawRay(vfxRayCastPosition.position, vfxRayCastPosition.TransformDirection(Vector3.down) * 5, Color.red, 0.2f);
            // The ray reaches 20 units down while the debug line shows only the first 5; with no
            // hit the light keeps its last position and intensity.
            if (Physics.Raycast(vfxRayCastPosition.position, vfxRayCastPosition.TransformDirection(Vector3.down), out var hit, 20))
            {
                bottomLight.transform.position = new Vector3(hit.point.x, hit.point.y + verticalOffset, hit.point.z);
                // Intensity drops by 0.04 per squared unit, e.g. 5 units away gives 25 × 0.04 = 1
                // below the start intensity, and 10 units away gives 4 below.
                bottomLight.intensity = startIntensity - hit.distance * hit.distance * 0.04f;
            }
        }

        [SerializeField]
        private float verticalOffset = 0.1f;

        private float maxExpectedVelocity = 4;
        private float maxGlowYSize = 2.4f;
        [SerializeField]
        private ParticleSystem vfx;
        [SerializeField]
        private ParticleSystem vfxParticles;
        [SerializeField]
        private Light bottomLight;
        [SerializeField]
        private Transform vfxRayCastPosition;
        private PlayerLocomotion playerLocomotion;
        private Animator _animator;

        private float defaultParticleRate;
        private float defaultParticleVelocity;
        private float startIntensity;
        [ColorUsage(true, true)]
        public Color fullPowerColor;
        [ColorUsage(true, true)]
        public Color particlePowerColor;
        private Color startColor;
        private Color startColorParticles; 
        private Rigidbody rigBody;
        private ParticleSystem.MainModule mainParticleSettings;
        private ParticleSystem.MainModule secondaryParticleSettings;
        private float startSpeed;
    }
}
