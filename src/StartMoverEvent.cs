using UnityEngine;
/// <summary>
/// Event raised to start TilePathFinder movement.
/// </summary>
public class StartMoverEvent : EventBase
{

}
