/*
 * Passes respawn-start events on to its child objects and does nothing else.
 */
using Spine.Unity;
using UnityEngine;

public class RespawnableSystemHub : SystemHubBase
{
	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();
		this.ForwardEventToChildren<RespawnStartsEvent>(null, false);
	}
}
