using UnityEngine;

/// <summary>
/// Message to add a camera target.
/// </summary>
public class CameraAddTargetEvent : EventBase
{
}
