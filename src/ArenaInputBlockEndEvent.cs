using UnityEngine;

/// <summary>
/// Message sent when arena input blocking ends.
/// </summary>
public class ArenaInputBlockEndEvent : EventBase
{
}
