using Spine.Unity;
using UnityEngine;
using UnityEngine.Animations;

public class PlayerCharacterState : StateMachineBehaviour
{
    /// <summary>
    /// Enum for this state.
    /// </summary>
    public PlayerStateSystemHub.StateNames StateEnum;

    /// <summary>
    /// Track name of the animation to be played. If it is empty, it is considered not to have changed the animation.
    /// </summary>
    public string StateAnimation;

    /// <summary>
    /// The state machine related to this unit. NOTE : MAY CAUSE MEMORY LEAK. THIS IS JUST A REFERENCE.
    /// </summary>
    public SecondaryPCStateMachine StateMachine;

    /// <summary>
    /// Should this state broadcast event for animation end.
    /// </summary>
    public bool NotifyAnimationEnd;

    /// <summary>
    /// The animation target will be cleared for this state.
    /// 
    /// ONLY MODIFY THIS IF YOU WANT ANIMATION TO KEEP INDEFINITELY(?)
    /// </summary>
    public bool ClearAnimationTrack;

    /// <summary>
    /// Should the animation loops indefinitely?
    /// </summary>
    public bool Loop = true;


    /// <summary>
    /// The state machine reference is found from the animator on first entry and kept, so later
    /// entries skip the search.
    /// </summary>
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, AnimatorControllerPlayable controller)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex, controller);

        // Any related object to update? If I can somehow find a way to automatically refer this though... it'll be good.
        if (StateMachine != null)
        {
            // Play animation
            if (ClearAnimationTrack)
            {
                // Clearing track 0 first drops the previous animation instead of replacing it, so
                // no mix from the old animation happens.
                StateMachine.AnimationTarget.AnimationState.ClearTrack(0);
            }
            // The animation is set before StateChanged, so listeners see the new animation already
            // on track 0.
            StateMachine.AnimationTarget.state.SetAnimation(0, StateAnimation, Loop);

            // NOTE : For TrackEntry, to utilize this, we might need to cache the parameter.

            StateMachine.StateChanged(this);
        }
        else
        {
            // Search for one
            if (InitializeStateMachine(animator))
            {
                // Play animation
                if (ClearAnimationTrack)
                {
                    StateMachine.AnimationTarget.AnimationState.ClearTrack(0);
                }
                StateMachine.AnimationTarget.state.SetAnimation(0, StateAnimation, Loop);

                // NOTE : For TrackEntry, to utilize this, we might need to cache the parameter.

                StateMachine.StateChanged(this);
            }
        }
    }

    /// <summary>
    /// Initializes this object's state machine.
    /// </summary>
    public bool InitializeStateMachine(Animator animator)
    {
        // Search for one
        SecondaryPCStateMachine stateMachine = animator.GetComponent<SecondaryPCStateMachine>();

        // Error checking
        if (stateMachine == null)
        {
            Debug.LogError("Failed to Initialize secondary PC State Machine.", animator);
            return false;
        }

        // Stored before RegisterAllChildren so this state already holds the reference while
        // children are registered.
        StateMachine = stateMachine;

        // Register all possible child state object as child
        stateMachine.RegisterAllChildren();

        // Returns true
        return true;
    }
}
