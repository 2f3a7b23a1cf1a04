using UnityEngine;

/// <summary>
/// Notification event, triggered when clicking the exit and return to MainMenu button at the Settings / Gameplay screens.
/// </summary>
public class OnExitToMainMenuEvent : EventBase { }
