using UnityEngine;

/// <summary>
/// Event raised when the player chooses to retry the act that has been traversed.
/// </summary>
public class OnDefeatRetryEvent : EventBase
{
}
