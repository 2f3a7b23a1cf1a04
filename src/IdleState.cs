using UnityEngine;

public class IdleState : PlayerStateBase
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        PlayerStateSystemHub PSSH = ParentStateMachine as PlayerStateSystemHub;
        // Clears this layer's pending trigger first. Then, if the other layer still holds
        // ActionTaken, the normal state entry is skipped, and the state change is neither recorded
        // nor broadcast.
        if (PSSH.Triggered[layerIndex])
        {
            PSSH.Triggered[layerIndex] = false;//discard interrupt on use of crucial states
            if (!PSSH.Triggered[0] && !PSSH.Triggered[1]) animator.SetBool("ActionTaken", false);//as the action happens in upperbody, there should be only stuff in upperbody to reset bool
            PSSH.StartCoroutine(PSSH.FlashTrigger("ActionEnds"));
        }
        if (animator.GetBool("ActionTaken")) return;
        base.OnStateEnter(animator, stateInfo, layerIndex);
    }
}
