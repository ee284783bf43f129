/*
 * An animator state behaviour that, on entering its state, sets a configurable bool parameter to a
 * configurable value.
 */
using UnityEngine;

namespace Deathrun
{
    public class ResetBool : StateMachineBehaviour
    {
        public string isInteractingBool;
        public bool isInteractingStatus;
        
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.SetBool(isInteractingBool, isInteractingStatus);
        }
    }
}
