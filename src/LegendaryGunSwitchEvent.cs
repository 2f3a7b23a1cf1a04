using UnityEngine;

/// <summary>
/// Event raised to denote the switch of the player's gun to the legendary gun.
/// </summary>
public class LegendaryGunSwitchEvent : EventBase
{

}
