using UnityEngine;

/// <summary>
/// Message sent when a button trigger fires.
/// </summary>
public class ButtonTriggerFiresEvent : EventBase
{
}
