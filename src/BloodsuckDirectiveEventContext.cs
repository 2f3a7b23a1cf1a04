using UnityEngine;

public class BloodsuckDirectiveEventContext : EventContextBase
{
	/// <summary>
	/// Carries the enemy targeted by the bloodsuck.
	/// </summary>
	public BloodsuckDirectiveEventContext( MyBehaviour source, EnemyActor target ) : base(source) {
		Target = target;
	}

	public EnemyActor Target;
}
