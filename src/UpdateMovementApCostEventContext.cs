using UnityEngine;

/// <summary>
/// Carries the AP cost of the movement currently pointed at.
/// </summary>
public class UpdateMovementApCostEventContext : EventContextBase
{
    public UpdateMovementApCostEventContext(MyBehaviour source, int apCost) : base(source)
    {
        ApCost = apCost;
    }

    public int ApCost;
}
