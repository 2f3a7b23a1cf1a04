/*
 * Lets the player toggle an elevator's OutOfService flag through a child interactable and shows
 * the result as a looping Spine animation. With SingleUse the switch locks its interaction after
 * the first toggle.
 */
using Spine;
using Spine.Unity;using System;
using UnityEngine;
using UnityEngine.Events;

public class ElevatorActivatorSystemHub : SystemHubBase
{
    public ElevatorSystemHub Elevator;
    public bool SingleUse = true;
    public InteractObjectControl InteractControl;
    public SkeletonAnimation AnimationObject;
    public string InactiveAnimationName;
    public string ActiveAnimationName;
    
    public override void Start()
    {
        base.Start();

        SetAnimations();
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();        
        SubscribeForInteract();
    }


    /// <summary>
    /// Public so it can be called again after UnsubscribeFromInteract; SubscribeForEvents also runs
    /// it.
    /// </summary>
    public void SubscribeForInteract()
    {
        SubscribeAsChild<ButtonTriggerFiresEvent>(OnButtonTriggerFiresEvent, this);
        ForwardEvent<RegisterInteractableEvent>(this);
        ForwardEvent<InteractInfoQueryEvent>(this);
        ForwardEvent<UnregisterInteractableEvent>(this);
    }

    public void UnsubscribeFromInteract()
    {       
        UnsubscribeAsChild<ButtonTriggerFiresEvent>(OnButtonTriggerFiresEvent, this);
        StopForwardingEvent<RegisterInteractableEvent>(this);
        StopForwardingEvent<UnregisterInteractableEvent>(this);        
    }

    void OnButtonTriggerFiresEvent(EventContextBase context)
    {
        // Flips rather than sets the flag, so a multi-use switch alternates the elevator between
        // working and stuck; the animation is then refreshed from the new value.
        Elevator.OutOfService = !Elevator.OutOfService;

        SetAnimations();

        Notify<SwitchFlippedEvent>(new EventContextBase(this));

        if (SingleUse)
        {
            InteractControl.DisableInteract(true);
        }
    }

    public void SetAnimations()
    {
        // The visual is optional: with no AnimationObject only the flag changes. Out of service
        // loops InactiveAnimationName, otherwise ActiveAnimationName.
        if(AnimationObject!= null)
        {
            if (Elevator.OutOfService)
                AnimationObject.AnimationState.SetAnimation(0, InactiveAnimationName, true);
            else
                AnimationObject.AnimationState.SetAnimation(0, ActiveAnimationName, true);
        }
    }
}
