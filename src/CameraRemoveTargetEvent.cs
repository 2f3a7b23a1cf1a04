using UnityEngine;

/// <summary>
/// Message to remove a camera target.
/// </summary>
public class CameraRemoveTargetEvent : EventBase
{
}
