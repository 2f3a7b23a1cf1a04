/*
 * Reports entry into a sequencer animator state to the enemy state machine without starting any
 * Spine animation, first asking the machine to initialize when no parent is linked yet.
 */
using UnityEngine;
using UnityEngine.Animations;

public class EnemySequencerState : EnemyState
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, AnimatorControllerPlayable controller)
    {
        if (ParentMachine != null)
        {
            ParentMachine.StateChanged(this);

        }
        else
        {
            InitStateMachine(animator);
            if (ParentMachine == null) { Debug.Log("Parent element is null. Seems like random order of calling Start procedures."); }
            else
            {
                ParentMachine.StateChanged(this);
            }
        }
    }
}
