using Spine;
using Spine.Unity;
using System.Collections;
using UnityEngine;

/// <summary>
/// Components that control the players weapon management, listening to its respective events and
/// sending other events depending on the changes.
/// </summary>
public class PCWeaponController : MyBehaviour
{
    /// <summary>
    /// The wep.
    /// </summary>
    public WeaponBase PrimaryWeapon;

    public MeleeWeaponBasic MeleeWeapon;

    /// <summary>
    /// The gun state.
    /// </summary>
    public WeaponController.WeaponStateInfo PrimaryWeaponState;
    public WeaponController.WeaponStateInfo MeleeWeaponState;

    /// <summary>
    /// The aim control.
    /// </summary>
    public PCAimingControl AimControl;

    private SkeletonBonesIK iKBones;
    public SkeletonBonesIK IKBones
    {
        get
        {
            // Request for it :)
            if (iKBones == null)
            {
                // Resolved once through an event on first access and cached; if no listener fills
                // the context it stays null and the request repeats next time.
                IKScriptRequestContext boneContext = new IKScriptRequestContext(this);
                Notify<BoneRequestEvent>(boneContext);

                // Set it bro
                iKBones = boneContext.SkeletonIKScript;
            }

            // Return
            return iKBones;
        }
    }
    /// <summary>
    /// The skill gun tip bone.
    /// </summary>
    public SkeletonUtilityBone SkillGuntipGrenadeBone;
    public SkeletonUtilityBone SkillGuntipKnifeBone;
    public SkeletonUtilityBone OrdinaryGuntip;

    /// <summary>
    /// The AudioSource of which the sound will be emmitted. (Temporary)
    /// </summary>
    public AudioSource PrimaryWeaponSoundSource;


    /// <summary>
    /// Overwritten by the array from each PlayerStateChangesEvent; the single element here only
    /// holds until the first one arrives.
    /// </summary>
    private PlayerStateSystemHub.StateNames[] CurrentState = new PlayerStateSystemHub.StateNames[1];

    /// <summary>
    /// The facing right.
    /// </summary>
    private bool FacingRight = true;

    /// <summary>
    /// Start this instance.
    /// </summary>
    public override void Start()
    {
        base.Start();
        if(PrimaryWeapon != null)
        {
            PrimaryWeaponState = new WeaponController.WeaponStateInfo(PrimaryWeapon);
        }
        if(MeleeWeapon != null)
        {
            MeleeWeaponState = new WeaponController.WeaponStateInfo(MeleeWeapon);
        }
    }

    /// <summary>
    /// Subscribs to various events.
    /// </summary>
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        Subscribe<RespawnStartsEvent>(OnRespawnStarts);
        Subscribe<PlayerStateChangesEvent>(this.OnPlayerStateChanges);
        Subscribe<WeaponInfoRequestEvent>(OnWeaponRequest);
        Subscribe<RequestAmmoInfoEvent>(this.OnAmmoInfoRequest);
        Subscribe<FacingChangesEvent>(this.OnFacingChanges);
        Subscribe<BattleEnteredEvent>(OnBattleEntered);
        Subscribe<BattleEndsEvent>(OnBattleEnd);
    }

    #region Event Handling

    /// <summary>
    /// Listen to event: Respawn
    /// </summary>
    /// <param name="context"></param>
    private void OnRespawnStarts(EventContextBase context)
    {
        // Refill ammo
        RespawnEventContext respawnContext = context as RespawnEventContext;

        // Passes the missing count as the amount to add, so the magazine is always filled to MaxAmmo.
        ReloadWeapon(PrimaryWeapon.MaxAmmo - PrimaryWeaponState.CurrentAmmo);
    }

    /// <summary>
    /// Listens to : Player changes state event
    /// </summary>
    /// <param name="context"></param>
    private void OnPlayerStateChanges(EventContextBase context)
    {
        PlayerStateChangesContext current = context as PlayerStateChangesContext;
        CurrentState = current.CurrentState;
    }

    /// <summary>
    /// Listen to: weapon request events.
    /// </summary>
    /// <param name="context"></param>
    private void OnWeaponRequest(EventContextBase context)
    {
        WeaponInfoRequestEventContext castContext = context as WeaponInfoRequestEventContext;

        if(PrimaryWeapon != null)
        {
            castContext.Primary = PrimaryWeaponState;
        }
        if(MeleeWeapon != null)
        {
            castContext.Melee = MeleeWeaponState;
        }
    }

    /// <summary>
    /// Listen to: Ammo info request events
    /// </summary>
    /// <param name="context"></param>
    private void OnAmmoInfoRequest(EventContextBase context)
    {
        AmmoInfoEventContext castContext = context as AmmoInfoEventContext;
        castContext.PrimaryShotCount = PrimaryWeaponState.CurrentAmmo;
        castContext.PrimaryWeapon = PrimaryWeapon;

        castContext.SecondaryAmmoCount = PrimaryWeaponState.SecondaryAmmo;
        castContext.MaxSecondaryAmmo = PrimaryWeapon.MaxSecondaryAmmo;

        // -1 is sent as the dynamite count on every request; this controller does not track
        // dynamite.
        castContext.DynamiteCount = -1;

        castContext.MaxPrimaryShot = PrimaryWeapon.MaxAmmo;
    }

    private void OnFacingChanges(EventContextBase context)
    {
        FacingRight = (context as FacingChangesContext).FacingRight;
    }

    /// <summary>
    /// Looks for battle entry events
    /// </summary>
    private void OnBattleEntered(EventContextBase context)
    {
        // Fire, reload and holster directives are only listened to between BattleEnteredEvent and
        // BattleEndsEvent; outside a battle they have no effect on this controller.
        Subscribe<UnholsterDirectiveEvent>(UnholsterDirective);
        Subscribe<HolsterDirectiveEvent>(HolsterDirective);
        Subscribe<ShootDirectiveEvent>(ShootDirective);
        Subscribe<SecondaryShootDirective>(SecondaryShootDirective);
        Subscribe<ReloadDirectiveEvent>(this.OnReloadDirective);

        // Intercept
        Subscribe<SkillGatlingShotEvent>(this.OnGatlingSkillShot);
    }

    /// <summary>
    /// Unsub event called
    /// </summary>
    /// <param name="context"></param>
    private void OnBattleEnd(EventContextBase context)
    {
        Unsubscribe<UnholsterDirectiveEvent>(UnholsterDirective);
        Unsubscribe<HolsterDirectiveEvent>(HolsterDirective);
        Unsubscribe<ShootDirectiveEvent>(ShootDirective);
        Unsubscribe<SecondaryShootDirective>(SecondaryShootDirective);
        Unsubscribe<ReloadDirectiveEvent>(this.OnReloadDirective);

        // Intercept
        Unsubscribe<SkillGatlingShotEvent>(this.OnGatlingSkillShot);


        // Holster the gun!
        HolsterDirective(new WeaponDirectiveEventContext(this, WeaponDirectiveEventContext.WeaponTypes.PrimaryWeapon));
    }

    #endregion

    /// <summary>
    /// Listens to: Gatling skill shot event → It just fires idk
    /// </summary>
    /// <param name="context"></param>
    private void OnGatlingSkillShot(EventContextBase context)
    {
        SkillUsedEventContext castContext = context as SkillUsedEventContext;
        GatlingAceSkill skillObject = castContext.TargetSkill as GatlingAceSkill;

        // Just shoot
        GameObject bulletInstance = Instantiate(skillObject.BulletPrefab.gameObject, SkillGuntipGrenadeBone.transform.position, SkillGuntipGrenadeBone.transform.rotation);
        Ammo bullet = bulletInstance.GetComponent<Ammo>();

        bullet.SourceDamager = BattleSystemHub.CurrentDamager.Player;
        bullet.Damage = skillObject.Damage;

        // Two options, immediately set these bullets travelling perpendicular to camera axis, or move them back a bit.
        bullet.MovementForce = bulletInstance.transform.right  * skillObject.ShotForce;
        // Force is applied once at spawn; MovementForce keeps the same vector on the bullet.
        bullet.Timeline.rigidbody2D.AddForce(bullet.MovementForce, ForceMode2D.Force);
           
        bullet.Faction = Actor.Factions.Player;

        // Orphanize
        bulletInstance.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;

        // Camera shake?
        if (skillObject.CameraShakePreset != string.Empty)
        {
            // Camera Shake!
            Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.ShakeUsingPreset(skillObject.CameraShakePreset);
        }



        // Ignore some collider
        RequestActorEventContext actorRequest = new RequestActorEventContext(this);
        Notify<RequestActorEvent>(actorRequest);
        if (actorRequest.Act.BattleArena != null && actorRequest.Act.BattleArena.Active)
        {
            // The shooter's own colliders are added first, then the arena may add more for this
            // bullet, so the bullet never hits the player who fired it.
            bullet.IgnoreColliders.AddRange(actorRequest.Act.GetShotColliderIgnore());
            actorRequest.Act.BattleArena.CheckForColliderIgnore(bullet, actorRequest.Act);
        }

            // Secods to predict target
        bullet.PredictTarget(actorRequest.Act.BattleArena);
   }

    #region Weapon Control Directives
    /// <summary>
    /// Occurs when: UnholsterDirectiveEvent event happens.
    /// </summary>
    private void UnholsterDirective(EventContextBase context)
    {
        WeaponDirectiveEventContext castContext = context as WeaponDirectiveEventContext;
        switch (castContext.Weapon)
        {
            case WeaponDirectiveEventContext.WeaponTypes.PrimaryWeapon:
                {
                    // Drawing an already drawn gun is ignored, so the unholster sound and
                    // DrawStartEvent are not repeated.
                    if (PrimaryWeaponState.GunDrawn) return;

                    // Play Unholster Sound
                    if (PrimaryWeapon.UnholsterSound != null)
                    {
                        PrimaryWeaponSoundSource.PlayOneShot(PrimaryWeapon.UnholsterSound);
                    }


                    // Draw the gun, and set it state as unholstered
                    DrawWeapon();

                    Notify<DrawStartEvent>(new DrawStartContext(this, true));

                    break;
                }
            case WeaponDirectiveEventContext.WeaponTypes.MeleeWeapon:
                {
                    // Then check if the gun is drawn or not
                    if (MeleeWeaponState.GunDrawn) return;

                    MeleeWeaponState.GunDrawn = true;
                    MeleeWeaponState.GunUnholstered = true;

                    Notify<MeleeStateEnterDirectiveEvent>(new EventContextBase(this));
                    break;
                }
        }
    }

    /// <summary>
    /// Occurs when: HolsterDirectiveEvent event happens.
    /// </summary>
    private void HolsterDirective(EventContextBase context)
    {
        WeaponDirectiveEventContext castContext = context as WeaponDirectiveEventContext;
        switch (castContext.Weapon)
        {
            case WeaponDirectiveEventContext.WeaponTypes.PrimaryWeapon:
                {
                    if (PrimaryWeaponState.GunUnholstered)
                    {
                        //Play Holstering sound
                        Notify<HolsterWeaponEvent>(new EventContextBase(this));
                    }

                    // Hide the gun
                    HolsterWeapon();

                    // Set its state as holstered
                    PrimaryWeaponState.GunDrawn = false;
                    PrimaryWeaponState.GunUnholstered = false;
                    break;
                }
            case WeaponDirectiveEventContext.WeaponTypes.MeleeWeapon:
                {
                    MeleeWeaponState.GunDrawn = false;
                    MeleeWeaponState.GunUnholstered = false;

                    // Animation!
                    Notify<MeleeStateExitDirectiveEvent>(new EventContextBase(this));
                    break;
                }
        }
    }

    /// <summary>
    /// Occurs when any event that has intention of asking the controller to fire the gun, happens.
    /// </summary>
    private void ShootDirective(EventContextBase context)
    {
        WeaponDirectiveEventContext castContext = context as WeaponDirectiveEventContext;

        // Can't shoot if we're not drawn even tho we asked for one.
        if(PrimaryWeaponState.GunDrawn && PrimaryWeaponState.CanAttack)
        {
            if(PrimaryWeapon is ShotgunWeapon)
            {
                // Shoot that stuff
                ShotgunShoots();
            }
            else if(PrimaryWeapon is ColtWeapon)
            {
                castContext.ShotBullet = PrimaryShoot();
            }

            // Call event that will try to make ui display the bullet count left.
            Notify<PrimaryWeaponAmmoChangesEvent>(new WeaponAmmoChangesContext(this, PrimaryWeaponState.CurrentAmmo, -1, PrimaryWeapon.MaxAmmo, SecondaryPlayerCharacterSystemHub.CharacterType.Jack));
        }
    }


    private void SecondaryShootDirective(EventContextBase context)
    {
        WeaponDirectiveEventContext castContext = context as WeaponDirectiveEventContext;

        // Can't shoot if we're not drawn even tho we asked for one.
        if (PrimaryWeaponState.GunDrawn && PrimaryWeaponState.CanAttack)
        {
            if (PrimaryWeapon is ShotgunWeapon)
            {
                // Shoot that stuff
                SecondaryShotgunShoots();

                // The delta sent to the UI is the negated PrimaryAmmoUsed, so a negative setting,
                // where SecondaryAmmo paid instead, shows up as a positive change.
                Notify<PrimaryWeaponAmmoChangesEvent>(new WeaponAmmoChangesContext(this, PrimaryWeaponState.CurrentAmmo, -PrimaryWeapon.PrimaryAmmoUsed, PrimaryWeapon.MaxAmmo, SecondaryPlayerCharacterSystemHub.CharacterType.Jack));
            }
            else if (PrimaryWeapon is ColtWeapon)
            {
                // Does nothing for now
            }
        }
    }

    /// <summary>
    /// Called on reload directive.
    /// </summary>
    /// <param name="context"></param>
    private void OnReloadDirective(EventContextBase context)
    {
        // Refill ammo
        int ammoStored = ReloadWeapon(PrimaryWeapon.MaxAmmo - PrimaryWeaponState.CurrentAmmo);

        // Update UI
        Notify<PrimaryWeaponAmmoChangesEvent>(new WeaponAmmoChangesContext(this, PrimaryWeaponState.CurrentAmmo, ammoStored, PrimaryWeapon.MaxAmmo, SecondaryPlayerCharacterSystemHub.CharacterType.Jack));
    }

    /// <summary>
    /// Reload specified count in the weapon
    /// </summary>
    /// <param name="count"></param>
    /// <returns>The count of the ammo that was actually used to reload. (bc ammo precision tracking)</returns>
    private int ReloadWeapon(int count)
    {
        // Clamped to MaxAmmo, so the returned delta is only what actually fit: with MaxAmmo 6,
        // CurrentAmmo 4 and count 5, the magazine becomes 6 and 2 is returned.
        int neededAmmo = PrimaryWeaponState.CurrentAmmo + count;
        if(neededAmmo > PrimaryWeapon.MaxAmmo)
        {
            neededAmmo = PrimaryWeapon.MaxAmmo;
        }

        int delta = neededAmmo - PrimaryWeaponState.CurrentAmmo;
        PrimaryWeaponState.CurrentAmmo = neededAmmo;

        // The weapon is told the actual change after the state is already updated.
        PrimaryWeapon.OnReload(delta);
        return delta;
    }
    #endregion

    /// <summary>
    /// Draws the out gun.
    /// </summary>
    public void DrawWeapon()
    {
        // Change the gun state to draw
        PrimaryWeaponState.GunDrawn = true;
        PrimaryWeaponState.GunUnholstered = true;
    }

    /// <summary>
    /// Holsters the gun.
    /// </summary>
    public void HolsterWeapon()
    {
        // Change the gun state to holstered
        PrimaryWeaponState.GunDrawn = false;
        PrimaryWeaponState.GunUnholstered = false;
    }


    #region Weapon Shooting Logic

    /// <summary>
    /// Instantiates and fires the provided weapon.
    /// </summary>
    /// <returns>Bullet instance in the clone</returns>
    public Ammo PrimaryShoot()
    {
        // Compute angle
        float angle = AimControl.AimingAngle;
        Debug.Log("Shoot angle : " + angle.ToString("0.0000"));

        // Due to the flipping situation, we need to flip 180 angle as the player is facing left.
        Quaternion correctAngle = Quaternion.Euler(0, 0, FacingRight ? angle : 180 - angle);

        //
        // Shoot the bullet
        Vector3 muzzlePosition = OrdinaryGuntip.transform.position;
        Transform shotInstance = PrimaryWeapon.OnWeaponFire(muzzlePosition, Actor.Factions.Player, correctAngle, true);


        // Ignore the collision damager that shot the bullet. (which is this)
        Bullet shotBullet = shotInstance.GetComponent<Bullet>();
        shotBullet.SourceDamager = BattleSystemHub.CurrentDamager.Player;


        RequestActorEventContext actorRequest = new RequestActorEventContext(this);
        Notify<RequestActorEvent>(actorRequest);
        if(actorRequest.Act.BattleArena != null && actorRequest.Act.BattleArena.Active)
        {
            shotBullet.IgnoreColliders.AddRange(actorRequest.Act.GetShotColliderIgnore());
            actorRequest.Act.BattleArena.CheckForColliderIgnore(shotBullet, actorRequest.Act);

            // Secods to predict target
            shotBullet.PredictTarget(actorRequest.Act.BattleArena);
        }

        // Cast the weapon
        ColtWeapon thisWeapon = PrimaryWeapon as ColtWeapon;

        // Play relevant effects
        StartCoroutine(GunSmoke(thisWeapon, shotInstance));
        SpawnMuzzleFlash(thisWeapon, shotInstance);

        // Camera shake?
        if((PrimaryWeapon as ColtWeapon).CameraShakePreset != string.Empty)
        {
            // Camera Shake!
            Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.ShakeUsingPreset((PrimaryWeapon as ColtWeapon).CameraShakePreset);
        }

        // Play sound
        (PrimaryWeapon as ColtWeapon).ShotSounds.PlaySound(PrimaryWeaponSoundSource);

        // Notify weapon recoil
        Notify<WeaponRecoilsEvent>(new EventContextBase(this));

        // Decrease ammo
        PrimaryWeaponState.CurrentAmmo-- ; 

        return shotBullet;
    }

    /// <summary>
    /// Shotgun version of the shoot implementation
    /// </summary>
    private void ShotgunShoots()
    {
        // Compute angle
        float angle = AimControl.AimingAngle;

        // Modify the angle
        angle = FacingRight ? angle : 180 - angle;

        //
        // Shoot the bullets
        Transform[] shotInstances = PrimaryWeapon.OnWeaponFireMultiple(OrdinaryGuntip.transform.position, Actor.Factions.Player, Quaternion.Euler(0, 0, angle), false);


        // Ignore the collision damager that shot the bullet. (which is this)
        RequestActorEventContext actorRequest = new RequestActorEventContext(this);
        Notify<RequestActorEvent>(actorRequest);

        for (int i = 0; i < shotInstances.Length; ++i)
        {
            Bullet bullet = shotInstances[i].GetComponent<Bullet>();
            bullet.SourceDamager = BattleSystemHub.CurrentDamager.Player;

            // Each pellet reports its hit through the player's OnShotHit; the secondary spread
            // uses MultipleShotHit instead.
            bullet.OnShotDestroy = actorRequest.Player.OnShotHit;
            if (actorRequest.Act != null)
            {
                bullet.IgnoreColliders.AddRange(actorRequest.Act.GetShotColliderIgnore());
            }
            if (actorRequest.Act.BattleArena != null)
            {
                actorRequest.Act.BattleArena.CheckForColliderIgnore(bullet, actorRequest.Act);

                // Secods to predict target
                bullet.PredictTarget(actorRequest.Act.BattleArena);
            }

            // Play relevant effect
            StartCoroutine(GunSmoke(PrimaryWeapon as ShotgunWeapon, bullet.transform));
        }

        

        // Camera shake?
        if ((PrimaryWeapon as ColtWeapon).CameraShakePreset != string.Empty)
        {
            // Camera Shake!
            Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.ShakeUsingPreset((PrimaryWeapon as ColtWeapon).CameraShakePreset);
        }

        // Play sound
        (PrimaryWeapon as ColtWeapon).ShotSounds.PlaySound(PrimaryWeaponSoundSource);

        // Take the middle bullet, take its muzzle flash position
        Transform behindBullet = shotInstances[(shotInstances.Length / 2) - 1 + (shotInstances.Length % 2)];
        SpawnMuzzleFlash(PrimaryWeapon as ColtWeapon, behindBullet);

        // Decrease ammo
        PrimaryWeaponState.CurrentAmmo -= 1;
    }

    /// <summary>
    /// The secondary version of ShotgunShoots.
    /// </summary>
    private void SecondaryShotgunShoots()
    {
        // Compute angle
        float angle = AimControl.AimingAngle;

        // Modify the angle
        angle = FacingRight ? angle : 180 - angle;

        //
        // Shoot the bullets
        Transform[] shotInstances = PrimaryWeapon.OnSecondaryFire(OrdinaryGuntip.transform.position, Actor.Factions.Player, Quaternion.Euler(0, 0, angle), false);


        // Ignore the collision damager that shot the bullet. (which is this)
        RequestActorEventContext actorRequest = new RequestActorEventContext(this);
        Notify<RequestActorEvent>(actorRequest);

        for (int i = 0; i < shotInstances.Length; ++i)
        {
            Bullet bullet = shotInstances[i].GetComponent<Bullet>();
            bullet.SourceDamager = BattleSystemHub.CurrentDamager.Player;

            bullet.OnShotDestroy = actorRequest.Player.MultipleShotHit;
            if (actorRequest.Act != null)
            {
                bullet.IgnoreColliders.AddRange(actorRequest.Act.GetShotColliderIgnore());
            }
            if (actorRequest.Act.BattleArena != null)
            {
                actorRequest.Act.BattleArena.CheckForColliderIgnore(bullet, actorRequest.Act);

                // Secods to predict target
                bullet.PredictTarget(actorRequest.Act.BattleArena);
            }

            // Play relevant effect
            StartCoroutine(GunSmoke(PrimaryWeapon as ShotgunWeapon, bullet.transform));
        }



        // Camera shake?
        if ((PrimaryWeapon as ColtWeapon).CameraShakePreset != string.Empty)
        {
            // Camera Shake!
            Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.ShakeUsingPreset((PrimaryWeapon as ColtWeapon).CameraShakePreset);
        }

        // Play sound
        (PrimaryWeapon as ColtWeapon).ShotSounds.PlaySound(PrimaryWeaponSoundSource);

        // Take the middle bullet, take its muzzle flash position
        Transform behindBullet = shotInstances[(shotInstances.Length / 2) - 1 + (shotInstances.Length % 2)];
        SpawnMuzzleFlash(PrimaryWeapon as ColtWeapon, behindBullet);

        // Decrease ammo
        if (PrimaryWeapon.PrimaryAmmoUsed >= 0)
        {
            PrimaryWeaponState.CurrentAmmo -= PrimaryWeapon.PrimaryAmmoUsed;
        }
        else
        {
            PrimaryWeaponState.SecondaryAmmo--;
        }
    }
    #endregion

    #region Shoot Sound/Particles

    /// <summary>
    /// Spawns the muzzle flash.
    /// </summary>
    /// <param name="weapon">The ColtWeapon scriptable to retrieve information.</param>
    /// <param name="shotInstance">The shot instance.</param>
    private void SpawnMuzzleFlash(ColtWeapon weapon, Transform shotInstance)
    {
        // Don't do anything if muzzle flash is unset
        if(weapon.MuzzleFlashPrefab == null)
        {
            return;
        }

        // Instantiate the flash
        GameObject flashInstance = Instantiate<GameObject>(weapon.MuzzleFlashPrefab);

        // Set its parent to be the same as the shot instance(aka orphanize it)... to a degree
        flashInstance.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;

        // Next, set its position to be that of the "muzzle" of gun. or rather gun tip/barrel end 
        flashInstance.transform.position = OrdinaryGuntip.transform.position;
        // Position comes from the gun tip, but rotation comes from the bullet so the flash points
        // along the shot.
        flashInstance.transform.rotation = shotInstance.rotation;

        // Get the controller
        DestroyOnAnimationComplete controller = flashInstance.GetComponent<DestroyOnAnimationComplete>();

        // Set the animation.
        controller.AnimationName = weapon.MuzzleFlashAnimation;
        controller.Play();
    }

    private IEnumerator GunSmoke(ColtWeapon weapon, Transform shotInstance)
    {
        // Don't do anything if smoke prefab is unset
        if (weapon.SmokePrefab == null)
        {
            yield break;
        }

        // Instantiate the smoke
        Transform smokePrefab = Instantiate<Transform>(weapon.SmokePrefab.transform);
        
        // Get the skeleton animation
        SkeletonAnimation dynamicSmoke = smokePrefab.GetComponent<SkeletonAnimation>();

        // Set its parent to be the same as the shot instance(aka orphanize it)... to a degree
        dynamicSmoke.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;

        // Next, set its position to be that of the "muzzle" of gun. or rather gun tip/barrel end 
        dynamicSmoke.transform.position = OrdinaryGuntip.transform.position;
        dynamicSmoke.transform.rotation = shotInstance.rotation;

        // Enabled mesh renderer that was disabled at start
        dynamicSmoke.GetComponent<MeshRenderer>().enabled = true;

        // Set the animation.
        dynamicSmoke.AnimationName = weapon.SmokeAnimationName;


        // Subscribe to complete event
        dynamicSmoke.state.Complete += delegate(TrackEntry entry)
        {
            Destroy(dynamicSmoke.gameObject);
        };
    }
    #endregion
}
