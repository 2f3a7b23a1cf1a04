using UnityEngine;

/// <summary>
/// Message sent on leaving bloodsuck state.
/// </summary>
public class BloodsuckStateExitEvent : EventBase
{
}
