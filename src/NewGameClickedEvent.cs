using UnityEngine;

/// <summary>
/// Notification event, triggered on new game button press.
/// </summary>
public class NewGameClickedEvent : EventBase
{ }
