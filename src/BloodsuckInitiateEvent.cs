using UnityEngine;

/// <summary>
/// Message that starts a bloodsuck.
/// </summary>
public class BloodsuckInitiateEvent : EventBase
{
}
