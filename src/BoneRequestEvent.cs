using UnityEngine;

/// <summary>
/// Message requesting a bone.
/// </summary>
public class BoneRequestEvent : EventBase
{
}
