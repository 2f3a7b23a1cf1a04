/*
 * Completes an objective whenever the game view switches to InGameFree while a SkillManager exists
 * and its selected skill path is not Unselected.
 */
using UnityEngine;
using System;

public class PathSelectedObjective : MyBehaviour {

	[ReadOnlyAttribute]
	public bool IsActive = true;

	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();
		this.Subscribe<GameViewChangeEvent>(OnGameViewChange);
	}

	private void OnGameViewChange(EventContextBase context)
	{
		var cont = context as GameViewChangeEventContext;
		// Each qualifying view change notifies again; nothing here stops later repeats.
		if (cont.CurrentGameViewMode == GUIControl.GameViewMode.InGameFree &&
		    SkillManager.Instance != null && SkillManager.Instance.SelectedPath != SkillControl.SkillPath.Unselected)
		{
			Notify<ObjectiveCompleteEvent>(new EventContextBase(this));
		}
	}
}
