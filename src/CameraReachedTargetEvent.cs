using UnityEngine;

/// <summary>
/// Message sent when the camera reaches its target.
/// </summary>
public class CameraReachedTargetEvent : EventBase
{
}
