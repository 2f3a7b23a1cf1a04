using UnityEngine;

/// <summary>
/// Message to focus the camera on one target.
/// </summary>
public class CameraFocusTargetEvent : EventBase
{
}
