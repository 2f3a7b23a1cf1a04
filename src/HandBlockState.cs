/*
 * Turns the player's hands off while any state carrying this behaviour is active. A static
 * counter, shared by every instance, lets overlapping states on different layers turn hands back
 * on only when the last of them exits.
 */
using UnityEngine;

public class HandBlockState : MyStateMachineBehaviour
{
    public static int EnteredCount = 0;//how many times this sucker entered

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (EnteredCount == 0) (ParentStateMachine as PlayerStateSystemHub).AnimationHub.EnableHands(false);
        EnteredCount++;
        base.OnStateEnter(animator, stateInfo, layerIndex);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Animations.AnimatorControllerPlayable controller)
    {
        EnteredCount--;
        if (EnteredCount == 0) (ParentStateMachine as PlayerStateSystemHub).AnimationHub.EnableHands(true);
        base.OnStateExit(animator, stateInfo, layerIndex, controller);
    }
}
