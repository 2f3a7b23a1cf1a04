/*
 * Animator state for aiming that adds no behaviour of its own; entering and exiting only run the
 * shared player state logic.
 */
using UnityEngine;

public class PlayerAimingState : PlayerStateBase
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
		base.OnStateEnter(animator, stateInfo, layerIndex);
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Animations.AnimatorControllerPlayable controller)
    {
		base.OnStateExit(animator, stateInfo, layerIndex, controller);
	}
}
