/*
 * Event context with two display flags; by default solid is shown and penetrable is not.
 */
using UnityEngine;

public class ShowHintsEventContext : EventContextBase
{
	public ShowHintsEventContext( MyBehaviour source, bool solid = true, bool penetrable = false ) : base(source) {
		ShowSolid = solid;
		ShowPenetrable = penetrable;
	}

	public bool ShowSolid;
	public bool ShowPenetrable;
}
