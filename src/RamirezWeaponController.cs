/*
 * Fires Ramirez's four gun tips, choosing between aimed standard shots and fixed-grade arc shots.
 * An arc toggle sets ShootingArc and the expected ShotCount. OnShot then routes GunIndex 0 to 3 to
 * front-bottom, back-bottom, front-top or back-top. Standard shots turn LastAimVector into a
 * signed angle, snap it through GradeRequestEvent and fire. Arc shots ignore the aim vector and
 * request the angle of ArcShootGrade plus a per-tip offset through AngleGradeRequestEvent. Every
 * bullet gets the enemy damager, the actor's hit callback, collider ignores and target prediction.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

public class RamirezWeaponController : EnemyWeaponController
{
    [Header("Ramirez data")]
    public bool ShootingArc;

    [ReadOnly]
    public int ArcShootGrade;

    /// <summary>
    /// Expected shots per volley in each mode. The toggle handler copies one of them into
    /// ShotCount.
    /// </summary>
    public int StandardShotCount = 2;
    public int ArcShotCount = 4;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<AIActorArcShootsEvent>(OnArcShoot);
    }

    private void OnArcShoot(EventContextBase context)
    {
        ToggleEventContext toggleContext = context as ToggleEventContext;
        // A false toggle restores standard mode; a true one switches to arc mode.
        if (!toggleContext.Toggle)
        {
            ShootingArc = false;
            ShotCount = StandardShotCount;
        }
        else
        {
            ShootingArc = true;
            ShotCount = ArcShotCount;
        }
    }

    protected override void OnShot(EventContextBase context)
    {
        EnemyShootingEventContext shootContext = context as EnemyShootingEventContext;
        // A GunIndex outside 0 to 3 fires nothing in either mode.
        if (ShootingArc)
        {
            switch (shootContext.GunIndex)
            {
                case 0: ArcShootFrontBottom(); break;
                case 1: ArcShootBackBottom(); break;
                case 2: ArcShootFrontTop(); break;
                case 3: ArcShootBackTop(); break;
            }
        }
        else
        {
            switch (shootContext.GunIndex)
            {
                case 0: StandardShootFrontBottom(); break;
                case 1: StandardShootBackBottom(); break;
                case 2: StandardShootFrontTop(); break;
                case 3: StandardShootBackTop(); break;
            }
        }
    }

    public void StandardShootFrontTop()
    {
        // Builds a signed angle from the facing direction. Vector2.Angle gives 0 to 180, and the
        // sign of y makes it negative when aiming down; a y of exactly 0 counts as negative.
        // Example: facing right with aim (1, 1) gives +45. Facing left with aim (-1, -1) gives
        // -45.
        float newAimAngle = (LastAimVector.y > 0 ? 1 : -1) * Vector2.Angle(LastAimVector, Actor.MovementController.FacingRight ? Vector2.right : Vector2.left);

        EnemyEnterGradedStateContext gradeContext = new EnemyEnterGradedStateContext(this, newAimAngle, string.Empty);
        // Only the AimingAngle written back by the grade handler is used afterwards. The Grade it
        // sets is ignored.
        Notify<GradeRequestEvent>(gradeContext, false);

        // Mirrors the angle for left facing, so a snapped 20 becomes 160.
        newAimAngle = Actor.MovementController.FacingRight ? gradeContext.AimingAngle : 180f - gradeContext.AimingAngle;

        Transform bulletObject = PrimaryWeapon.OnWeaponFire(GunTipFront.transform.position, this.GetBehavioursFaction(), Quaternion.Euler(0f, 0f, newAimAngle), true);
        Bullet bullet = bulletObject.GetComponent<Bullet>();
        bullet.SourceDamager = BattleSystemHub.CurrentDamager.Enemy;
        Notify<CameraFocusTargetEvent>(new CameraTargetEventContext(this, bullet.transform, ProCamera2DController.CameraMode.FocusFixed, 1f, true), false);
        bullet.OnHit = Actor.OnShotHit;
        bullet.IgnoreColliders.AddRange(Actor.GetShotColliderIgnore());
        if (Actor.BattleArena != null)
        {
            Actor.BattleArena.CheckForColliderIgnore(bullet, Actor);
        }
        bullet.PredictTarget(Actor.BattleArena);
        // The smoke effect runs as a coroutine on this component and is given the bullet's
        // transform.
        StartCoroutine(GunSmoke(PrimaryWeapon, bullet.transform));
        // Marks the actor busy; nothing in this method clears the flag.
        Actor.PerformingAction = true;
    }

    /// <summary>
    /// Same steps as StandardShootFrontTop, fired from GunTipBack.
    /// </summary>
    public void StandardShootBackTop()
    {
        float newAimAngle = (LastAimVector.y > 0 ? 1 : -1) * Vector2.Angle(LastAimVector, Actor.MovementController.FacingRight ? Vector2.right : Vector2.left);

        EnemyEnterGradedStateContext gradeContext = new EnemyEnterGradedStateContext(this, newAimAngle, string.Empty);
        Notify<GradeRequestEvent>(gradeContext, false);

        newAimAngle = Actor.MovementController.FacingRight ? gradeContext.AimingAngle : 180f - gradeContext.AimingAngle;

        Transform bulletObject = PrimaryWeapon.OnWeaponFire(GunTipBack.transform.position, this.GetBehavioursFaction(), Quaternion.Euler(0f, 0f, newAimAngle), true);
        Bullet bullet = bulletObject.GetComponent<Bullet>();
        bullet.SourceDamager = BattleSystemHub.CurrentDamager.Enemy;
        Notify<CameraFocusTargetEvent>(new CameraTargetEventContext(this, bullet.transform, ProCamera2DController.CameraMode.FocusFixed, 1f, true), false);
        bullet.OnHit = Actor.OnShotHit;
        bullet.IgnoreColliders.AddRange(Actor.GetShotColliderIgnore());
        if (Actor.BattleArena != null)
        {
            Actor.BattleArena.CheckForColliderIgnore(bullet, Actor);
        }
        bullet.PredictTarget(Actor.BattleArena);
        StartCoroutine(GunSmoke(PrimaryWeapon, bullet.transform));
        Actor.PerformingAction = true;
    }

    /// <summary>
    /// Same steps as StandardShootFrontTop, fired from GunTipBottomFront.
    /// </summary>
    public void StandardShootFrontBottom()
    {
        float newAimAngle = (LastAimVector.y > 0 ? 1 : -1) * Vector2.Angle(LastAimVector, Actor.MovementController.FacingRight ? Vector2.right : Vector2.left);

        EnemyEnterGradedStateContext gradeContext = new EnemyEnterGradedStateContext(this, newAimAngle, string.Empty);
        Notify<GradeRequestEvent>(gradeContext, false);

        newAimAngle = Actor.MovementController.FacingRight ? gradeContext.AimingAngle : 180f - gradeContext.AimingAngle;

        Transform bulletObject = PrimaryWeapon.OnWeaponFire(GunTipBottomFront.transform.position, this.GetBehavioursFaction(), Quaternion.Euler(0f, 0f, newAimAngle), true);
        Bullet bullet = bulletObject.GetComponent<Bullet>();
        bullet.SourceDamager = BattleSystemHub.CurrentDamager.Enemy;
        Notify<CameraFocusTargetEvent>(new CameraTargetEventContext(this, bullet.transform, ProCamera2DController.CameraMode.FocusFixed, 1f, true), false);
        bullet.OnHit = Actor.OnShotHit;
        bullet.IgnoreColliders.AddRange(Actor.GetShotColliderIgnore());
        if (Actor.BattleArena != null)
        {
            Actor.BattleArena.CheckForColliderIgnore(bullet, Actor);
        }
        bullet.PredictTarget(Actor.BattleArena);
        StartCoroutine(GunSmoke(PrimaryWeapon, bullet.transform));
        Actor.PerformingAction = true;
    }

    /// <summary>
    /// Same steps as StandardShootFrontTop, fired from GunTipBottonBack.
    /// </summary>
    public void StandardShootBackBottom()
    {
        float newAimAngle = (LastAimVector.y > 0 ? 1 : -1) * Vector2.Angle(LastAimVector, Actor.MovementController.FacingRight ? Vector2.right : Vector2.left);

        EnemyEnterGradedStateContext gradeContext = new EnemyEnterGradedStateContext(this, newAimAngle, string.Empty);
        Notify<GradeRequestEvent>(gradeContext, false);

        newAimAngle = Actor.MovementController.FacingRight ? gradeContext.AimingAngle : 180f - gradeContext.AimingAngle;

        Transform bulletObject = PrimaryWeapon.OnWeaponFire(GunTipBottonBack.transform.position, this.GetBehavioursFaction(), Quaternion.Euler(0f, 0f, newAimAngle), true);
        Bullet bullet = bulletObject.GetComponent<Bullet>();
        bullet.SourceDamager = BattleSystemHub.CurrentDamager.Enemy;
        Notify<CameraFocusTargetEvent>(new CameraTargetEventContext(this, bullet.transform, ProCamera2DController.CameraMode.FocusFixed, 1f, true), false);
        bullet.OnHit = Actor.OnShotHit;
        bullet.IgnoreColliders.AddRange(Actor.GetShotColliderIgnore());
        if (Actor.BattleArena != null)
        {
            Actor.BattleArena.CheckForColliderIgnore(bullet, Actor);
        }
        bullet.PredictTarget(Actor.BattleArena);
        StartCoroutine(GunSmoke(PrimaryWeapon, bullet.transform));
        Actor.PerformingAction = true;
    }

    public void ArcShootFrontTop()
    {
        // The tip offsets are front-bottom -1, back-bottom 0, front-top +1 and back-top +2. With
        // ArcShootGrade 2, that gives grades 1, 2, 3 and 4.
        UniversalArcShoot(ArcShootGrade + 1, GunTipFront.transform.position);
    }

    public void ArcShootBackTop()
    {
        UniversalArcShoot(ArcShootGrade + 2, GunTipBack.transform.position);
    }

    public void ArcShootFrontBottom()
    {
        UniversalArcShoot(ArcShootGrade - 1, GunTipBottomFront.transform.position);
    }

    public void ArcShootBackBottom()
    {
        UniversalArcShoot(ArcShootGrade, GunTipBottonBack.transform.position);
    }

    public void UniversalArcShoot(int grade, Vector3 guntipPos)
    {
        // A grade is passed in here, so the request resolves grade to angle. This is the reverse
        // of the standard shots, which resolve angle to grade.
        EnemyEnterGradedStateContext gradeContext = new EnemyEnterGradedStateContext(this, grade, string.Empty);
        Notify<AngleGradeRequestEvent>(gradeContext, false);
        // Left facing mirrors the resolved angle, as in the standard shots.
        float facingAngle = Actor.MovementController.FacingRight ? gradeContext.AimingAngle : 180f - gradeContext.AimingAngle;
        Transform weapon = PrimaryWeapon.OnWeaponFire(guntipPos, this.GetBehavioursFaction(), Quaternion.Euler(0f, 0f, facingAngle), true);
        Bullet bullet = weapon.GetComponent<Bullet>();
        bullet.SourceDamager = BattleSystemHub.CurrentDamager.Enemy;
        Notify<CameraFocusTargetEvent>(new CameraTargetEventContext(this, bullet.transform, ProCamera2DController.CameraMode.FocusFixed, 1f, true), false);
        bullet.OnHit = Actor.OnShotHit;
        bullet.IgnoreColliders.AddRange(Actor.GetShotColliderIgnore());
        if (Actor.BattleArena != null)
        {
            Actor.BattleArena.CheckForColliderIgnore(bullet, Actor);
        }
        // Unlike the standard shots, arc shots start no gun smoke and do not set PerformingAction.
        bullet.PredictTarget(Actor.BattleArena);
    }
}
