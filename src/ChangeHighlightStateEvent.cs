using UnityEngine;
using GALDEVIO;
/// <summary>
/// Event raised to change the state of the GUI button tip signal context.
/// </summary>
public class ChangeHighlightStateEvent : EventBase
{
}


public class ChangeHighlightStateEventContext : EventContextBase
{
    public ChangeHighlightStateEventContext(MyBehaviour source, int targetState) : base(source)
    {
        // An integer state value read by the highlight receiver; the range is set there.
        StateChange = targetState;
    }

    /// <summary>
    /// See <see cref="ButtonTipDisjunctSignalEventContext"/> on what this variable represents.
    /// </summary>
    public int StateChange;
}
