/*
 * Serializable dialogue line: its text and the tag of the character who speaks it.
 */
using UnityEngine;

using System;

[Serializable]
public class ReplicaModel : JsonModel
{
    [SerializeField] string talkingCharacterTag;
    public string ReplicaText;

    /// <summary>
    /// Enum.Parse is case-sensitive here and throws if the tag is not a Character member name.
    /// </summary>
    public Character GetTalkingCharacter => 
        (Character) Enum.Parse(typeof(Character), talkingCharacterTag);
}
