/*
 * Forwards narrator speech start events onward and respawn events to its children, with no other
 * logic.
 */
using UnityEngine;
using GALDEVIO;

public class SoundDirectorSystemHub : SystemHub
{
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        
        this.ForwardEvent<OnNaratorSpeechStartEvent>();
        this.ForwardEventToChildren<RespawnStartsEvent>();
    }
}
