/*
 * Event context that hands the source to the base and holds an actor plus a HUD type, which
 * defaults to None.
 */
using UnityEngine;

public class ActorEventContext : EventContextBase
{
	public ActorEventContext( MyBehaviour source, Actor act, PlayerActor.HUDType hud = PlayerActor.HUDType.None ) : base(source) {
		CurrentActor = act;
		HUD = hud;
	}

	public Actor CurrentActor;
	public PlayerActor.HUDType HUD;
}
