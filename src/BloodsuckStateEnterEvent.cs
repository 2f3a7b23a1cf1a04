using UnityEngine;

/// <summary>
/// Message sent on entering bloodsuck state.
/// </summary>
public class BloodsuckStateEnterEvent : EventBase
{
}
