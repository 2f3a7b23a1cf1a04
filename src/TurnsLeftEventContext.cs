/*
 * Event context holding three turn counters exactly as the caller passes them, without validation.
 */
using UnityEngine;

public class TurnsLeftEventContext : EventContextBase
{
	public TurnsLeftEventContext( MyBehaviour source, int turnCount, int reinforcementsIn, int turnsRemaining ) : base(source) {
		TurnCount = turnCount;
		TurnsTillNextReinforcements = reinforcementsIn;
		TurnsLeft = turnsRemaining;
	}

	public int TurnCount;
	public int TurnsTillNextReinforcements;
	public int TurnsLeft;
}
