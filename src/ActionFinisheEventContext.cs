/*
 * Event context that hands the source to the base and stores one actor in Act.
 */
using UnityEngine;

public class ActionFinisheEventContext : EventContextBase
{
	public ActionFinisheEventContext( MyBehaviour source, Actor act ) : base(source) {
		Act = act;
	}

	public Actor Act;
}
