using GALDEVIO;
using UnityEngine;

/// <summary>
/// Event raised to denote that the current quest has been accomplished. For example, the player destroyed red target and now they are notified of the fact.
/// </summary>
public class ObjectiveCompleteEvent : EventBase
{

}
