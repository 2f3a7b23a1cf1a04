using UnityEngine;

/// <summary>
/// This class implements the subsystem that runs two of the chase mechanics and that allows the chaser to respond to player position.
/// </summary>
public class SendChaserActorSignalSystemHub : SystemHubBase
{
    public ChaseActor Actor;
    public int Signal;


    /// <summary>
    /// Standard event subscription
    /// </summary>
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        this.SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnObjectEnter);
    }

    /// <summary>
    /// Responds to an actor (usually the player) colliding with the hub's trigger area
    /// </summary>
    /// <param name="context"></param>
    private void OnObjectEnter(EventContextBase context)
    {
        AreaEventContext c = context as AreaEventContext;
        // Only entering sends the signal; leaving the area does nothing.
        if(c.IsEntering)
        {
            // The signal is passed as a goal index in a ChaseSignalEvent raised by the actor, and
            // does not change the hub's CurrentGoal.
            Actor.NotifyTargetReached(Signal);
        }
    }
}
