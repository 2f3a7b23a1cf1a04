using UnityEngine;

/// <summary>
/// Notification event, triggered on Dead or alive screen enable / disable.
/// Used to initiate the DeadOrAlive buttons for the user.
/// </summary>
public class OnDeadOrAliveScreenEnableEvent : EventBase { }
