using UnityEngine;

/// <summary>
/// Notification event, triggered when a RestartChapter button is pressed inside DefeatMenu.
/// </summary>
public class OnRestartLevelDefeatScreenEvent : EventBase { }
