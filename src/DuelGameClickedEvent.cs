using UnityEngine;

/// <summary>
/// Event raised to notify the typing game that the player has selected an action.
/// </summary>
public class DuelGameClickedEvent : EventBase
{
}
