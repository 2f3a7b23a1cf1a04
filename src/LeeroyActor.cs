/// <summary>
/// Cover-using enemy that cannot be bloodsucked; its score-damage handler does nothing.
/// </summary>
public class LeeroyActor : EnemyActor
{
	public override bool CanUseCover => true;

	public override bool CanBeBloodsucked => false;

	protected override void OnScoreDamage(EventContextBase context)
	{
	}
}
