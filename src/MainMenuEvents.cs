using UnityEngine;

/// <summary>
/// Event raised to request the current profile
/// </summary>
public class CurrentProfileRequestEvent : EventBase
{
}

/// <summary>
/// Event raised to enable the MainMenu screen.
/// </summary>
public class MainMenuInto : EventBase
{

}
