using UnityEngine;

/// <summary>
/// Event raised on pressing a key in the CharacterScreen.
/// </summary>
public class CharacterScreenConfirmEvent : EventBase
{

}
