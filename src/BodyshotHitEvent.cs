using UnityEngine;

/// <summary>
/// Event raised to denote that the player has landed a body shot at an enemy
/// </summary>
public class BodyshotHitEvent : EventBase
{

}
