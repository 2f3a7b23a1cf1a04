/*
 * Listens for player input only while a player is near, and on interact publishes
 * ButtonTriggerFiresEvent if the game is not paused and FireButton is set. The area handler
 * subscribes to InputInteractEvent on enter and unsubscribes on exit.
 */
using UnityEngine;
using System;

/// <summary>
/// This lives under the Interaction system now
/// </summary>
public class ButtonTrigger : MyBehaviour
{
	/// <summary>
	/// Guards the subscription, so repeated enter or exit events neither subscribe twice nor
	/// unsubscribe twice.
	/// </summary>
	private bool PlayerIsNear=false;

	[HideInInspector]
	public bool FireButton = true;

	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();
	}
	
	private void OnPlayerEntersOrExitsArea(EventContextBase context)
	{
		AreaEventContext cont=(AreaEventContext) context;

		if (cont.IsEntering && !PlayerIsNear)
		{
			Log("button entering");

			this.Subscribe<InputInteractEvent>(OnInputInteract);
			PlayerIsNear=true;
		}
		else if (!cont.IsEntering && PlayerIsNear)
		{
			Log("button exiting");
			
			this.Unsubscribe<InputInteractEvent>(OnInputInteract);

			PlayerIsNear=false;
		}
	}
	
	private void OnInputInteract(EventContextBase context)
	{
		if (!TimeControl.Instance.GamePaused && FireButton)
		{
			Log("Button trigger fires");
			this.Notify<ButtonTriggerFiresEvent>(new EventContextBase(this));
		}
	}
}
