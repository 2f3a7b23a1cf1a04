using UnityEngine;

public class BattleArenaStateChangeEventContext : EventContextBase
{
	/// <summary>
	/// Holds both the new and previous GUI state so handlers can react to the transition.
	/// </summary>
	public BattleArenaStateChangeEventContext( MyBehaviour source, BattleArenaInputController.BattleArenaGUIState nu, BattleArenaInputController.BattleArenaGUIState last ) : base(source) {
		Current = nu;
		Last = last;
	}

	public BattleArenaInputController.BattleArenaGUIState Current;
	public BattleArenaInputController.BattleArenaGUIState Last;
}
