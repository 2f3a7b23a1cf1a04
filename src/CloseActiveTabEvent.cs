using UnityEngine;

/// <summary>
/// Event raised to go back to the outer menu from a tab of the active menu screen.
/// </summary>
public class CloseActiveTabEvent : EventBase
{
}
