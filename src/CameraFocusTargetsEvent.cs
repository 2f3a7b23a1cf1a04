using UnityEngine;

/// <summary>
/// Message to focus the camera on several targets.
/// </summary>
public class CameraFocusTargetsEvent : EventBase
{
}
