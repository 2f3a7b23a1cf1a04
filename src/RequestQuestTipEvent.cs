using UnityEngine;

/// <summary>
/// Event raised in order to load the new quest tip sprite
/// </summary>
public class RequestQuestTipEvent : EventBase
{
}
