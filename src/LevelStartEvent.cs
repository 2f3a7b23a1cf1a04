using UnityEngine;

/// <summary>
/// Event raised by an end Act GameObject in order to notify the SceneLinker that all
/// the prerequisites for moving to another scene has been fulfilled.
/// </summary>
public class LevelStartEvent : EventBase
{
}
