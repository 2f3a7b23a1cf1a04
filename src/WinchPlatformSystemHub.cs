/*
 * Forwards interactable registration, query, unregistration and display-refresh events through
 * this hub, and passes InputInteractUpEvent input events to its children.
 */
using UnityEngine;

public class WinchPlatformSystemHub : SystemHubBase
{
	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();
		this.ForwardEvent<RegisterInteractableEvent>(this, false);
		this.ForwardEvent<InteractInfoQueryEvent>(this, false);
		this.ForwardEvent<UnregisterInteractableEvent>(this, false);
		this.ForwardEvent<RefreshInteractibleDisplayEvent>(this, false);
		this.ForwardEventToChildren<InputInteractUpEvent>(null, false);
	}
}
