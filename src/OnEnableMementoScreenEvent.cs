using UnityEngine;

/// <summary>
/// Notification event, triggered on Memento / Inventory screen enable request.
/// </summary>
public class OnEnableMementoScreenEvent : EventBase { }
