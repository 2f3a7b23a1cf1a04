using UnityEngine;

/// <summary>
/// Event raised to request from the active shootable object
/// the current HeadshotEnabled state. Certain objects are not
/// eligible for headshot.
/// </summary>
public class HeadshotRequestEvent : EventBase
{

}

public class HeadshotRequestEventContext : EventContextBase
{
    public HeadshotRequestEventContext(MyBehaviour source) : base(source)
    {
        // Defaults to true, so a headshot stays allowed unless a responder turns it off.
        HeadshotEnabled = true;
    }

    public bool HeadshotEnabled;
}
