using UnityEngine;

/// <summary>
/// Notification event, triggered when the Settings screen is just about to be enabled.
/// </summary>
public class OnSettingsScreenEnableEvent : EventBase { }
