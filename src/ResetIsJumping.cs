/*
 * Clears the animator's isJumping bool whenever the state carrying this behaviour exits.
 */
using UnityEngine;

namespace Deathrun
{
    public class ResetIsJumping : StateMachineBehaviour
    {
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.SetBool("isJumping", false);
        }
    }
}
