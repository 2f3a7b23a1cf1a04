using UnityEngine;

/// <summary>
/// Event raised when the player gets caught in the webbing SFX.
/// </summary>
public class PlayerCaughtInWebEvent : EventBase
{

}

/// <summary>
/// Event raised to deduct player's movement points because he has just
/// touched the webbing SFX.
/// </summary>
public class PlayerWebBreakFreeEvent : EventBase
{

}

/// <summary>
/// Event context carrying the position of the web.
/// </summary>
public class WebCaughtEventContext : EventContextBase
{
    public WebCaughtEventContext(MyBehaviour source, Vector2 off) : base(source)
    {
        // Position of the web that caught the player.
        Position = off;
    }

    public Vector2 Position;
}
