using UnityEngine;

/// <summary>
/// Message sent when the arena is cleared.
/// </summary>
public class BattleArenaClearedEvent : EventBase
{
}
