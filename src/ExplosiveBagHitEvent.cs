using UnityEngine;
/// <summary>
/// Event raised when a keg on the chapter map is exploded and the animation is to play.
/// </summary>
public class ExplosiveBagHitEvent : EventBase
{

}
