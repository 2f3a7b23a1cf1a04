using UnityEngine;

/// <summary>
/// Carries the arena name.
/// </summary>
public class BattleArenaContext : EventContextBase
{
	public BattleArenaContext( MyBehaviour source, string arenaName ) : base(source) {
		BattleArenaName = arenaName;
	}

	public string BattleArenaName;
}
