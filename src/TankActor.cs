/*
 * Tank enemy that cannot use cover but can be bloodsucked. Its first headshot request breaks its
 * horn instead of landing. Its shotgun volley ends only once every pellet has been reported.
 */
using UnityEngine;

public class TankActor : EnemyActor
{

    public bool HornBroken = false;

    public override bool CanUseCover
    {
        get
        {
            return false;
        }
    }

    public override bool CanBeBloodsucked
    {
        get
        {
            return true;
        }
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<HeadshotRequestEvent>(OnHeadshotRequest);
    }

    private void OnHeadshotRequest(EventContextBase context)
    {
        HeadshotRequestEventContext headContext = context as HeadshotRequestEventContext;
        // Only the first request is blocked; once HornBroken is set, later requests pass
        // unchanged.
        if (!HornBroken)
        {
            HornBroken = true;
            headContext.HeadshotEnabled = false;
            Notify<HornBreakEvent>(new EventContextBase(this));
        }
    }

    public override void OnShotHit(Ammo ammo)
    {
        if (ammo != null && ammo.HitPlayer)
        {
            Notify<EnemyHitPlayerEvent>(new EventContextBase(this));
        }
        ShotsFired++;
        // One call arrives per pellet, so the volley ends when ShotsFired reaches the primary
        // shotgun's PelletCount.
        if ((WeaponController.PrimaryWeapon as ShotgunWeapon).PelletCount <= ShotsFired)
        {
            Notify<AIActorShootsEvent>(new ToggleEventContext(this, false));
            PerformingAction = false;
            if (ActiveCover != null)
            {
                // Turns the tank toward the cover it occupies: the left inhabitant faces right and
                // the right inhabitant faces left.
                if ((ActiveCover.LeftInhabitant == this && !MovementController.FacingRight) || (ActiveCover.RightInhabitant == this && MovementController.FacingRight))
                {
                    MovementController.Flip();
                }
            }
            // One AP is spent while instructions remain, otherwise AP drops to zero; refocusing
            // continues only with AP left.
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
