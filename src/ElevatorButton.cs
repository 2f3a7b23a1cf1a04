/*
 * Models an elevator call button. A press raises CallElevatorEvent with FloorNumber, then plays
 * the next state's transition animation, and the completion handler settles into that state's
 * looping animation. A stuck button only plays its stuck transition and calls nothing. After a
 * call the button stops listening to its trigger until a ChangeActiveInteractStateEvent re-arms
 * it; SubscribedToButtonFire tracks the subscription so it is never added or removed twice.
 */
using Spine;
using Spine.Unity;using System;
using UnityEngine;
using UnityEngine.Events;

public class ElevatorButton : SystemHubBase
{
    [Serializable]
    public class SpineState
    {
        public string TransitionAnimation;
        public string StateAnimation;
    }

    public int FloorNumber;
    public bool ButtonStuck;
    //Trigger is inherited.
    [Header("Spine visuals")]
    public SkeletonAnimation Animator;
    /// <summary>
    /// Visual cycle indexed by CurrentState, which wraps back to 0 after the last entry.
    /// </summary>
    public SpineState[] States;
    public SpineState StuckState;
    public int CurrentState;

    /// <summary>
    /// True while a non-looping transition plays; only then does AnimationEnd switch to the state's
    /// loop.
    /// </summary>
    private bool Transitioning = false;
    private bool SubscribedToButtonFire = false;

    public override void Start()
    {
        base.Start();

        if (Animator != null)
        {
            Animator.AnimationState.Complete += AnimationEnd;
        }
    }


    private void AnimationEnd(TrackEntry trackEntry)
    {
        // Spine raises Complete at the end of every cycle of a looping animation too; the Loop
        // check ignores those, so only the end of a transition settles the state.
        if (Transitioning && !trackEntry.Loop)
        {
            if (ButtonStuck)
            {
                Animator.AnimationState.SetAnimation(0, StuckState.StateAnimation, true);               
            }
            else
            {
                Animator.AnimationState.SetAnimation(0, States[CurrentState].StateAnimation, true);               

            }
            Transitioning = false;
        }
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        SubscribeAsChild<ButtonTriggerFiresEvent>(OnButtonTriggerFiresEvent,this);
        SubscribedToButtonFire = true;
        ForwardEvent<RegisterInteractableEvent>(this);
        ForwardEvent<InteractInfoQueryEvent>(this);
        ForwardEvent<UnregisterInteractableEvent>(this);
        Subscribe<ChangeActiveInteractStateEvent>(OnInteractionStateActive);
    }

    void OnInteractionStateActive(EventContextBase context)
    {
        ToggleEventContext newcontext = context as ToggleEventContext;
        if(newcontext.Toggle)
        {
            if (!SubscribedToButtonFire)
            {
                SubscribedToButtonFire = true;
                SubscribeAsChild<ButtonTriggerFiresEvent>(OnButtonTriggerFiresEvent, this);
            }
        }
        else
        {
            if (SubscribedToButtonFire)
            {
                SubscribedToButtonFire = false;
                UnsubscribeAsChild<ButtonTriggerFiresEvent>(OnButtonTriggerFiresEvent, this);
            }
        }
    }

    void OnButtonTriggerFiresEvent(EventContextBase context)
    {
        if (ButtonStuck)
        {
            if (Animator != null)
            {
                Animator.AnimationState.SetAnimation(0, StuckState.TransitionAnimation, false);
                Transitioning = true;
            }
        }
        else //not stuck
        {
            // Unsubscribing before the call means further presses are ignored until a
            // ChangeActiveInteractStateEvent with Toggle true re-arms the button.
            if(SubscribedToButtonFire)
            {
                SubscribedToButtonFire = false;
                UnsubscribeAsChild<ButtonTriggerFiresEvent>(OnButtonTriggerFiresEvent, this);
            }
            Notify<CallElevatorEvent>(new CallElevatorEventContext(this,FloorNumber));

            if (Animator != null)
            {
                // Advances and wraps, e.g. with 2 states CurrentState 1 becomes 2 and then 0; this
                // runs only when there is an Animator, so without one CurrentState never changes.
                CurrentState++;
                CurrentState = CurrentState % States.Length;
                Animator.AnimationState.SetAnimation(0, States[CurrentState].TransitionAnimation, false);
                Transitioning = true;
            }
        }
    }
}
