using UnityEngine;

/// <summary>
/// Carries the stick or pointer direction for a radial menu.
/// </summary>
public class RadialMenuPositionEventContext : EventContextBase
{
    public RadialMenuPositionEventContext(MyBehaviour source, Vector2 radialPosition) : base(source)
    {
        RadialPosition = radialPosition;
    }

    public Vector2 RadialPosition;
}
