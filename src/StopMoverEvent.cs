using UnityEngine;
/// <summary>
/// Event raised to stop TilePathFinder movement.
/// </summary>
public class StopMoverEvent : EventBase
{

}
