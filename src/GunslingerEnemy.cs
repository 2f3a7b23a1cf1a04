/*
 * Ends a gunslinger's shooting action once ShotCount shots have reported back, then turns it
 * according to its cover side, spends AP and refocuses the arena if AP remains.
 */
using UnityEngine;

public class GunslingerEnemy : EnemyActor
{
	public override void OnShotHit(Ammo ammo)
	{
		if (ammo != null && ammo.HitPlayer)
		{
			this.Notify<EnemyHitPlayerEvent>(new EventContextBase(this), false);
		}
		ShotsFired++;
		if (WeaponController.ShotCount <= ShotsFired)
		{
			this.Notify<AIActorShootsEvent>(new ToggleEventContext(this, false), false);
			base.PerformingAction = false;
			// A left-side cover occupant ends up facing right, and a right-side occupant facing
			// left.
			if (ActiveCover != null && ((ActiveCover.LeftInhabitant == this && !MovementController.FacingRight) || (ActiveCover.RightInhabitant == this && MovementController.FacingRight)))
			{
				MovementController.Flip();
			}
			if (Instructions.Count > CurrentInstruction)
			{
				CurrentAp--;
			}
			else
			{
				CurrentAp = 0;
			}
			if (CurrentAp > 0)
			{
				BattleArena.RefocusActor(ContinueActionOnRefocusInIdle);
			}
			ShotsFired = 0;
		}
	}
}
