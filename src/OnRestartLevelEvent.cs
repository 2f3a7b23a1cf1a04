using UnityEngine;

/// <summary>
/// Notification event, triggered when OnRestartLevelDefeatScreen or OnRestartFromCheckpointPauseScreen button is pressed.
/// </summary>
public class OnRestartLevelEvent : EventBase { }
