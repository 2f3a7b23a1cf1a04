using UnityEngine;

/// <summary>
/// Event raised to toggle visibility flag the HUD component.
/// </summary>
public class ToggleHUDComponentEvent : EventBase
{
}
