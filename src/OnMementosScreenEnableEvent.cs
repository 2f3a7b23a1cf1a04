using UnityEngine;

/// <summary>
/// Notification event, triggered when the Memento / Inventory screen is just about to be enabled.
/// </summary>
public class OnMementosScreenEnableEvent : EventBase { }
