using UnityEngine;

/// <summary>
/// Event, that is raised to outline or hide the current HUD information being displayed.
/// </summary>
public class HudToggleVisibilityEvent : EventBase
{

}
