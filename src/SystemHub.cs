using UnityEngine;

public class SystemHub : SystemHubBase
{

    /// <summary>
    /// Subscribe here for events
    /// </summary>
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        // Forward input controller connection events to children
        ForwardEventToChildren<InputControllerConnectionChangesEvent>();
    }
}
