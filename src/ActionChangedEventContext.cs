using UnityEngine;

/// <summary>
/// Sent when the selected battle action changes; CurrentRadialItem is null unless the radial menu picked it.
/// </summary>
public class ActionChangedEventContext : EventContextBase
{
    public ActionChangedEventContext(MyBehaviour source, TurnBasedControlComponent.ActionType newAction, TurnBasedControlComponent.ActionType previousAction, IRadialMenuItem radialItem) : base(source)
    {
        NewAction = newAction;
        PreviousAction = previousAction;
        CurrentRadialItem = radialItem;
    }

    public TurnBasedControlComponent.ActionType NewAction;
    public TurnBasedControlComponent.ActionType PreviousAction;
    public IRadialMenuItem CurrentRadialItem;
}
