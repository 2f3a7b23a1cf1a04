/*
 * Relays RespawnStartsEvent down to children and passes score change and score notification events
 * through.
 */
using UnityEngine;

public class HouseSystemHub : SystemHub
{
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        ForwardEventToChildren<RespawnStartsEvent>();
        ForwardEvent<ScorePointsChangeEvent>(this);
        ForwardEvent<ScoreNotificationSpawnEvent>(this);
    }
}
