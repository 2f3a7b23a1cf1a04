using UnityEngine;

/// <summary>
/// Notification event, triggered when the Character screen is enabled for the user to view / interact with.
/// </summary>
public class OnCharacterScreenEnableEvent : EventBase { }
