using UnityEngine;

/// <summary>
/// Set of objects, that are used in sequence for ONE objective
/// </summary>
public class MementoObjectiveSystemHub : SystemHubBase
{
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        // Children only receive these events through this hub; the view-change forward lets
        // leaving a memento view reach the child objective.
        this.ForwardEventToChildren<OnMementoInspectedEvent>();
        // This is done so we that escaping, feeds the event to the child
        this.ForwardEventToChildren<GameViewChangeEvent>();

        this.ForwardEventToChildren<RespawnStartsEvent>();
        this.ForwardEventToChildren<CheckpointTakenEvent>();
    }
}
