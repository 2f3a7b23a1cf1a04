using UnityEngine;
/// <summary>
/// An event raised in the PlayerActor to denote the breaking free from a heavy load.
/// </summary>
public class PlayerBreakingFreeEvent : EventBase
{

}
