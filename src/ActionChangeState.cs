using UnityEngine;
//use to trigger "ActionTaken", used by attack and head
public class ActionChangeState : PlayerStateBase
{
    public bool TriggerAction = true;//only trigger action upper layer/lower does not have foat request

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        PlayerStateSystemHub PSSH = ParentStateMachine as PlayerStateSystemHub;
        // The trigger flag is set before base.OnStateEnter runs, so the base class sees this layer
        // as triggered.
        if (TriggerAction)
        {
            animator.SetBool("ActionTaken", true);
            PSSH.Triggered[layerIndex] = true;
        }
        else
        {
            PSSH.Triggered[layerIndex] = false;
            if (!PSSH.Triggered[0] && !PSSH.Triggered[1]) animator.SetBool("ActionTaken", false);
            PSSH.StartCoroutine(PSSH.FlashTrigger("ActionEnds"));
        }
        base.OnStateEnter(animator, stateInfo, layerIndex);
    }
}
