using UnityEngine;

/// <summary>
/// Event raised by a screenbase to denote that a screen change has occured.
/// </summary>
public class ScreenChangesEvent : EventBase
{
}

/// <summary>
/// Event context that implements the above class
/// </summary>
public class ScreenChangeEventContext : EventContextBase
{
    public ScreenChangeEventContext(MyBehaviour source, ScreenBase screen ) : base(source)
    {
        // The screen that has just become active.
        ActiveScreen = screen;
    }

    public ScreenBase ActiveScreen;
}
