using UnityEngine;

/// <summary>
/// Event raised to add damage an explode the dynamite pickup that is placed in an enemy's inventory at the chapter map.
/// </summary>
public class DynamiteBagHitEvent : EventBase
{
}
