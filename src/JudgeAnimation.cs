/*
 * Destroys the animated GameObject the moment the animator enters the state carrying this
 * behaviour.
 */
using UnityEngine;

namespace Evrotra.Sonanoka
{
    public class JudgeAnimation : StateMachineBehaviour
    {
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            Destroy(animator.gameObject);
        }
    }
}
