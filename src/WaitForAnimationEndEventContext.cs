using UnityEngine;

/// <summary>
/// Request for the callback to run when the skill animation ends; the player actor fills in Action.
/// </summary>
public class WaitForAnimationEndEventContext : EventContextBase
{
    public WaitForAnimationEndEventContext(MyBehaviour source) : base(source)
    {
    }

    public System.Action Action;
}
