using UnityEngine;

/// <summary>
/// Event raised when a platform object which is pressed under a
/// heavy load, causes the Powerter to break apart.
/// </summary>
public class BreakablePlatformHitEvent : EventBase
{

}

/// <summary>
/// Event context carrying either the breakable platform or the object falling on it.
/// </summary>
public class BreakablePlatformEventContext : EventContextBase
{
    /// <summary>
    /// Each overload fills only one field; the other stays null.
    /// </summary>
    public BreakablePlatformEventContext(MyBehaviour source, ShootableObjectSystemHub fallingObj) : base(source)
    {
        FallingObject = fallingObj;
    }

    public BreakablePlatformEventContext(MyBehaviour source, BreakablePlatform platform) : base(source)
    {
        Platform = platform;
    }

    public BreakablePlatform Platform;
    public ShootableObjectSystemHub FallingObject;
}
