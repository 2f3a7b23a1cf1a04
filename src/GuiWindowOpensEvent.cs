using UnityEngine;

/// <summary>
/// Event raised to ask whether a GUI window has been opened.
/// </summary>
public class GuiWindowOpensEvent : EventBase
{

}
