using UnityEngine;

/// <summary>
/// Event raised to reset the flyer's position when it dies.
/// </summary>
public class FlyerDiedEvent : EventBase
{

}
