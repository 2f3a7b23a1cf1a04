/*
 * Collection hub: children receive respawn and plant-plucked events, while pickup, tag,
 * collectible, interaction, switch and notification events, ten types in all, are forwarded with
 * this hub as source.
 */
using UnityEngine;

public class ItemCollectionSystemHub : SystemHubBase
{
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        ForwardEventToChildren<RespawnStartsEvent>();
        ForwardEventToChildren<PlantPluckedEvent>();
        ForwardEvent<NotificationSpawnEvent>(this);
        ForwardEvent<RegisterInteractableEvent>(this);
        ForwardEvent<InteractInfoQueryEvent>(this);
        ForwardEvent<UnregisterInteractableEvent>(this);
        ForwardEvent<SwitchFlippedEvent>(this);
        ForwardEvent<ItemIsPickedUpEvent>(this);
        ForwardEvent<AddTagEvent>(this);
        ForwardEvent<RemoveTagsEvent>(this);
        ForwardEvent<CollectibleTakenEvent>(this);
        ForwardEvent<HasTagRequestEvent>(this);
    }
}
