using GALDEVIO;
using UnityEngine;

/// <summary>
/// An event raised in the tripwire object to denote that the player entered its inner SFX triggers.
/// </summary>
public class TripWireActivatedEvent : EventBase
{

}
