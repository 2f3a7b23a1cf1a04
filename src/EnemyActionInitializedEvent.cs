using UnityEngine;

/// <summary>
/// Event that is received from the BE to initialize the Action that this ENemy will
/// execute later. 
/// </summary>
public class EnemyActionInitializedEvent : EventBase
{

}
