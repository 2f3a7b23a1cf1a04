using UnityEngine;
/// <summary>
/// Denotes that the Triumph screen is to be removed from the visual scope 
/// of the player and allow the newly loaded level screen to fade in.
/// </summary>
public class OnTriumphContinueEvent : EventBase
{
}
