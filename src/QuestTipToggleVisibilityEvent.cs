using UnityEngine;

/// <summary>
/// Event raised to toggle the visibility status of the of questTips HUD.
/// </summary>
public class QuestTipToggleVisibilityEvent : EventBase
{
}
