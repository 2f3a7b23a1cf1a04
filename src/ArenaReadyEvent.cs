using UnityEngine;

/// <summary>
/// Message sent when the arena is ready.
/// </summary>
public class ArenaReadyEvent : EventBase
{
}
