using UnityEngine;

/// <summary>
/// Event raised on closing the CharacterScreen.
/// </summary>
public class CloseCharacterScreenEvent : EventBase
{

}
