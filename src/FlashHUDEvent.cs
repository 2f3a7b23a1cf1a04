using UnityEngine;

/// <summary>
/// Event promoting components of the HUD that can be flashed.
/// </summary>
public class FlashHUDEvent : EventBase
{
}
