/// <summary>
/// Chest hub that, after the base subscriptions, passes eight event types through via ForwardEvent
/// with itself as source and relays RespawnStartsEvent down to its children.
/// </summary>
public class ChestSystemHub : SystemHub
{
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        ForwardEvent<PlayerPicksSecondaryAmmoEvent>(this);
        ForwardEvent<NotificationSpawnEvent>(this);        
        ForwardEvent<RegisterInteractableEvent>(this);
        ForwardEvent<InteractInfoQueryEvent>(this);
        ForwardEvent<UnregisterInteractableEvent>(this);
        ForwardEvent<SwitchFlippedEvent>(this);
        ForwardEvent<ItemIsPickedUpEvent>(this);
        ForwardEvent<PlayerOrientationEvent>(this);
        ForwardEventToChildren<RespawnStartsEvent>();
    }
}
