/*
 * Publishes ObjectiveCompleteEvent when the view goes from PreLevelScreen to InGameFree, tracking
 * the previous view in CurrentView.
 */
using UnityEngine;
using System;

public class PreLevelScreenClosedObjective : MyBehaviour {

	public GUIControl.GameViewMode CurrentView=GUIControl.GameViewMode.InGameFree;

	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();
		this.Subscribe<GameViewChangeEvent>(OnGameViewChange);
	}

	private void OnGameViewChange(EventContextBase context)
	{
		var cont = context as GameViewChangeEventContext;
		if (CurrentView==GUIControl.GameViewMode.PreLevelScreen && cont.CurrentGameViewMode==GUIControl.GameViewMode.InGameFree)
		{
			Notify<ObjectiveCompleteEvent>(new EventContextBase(this));
		}

		// Updated after the check so the comparison uses the view from before this change; its
		// InGameFree start means a first switch to InGameFree does not complete.
		CurrentView=cont.CurrentGameViewMode;
	}
}
