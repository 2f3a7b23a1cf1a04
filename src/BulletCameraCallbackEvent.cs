using UnityEngine;

/// <summary>
/// Message for bullet camera callbacks.
/// </summary>
public class BulletCameraCallbackEvent : EventBase
{
}
