/*
 * Adds Vanessa's knife attacks on top of a separate EnemyWeaponController, reached through
 * Weapons; it borrows that controller's actor, gun tips and primary weapon. A knife-throw event
 * fires one aimed knife. A fan release throws a downward fan from both tips. A sky strike drops
 * one knife above a given waypoint and returns it through the context. Fan knives report to
 * KnifeHit, which counts them; once every knife has reported, it ends the action and spends action
 * points.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

public class VanessaWeaponControllerExtension : MyBehaviour
{
    public EnemyWeaponController Weapons;
    /// <summary>
    /// Used only for sky strikes; the fan and single throws use Weapons.PrimaryWeapon.
    /// </summary>
    public KnifeThrowWeapon SkystrikeWeapon;

    public int FanKnifeCount = 5;
    /// <summary>
    /// Degrees between neighbouring fan knives.
    /// </summary>
    public float FanAngle = 10f;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<KnifeWeaponThrowEvent>(KnifeRelease);
        Subscribe<FanOfKnivesReleaseEvent>(OnFanRelease);
        Subscribe<SkyStrikeSpawnEvent>(OnSkyStrike);
    }

    private void OnSkyStrike(EventContextBase context)
    {
        SkyStrikeEventContext skyContext = context as SkyStrikeEventContext;
        // Spawned 35 units above the waypoint position and rotated to -90 degrees, pointing
        // straight down.
        Transform thrownObject = SkystrikeWeapon.OnWeaponFire(skyContext.Info.Way.Position + (Vector2.up * 35f), Weapons.Actor.Affiliation, Quaternion.Euler(0, 0, -90f), false);
        ThrowableKnife thrownKnife = thrownObject.GetComponent<ThrowableKnife>();
        thrownKnife.PredictTarget(Weapons.Actor.BattleArena);
        thrownKnife.SourceDamager = BattleSystemHub.CurrentDamager.Enemy;
        thrownKnife.IgnoreColliders.AddRange(Weapons.Actor.GetShotColliderIgnore());
        if (Weapons.Actor.BattleArena != null)
        {
            Weapons.Actor.BattleArena.CheckForColliderIgnore(thrownKnife, Weapons.Actor);
        }
        // The spawned knife is written back into the event context so the sender can read it after
        // Notify returns.
        skyContext.Knife = thrownKnife;
    }

    /// <summary>
    /// Number of fan knives that have reported through KnifeHit since the last fan release.
    /// </summary>
    int KnivesHit;

    private void OnFanRelease(EventContextBase context)
    {
        // The counter is reset before spawning, so callbacks from the new fan count from zero.
        KnivesHit = 0;
        FanKnives();
    }

    private void KnifeRelease(EventContextBase context)
    {
        ThrowKnife();
    }

    public void FanKnives()
    {
        // The front tip throws FanKnifeCount + 1 knives, at i = 0 to FanKnifeCount. Example: with
        // FanAngle 10 and a count of 5, the angles run -90, -80, down to -40.
        for (int i = 0; i < FanKnifeCount + 1; i++)
        {
            float newAimAngle = (FanAngle * i) - 90f;
            Transform thrownObject = Weapons.PrimaryWeapon.OnWeaponFire(Weapons.GunTipFront.transform.position, Weapons.Actor.Affiliation, Quaternion.Euler(0f, 0f, newAimAngle), false);
            ThrowableKnife thrownKnife = thrownObject.GetComponent<ThrowableKnife>();
            thrownKnife.PredictTarget(Weapons.Actor.BattleArena);
            thrownKnife.SourceDamager = BattleSystemHub.CurrentDamager.Enemy;
            // Fan knives report to KnifeHit rather than the actor's OnShotHit, so the whole fan is
            // counted before the action ends.
            thrownKnife.OnShotDestroy = KnifeHit;
            thrownKnife.IgnoreColliders.AddRange(Weapons.Actor.GetShotColliderIgnore());
            if (Weapons.Actor.BattleArena != null)
            {
                Weapons.Actor.BattleArena.CheckForColliderIgnore(thrownKnife, Weapons.Actor);
            }
        }

        // The back tip throws FanKnifeCount more, at i = -1 down to -FanKnifeCount. With the
        // defaults that is -100 to -140. The total is 2 × FanKnifeCount + 1 knives, the count
        // KnifeHit waits for.
        for (int i = -1; i >= -FanKnifeCount; i--)
        {
            float newAimAngle = (FanAngle * i) - 90f;
            Transform thrownObject = Weapons.PrimaryWeapon.OnWeaponFire(Weapons.GunTipBack.transform.position, Weapons.Actor.Affiliation, Quaternion.Euler(0f, 0f, newAimAngle), false);
            ThrowableKnife thrownKnife = thrownObject.GetComponent<ThrowableKnife>();
            thrownKnife.PredictTarget(Weapons.Actor.BattleArena);
            thrownKnife.SourceDamager = BattleSystemHub.CurrentDamager.Enemy;
            thrownKnife.OnShotDestroy = KnifeHit;
            thrownKnife.IgnoreColliders.AddRange(Weapons.Actor.GetShotColliderIgnore());
            if (Weapons.Actor.BattleArena != null)
            {
                Weapons.Actor.BattleArena.CheckForColliderIgnore(thrownKnife, Weapons.Actor);
            }
        }
    }

    public void ThrowKnife()
    {
        // Signed angle from the facing direction: the sign of y decides above or below, and a y of
        // 0 counts as negative.
        float newAimAngle = (Weapons.LastAimVector.y > 0 ? 1 : -1) * Vector2.Angle(Weapons.LastAimVector, Weapons.Actor.MovementController.FacingRight ? Vector2.right : Vector2.left);

        EnemyEnterGradedStateContext gradeContext = new EnemyEnterGradedStateContext(this, newAimAngle, string.Empty);
        Notify<GradeRequestEvent>(gradeContext, false);

        // Left facing mirrors the snapped angle, so 20 becomes 160.
        newAimAngle = Weapons.Actor.MovementController.FacingRight ? gradeContext.AimingAngle : 180f - gradeContext.AimingAngle;
        // The single throw uses this component's faction, while the fan and sky strike use the
        // actor's Affiliation.
        Transform thrownObject = Weapons.PrimaryWeapon.OnWeaponFire(Weapons.GunTipFront.transform.position, this.GetBehavioursFaction(), Quaternion.Euler(0f, 0f, newAimAngle), true);
        ThrowableKnife thrownKnife = thrownObject.GetComponent<ThrowableKnife>();
        thrownKnife.PredictTarget(Weapons.Actor.BattleArena);
        thrownKnife.SourceDamager = BattleSystemHub.CurrentDamager.Enemy;
        Notify<CameraFocusTargetEvent>(new CameraTargetEventContext(this, thrownKnife.transform, ProCamera2DController.CameraMode.FocusFixed, 1f, true), false);
        // Unlike fan knives, a single throw reports to the actor's own hit callback.
        thrownKnife.OnShotDestroy = Weapons.Actor.OnShotHit;
        thrownKnife.IgnoreColliders.AddRange(Weapons.Actor.GetShotColliderIgnore());
        if (Weapons.Actor.BattleArena != null)
        {
            Weapons.Actor.BattleArena.CheckForColliderIgnore(thrownKnife, Weapons.Actor);
        }
        // Marks the actor busy; ThrowKnife never clears the flag.
        Weapons.Actor.PerformingAction = true;
    }

    public void KnifeHit(Ammo knife)
    {
        // Null knives and knives that miss the player still count toward the total.
        if (knife != null && knife.HitPlayer)
        {
            Notify<EnemyHitPlayerEvent>(new EventContextBase(this), false);
        }
        KnivesHit++;
        // The block runs once 2 × FanKnifeCount + 1 callbacks have arrived, which is 11 for the
        // default count of 5. Any callback beyond that runs the block again.
        if (KnivesHit >= ((FanKnifeCount * 2) + 1))
        {
            Notify<AIActorShootsEvent>(new ToggleEventContext(this, false), false);
            Weapons.Actor.PerformingAction = false;
            Weapons.Actor.SetArenaFacing();
            // While instructions remain past CurrentInstruction, one AP is spent. Otherwise AP is
            // set to zero, which skips the refocus below.
            if (Weapons.Actor.Instructions.Count > Weapons.Actor.CurrentInstruction)
            {
                Weapons.Actor.CurrentAp--;
            }
            else
            {
                Weapons.Actor.CurrentAp = 0;
            }
            if (Weapons.Actor.CurrentAp > 0)
            {
                // The arena refocuses on the actor only while it still has AP left.
                Weapons.Actor.BattleArena.RefocusActor(Weapons.Actor.ContinueActionOnRefocusInIdle);
            }
        }
    }
}
