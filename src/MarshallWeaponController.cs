/*
 * Fires the Marshall's shotgun spread and three-shot volley in response to events raised from
 * animation. A trishot toggle switches ShotCount between TrishotShotCount and StandardShotCount.
 * Each gunshot release fires one bullet at TriShotAimingGrade plus the event's offset, with the
 * angle resolved through an AngleGradeRequestEvent. A shotgun release fires a secondary-fire
 * spread facing left or right and sets ShotCount to the number of projectiles that were spawned.
 */
using UnityEngine;

public class MarshallWeaponController : EnemyWeaponController
{
    [Header("Marshall properties")]
    public int TriShotAimingGrade;

    public int StandardShotCount = 1;
    public int TrishotShotCount = 3;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<MarshallTrishotEvent>(OnTrishot);
        Subscribe<MarshallTrishotReleaseEvent>(OnTrishotRelease);
        Subscribe<ShotgunReleaseEvent>(OnShotgunRelease);
    }

    private void OnShotgunRelease(EventContextBase context)
    {
        // The Z rotation is 0 when facing right and 180 when facing left. OnSecondaryFire decides
        // the spread itself.
        Quaternion facingQuat = Quaternion.Euler(new Vector3(0, 0, Actor.MovementController.FacingRight ? 0f : 180f));
        Transform[] tempAmmo = PrimaryWeapon.OnSecondaryFire(GunTipFront.transform.position,Actor.Affiliation, facingQuat, true);
        // ShotCount is overwritten with the number of pellets actually spawned, replacing the
        // trishot or standard value.
        ShotCount = tempAmmo.Length;
        for (int i = 0; i < tempAmmo.Length; i++)
        {
            Bullet bulletComp = tempAmmo[i].GetComponent<Bullet>();
            bulletComp.SourceDamager = BattleSystemHub.CurrentDamager.Enemy;
            bulletComp.OnShotDestroy = Actor.OnShotHit;
            // Collider ignores and target prediction apply only inside an active arena. Outside
            // one, pellets get only the damager and the hit callback.
            if (Actor.BattleArena != null && Actor.BattleArena.Active)
            {
                bulletComp.IgnoreColliders.AddRange(Actor.GetShotColliderIgnore());
                Actor.BattleArena.CheckForColliderIgnore(bulletComp, Actor);
                bulletComp.PredictTarget(Actor.BattleArena);
            }
        }
        ColtWeapon temp = PrimaryWeapon;
        // The camera shakes only when the weapon names a preset. An empty string skips the shake.
        if (temp.CameraShakePreset != string.Empty) Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.ShakeUsingPreset(temp.CameraShakePreset);
    }

    private void OnTrishotRelease(EventContextBase context)
    {
        EnemyShootingEventContext shootContext = context as EnemyShootingEventContext;

        // Example: with TriShotAimingGrade 3, gunshot_1, gunshot_2 and gunshot_3 fire at grades 2,
        // 3 and 4.
        UniversalTriShoot(TriShotAimingGrade + shootContext.GunIndex, GunTipFront.transform.position);
    }

    private void OnTrishot(EventContextBase context)
    {
        ToggleEventContext toggleContext = context as ToggleEventContext;
        if (toggleContext.Toggle)
        {
            ShotCount = TrishotShotCount;
        }
        else
        {
            ShotCount = StandardShotCount;
        }
    }

    public void UniversalTriShoot(int grade, Vector3 guntipPos)
    {
        // The angle is read from the context right after Notify. It therefore depends on a handler
        // filling AimingAngle for this grade; otherwise it keeps whatever value the constructor
        // set.
        EnemyEnterGradedStateContext gradeContext = new EnemyEnterGradedStateContext(this, grade, string.Empty);
        Notify<AngleGradeRequestEvent>(gradeContext, false);
        // Facing left mirrors the angle across the vertical, so 30 degrees becomes 150.
        float facingAngle = Actor.MovementController.FacingRight ? gradeContext.AimingAngle : 180f - gradeContext.AimingAngle;
        // The faction here is fixed to Enemy, while the shotgun uses Actor.Affiliation.
        Transform weapon = PrimaryWeapon.OnWeaponFire(guntipPos, global::Actor.Factions.Enemy, Quaternion.Euler(0f, 0f, facingAngle), true);
        Ammo bullet = weapon.GetComponent<Ammo>();
        bullet.SourceDamager = BattleSystemHub.CurrentDamager.Enemy;
        // The camera is asked to focus on each bullet as it is fired.
        Notify<CameraFocusTargetEvent>(new CameraTargetEventContext(this, bullet.transform, ProCamera2DController.CameraMode.FocusFixed, 1f, true), false);
        bullet.OnHit = Actor.OnShotHit;
        if (Actor != null)
        {
            bullet.IgnoreColliders.AddRange(Actor.GetShotColliderIgnore());
        }
        if (Actor.BattleArena != null)
        {
            Actor.BattleArena.CheckForColliderIgnore(bullet, Actor);
        }
        // Target prediction runs even when BattleArena is null.
        bullet.PredictTarget(Actor.BattleArena);
    }
}
