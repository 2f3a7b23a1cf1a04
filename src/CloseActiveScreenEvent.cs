using UnityEngine;

/// <summary>
/// Event raised to close the active menu screen.
/// </summary>
public class CloseActiveScreenEvent : EventBase
{
}
