using UnityEngine;

/// <summary>
/// This subsystem is used to advance the Chase minigame when colliding with an associated trigger.
/// The marker is positional in the list of goals before the top level hub. As such, if two of these
/// triggers are mislabelled, the game can misbehave.
/// </summary>
public class ChaseAdvanceSystemHub : SystemHubBase
{
    /// <summary>
    /// Index into ChasePath of the hub; an index outside the list finishes the chase.
    /// </summary>
    public int GoalIndexToTrigger;

    /// <summary>
    /// Standard event subscription
    /// </summary>
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        this.SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnPlayerEnter);
    }

    private void OnPlayerEnter(EventContextBase context)
    {
        // Fires on both entering and leaving the area, so only the entry requests the goal.
        if ((context as AreaEventContext).IsEntering)
        {
            this.Notify<AdvanceChaseEvent>(new SetGoalEventContext(this, GoalIndexToTrigger));
        }
    }
}
