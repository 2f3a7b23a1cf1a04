using UnityEngine;
/// <summary>
/// Event raised when the player uses the TB heal action.
/// </summary>
public class HealTargetEvent : EventBase
{
}
