using UnityEngine;

/// <summary>
/// Passes a child button trigger on as a trip wire activation.
/// </summary>
public class InteractableTripWireSystemHub : SystemHubBase {
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        SubscribeAsChild<ButtonTriggerFiresEvent>(OnButtonTrigger, this);
    }
    void OnButtonTrigger(EventContextBase context)
    {
        Notify<TripWireActivatedEvent>(new EventContextBase(this));
    }
}
