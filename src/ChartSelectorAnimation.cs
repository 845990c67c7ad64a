/*
 * Destroys the animated object when its animator state exits.
 */
namespace Evrotra.Sonanoka
{
	using UnityEngine;
	public class ChartSelectorAnimation : StateMachineBehaviour
	{
		public override void OnStateExit(Animator animator,AnimatorStateInfo stateInfo,int layerIndex)
		{
			Destroy(animator.gameObject);
		}
	}
}
