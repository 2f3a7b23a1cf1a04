/*
 * Turns a button trigger from its children into both a TripWireActivatedEvent and a
 * SwitchFlippedEvent, and passes the interactable register, query and unregister events on through
 * ForwardEvent.
 */
using UnityEngine;

public class InteractableTripWireSystemHub : SystemHubBase {
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        SubscribeAsChild<ButtonTriggerFiresEvent>(OnButtonTrigger, this);
        ForwardEvent<RegisterInteractableEvent>(this);
        ForwardEvent<InteractInfoQueryEvent>(this);
        ForwardEvent<UnregisterInteractableEvent>(this);
    }
    void OnButtonTrigger(EventContextBase context)
    {
        Notify<TripWireActivatedEvent>(new EventContextBase(this));
        Notify<SwitchFlippedEvent>(new EventContextBase(this));
    }
}
