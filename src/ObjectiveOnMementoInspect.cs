/*
 * Completes an objective in two steps. First comes an inspected-memento event whose tags include
 * MementoTagToInspect. Then, on the next game-view change to InGameFree, it sends
 * ObjectiveCompleteEvent. Each step unsubscribes its own handler, so the objective is reported at
 * most once.
 */
using UnityEngine;

public class ObjectiveOnMementoInspect : MyBehaviour
{
    public string MementoTagToInspect;

    protected override void SubscribeForEvents()
	{
        base.SubscribeForEvents();
        this.Subscribe<OnMementoInspectedEvent>(OnMementoInspected);
	}

    private void OnMementoInspected(EventContextBase context)
	{
        var eventContext = context as TagEventContext;
        for (var tagCycle = 0; tagCycle < eventContext.Tags.Count; ++tagCycle)
        {
            // The comparison is case-sensitive, so a tag that differs only in letter case does not
            // count.
            if (string.Compare(eventContext.Tags[tagCycle], MementoTagToInspect) == 0)
            {
                this.Unsubscribe<OnMementoInspectedEvent>(OnMementoInspected);
                this.Subscribe<GameViewChangeEvent>(OnGameViewChange);
            }
        }
	}

    private void OnGameViewChange(EventContextBase context)
    {
        var eventContext = context as GameViewChangeEventContext;

        if (eventContext.CurrentGameViewMode == GUIControl.GameViewMode.InGameFree)
        {
            this.Unsubscribe<GameViewChangeEvent>(OnGameViewChange);
            this.Notify<ObjectiveCompleteEvent>(new EventContextBase(this));
        }
    }
}
