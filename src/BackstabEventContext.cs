using UnityEngine;

/// <summary>
/// Carries the backstab skill's animation flags.
/// </summary>
public class BackstabEventContext : EventContextBase
{
    public BackstabEventContext(MyBehaviour source, bool hasTarget, bool isMoving) : base(source)
    {
        HasTarget = hasTarget;
        IsMoving = isMoving;
    }

    public bool HasTarget;
    public bool IsMoving;
}
