/*
 * On entering the state, resets the Left_ and Left1 to Left5 flags, and destroys the animated
 * object if Left5 was set.
 */
namespace Evrotra.Sonanoka
{
	using UnityEngine;
	public class ChartSelectorAllClear : StateMachineBehaviour
	{
		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			animator.SetBool("Left_", false);
			animator.SetBool("Left1", false);
			animator.SetBool("Left2", false);
			animator.SetBool("Left3", false);
			animator.SetBool("Left4", false);
			if(animator.GetBool("Left5")) Destroy(animator.gameObject);
			animator.SetBool("Left5", false);
		}
	}
}
