using UnityEngine;

/// <summary>
/// Message for arena GUI state changes.
/// </summary>
public class BattleArenaStateChangeEvent : EventBase
{
}
