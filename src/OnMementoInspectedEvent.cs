using UnityEngine;

/// <summary>
/// Notification event. not yet implemented triggered when a memento Scriptable Object is inspected at the inventory.
/// </summary>
public class OnMementoInspectedEvent : EventBase { }
