/*
 * An Animator state behaviour that mirrors each entered state onto a Spine skeleton. On entry it
 * plays StateAnimation on track 0 of its machine's AnimationTarget, clearing that track first if
 * ClearAnimationTrack is set. It then reports itself through StateChanged so the machine records
 * the current and previous state. NotifyAnimationEnd marks the animation for completion tracking
 * when the machine registers its children.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

public class InteractibleState : StateMachineBehaviour {
    public BattleArenaInteractableObject.StateOfInteractible State;
    public string StateAnimation;
    public InteractibleStateMachine StateMachine;
    public bool NotifyAnimationEnd;
    public bool ClearAnimationTrack;

    //For animations like the Gatling Machine where the animation varies depending on the number of stacks
    public bool Loop = true;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Animations.AnimatorControllerPlayable controller) {
        base.OnStateEnter(animator, stateInfo, layerIndex, controller);
        //Fixes Bug where Init is called after this because the meshes order.
        if (StateMachine != null) {
            if (ClearAnimationTrack) {
                StateMachine.AnimationTarget.AnimationState.ClearTrack(0);
            }
            StateMachine.AnimationTarget.state.SetAnimation(0, StateAnimation, Loop);
            StateMachine.StateChanged(this);
        } else {
            // StateMachine is still unassigned when the Animator enters a state before the
            // machine's Start has run. RegisterChildren on the component found on the animator's
            // object assigns StateMachine on its state behaviours, and the lines below rely on
            // that.
            InteractibleStateMachine parent = animator.GetComponent<InteractibleStateMachine>();
            if (parent == null) {
                Debug.Log("Parent element is null. Seems like random order of calling Start procedures.");
				return;
            }
            Debug.Log("Initializing Interactable from within.");
            parent.RegisterChildren();
            if (ClearAnimationTrack) {
                StateMachine.AnimationTarget.AnimationState.ClearTrack(0);
            }
            StateMachine.AnimationTarget.state.SetAnimation(0, StateAnimation, Loop);
            StateMachine.StateChanged(this);
        }
    }

}
