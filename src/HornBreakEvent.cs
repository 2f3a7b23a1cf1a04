using UnityEngine;

/// <summary>
/// Event raised to denote that the boss's horn has been broken
/// be the player and thus to break one of the stages.
/// </summary>
public class HornBreakEvent : EventBase
{
}
