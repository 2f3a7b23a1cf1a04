using UnityEngine;

/// <summary>
/// Message sent when blood is received.
/// </summary>
public class BloodRecievedEvent : EventBase
{
}
