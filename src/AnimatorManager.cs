/*
 * Feeds movement values and one-shot actions into the Animator on the same object; Awake hashes
 * the two blend parameter names once, so per-frame calls set floats by id instead of by string.
 */
using UnityEngine;

namespace Deathrun
{
    public class AnimatorManager : MonoBehaviour
    {
        public Animator animator;
        PlayerLocomotion playerLocomotion;

        int horizontal;
        int vertical;

        private void Awake()
        {
            animator = GetComponent<Animator>();
            playerLocomotion = GetComponent<PlayerLocomotion>();
            horizontal = Animator.StringToHash("Horizontal");
            vertical = Animator.StringToHash("Vertical");
        }

        /// <summary>
        /// Each call eases both parameters toward the inputs with a 0.1 s damp time over this
        /// frame's deltaTime, so it must be called every frame for the values to settle.
        /// </summary>
        public void UpdateAnimatorValues(float movementX, float movementY, bool isSprinting, bool isSneaking)
        {
            //Animation Snapping (for smoother transitions)
            animator.SetFloat(horizontal, movementX, 0.1f, Time.deltaTime);
            animator.SetFloat(vertical, movementY, 0.1f, Time.deltaTime);
        }

        public void PlayTargetAnimation(string targetAnimation, bool isInteracting)
        {
            animator.SetBool("isInteracting", isInteracting);
            animator.CrossFade(targetAnimation, 0.2f);
        }
    }
}
