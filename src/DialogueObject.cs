/*
 * Asset holding a chapter's parsed dialogue lines, a list mapping characters to sprites, and
 * optional per-line audio. AddLineAudios accepts clips only when there is one per line; otherwise
 * it clears the stored audio and logs. The sprite lookups scan linearly and return null when
 * nothing matches.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu (fileName = "New_Dialogue",menuName = "Generic Objects/Dialogue")]
public class DialogueObject : ScriptableObject
{
	[SerializeField]
	private List<SpriteMapping> charactersSpriteMapping;

	// Index of chapter dialogue lines are related to
	public int ChapterNumber;

	// A file name for this object.
	public string DialogueTag;

	// Parsed array of lines from source document
	[HideInInspector]
	public ReplicaModel[] Lines;

	private AudioClip[] lineAudios;

	public AudioClip[] GetLinesAudios {
		get { return lineAudios; }
	}

	/// <summary>
	/// Lines must already be filled, since its Length is read. Example: 5 lines and 4 clips leave
	/// lineAudios null and log an error.
	/// </summary>
	public void AddLineAudios( AudioClip[] clips ) {
		if (clips == null || clips.Length == 0) {
			lineAudios = null;
			Debug.LogWarning( string.Format( "No audio assigned for dialogue tag = {0}", DialogueTag ) ); 
			return;
		}

		if (clips.Length != Lines.Length) {
			lineAudios = null;
			Debug.LogError( string.Format( "Wrong count of replica audios for Dialogue tag = {0}", DialogueTag ) ); 
			return;
		}

		lineAudios = clips;
	}

	/// <summary>
	/// Returns the mapping for the first line whose talking character is not None; null if there is
	/// none or no mapping matches.
	/// </summary>
	public SpriteMapping GetFirstRightSideTalkingCharacter() {
		for (int i = 0; i < Lines.Length; i++) {
			if (Lines[i].GetTalkingCharacter != Character.None) {
				return GetSpriteMapping(Lines[i].GetTalkingCharacter);
			}
		}

		return null;
	}

	/// <summary>
	/// If a character appears twice in the mapping list, the first entry wins.
	/// </summary>
	public SpriteMapping GetSpriteMapping(Character character) {
		for (int i = 0; i < charactersSpriteMapping.Count; i++) {
			if (charactersSpriteMapping[i].Character == character) {
				return charactersSpriteMapping[i];
			}
		}

		Debug.Log("Character not found in sprite mapping.");
		return null;
	}

	[System.Serializable]
	public class SpriteMapping
	{
		public Character Character;
		public Sprite Sprite;
	}
}
