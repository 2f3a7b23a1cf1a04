/*
 * Waits for one chosen dialogue to end, then on the next frame raises a cutscene event carrying
 * the configured video clip.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.Video;

public class StartCutsceneOnDialogueEnd : MyBehaviour {

	public DialogueObject DialogueTrigger;
	public VideoClip CutsceneToPlay;

	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();
		this.Subscribe<DialogueEndsEvent>(OnDialogueEnd, false);
	}

	private void OnDialogueEnd(EventContextBase context)
	{
		var dialogueTriggerContext = context as DialogueEndsEventContext;
		// Only the dialogue matching DialogueTrigger starts the cutscene; all other dialogue
		// endings are ignored.
		if (dialogueTriggerContext.Dialogue == this.DialogueTrigger)
		{
			StartCoroutine(PlayCinematicOnNextFrame());
		}
	}

	public IEnumerator PlayCinematicOnNextFrame()
	{
		// Yielding null delays the cutscene notification by one frame after the dialogue ends.
		yield return null;
		this.Notify<PlayerEntersCutsceneTriggerEvent>(new PlayerEntersCutsceneTriggerContext(this, this.CutsceneToPlay, true), false);
	}
	
}
