/*
 * On entering the animator state, runs the base enter logic, then clears each listed Spine
 * animation track on the parent state machine's animation target.
 */
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;

public class ClearAnimationState : MyStateMachineBehaviour
{
    public List<int> TracksToClear = new List<int>();

    public override void OnStateEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
    {
        base.OnStateEnter( animator, stateInfo, layerIndex );

        for (int i = 0; i < TracksToClear.Count; i++)
        {
            ParentStateMachine.AnimationTarget.state.ClearTrack(TracksToClear[i]);
        }
    }
}
