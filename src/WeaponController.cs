/*
 * Runs the player character's gun, dynamite and melee slots. It keeps per-weapon ammo and drawn
 * state in WeaponInfo, spawns projectiles with their effects and sounds, and reports each ammo
 * change through PrimaryWeaponAmmoChangesEvent or SecondaryWeaponAmmoChangesEvent. Outside battle
 * it answers input-style events (shoot, draw, holster, reload), gated by the two-layer
 * CurrentState taken from PlayerStateChangesEvent. BattleEnteredEvent swaps those handlers for
 * directive events, and BattleEndsEvent swaps them back. Timed work (hip-shot auto-holster, reload
 * end) runs in coroutines whose handles are kept so a newer request can stop the older one.
 */
using System.Collections;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using Spine;
using Spine.Unity;
using UnityEngine;
using Animation = Spine.Animation;

/// <summary>
/// Most handlers index WeaponInfo[PrimaryWeapon] directly, so PrimaryWeapon must be assigned and
/// have an entry in WeaponInfo before those events arrive; a missing key makes the dictionary
/// indexer throw KeyNotFoundException.
/// </summary>
public class WeaponController : MyBehaviour
{
	public WeaponBase PrimaryWeapon;
	public DynamiteWeaponBasic ExplosiveWeapon;
	public MeleeWeaponBasic MeleeWeapon;
	/// <summary>
	/// Supplies the aiming angle, the random spread (AccuracyAngle) added to ordinary shots and the
	/// origin point used when throwing dynamite.
	/// </summary>
	public AimingControl AimControl;

	/// <summary>
	/// Backing field for IKBones, filled on first access and reused afterwards.
	/// </summary>
	private SkeletonBonesIK iKBones;
	/// <summary>
	/// Handle of the running HipShotHolster timer, kept so a new hip shot or a state change can
	/// stop it before it holsters the gun.
	/// </summary>
	private Coroutine HipShotHolsterCoroutine;
	/// <summary>
	/// Handle of the ReloadDelay coroutine; ReloadDelay sets it back to null when it finishes, and
	/// a new reload input stops the old one first.
	/// </summary>
	public Coroutine ReloadCoroutine;
	/// <summary>
	/// While true, OnReloadPrimaryInput ignores reload input; it is cleared when the action layer
	/// leaves Reloading and after each single-round reload.
	/// </summary>
	public bool ReloadBlock;

	/// <summary>
	/// Runtime state per weapon instance, keyed by the weapon object itself, so swapping weapons
	/// means removing or adding entries here.
	/// </summary>
	public Dictionary<WeaponBase, WeaponStateInfo> WeaponInfo = new Dictionary<WeaponBase, WeaponStateInfo>();
	public float GunDrawCooldownTime = 2f;

	[Header("Hipshot properties")]
	public float HipshotMinAngle = -20f;
	public float HipshotMaxAngle = 20f;

	[Header("Reload properties")]
	public float ReloadDuration = 2f;

	/// <summary>
	/// Two state layers: index 0 is tested against movement states such as Walk, Sprint, Crouch and
	/// Hanging, and index 1 against action states such as Aiming, HipShot and Reloading.
	/// </summary>
	PlayerStateSystemHub.StateNames[] CurrentState = new PlayerStateSystemHub.StateNames[2];
	/// <summary>
	/// Updated by FacingChangesEvent; when false, shot angles are mirrored so the same aiming angle
	/// points to the left side.
	/// </summary>
	bool FacingRight = true;

	/// <summary>
	/// Cached skill found through SpecificSkillRequestEvent; read by ThrowDynamite for the fuse,
	/// radius and damage bonuses.
	/// </summary>
	PassiveSkill ShortFuseCached;

	/// <summary>
	/// Guards SubscribeActionEvents and UnsubscribeActionEvents so the action handlers are never
	/// added twice or removed when absent.
	/// </summary>
	private bool ActionEventsSubscribed = false;

	[Header("Sounds")]
	public AudioSource PrimaryWeaponSoundSource;
	public AudioSource MeleeWeaponSoundSource;

	/// <summary>
	/// Set when a draw is requested inside a battle arena and cleared by DrawWeapon or
	/// HolsterWeapon, so a holster request during that gap still sends HolsterWeaponEvent.
	/// </summary>
	public bool BAUnholsterUnderway = false;

	/// <summary>
	/// Asks listeners for the skeleton IK script through BoneRequestEvent the first time it is
	/// read. The context is read right after Notify, so a listener must fill it during that call;
	/// if none does, the field stays null and the request repeats on the next access.
	/// </summary>
	public SkeletonBonesIK IKBones
	{
		get
		{
			if (iKBones == null)
			{
				IKScriptRequestContext context = new IKScriptRequestContext(this);
				Notify<BoneRequestEvent>(context);
				iKBones = context.SkeletonIKScript;
			}
			return iKBones;
		}
	}

	/// <summary>
	/// Found through SpecificSkillRequestEvent with the Ugly path and PassiveSkill type on first
	/// read. The `as` cast yields null for any other skill type, in which case the lookup is
	/// repeated on every access.
	/// </summary>
	public PassiveSkill ShortFuseSkill
	{
		get
		{
			if (ShortFuseCached == null)
			{
				SpecificSkillEventContext ctx = new SpecificSkillEventContext(this, SkillControl.SkillPath.Ugly, TurnBasedControlComponent.ActionType.PassiveSkill);
				Notify<SpecificSkillRequestEvent>(ctx);
				ShortFuseCached = ctx.Skill as PassiveSkill;
			}
			return ShortFuseCached;
		}
	}

	/// <summary>
	/// Registers a fresh state entry for each weapon assigned in the inspector; the ContainsKey
	/// checks keep a weapon that already has an entry from being added twice, which Add would
	/// reject.
	/// </summary>
	public override void Start()
	{
		base.Start();

		if (PrimaryWeapon != null && !WeaponInfo.ContainsKey(PrimaryWeapon))
		{
			WeaponInfo.Add(PrimaryWeapon, new WeaponStateInfo(PrimaryWeapon));
		}

		if (ExplosiveWeapon != null && !WeaponInfo.ContainsKey(ExplosiveWeapon))
		{
			WeaponInfo.Add(ExplosiveWeapon, new WeaponStateInfo(ExplosiveWeapon));
		}

		if (MeleeWeapon != null && !WeaponInfo.ContainsKey(MeleeWeapon))
		{
			WeaponInfo.Add(MeleeWeapon, new WeaponStateInfo(MeleeWeapon));
		}
	}

	/// <summary>
	/// Action events are subscribed here through the guarded helper, so the controller starts in
	/// the non-battle input mode.
	/// </summary>
	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();
		SubscribeActionEvents();
		Subscribe<RespawnStartsEvent>(OnRespawnStarts);
		Subscribe<PlayerStateChangesEvent>(OnPlayerStateChanges);
		Subscribe<WeaponInfoRequestEvent>(OnWeaponRequest);
		Subscribe<RequestAmmoInfoEvent>(OnAmmoInfoRequest);
		Subscribe<FacingChangesEvent>(OnFacingChanges);
		Subscribe<LevelLoadFinishedEvent>(OnLevelLoadFinish);
		Subscribe<BattleEnteredEvent>(OnBattleEntered);
		Subscribe<BattleEndsEvent>(OnBattleEnd);
		Subscribe<EquipWeaponEvent>(OnEquipWeapon);
		Subscribe<SkillShootEvent>(OnSkillShoot);
		Subscribe<DepletePrimaryAmmoEvent>(OnDepleteAmmo);
	}

	/// <summary>
	/// Removes up to IntValue rounds from the primary magazine and reports the amount actually
	/// taken as a negative change. Example: 3 rounds and a request for 5 give a change of -3 and an
	/// empty magazine; 6 rounds and a request for 2 give -2, leaving 4.
	/// </summary>
	private void OnDepleteAmmo(EventContextBase context)
	{
		IntEventContext ctx = context as IntEventContext;
		int ammo_count = -ctx.IntValue;
		if (WeaponInfo[PrimaryWeapon].CurrentAmmo < ctx.IntValue)
		{
			ammo_count = -WeaponInfo[PrimaryWeapon].CurrentAmmo;
			WeaponInfo[PrimaryWeapon].CurrentAmmo = 0;
		}
		else
		{
			WeaponInfo[PrimaryWeapon].CurrentAmmo -= ctx.IntValue;
		}
		Notify<PrimaryWeaponAmmoChangesEvent>(new WeaponAmmoChangesContext(
					this,
					WeaponInfo[PrimaryWeapon].CurrentAmmo,
					ammo_count,
					PrimaryWeapon.MaxAmmo,
					SecondaryPlayerCharacterSystemHub.CharacterType.Jack
					));
	}

	/// <summary>
	/// Set the primary weapon shot context in the ctx.
	/// </summary>
	private void OnSkillShoot(EventContextBase context)
	{
		ShootParamEventContext ctx = context as ShootParamEventContext;
		float aiming_angle = ctx.AimingAngle;

		// Unlike PrimaryShoot, no random spread is added: the angle comes straight from the
		// context. Facing left mirrors it, so 30 degrees becomes 150.
		Quaternion raw_shooting_angle = Quaternion.Euler(0f, 0f, FacingRight ? aiming_angle : 180f - aiming_angle);

		PointAttachmentEventContext PointRequestCtx = new PointAttachmentEventContext(this, PrimaryWeapon.AimAttachmentName);
		Notify<GetPointAttachmentEvent>(PointRequestCtx);

		// The point attachment is given in the gun tip's local space; writing it first and then
		// reading the world position makes the origin follow the current animation pose.
		IKBones.GunTipTrans.localPosition = new Vector3(PointRequestCtx.Attachment.X, PointRequestCtx.Attachment.Y, 0);
		Vector3 shooting_origin = IKBones.GunTipTrans.position;

		Transform shot_instance = PrimaryWeapon.OnWeaponFire(
			shooting_origin,
			Actor.Factions.Player,
			raw_shooting_angle
			);

		//set the bullet
		Bullet shot_bullet = shot_instance.GetComponent<Bullet>();
		shot_bullet.SourceDamager = BattleSystemHub.CurrentDamager.Player;
		shot_bullet.ammoType = Ammo.DamageType.SkillWeapon;
		RequestActorEventContext ActorRequestCtx = new RequestActorEventContext(this);
		Notify<RequestActorEvent>(ActorRequestCtx);
		// Inside an active battle arena the bullet is told which colliders to ignore and aimed at
		// a predicted target; outside one it flies with no such setup.
		if (ActorRequestCtx.Act.BattleArena != null && ActorRequestCtx.Act.BattleArena.Active)
		{
			shot_bullet.IgnoreColliders.AddRange(ActorRequestCtx.Act.GetShotColliderIgnore());
			ActorRequestCtx.Act.BattleArena.CheckForColliderIgnore(shot_bullet, ActorRequestCtx.Act);
			shot_bullet.PredictTarget(ActorRequestCtx.Act.BattleArena);
		}

		ColtWeapon colt_weapon_ref = PrimaryWeapon as ColtWeapon;

		StartCoroutine(
			GunSmoke(colt_weapon_ref, shot_instance)
			);
		SpawnMuzzleFlash(colt_weapon_ref, shot_instance);
		if (colt_weapon_ref.CameraShakePreset != string.Empty)
		{
			ProCamera2DShake.Instance.ShakeUsingPreset(colt_weapon_ref.CameraShakePreset);
		}
		colt_weapon_ref.ShotSounds.PlaySound(PrimaryWeaponSoundSource);
		Notify<WeaponRecoilsEvent>(new EventContextBase(this));

		// Hands the bullet back through the context to whoever raised SkillShootEvent, then spends
		// one round and reports a change of -1.
		ctx.Shot = shot_bullet;
		WeaponInfo[PrimaryWeapon].CurrentAmmo--;
		Notify<PrimaryWeaponAmmoChangesEvent>(new WeaponAmmoChangesContext(
					this,
					WeaponInfo[PrimaryWeapon].CurrentAmmo,
					-1,
					PrimaryWeapon.MaxAmmo,
					SecondaryPlayerCharacterSystemHub.CharacterType.Jack
					)
				);
	}

	/// <summary>
	/// Each slot is equipped only when the context carries a weapon for it, so one event can change
	/// any mix of the three.
	/// </summary>
	private void OnEquipWeapon(EventContextBase context)
	{
		WeaponEventContext wp_ctx = context as WeaponEventContext;
		if (wp_ctx.Colt != null)
		{
			PickPrimaryWeapon(wp_ctx.Colt);
		}
		if (wp_ctx.Explosive != null)
		{
			PickExplosiveWeapon(wp_ctx.Explosive);
		}
		if (wp_ctx.Melee != null)
		{
			PickMeleeWeapon(wp_ctx.Melee);
		}
	}

	/// <summary>
	/// Restores the dynamite count from the checkpoint's respawn point and refills the primary gun
	/// fully, flagging the report as a full reload.
	/// </summary>
	private void OnLevelLoadFinish(EventContextBase context)
	{
		LoadFinishedEventContext load_end_ctx = context as LoadFinishedEventContext;
		if (ExplosiveWeapon != null)
		{
			WeaponInfo[ExplosiveWeapon].CurrentAmmo = load_end_ctx.CurrentCheckpoint.ChildRespawnPoint.CurrentCondition.CurrentDynamiteCount;
		}
		// The request is the sum of both deficits so ReloadWeapon can fill the magazine and push
		// the rest into reserve. Example: max 6/3, holding 2/1, asks for 4 + 2 = 6 and ends at
		// 6/3.
		int reload_count = ReloadWeapon(PrimaryWeapon, PrimaryWeapon.MaxAmmo - WeaponInfo[PrimaryWeapon].CurrentAmmo + PrimaryWeapon.MaxSecondaryAmmo - WeaponInfo[PrimaryWeapon].SecondaryAmmo);
		WeaponAmmoChangesContext ctx = new WeaponAmmoChangesContext(
					this,
					WeaponInfo[PrimaryWeapon].CurrentAmmo,
					reload_count,
					PrimaryWeapon.MaxAmmo,
					SecondaryPlayerCharacterSystemHub.CharacterType.Jack
					);
		ctx.FullReload = true;
		Notify<PrimaryWeaponAmmoChangesEvent>(ctx);
	}

	private void OnAmmoInfoRequest(EventContextBase context)
	{
		AmmoInfoEventContext ammo_info = context as AmmoInfoEventContext;
		ammo_info.PrimaryShotCount = WeaponInfo[PrimaryWeapon].CurrentAmmo;
		ammo_info.PrimaryWeapon = PrimaryWeapon;
		ammo_info.SecondaryAmmoCount = WeaponInfo[PrimaryWeapon].SecondaryAmmo;
		ammo_info.MaxSecondaryAmmo = PrimaryWeapon.MaxSecondaryAmmo;
		// -1 signals that no explosive weapon is equipped.
		ammo_info.DynamiteCount = ExplosiveWeapon != null ? WeaponInfo[ExplosiveWeapon].CurrentAmmo : -1;
		ammo_info.MaxPrimaryShot = PrimaryWeapon.MaxAmmo;
	}

	/// <summary>
	/// Leaves battle mode: drops the directive handlers, restores the input handlers and holsters
	/// the primary weapon while keeping its attachment visible.
	/// </summary>
	private void OnBattleEnd(EventContextBase context)
	{
		Unsubscribe<UnholsterDirectiveEvent>(UnholsterDirective);
		Unsubscribe<HolsterDirectiveEvent>(HolsterDirective);
		Unsubscribe<ShootDirectiveEvent>(ShootDirective);
		Unsubscribe<SecondaryShootDirective>(OnSecondaryDirective);
		Unsubscribe<ReloadDirectiveEvent>(OnReloadDirective);
		Unsubscribe<DynamiteReleaseEvent>(OnDynamiteDirective);
		Unsubscribe<BattleArenaAimingStartsEvent>(OnBattleArenaAim);
		SubscribeActionEvents();
		HolsterDirective(new WeaponDirectiveEventContext(this, WeaponDirectiveEventContext.WeaponTypes.PrimaryWeapon));
	}

	/// <summary>
	/// Enters battle mode: input handlers are removed first so player input cannot fire or reload
	/// alongside the directive events that now drive the weapons.
	/// </summary>
	private void OnBattleEntered(EventContextBase context)
	{
		UnsubscribeActionEvents();
		Subscribe<UnholsterDirectiveEvent>(UnholsterDirective);
		Subscribe<DynamiteReleaseEvent>(OnDynamiteDirective);
		Subscribe<HolsterDirectiveEvent>(HolsterDirective);
		Subscribe<ShootDirectiveEvent>(ShootDirective);
		Subscribe<SecondaryShootDirective>(OnSecondaryDirective);
		Subscribe<ReloadDirectiveEvent>(OnReloadDirective);
		Subscribe<BattleArenaAimingStartsEvent>(OnBattleArenaAim);
	}

	/// <summary>
	/// Completes a draw that UnholsterDirective deferred while a battle arena was active;
	/// DrawWeapon also clears BAUnholsterUnderway.
	/// </summary>
	private void OnBattleArenaAim(EventContextBase context)
	{
		DrawWeapon(PrimaryWeapon);
		Notify<DrawStartEvent>(new DrawStartContext(this, true));
	}

	/// <summary>
	/// Fires only when the gun is drawn and CanAttack allows it, and returns the spawned ammo
	/// through the context.
	/// </summary>
	private void ShootDirective(EventContextBase context)
	{

		WeaponDirectiveEventContext ctx = context as WeaponDirectiveEventContext;
		if (WeaponInfo[PrimaryWeapon].GunDrawn == true && WeaponInfo[PrimaryWeapon].CanAttack)
		{
			ctx.ShotBullet = PrimaryShoot();

			Notify<PrimaryWeaponAmmoChangesEvent>(new WeaponAmmoChangesContext(
					this,
					WeaponInfo[PrimaryWeapon].CurrentAmmo,
					-1,
					PrimaryWeapon.MaxAmmo,
					SecondaryPlayerCharacterSystemHub.CharacterType.Jack
					)
				);
		}
	}

	/// <summary>
	/// Fires one secondary volley when drawn and secondary ammo remains, then reports the reserve
	/// count with a change of -1.
	/// </summary>
	private void OnSecondaryDirective(EventContextBase context)
	{

		WeaponDirectiveEventContext ctx = context as WeaponDirectiveEventContext;
		if (WeaponInfo[PrimaryWeapon].GunDrawn == true && WeaponInfo[PrimaryWeapon].CanSecondaryAttack)
		{
			SecondaryShoot();
			Notify<SecondaryWeaponAmmoChangesEvent>(new WeaponAmmoChangesContext(
					this,
					WeaponInfo[PrimaryWeapon].SecondaryAmmo,
					-1,
					PrimaryWeapon.MaxSecondaryAmmo,
					SecondaryPlayerCharacterSystemHub.CharacterType.Jack
					)
				);
		}
	}

	/// <summary>
	/// Throws one stick and registers the spawned explosive so it can be tracked elsewhere.
	/// </summary>
	private void OnDynamiteDirective(EventContextBase context)
	{
		if (ExplosiveWeapon == null)
		{
			return;
		}

		Ammo dynamite_shot = ThrowDynamite();
		Notify<RegisterDynamiteEvent>(new DynamiteRegistryEventContext(this, dynamite_shot as ThrowableExplosiveAmmo)); ;

	}

	/// <summary>
	/// Puts the requested weapon type away and clears both drawn flags; melee and dynamite also
	/// send the events that end their own states.
	/// </summary>
	private void HolsterDirective(EventContextBase context)
	{
		WeaponDirectiveEventContext ctx = context as WeaponDirectiveEventContext;
		switch (ctx.Weapon)
		{
			case WeaponDirectiveEventContext.WeaponTypes.PrimaryWeapon:
				{
					// HolsterWeaponEvent is sent only if the gun was out or a battle-arena draw
					// was still pending, so no holster animation plays for a gun that never left.
					if (WeaponInfo[PrimaryWeapon].GunUnholstered || BAUnholsterUnderway)
					{
						Notify<HolsterWeaponEvent>(new EventContextBase(this));
					}

					// Passing false keeps the weapon_drawn attachment on, unlike the default.
					HolsterWeapon(PrimaryWeapon, false);

					WeaponInfo[PrimaryWeapon].GunDrawn = false;
					WeaponInfo[PrimaryWeapon].GunUnholstered = false;
					break;
				}
			case WeaponDirectiveEventContext.WeaponTypes.MeleeWeapon:
				{
					WeaponInfo[MeleeWeapon].GunDrawn = false;
					WeaponInfo[MeleeWeapon].GunUnholstered = false;
					Notify<MeleeStateExitDirectiveEvent>(new EventContextBase(this));

					break;
				}
			case WeaponDirectiveEventContext.WeaponTypes.ExplosiveWeapon:
				{
					if (ExplosiveWeapon == null)
						break;
					WeaponInfo[ExplosiveWeapon].GunDrawn = false;
					WeaponInfo[ExplosiveWeapon].GunUnholstered = false;
					Notify<DynamiteAimEndEvent>(new EventContextBase(this));
					break;
				}
		}

	}

	/// <summary>
	/// A request for a weapon that is already drawn does nothing. The primary gun is drawn at once
	/// outside a battle arena; inside one, only the aiming state is entered and the draw waits for
	/// OnBattleArenaAim.
	/// </summary>
	private void UnholsterDirective(EventContextBase context)
	{
		WeaponDirectiveEventContext ctx = context as WeaponDirectiveEventContext;
		switch (ctx.Weapon)
		{
			case WeaponDirectiveEventContext.WeaponTypes.PrimaryWeapon:
				{

					if (WeaponInfo[PrimaryWeapon].GunDrawn == true)
					{
						break;
					}

					if (PrimaryWeapon.UnholsterSound != null)
					{
						PrimaryWeaponSoundSource.PlayOneShot(PrimaryWeapon.UnholsterSound);
					}

					WeaponStateInfo info = WeaponInfo[PrimaryWeapon];

					if (BattleArenaInputController.Instance.CurrentBattleArena == null)
					{
						DrawWeapon(PrimaryWeapon);
						Notify<EnterAimingStateEvent>(new EventContextBase(this));
						Notify<DrawStartEvent>(new DrawStartContext(this, true));
					}
					else
					{
						Notify<EnterAimingStateEvent>(new EventContextBase(this));
						BAUnholsterUnderway = true;
					}
					break;
				}
			case WeaponDirectiveEventContext.WeaponTypes.MeleeWeapon:
				{

					if (WeaponInfo[MeleeWeapon].GunDrawn == true)
					{
						break;
					}

					WeaponInfo[MeleeWeapon].GunDrawn = true;
					WeaponInfo[MeleeWeapon].GunUnholstered = true;

					Notify<MeleeStateEnterDirectiveEvent>(new EventContextBase(this));

					break;
				}
			case WeaponDirectiveEventContext.WeaponTypes.ExplosiveWeapon:
				{
					if (ExplosiveWeapon == null || WeaponInfo[ExplosiveWeapon].GunDrawn)
						break;

					WeaponInfo[ExplosiveWeapon].GunDrawn = true;
					WeaponInfo[ExplosiveWeapon].GunUnholstered = true;
					Notify<DynamiteAimStartEvent>(new EventContextBase(this));

					break;
				}
		}

	}

	/// <summary>
	/// Turns input handling off while a skill is active and back on when it ends.
	/// </summary>
	private void OnSkillAiming(EventContextBase context)
	{
		SkillUsedEventContext ctx = context as SkillUsedEventContext;
		if (ctx.Active == true)
		{
			UnsubscribeActionEvents();
		}
		else
		{
			SubscribeActionEvents();
		}
	}

	/// <summary>
	/// Fires the bullet of a hip shot; HipShot itself only prepares the pose.
	/// </summary>
	private void OnHipShot(EventContextBase context)
	{
		HipShotShoots();
	}

	/// <summary>
	/// Fills the context only for slots that hold a weapon, leaving the others as the caller set
	/// them.
	/// </summary>
	private void OnWeaponRequest(EventContextBase context)
	{
		WeaponInfoRequestEventContext ctx = context as WeaponInfoRequestEventContext;
		if (PrimaryWeapon != null)
		{
			ctx.Primary = WeaponInfo[PrimaryWeapon];
		}
		if (ExplosiveWeapon != null)
		{
			ctx.Explosive = WeaponInfo[ExplosiveWeapon];
		}
		if (MeleeWeapon != null)
		{
			ctx.Melee = WeaponInfo[MeleeWeapon];
		}
	}

	private void OnFacingChanges(EventContextBase context)
	{
		FacingRight = (context as FacingChangesContext).FacingRight;
	}

	private void OnPrimaryWeaponShoots(EventContextBase context)
	{
		// && binds tighter than ||, so this returns when the action layer is outside the allowed
		// set or when the movement layer is Sprint, DodgeSlide, Hanging or PullingUp.
		if (CurrentState[1] != PlayerStateSystemHub.StateNames.Idle
			&& CurrentState[1] != PlayerStateSystemHub.StateNames.Aiming
			&& CurrentState[1] != PlayerStateSystemHub.StateNames.HipShot
			&& CurrentState[1] != PlayerStateSystemHub.StateNames.Reloading
			&& CurrentState[1] != PlayerStateSystemHub.StateNames.InCoverAiming
			|| CurrentState[0] == PlayerStateSystemHub.StateNames.Sprint
			|| CurrentState[0] == PlayerStateSystemHub.StateNames.DodgeSlide
			|| CurrentState[0] == PlayerStateSystemHub.StateNames.Hanging
			|| CurrentState[0] == PlayerStateSystemHub.StateNames.PullingUp
			)
		{
			return;
		}

		WeaponStateInfo weapon = WeaponInfo[PrimaryWeapon];

		if (weapon == null)
		{
			return;
		}

		// A holstered gun with ammo starts a hip shot, a drawn gun with ammo fires an aimed shot,
		// and an empty gun with a positive MaxAmmo only plays the dry-fire sound.
		if (weapon.GunDrawn == false && weapon.CanAttack == true)
		{
			HipShot();
		}
		else if (weapon.GunDrawn == true && weapon.CanAttack == true)
		{
			PrimaryShoot();
			Notify<PrimaryWeaponAmmoChangesEvent>(new WeaponAmmoChangesContext(
					this,
					WeaponInfo[PrimaryWeapon].CurrentAmmo,
					-1,
					PrimaryWeapon.MaxAmmo,
					SecondaryPlayerCharacterSystemHub.CharacterType.Jack
					)
				);
		}
		else if (weapon.CurrentAmmo == 0 && PrimaryWeapon.MaxAmmo > 0)
		{
			(PrimaryWeapon as ColtWeapon).DryFireSounds.PlaySound(PrimaryWeaponSoundSource);
		}
	}

	/// <summary>
	/// Allowed only while the movement layer is Idle, Crouch, Walk or InCover; other states ignore
	/// the draw input.
	/// </summary>
	private void OnDrawWeapon(EventContextBase context)
	{
		if (CurrentState[0] != PlayerStateSystemHub.StateNames.Idle
			&& CurrentState[0] != PlayerStateSystemHub.StateNames.Crouch
			&& CurrentState[0] != PlayerStateSystemHub.StateNames.Walk
			&& CurrentState[0] != PlayerStateSystemHub.StateNames.InCover
			)
		{
			return;
		}

		if (PrimaryWeapon.UnholsterSound != null)
		{
			PrimaryWeaponSoundSource.PlayOneShot(PrimaryWeapon.UnholsterSound);
		}

		WeaponStateInfo info = WeaponInfo[PrimaryWeapon];

		DrawWeapon(PrimaryWeapon);
		Notify<EnterAimingStateEvent>(new EventContextBase(this));
		Notify<DrawStartEvent>(new DrawStartContext(this));
	}

	/// <summary>
	/// Sets GunDrawn again when the draw animation reports it has finished.
	/// </summary>
	private void OnDrawWeaponCompletes(EventContextBase context)
	{
		WeaponInfo[PrimaryWeapon].GunDrawn = true;
	}

	/// <summary>
	/// Same steps as the primary branch of HolsterDirective, minus the battle-arena pending check.
	/// </summary>
	private void OnHolsterWeapon(EventContextBase context)
	{
		if (WeaponInfo[PrimaryWeapon].GunUnholstered)
		{
			Notify<HolsterWeaponEvent>(new EventContextBase(this));
		}

		HolsterWeapon(PrimaryWeapon, false);

		WeaponInfo[PrimaryWeapon].GunDrawn = false;
		WeaponInfo[PrimaryWeapon].GunUnholstered = false;
	}

	/// <summary>
	/// On respawn the primary gun is refilled in full and the dynamite count is reset from the
	/// active respawn point.
	/// </summary>
	private void OnRespawnStarts(EventContextBase context)
	{
		RespawnEventContext respawn = context as RespawnEventContext;
		int reload_count = ReloadWeapon(PrimaryWeapon, PrimaryWeapon.MaxAmmo - WeaponInfo[PrimaryWeapon].CurrentAmmo + PrimaryWeapon.MaxSecondaryAmmo - WeaponInfo[PrimaryWeapon].SecondaryAmmo);
		SetDynamiteAmount(respawn.CurrentlyActiveRespawnPoint.CurrentCondition.CurrentDynamiteCount);
		Notify<PrimaryWeaponAmmoChangesEvent>(new WeaponAmmoChangesContext(
				this,
				WeaponInfo[PrimaryWeapon].CurrentAmmo,
				reload_count,
				PrimaryWeapon.MaxAmmo,
				SecondaryPlayerCharacterSystemHub.CharacterType.Jack
				)
			);
	}

	/// <summary>
	/// Stores the new two-layer state, then applies its side effects in order: releasing the reload
	/// block, showing the drawn weapon when aiming, cancelling a pending hip-shot holster and
	/// finally asking for a holster when movement no longer allows a drawn gun.
	/// </summary>
	private void OnPlayerStateChanges(EventContextBase context)
	{
		PlayerStateChangesContext ctx = context as PlayerStateChangesContext;
		CurrentState = ctx.CurrentState;

		// Leaving the Reloading action state always lifts ReloadBlock.
		if (CurrentState[1] != PlayerStateSystemHub.StateNames.Reloading)
		{
			ReloadBlock = false;
		}

		if (CurrentState[1] == PlayerStateSystemHub.StateNames.Aiming)
		{
			Notify<SetAttachmentEvent>(new SpineAttachmentEventContext(this, "weapon_drawn", PrimaryWeapon.AttachmentName));
		}

		// If the player moves into anything other than Idle or Walk while the gun is still out
		// from a hip shot (and is not aiming or using a skill), the holster timer is stopped and
		// the gun is put away at once.
		if (HipShotHolsterCoroutine != null
			&& CurrentState[0] != PlayerStateSystemHub.StateNames.Idle
			&& CurrentState[0] != PlayerStateSystemHub.StateNames.Walk
			&& CurrentState[1] != PlayerStateSystemHub.StateNames.Aiming
			&& CurrentState[1] != PlayerStateSystemHub.StateNames.UsingSkill
			&& WeaponInfo[PrimaryWeapon].GunUnholstered
			)
		{
			StopCoroutine(HipShotHolsterCoroutine);
			IKBones.WeaponSlotBone.mode = Spine.Unity.SkeletonUtilityBone.Mode.Follow;
			Notify<HolsterWeaponEvent>(new EventContextBase(this));
			Notify<DisableAttachmentSlotEvent>(new SpineAttachmentEventContext(this, "weapon_drawn"));
			WeaponInfo[PrimaryWeapon].GunUnholstered = false;
		}

		// Cover states count as Idle in the movement layer so the holster check below does not put
		// the gun away while in cover.
		if (CurrentState[1] == PlayerStateSystemHub.StateNames.InCoverAiming || CurrentState[1] == PlayerStateSystemHub.StateNames.InCover)
		{
			CurrentState[0] = PlayerStateSystemHub.StateNames.Idle;
		}

		// InputHolsterWeaponEvent reaches OnHolsterWeapon only while action events are subscribed.
		if (CurrentState[0] != PlayerStateSystemHub.StateNames.Idle
			&& CurrentState[0] != PlayerStateSystemHub.StateNames.Crouch
			&& CurrentState[0] != PlayerStateSystemHub.StateNames.Walk
			&& CurrentState[0] != PlayerStateSystemHub.StateNames.InCover
			&& WeaponInfo[PrimaryWeapon].GunUnholstered
			)
		{
			Notify<InputHolsterWeaponEvent>(new EventContextBase(this));
		}
	}
	/// <summary>
	/// Starts a timed reload when the gun is not full, input is not blocked and both state layers
	/// allow it.
	/// </summary>
	private void OnReloadPrimaryInput(EventContextBase context)
	{
		// Reload is refused only when both the magazine and the reserve are full.
		if (WeaponInfo[PrimaryWeapon].CurrentAmmo >= PrimaryWeapon.MaxAmmo && WeaponInfo[PrimaryWeapon].SecondaryAmmo >= PrimaryWeapon.MaxSecondaryAmmo
			|| ReloadBlock)
			return;

		if (CurrentState[1] != PlayerStateSystemHub.StateNames.Idle
			&& CurrentState[1] != PlayerStateSystemHub.StateNames.Aiming
			&& CurrentState[1] != PlayerStateSystemHub.StateNames.Reloading
			&& CurrentState[1] != PlayerStateSystemHub.StateNames.HipShot
			&& CurrentState[1] != PlayerStateSystemHub.StateNames.InCover
			)
			return;

		if (CurrentState[0] == PlayerStateSystemHub.StateNames.Idle
			|| CurrentState[0] == PlayerStateSystemHub.StateNames.Crouch
			|| CurrentState[0] == PlayerStateSystemHub.StateNames.Walk
			)
		{
			// One round is added immediately, and ReloadDelay then sends ReloadEndsEvent after
			// ReloadDuration; any earlier reload timer is stopped so only one end event fires.
			Notify<ReloadStartsEvent>(new EventContextBase(this));
			if (ReloadCoroutine != null)
			{
				StopCoroutine(ReloadCoroutine);
			}
			//force the reload immediately
			OnReloadPrimaryComplete(context);
			ReloadCoroutine = StartCoroutine(ReloadDelay(ReloadDuration));
		}
	}

	/// <summary>
	/// Adds a single round. Example with max 6/3: at 5 rounds it gives 6 and reports +1; at 6
	/// rounds with a 2 reserve the extra round goes to reserve (3) and the report is 0.
	/// </summary>
	private void OnReloadPrimaryComplete(EventContextBase context)
	{
		int reload_count = ReloadWeapon(PrimaryWeapon, 1);
		ReloadBlock = false;
		Notify<PrimaryWeaponAmmoChangesEvent>(new WeaponAmmoChangesContext(
				this,
				WeaponInfo[PrimaryWeapon].CurrentAmmo,
				reload_count,
				PrimaryWeapon.MaxAmmo,
				SecondaryPlayerCharacterSystemHub.CharacterType.Jack
				)
			);
	}

	private void OnRelaodAnimationFinish(EventContextBase context)
	{
	}

	/// <summary>
	/// Battle-mode reload: refills magazine and reserve in one step with no timer.
	/// </summary>
	private void OnReloadDirective(EventContextBase context)
	{

		int reload_count = ReloadWeapon(PrimaryWeapon, PrimaryWeapon.MaxAmmo - WeaponInfo[PrimaryWeapon].CurrentAmmo + PrimaryWeapon.MaxSecondaryAmmo - WeaponInfo[PrimaryWeapon].SecondaryAmmo);
		Notify<PrimaryWeaponAmmoChangesEvent>(new WeaponAmmoChangesContext(
				this,
				WeaponInfo[PrimaryWeapon].CurrentAmmo,
				reload_count,
				PrimaryWeapon.MaxAmmo,
				SecondaryPlayerCharacterSystemHub.CharacterType.Jack
				)
			);
	}

	/// <summary>
	/// Marks the gun as purchased and makes it primary; a gun with no entry gets a fresh full
	/// state, an existing entry only has its magazine refilled.
	/// </summary>
	public void PickPrimaryWeapon(ColtWeapon weapon)
	{
		if (PrimaryWeapon != null
			&& PrimaryWeapon != weapon)
		{
			WeaponInfo.Remove(weapon);
		}
		weapon.Purchased = true;
		PrimaryWeapon = weapon;

		// The reserve of an existing entry is left as it was.
		if (!WeaponInfo.ContainsKey(weapon))
		{
			WeaponInfo.Add(PrimaryWeapon, new WeaponStateInfo(PrimaryWeapon));
		}
		else
		{
			WeaponInfo[weapon].CurrentAmmo = weapon.MaxAmmo;
		}
	}

	/// <summary>
	/// A melee weapon that already has an entry keeps its previous state.
	/// </summary>
	public void PickMeleeWeapon(MeleeWeaponBasic weapon)
	{
		if (MeleeWeapon != null
			&& MeleeWeapon != weapon)
		{
			WeaponInfo.Remove(weapon);
		}

		MeleeWeapon = weapon;
		if (!WeaponInfo.ContainsKey(MeleeWeapon))
		{
			WeaponInfo.Add(MeleeWeapon, new WeaponStateInfo(MeleeWeapon));
		}
	}

	/// <summary>
	/// Picking the current dynamite weapon again refills it to MaxAmmo and stops there; a different
	/// weapon replaces the old entry with a fresh one; with none held, the new weapon is added.
	/// </summary>
	public void PickExplosiveWeapon(DynamiteWeaponBasic weapon)
	{
		if (ExplosiveWeapon != null
			&& ExplosiveWeapon != weapon)
		{
			WeaponInfo.Remove(ExplosiveWeapon);
		}
		else if (ExplosiveWeapon != null
			&& ExplosiveWeapon == weapon)
		{
			WeaponInfo[weapon].CurrentAmmo = weapon.MaxAmmo;
			return;
		}

		ExplosiveWeapon = weapon;
		WeaponInfo.Add(weapon, new WeaponStateInfo(weapon));
	}

	/// <summary>
	/// Fires every projectile returned by OnSecondaryFire from the gun tip in one volley, with the
	/// same spread as PrimaryShoot, and spends one reserve unit per volley. No muzzle flash or
	/// smoke is spawned here.
	/// </summary>
	public void SecondaryShoot()
	{
		float aiming_angle = AimControl.AimingAngle;
		aiming_angle += UnityEngine.Random.Range(-AimControl.AccuracyAngle, AimControl.AccuracyAngle);
		Quaternion shooting_angle = Quaternion.Euler(0f, 0f, FacingRight ? aiming_angle : 180f - aiming_angle);

		PointAttachmentEventContext PointRequestCtx = new PointAttachmentEventContext(this, PrimaryWeapon.AimAttachmentName);
		Notify<GetPointAttachmentEvent>(PointRequestCtx);

		IKBones.GunTipTrans.localPosition = new Vector3(PointRequestCtx.Attachment.X, PointRequestCtx.Attachment.Y, 0);
		Vector3 packetPosition = IKBones.GunTipTrans.position;

		Transform[] shot_instance = PrimaryWeapon.OnSecondaryFire(
			packetPosition, 
			Actor.Factions.Player, 
			shooting_angle
			);

		RequestActorEventContext ActorRequestCtx = new RequestActorEventContext(this);
		Notify<RequestActorEvent>(ActorRequestCtx);
		for (var i = 0; i < shot_instance.Length; i++)
		{
			Bullet shot = shot_instance[i].GetComponent<Bullet>();
			shot.SourceDamager = BattleSystemHub.CurrentDamager.Player;
			// Every projectile in the volley reports its destruction to the player's
			// MultipleShotHit.
			shot.OnShotDestroy = ActorRequestCtx.Player.MultipleShotHit;
			if (ActorRequestCtx.Act.BattleArena != null && ActorRequestCtx.Act.BattleArena.Active)
			{
				shot.IgnoreColliders.AddRange(ActorRequestCtx.Act.GetShotColliderIgnore());
				ActorRequestCtx.Act.BattleArena.CheckForColliderIgnore(shot, ActorRequestCtx.Act);
				shot.PredictTarget(ActorRequestCtx.Act.BattleArena);
			}
		}

		ColtWeapon colt_weapon_ref = PrimaryWeapon as ColtWeapon;
		if (colt_weapon_ref.CameraShakePreset != string.Empty)
		{
			ProCamera2DShake.Instance.ShakeUsingPreset(colt_weapon_ref.CameraShakePreset);
		}
		colt_weapon_ref.ShotSounds.PlaySound(PrimaryWeaponSoundSource);
		Notify<WeaponRecoilsEvent>(new EventContextBase(this));

		WeaponInfo[PrimaryWeapon].SecondaryAmmo--;
	}

	/// <summary>
	/// Fires one aimed round from the gun tip with random spread, sets up arena collision and
	/// targeting, plays effects and spends one round. The caller sends the ammo-change event.
	/// </summary>
	public Ammo PrimaryShoot()
	{
		float aiming_angle = AimControl.AimingAngle;
		// Spread example: aiming 30 with AccuracyAngle 5 picks between 25 and 35; facing left maps
		// that to between 145 and 155.
		aiming_angle += UnityEngine.Random.Range(-AimControl.AccuracyAngle, AimControl.AccuracyAngle);
		Debug.Log("Shoot angle : " + aiming_angle.ToString("0.0000"));
		Debug.Log("Aim angle :" +
			(AimControl.AimingAngle
			+ AimControl.AccuracyAngle
			+ AimControl.EffectAngle)
			.ToString("0.0000")
			+ " - AccuracyAngle : "
			+ AimControl.AccuracyAngle.ToString("0.0000")
			+ "; Effect angle : "
			+ AimControl.EffectAngle.ToString("0.0000"));
		Quaternion shooting_angle = Quaternion.Euler(0f, 0f, FacingRight ? aiming_angle : 180f - aiming_angle);

		PointAttachmentEventContext PointRequestCtx = new PointAttachmentEventContext(this, PrimaryWeapon.AimAttachmentName);
		Notify<GetPointAttachmentEvent>(PointRequestCtx);

		IKBones.GunTipTrans.localPosition = new Vector3(PointRequestCtx.Attachment.X, PointRequestCtx.Attachment.Y, 0);
		Vector3 packetPosition = IKBones.GunTipTrans.position;

		Transform shot_instance = PrimaryWeapon.OnWeaponFire(
			packetPosition,
			Actor.Factions.Player,
			shooting_angle
			);

		Ammo shot = shot_instance.GetComponent<Ammo>();

		shot.SourceDamager = BattleSystemHub.CurrentDamager.Player;

		RequestActorEventContext ActorRequestCtx = new RequestActorEventContext(this);
		Notify<RequestActorEvent>(ActorRequestCtx);
		if (ActorRequestCtx.Act.BattleArena != null && ActorRequestCtx.Act.BattleArena.Active)
		{
			shot.IgnoreColliders.AddRange(ActorRequestCtx.Act.GetShotColliderIgnore());
			ActorRequestCtx.Act.BattleArena.CheckForColliderIgnore(shot, ActorRequestCtx.Act);
			shot.PredictTarget(ActorRequestCtx.Act.BattleArena);
		}

		ColtWeapon colt_weapon_ref = PrimaryWeapon as ColtWeapon;

		StartCoroutine(
			GunSmoke(colt_weapon_ref, shot_instance)
			);
		SpawnMuzzleFlash(colt_weapon_ref, shot_instance);
		if (colt_weapon_ref.CameraShakePreset != string.Empty)
		{
			ProCamera2DShake.Instance.ShakeUsingPreset(colt_weapon_ref.CameraShakePreset);
		}
		colt_weapon_ref.ShotSounds.PlaySound(PrimaryWeaponSoundSource);
		Notify<WeaponRecoilsEvent>(new EventContextBase(this));

		// The round is spent after all effects start; callers read CurrentAmmo afterwards for
		// their change reports.
		WeaponInfo[PrimaryWeapon].CurrentAmmo--;

		return shot;
	}

	/// <summary>
	/// Fires the bullet of a hip shot at a random angle between HipshotMinAngle and
	/// HipshotMaxAngle, or plays the dry-fire sound when the magazine is empty.
	/// </summary>
	public void HipShotShoots()
	{
		ColtWeapon colt_weapon_ref = PrimaryWeapon as ColtWeapon;
		WeaponStateInfo info = WeaponInfo[colt_weapon_ref];

		if (info.CurrentAmmo > 0)
		{
			float random_angle = UnityEngine.Random.Range(HipshotMinAngle, HipshotMaxAngle);
			// Hip shots turn the angle by 180 instead of mirroring it: 10 degrees facing left
			// becomes 190, whereas aimed shots would give 170.
			Quaternion shooting_angle = Quaternion.Euler(0f, 0f, FacingRight ? random_angle : random_angle + 180f);

			PointAttachmentEventContext PointRequestCtx = new PointAttachmentEventContext(this, colt_weapon_ref.AimAttachmentName);
			// The attachment is set before it is read, so the point lookup uses the hip-shot pose;
			// the gun tip is moved only if an attachment came back.
			Notify<SetPointAttachementEvent>(PointRequestCtx);
			Notify<GetPointAttachmentEvent>(PointRequestCtx);

			if (PointRequestCtx.Attachment != null)
			{
				Debug.Log("Setting attachment to " + PointRequestCtx.Attachment.X.ToString("0.00") + " , " + PointRequestCtx.Attachment.Y.ToString("0.00"));
				IKBones.GunTipTrans.localPosition = new Vector3(PointRequestCtx.Attachment.X, PointRequestCtx.Attachment.Y, 0);
			}
			Vector3 packetPosition = IKBones.GunTipTrans.position;

			Transform shot_instance = PrimaryWeapon.OnWeaponFire(
				packetPosition,
				Actor.Factions.Player,
				shooting_angle
				);

			info.CurrentAmmo--;

			Ammo shot = shot_instance.GetComponent<Ammo>();
			shot.SourceDamager = BattleSystemHub.CurrentDamager.Player;

			SpawnMuzzleFlash(colt_weapon_ref, shot_instance);
			StartCoroutine(
				GunSmoke(colt_weapon_ref, shot_instance)
				);
			Notify<PrimaryWeaponAmmoChangesEvent>(new WeaponAmmoChangesContext(
					this,
					WeaponInfo[PrimaryWeapon].CurrentAmmo,
					-1,
					PrimaryWeapon.MaxAmmo,
					SecondaryPlayerCharacterSystemHub.CharacterType.Jack
					)
				);
			if (colt_weapon_ref.CameraShakePreset != string.Empty)
			{
				ProCamera2DShake.Instance.ShakeUsingPreset(colt_weapon_ref.CameraShakePreset);
			}
			colt_weapon_ref.ShotSounds.PlaySound(PrimaryWeaponSoundSource);
		}
		else
		{
			colt_weapon_ref.DryFireSounds.PlaySound(PrimaryWeaponSoundSource);
		}
	}

	/// <summary>
	/// Prepares a hip shot while walking or idle: the weapon bone is switched to Override with zero
	/// rotation, the weapon attachment is shown and HipShotEvent is sent. The bullet comes later
	/// through HipShotShootsEvent.
	/// </summary>
	public void HipShot()
	{
		if (CurrentState[0] != PlayerStateSystemHub.StateNames.Walk && CurrentState[0] != PlayerStateSystemHub.StateNames.Idle)
		{
			return;
		}

		// Override mode lets this script drive the weapon bone instead of following the animation,
		// until HipShotHolster or a state change switches it back to Follow.
		IKBones.WeaponSlotBone.mode = Spine.Unity.SkeletonUtilityBone.Mode.Override;
		IKBones.WeaponSlotBone.transform.localRotation = Quaternion.Euler(0, 0, 0);

		WeaponStateInfo info = WeaponInfo[PrimaryWeapon];
		info.GunUnholstered = true;
		Notify<SetAttachmentEvent>(new SpineAttachmentEventContext(this, "weapon_drawn", PrimaryWeapon.AttachmentName));

		PointAttachmentEventContext PointRequestCtx = new PointAttachmentEventContext(this, PrimaryWeapon.AimAttachmentName);
		Notify<GetPointAttachmentEvent>(PointRequestCtx);
		if (PointRequestCtx.Attachment != null)
		{
			IKBones.GunTipTrans.localPosition = new Vector3(PointRequestCtx.Attachment.X, PointRequestCtx.Attachment.Y, 0);
		}

		Notify<HipShotEvent>(new EventContextBase(this));

		// Each hip shot restarts the 2-second timer, so rapid shots keep the gun out until 2
		// seconds after the last one.
		if (HipShotHolsterCoroutine == null)
		{
			HipShotHolsterCoroutine = StartCoroutine(HipShotHolster(2f));
		}
		else
		{
			StopCoroutine(HipShotHolsterCoroutine);
			HipShotHolsterCoroutine = StartCoroutine(HipShotHolster(2f));
		}
	}

	/// <summary>
	/// Throws one stick from AimControl's dynamite origin with no random spread, adds the skill's
	/// fuse, radius and damage bonuses to the spawned explosive and spends one stick.
	/// </summary>
	private Ammo ThrowDynamite()
	{
		// 180 + -1 * angle is the same mirror as 180 - angle in the gun code.
		Quaternion shooting_angle = Quaternion.Euler(0, 0, FacingRight ? AimControl.AimingAngle : 180f + -1 * AimControl.AimingAngle);

		Transform shot_instance = ExplosiveWeapon.OnWeaponFire(
			AimControl.DynamiteOriginPoint,
			Actor.Factions.Player,
			shooting_angle,
			false
			);

		ThrowableExplosiveAmmo dynamite_shot = shot_instance.GetComponent<ThrowableExplosiveAmmo>();
		dynamite_shot.SourceDamager = BattleSystemHub.CurrentDamager.Player;
		dynamite_shot.ExplosionDelay += ShortFuseSkill.GetValI("delay");
		dynamite_shot.Damager.Radius += ShortFuseSkill.GetValF("explosion_radius");
		dynamite_shot.Damage += ShortFuseSkill.GetValI("explosive_damage");

		WeaponInfo[ExplosiveWeapon].CurrentAmmo--;

		return dynamite_shot;
	}

	/// <summary>
	/// Adds count rounds to the magazine, moves any overflow into the reserve up to its maximum and
	/// returns the rounds actually added to the magazine. Example, max 6/3, holding 2/1, count 6:
	/// total 8 overflows by 2, reserve becomes 3, magazine 6, return 4.
	/// </summary>
	private int ReloadWeapon(WeaponBase weapon, int count)
	{
		int total = WeaponInfo[weapon].CurrentAmmo + count;
		int to_secondary = 0;
		if (total > weapon.MaxAmmo)
		{
			to_secondary = total - weapon.MaxAmmo;
			if (WeaponInfo[weapon].SecondaryAmmo + to_secondary > weapon.MaxSecondaryAmmo)
			{
				to_secondary = weapon.MaxSecondaryAmmo - WeaponInfo[weapon].SecondaryAmmo;
			}
			total = weapon.MaxAmmo;
		}

		// The overflow can only turn negative when the reserve already holds more than its
		// maximum; clamping stops the reserve from being lowered here.
		if (to_secondary < 0)
		{
			to_secondary = 0;
		}

		int ammo_gain = total - WeaponInfo[weapon].CurrentAmmo;

		WeaponInfo[weapon].CurrentAmmo = total;
		WeaponInfo[weapon].SecondaryAmmo += to_secondary;

		if (to_secondary > 0)
		{
			Notify<SecondaryWeaponAmmoChangesEvent>(new WeaponAmmoChangesContext(
				this,
				WeaponInfo[weapon].SecondaryAmmo,
				to_secondary,
				weapon.MaxSecondaryAmmo,
				SecondaryPlayerCharacterSystemHub.CharacterType.Jack
				)
			);
		}

		// The weapon is told about the magazine gain only; reserve gains are reported through the
		// event above.
		weapon.OnReload(ammo_gain);
		return ammo_gain;
	}

	private void HolsterDynamite()
	{
		WeaponInfo[ExplosiveWeapon].GunUnholstered = false;
		Subscribe<PrimaryWeaponShootsEvent>(OnPrimaryWeaponShoots);
		Subscribe<InputReloadEvent>(OnReloadPrimaryInput);
		Subscribe<InputDrawWeaponEvent>(OnDrawWeapon);
		Subscribe<DrawCompleteEvent>(OnDrawWeaponCompletes);

		Notify<DynamiteAimEndEvent>(new EventContextBase(this));
	}

	/// <summary>
	/// Ignored when no explosive weapon is equipped.
	/// </summary>
	public void SetDynamiteAmount(int amount)
	{
		if (ExplosiveWeapon == null)
		{
			return;
		}
		WeaponInfo[ExplosiveWeapon].CurrentAmmo = amount;
	}

	/// <summary>
	/// Adds the input-driven handlers that are active outside battle or skill use.
	/// </summary>
	public void SubscribeActionEvents()
	{
		if (ActionEventsSubscribed == false)
		{
			Subscribe<PrimaryWeaponShootsEvent>(OnPrimaryWeaponShoots);
			Subscribe<HipShotShootsEvent>(OnHipShot);
			Subscribe<InputDrawWeaponEvent>(OnDrawWeapon);
			Subscribe<DrawCompleteEvent>(OnDrawWeaponCompletes);
			Subscribe<InputHolsterWeaponEvent>(OnHolsterWeapon);
			Subscribe<InputReloadEvent>(OnReloadPrimaryInput);
			Subscribe<ReloadAnimationFinishesEvent>(OnRelaodAnimationFinish);

			ActionEventsSubscribed = true;
		}
	}

	public void UnsubscribeActionEvents()
	{
		if (ActionEventsSubscribed == true)
		{
			Unsubscribe<PrimaryWeaponShootsEvent>(OnPrimaryWeaponShoots);
			Unsubscribe<HipShotShootsEvent>(OnHipShot);
			Unsubscribe<InputDrawWeaponEvent>(OnDrawWeapon);
			Unsubscribe<DrawCompleteEvent>(OnDrawWeaponCompletes);
			Unsubscribe<InputHolsterWeaponEvent>(OnHolsterWeapon);
			Unsubscribe<InputReloadEvent>(OnReloadPrimaryInput);
			Unsubscribe<ReloadAnimationFinishesEvent>(OnRelaodAnimationFinish);

			ActionEventsSubscribed = false;
		}
	}

	/// <summary>
	/// Marks the weapon drawn and out and shows its weapon_drawn attachment; a weapon with no entry
	/// in WeaponInfo is ignored.
	/// </summary>
	public void DrawWeapon(WeaponBase weapon)
	{
		if (!WeaponInfo.ContainsKey(weapon))
		{
			return;
		}
		WeaponInfo[weapon].GunDrawn = true;
		WeaponInfo[weapon].GunUnholstered = true;
		BAUnholsterUnderway = false;

		Notify<SetAttachmentEvent>(new SpineAttachmentEventContext(this, "weapon_drawn", weapon.AttachmentName));
	}

	/// <summary>
	/// Clears GunDrawn but leaves GunUnholstered to the caller; the attachment is hidden only when
	/// turnOffAttachment is true.
	/// </summary>
	public void HolsterWeapon(WeaponBase weapon, bool turnOffAttachment = true)
	{
		if (!WeaponInfo.ContainsKey(weapon))
		{
			return;
		}
		BAUnholsterUnderway = false;
		WeaponInfo[weapon].GunDrawn = false;

		if (turnOffAttachment == true)
		{
			Notify<DisableAttachmentSlotEvent>(new SpineAttachmentEventContext(this, "weapon_drawn"));
		}
	}

	/// <summary>
	/// Looks for the slot by lowercasing each slot's name and comparing it with slotName unchanged,
	/// so slotName must be lowercase to match; attachment names are compared with both sides
	/// lowercased.
	/// </summary>
	private void TurnOnAttachement(string slotName, string attachmentName)
	{
		Skeleton skeleton = IKBones.SkeletonUtility.skeletonRenderer.Skeleton;
		Slot dynamicSlot = null;
		List<Attachment> dynamicAttachments = new List<Attachment>();

		// Falls back to the skeleton data's default skin when the skeleton has no skin set.
		Skin skin = skeleton.Skin ?? this.IKBones.SkeletonUtility.skeletonRenderer.skeletonDataAsset.GetSkeletonData(true).DefaultSkin;

		for (int i = 0; i < skeleton.Slots.Count; i++)
		{
			// Attachments are collected for every matching slot, but the last match is the slot
			// that receives the attachment.
			if (skeleton.Slots.Items[i].Data.name.ToLower().Equals(slotName))
			{
				dynamicSlot = skeleton.Slots.Items[i];
				skin.FindAttachmentsForSlot(i, dynamicAttachments);
			}
		}

		if (dynamicSlot == null)
		{
			LogError("No " + slotName + " slot found. Cannot proceed.");
			return;
		}

		for (int i = 0; i < dynamicAttachments.Count; i++)
		{
			if (attachmentName.ToLower().Equals(dynamicAttachments[i].Name.ToLower()))
			{
				dynamicSlot.Attachment = dynamicAttachments[i];
			}
		}
	}

	/// <summary>
	/// Clears the attachment of the slot whose lowercased name equals slotName, or logs an error
	/// when there is none.
	/// </summary>
	private void TurnOffAttachment(string slotName)
	{
		Skeleton skeleton = IKBones.SkeletonUtility.skeletonRenderer.Skeleton;
		Slot dynamicSlot = null;

		for (int i = 0; i < skeleton.Slots.Count; i++)
		{
			if (skeleton.Slots.Items[i].Data.name.ToLower().Equals(slotName))
			{
				dynamicSlot = skeleton.Slots.Items[i];
			}
		}

		if (dynamicSlot == null)
		{
			LogError("No " + slotName + " slot found. Cannot proceed.");
			return;
		}

		dynamicSlot.Attachment = null;
	}

	/// <summary>
	/// Stops any pending hip-shot holster, returns the weapon bone to Follow and marks the gun as
	/// put away, without sending a holster event.
	/// </summary>
	private void InteruptHipShotAndReloadStates()
	{
		if (HipShotHolsterCoroutine != null)
		{
			StopCoroutine(HipShotHolsterCoroutine);
		}
		IKBones.WeaponSlotBone.mode = Spine.Unity.SkeletonUtilityBone.Mode.Follow;

		WeaponInfo[PrimaryWeapon].GunUnholstered = false;
	}

	/// <summary>
	/// Places a one-shot flash at the gun tip, rotated like the shot and parented under the dynamic
	/// objects holder, and lets it destroy itself after its animation; callers must have set the
	/// gun tip first.
	/// </summary>
	private void SpawnMuzzleFlash(ColtWeapon weapon, Transform shotInstance)
	{
		if (weapon.MuzzleFlashPrefab == null)
		{
			return;
		}
		GameObject muzzleFlashInstance = Instantiate(weapon.MuzzleFlashPrefab);
		muzzleFlashInstance.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;

		muzzleFlashInstance.transform.position = IKBones.GunTipTrans.position;
		muzzleFlashInstance.transform.rotation = shotInstance.rotation;
		DestroyOnAnimationComplete script = muzzleFlashInstance.GetComponent<DestroyOnAnimationComplete>();
		script.AnimationName = weapon.MuzzleFlashAnimation;
		script.Play();
	}

	/// <summary>
	/// Spawns a smoke animation at the gun tip, rotated like the shot, and destroys it when its
	/// animation completes. There is no yield after the checks, so the whole body runs within the
	/// StartCoroutine call.
	/// </summary>
	private IEnumerator GunSmoke(ColtWeapon weapon, Transform shotInstance)
	{
		if (weapon.SmokePrefab == null)
		{
			yield break;
		}

		PointAttachmentEventContext PointRequestCtx = new PointAttachmentEventContext(this, weapon.AimAttachmentName);
		Notify<GetPointAttachmentEvent>(PointRequestCtx);

		if (PointRequestCtx.Attachment != null)
		{
			IKBones.GunTipTrans.localPosition = new Vector3(PointRequestCtx.Attachment.X, PointRequestCtx.Attachment.Y, 0);
		}

		Transform smoke = Instantiate(weapon.SmokePrefab.transform);
		SkeletonAnimation dynamicSmoke = smoke.GetComponent<SkeletonAnimation>();
		dynamicSmoke.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;
		dynamicSmoke.transform.position = IKBones.GunTipTrans.position;
		dynamicSmoke.transform.rotation = shotInstance.rotation;
		dynamicSmoke.GetComponent<MeshRenderer>().enabled = true;
		dynamicSmoke.AnimationName = weapon.SmokeAnimationName;
		dynamicSmoke.state.Complete += delegate { Destroy(dynamicSmoke.gameObject); };
	}

	public IEnumerator DelayTargetingLine()
	{
		yield return new WaitForFixedUpdate();
	}

	/// <summary>
	/// After the delay the bone returns to animation control and the holster is announced;
	/// GunUnholstered is cleared only one fixed update later.
	/// </summary>
	protected IEnumerator HipShotHolster(float time)
	{
		yield return Timeline.WaitForSeconds(time);

		IKBones.WeaponSlotBone.mode = Spine.Unity.SkeletonUtilityBone.Mode.Follow;

		Notify<HolsterWeaponEvent>(new EventContextBase(this));
		yield return new WaitForFixedUpdate();

		WeaponInfo[PrimaryWeapon].GunUnholstered = false;
	}

	/// <summary>
	/// Fires a hip-shot bullet after a 0.1-second wait, using the same angle and effects as
	/// HipShotShoots.
	/// </summary>
	private IEnumerator DelayShot(ColtWeapon colt)
	{
		yield return Timeline.WaitForSeconds(0.1f);

		WeaponStateInfo info = WeaponInfo[colt];
		if (info.CurrentAmmo > 0)
		{
			float random_angle = UnityEngine.Random.Range(HipshotMinAngle, HipshotMaxAngle);
			Quaternion shooting_angle = Quaternion.Euler(0f, 0f, FacingRight ? random_angle : random_angle + 180f);

			PointAttachmentEventContext PointRequestCtx = new PointAttachmentEventContext(this, colt.AimAttachmentName);
			Notify<GetPointAttachmentEvent>(PointRequestCtx);

			IKBones.GunTipTrans.localPosition = new Vector3(PointRequestCtx.Attachment.X, PointRequestCtx.Attachment.Y, 0);
			Vector3 packetPosition = IKBones.GunTipTrans.position;

			Transform shot_instance = PrimaryWeapon.OnWeaponFire(
				packetPosition,
				Actor.Factions.Player,
				shooting_angle
				);

			info.CurrentAmmo--;

			Ammo shot = shot_instance.GetComponent<Ammo>();
			shot.SourceDamager = BattleSystemHub.CurrentDamager.Player;

			SpawnMuzzleFlash(colt, shot_instance);
			StartCoroutine(
				GunSmoke(colt, shot_instance)
				);
			Notify<PrimaryWeaponAmmoChangesEvent>(new WeaponAmmoChangesContext(
					this,
					WeaponInfo[PrimaryWeapon].CurrentAmmo,
					-1,
					PrimaryWeapon.MaxAmmo,
					SecondaryPlayerCharacterSystemHub.CharacterType.Jack
					)
				);
			if (colt.CameraShakePreset != string.Empty)
			{
				ProCamera2DShake.Instance.ShakeUsingPreset(colt.CameraShakePreset);
			}
			colt.ShotSounds.PlaySound(PrimaryWeaponSoundSource);
		}
		else
		{
			colt.DryFireSounds.PlaySound(PrimaryWeaponSoundSource);
		}
	}

	/// <summary>
	/// Ends a timed reload: clears the handle and sends ReloadEndsEvent.
	/// </summary>
	private IEnumerator ReloadDelay(float time)
	{
		yield return Timeline.WaitForSeconds(time);
		ReloadCoroutine = null;
		Notify<ReloadEndsEvent>(new EventContextBase(this));
	}


	/// <summary>
	/// Per-weapon runtime state; a new entry starts with a full magazine and reserve and holstered.
	/// </summary>
	public class WeaponStateInfo
	{
		public int CurrentAmmo;
		public int SecondaryAmmo;
		public bool Cooldown;
		public bool Enabled = true;
		public bool GunDrawn;
		/// <summary>
		/// GunUnholstered can be true while GunDrawn is false, as during a hip shot when the gun is
		/// out but not aimed.
		/// </summary>
		public bool GunUnholstered;
		public WeaponBase Weapon;
		public List<SystemHub> TargetsHit = new List<SystemHub>();

		public WeaponStateInfo(WeaponBase weapon)
		{
			CurrentAmmo = weapon.MaxAmmo;
			SecondaryAmmo = weapon.MaxSecondaryAmmo;
			GunDrawn = false;
			GunUnholstered = false;
			Weapon = weapon;
		}

		/// <summary>
		/// A negative MaxAmmo lets the weapon attack with any CurrentAmmo; otherwise at least one
		/// round and no cooldown are needed.
		/// </summary>
		public bool CanAttack
		{
			get
			{
				return (Cooldown == false && (CurrentAmmo > 0 || Weapon.MaxAmmo < 0));
			}
		}

		/// <summary>
		/// Secondary fire needs only reserve ammo and ignores Cooldown.
		/// </summary>
		public bool CanSecondaryAttack
		{
			get
			{
				return SecondaryAmmo > 0;
			}
		}
	}
}
