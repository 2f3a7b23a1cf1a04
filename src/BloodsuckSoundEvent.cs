using UnityEngine;

/// <summary>
/// Message for the bloodsuck sound.
/// </summary>
public class BloodsuckSoundEvent : EventBase
{
}
