using UnityEngine;

/// <summary>
/// Notification event, triggered when a RestartFromCheckpoint button is pressed inside PauseMenu.
/// </summary>
public class OnRestartFromCheckpointPauseScreenEvent : EventBase { }
