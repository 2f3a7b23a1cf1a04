/*
 * Fires an enemy's weapons in response to the events it subscribes to: pistol or shotgun shots,
 * dynamite throws, melee hits and a self-detonation for explosive enemies. Each shot handler turns
 * LastAimVector into a signed angle measured from the facing direction. It sends that angle out in
 * a GradeRequestEvent so listeners can replace AimingAngle, then mirrors it to world space for a
 * left-facing actor. It then spawns the projectile and wires it to the owning EnemyActor's hit
 * callback, collider ignores and camera focus. Two values are cached between events: the latest
 * enemy state for melee waits, and the graded throw angle for the next dynamite. Detonated limits
 * the explosion to once until a respawn event clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

public class EnemyWeaponController : MyBehaviour
{
	/// <summary>
	/// HipBone supplies the x and StraightAimBone the y of AimOriginPosition; MarshallActor builds
	/// its aim origin from these two bones the same way.
	/// </summary>
	public Transform HipBone;

	public Transform StraightAimBone;

	/// <summary>
	/// Spawn point for front shots and shotgun volleys; GunSmoke also places every smoke puff here.
	/// </summary>
	public Transform GunTipFront;

	/// <summary>
	/// Spawn point used only by ShootBack.
	/// </summary>
	public Transform GunTipBack;

	public Transform GunTipBottomFront;

	public Transform GunTipBottonBack;

	public ColtWeapon PrimaryWeapon;

	public DynamiteWeaponBasic DynamiteWeapon;

	public int MeleeDamage;

	/// <summary>
	/// OnMeleeHit damages this actor with MeleeDamage unless Demolition is set, so it must be
	/// assigned before a melee event arrives.
	/// </summary>
	[HideInInspector]
	public Actor MeleeTarget;

	public EnemyActor Actor;

	/// <summary>
	/// Last state reported by EnemyStateChangeEvent; OnMeleeHit hands it to
	/// Actor.WaitForStateChange.
	/// </summary>
	protected EnemyStateMachine.EnemyStates CurrentState;

	/// <summary>
	/// DetonateSelf uses AreaDamager, ExplosionAnimation, ExplosionAnimationName and
	/// ExplosionSoundSource without null checks, so an enemy that can detonate needs every one of
	/// them assigned.
	/// </summary>
	[Header("Explosive properties")]
	public BattleArenaAreaDamager AreaDamager;

	public Spine.Unity.SkeletonAnimation ExplosionAnimation;

	public string ExplosionAnimationName;

	public AudioSystem.SoundBundle ExplosionSoundBundle;

	public AudioSource ExplosionSoundSource;

	public string CameraShakePresetName;

	/// <summary>
	/// When set, a melee hit makes this enemy explode through DetonateSelf instead of damaging
	/// MeleeTarget.
	/// </summary>
	[HideInInspector]
	public bool Demolition;

	/// <summary>
	/// Aim limits in degrees; MarshallActor clamps its unsigned aim angle to them before applying
	/// the vertical sign.
	/// </summary>
	public float MaxAimAngle = 60f;

	public float MinAimAngle = -60f;

	/// <summary>
	/// Offset from the aim origin to the target, written by the actor before a shot; each shot
	/// handler turns it into a signed angle.
	/// </summary>
	public Vector2 LastAimVector = Vector2.zero;

	/// <summary>
	/// Number of OnShotHit callbacks an actor counts before its shooting action ends.
	/// </summary>
	public int ShotCount = 1;

	/// <summary>
	/// World-space throw angle cached by OnGradedStateEntry and read by the next DynamiteThrow; it
	/// keeps its last value until another throw state is entered.
	/// </summary>
	private float LastThrowAngle;

	private bool Detonated;

	private Vector2 AimOriginPosition
	{
		get
		{
			// Mixes the hip's x with the straight aim bone's y, e.g. hip (2, 1) and bone (2.3,
			// 1.8) give (2, 1.8).
			Vector2 result = HipBone.position;
			result.y = StraightAimBone.position.y;
			return result;
		}
	}

	public override void Start()
	{
		base.Start();
		if (ExplosionAnimation != null)
		{
			// Zero alpha keeps the explosion invisible until DetonateSelf sets it back to 1.
			ExplosionAnimation.Skeleton.A = 0f;
		}
	}

	/// <summary>
	/// Each game event maps to one handler; OnShot and OnGradedStateEntry are virtual so subclasses
	/// can change shooting and throw-angle handling.
	/// </summary>
	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();
		this.Subscribe<PrimaryWeaponShootsEvent>(OnShot, false);
		this.Subscribe<MeleeAttackEvent>(OnMeleeHit, false);
		this.Subscribe<EnemyStateChangeEvent>(OnStateChange, false);
		this.Subscribe<DynamiteWeaponThrowEvent>(OnDynamiteThrow, false);
		this.Subscribe<EnemyEnterGradedStateEvent>(OnGradedStateEntry, false);
		this.Subscribe<DynamiteBagHitEvent>(OnDynamiteBagHit, false);
		this.Subscribe<RespawnStartsEvent>(OnRespawn, false);
	}

	private void OnRespawn(EventContextBase context)
	{
		// Re-arms DetonateSelf for the next life.
		Detonated = false;
	}

	private void OnDynamiteBagHit(EventContextBase context)
	{
		DetonateSelf();
	}

	protected virtual void OnGradedStateEntry(EventContextBase context)
	{
		EnemyEnterGradedStateContext enemyEnterGradedStateContext = context as EnemyEnterGradedStateContext;
		// Only the throw state matters here; other graded states leave LastThrowAngle unchanged.
		if (enemyEnterGradedStateContext.State == "throw")
		{
			// Mirrors for a left-facing actor: an AimingAngle of 30 becomes 150, so the throw
			// leaves toward the upper left.
			LastThrowAngle = (enemyEnterGradedStateContext.Facing ? enemyEnterGradedStateContext.AimingAngle : (180f - enemyEnterGradedStateContext.AimingAngle));
		}
	}

	private void OnDynamiteThrow(EventContextBase context)
	{
		// Without a dynamite weapon the throw event is ignored and nothing is registered.
		if (!(DynamiteWeapon == null))
		{
			ThrowableExplosiveAmmo ammo = DynamiteThrow();
			// Reports the new projectile through RegisterDynamiteEvent so it can be tracked.
			this.Notify<RegisterDynamiteEvent>(new DynamiteRegistryEventContext(this, ammo), false);
		}
	}

	private void OnStateChange(EventContextBase context)
	{
		EnemyStateChangeContext enemyStateChangeContext = context as EnemyStateChangeContext;
		CurrentState = enemyStateChangeContext.CurrentState;
	}

	private void OnMeleeHit(EventContextBase context)
	{
		if (Demolition)
		{
			DetonateSelf();
		}
		else
		{
			// Damage originates at this controller's position and is tagged as enemy melee damage.
			MeleeTarget.DealDamage(MeleeDamage, base.transform.position, Ammo.DamageType.MeleeWeapon, BattleSystemHub.CurrentDamager.Enemy);
		}
		// Runs after either branch, passing the state cached by OnStateChange.
		StartCoroutine(Actor.WaitForStateChange(CurrentState));
	}

	protected virtual void OnShot(EventContextBase context)
	{
		EnemyShootingEventContext enemyShootingEventContext = context as EnemyShootingEventContext;
		// A shotgun fires its volley from the front tip whatever the event's FrontGun flag says;
		// other weapons pick the front or back tip from that flag.
		if (PrimaryWeapon is ShotgunWeapon)
		{
			ShotgunShoots();
		}
		else if (enemyShootingEventContext.FrontGun)
		{
			ShootFront();
		}
		else
		{
			ShootBack();
		}
	}

	public void DetonateSelf()
	{
		if (!Detonated)
		{
			// Camera shake is skipped when no preset name is set.
			if (CameraShakePresetName != null)
			{
				ProCamera2DShake.Instance.ShakeUsingPreset(CameraShakePresetName);
			}
			// Setting the flag before dealing damage means a nested DetonateSelf call during the
			// damage returns without a second explosion.
			Detonated = true;
			AreaDamager.SourceDamager = BattleSystemHub.CurrentDamager.Enemy;
			AreaDamager.DealDamage();
			ExplosionAnimation.Skeleton.A = 1f;
			// Resets the world rotation so the explosion plays upright.
			ExplosionAnimation.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
			ExplosionAnimation.state.SetAnimation(0, ExplosionAnimationName, loop: false);
			ExplosionSoundSource.Play();
		}
	}

	private void ShotgunShoots()
	{
		// Signed angle between the aim and the facing direction, positive when aiming upward;
		// facing left with LastAimVector (-1, 1) gives +45.
		float num = ((!(LastAimVector.y > 0f)) ? (-1) : 1) * Vector2.Angle(LastAimVector, Actor.MovementController.FacingRight ? Vector2.right : Vector2.left);
		EnemyEnterGradedStateContext enemyEnterGradedStateContext = new EnemyEnterGradedStateContext(this, num, string.Empty);
		// Listeners may overwrite AimingAngle on the context, and the value read back afterwards
		// is the one fired.
		this.Notify<GradeRequestEvent>(enemyEnterGradedStateContext, false);
		// Converts to a world angle for a left-facing actor: 45 becomes 135, pointing up and to
		// the left.
		num = (Actor.MovementController.FacingRight ? enemyEnterGradedStateContext.AimingAngle : (180f - enemyEnterGradedStateContext.AimingAngle));
		// Every returned pellet is configured the same way in the loop below.
		Transform[] array = PrimaryWeapon.OnWeaponFireMultiple(GunTipFront.position, this.GetBehavioursFaction(), Quaternion.Euler(0f, 0f, num), false);
		for (int i = 0; i < array.Length; i++)
		{
			Bullet component = array[i].GetComponent<Bullet>();
			component.SourceDamager = BattleSystemHub.CurrentDamager.Enemy;
			// Each pellet asks the camera to focus on it.
			this.Notify<CameraFocusTargetEvent>(new CameraTargetEventContext(this, component.transform, ProCamera2DController.CameraMode.FocusFixed, 1f, true), false);
			component.OnHit = Actor.OnShotHit;
			component.IgnoreColliders.AddRange(Actor.GetShotColliderIgnore());
			if (Actor.BattleArena != null)
			{
				Actor.BattleArena.CheckForColliderIgnore(component, Actor);
				component.PredictTarget(Actor.BattleArena);
			}
			StartCoroutine(GunSmoke(PrimaryWeapon, component.transform));
		}
		// GunslingerEnemy and MarshallActor clear this in OnShotHit once ShotCount callbacks have
		// arrived.
		Actor.PerformingAction = true;
	}

	private ThrowableExplosiveAmmo DynamiteThrow()
	{
		Quaternion localRotation = Quaternion.Euler(0f, 0f, LastThrowAngle);
		// Throws from the aim origin at the cached angle, always as the Enemy faction rather than
		// the faction from GetBehavioursFaction.
		Transform obj = DynamiteWeapon.OnWeaponFire(AimOriginPosition, global::Actor.Factions.Enemy, localRotation, false);
		ThrowableExplosiveAmmo component = obj.GetComponent<ThrowableExplosiveAmmo>();
		component.SourceDamager = BattleSystemHub.CurrentDamager.Enemy;
		return component;
	}

	protected virtual void ShootFront()
	{
		// Same aim, grade and world-angle steps as ShotgunShoots, but fires a single projectile
		// from the front tip.
		float num = ((!(LastAimVector.y > 0f)) ? (-1) : 1) * Vector2.Angle(LastAimVector, Actor.MovementController.FacingRight ? Vector2.right : Vector2.left);
		EnemyEnterGradedStateContext enemyEnterGradedStateContext = new EnemyEnterGradedStateContext(this, num, string.Empty);
		this.Notify<GradeRequestEvent>(enemyEnterGradedStateContext, false);
		num = (Actor.MovementController.FacingRight ? enemyEnterGradedStateContext.AimingAngle : (180f - enemyEnterGradedStateContext.AimingAngle));
		Transform obj = PrimaryWeapon.OnWeaponFire(GunTipFront.position, this.GetBehavioursFaction(), Quaternion.Euler(0f, 0f, num), true);
		// Read as the base Ammo type, whereas ShootBack expects a Bullet component.
		Ammo component = obj.GetComponent<Ammo>();
		component.SourceDamager = BattleSystemHub.CurrentDamager.Enemy;
		this.Notify<CameraFocusTargetEvent>(new CameraTargetEventContext(this, component.transform, ProCamera2DController.CameraMode.FocusFixed, 1f, true), false);
		component.OnHit = Actor.OnShotHit;
		component.IgnoreColliders.AddRange(Actor.GetShotColliderIgnore());
		if (Actor.BattleArena != null)
		{
			Actor.BattleArena.CheckForColliderIgnore(component, Actor);
		}
		component.PredictTarget(Actor.BattleArena);
		StartCoroutine(GunSmoke(PrimaryWeapon, component.transform));
		Actor.PerformingAction = true;
	}

	protected virtual void ShootBack()
	{
		// Same steps as ShootFront, but the projectile spawns at GunTipBack.
		float num = ((!(LastAimVector.y > 0f)) ? (-1) : 1) * Vector2.Angle(LastAimVector, Actor.MovementController.FacingRight ? Vector2.right : Vector2.left);
		EnemyEnterGradedStateContext enemyEnterGradedStateContext = new EnemyEnterGradedStateContext(this, num, string.Empty);
		this.Notify<GradeRequestEvent>(enemyEnterGradedStateContext, false);
		num = (Actor.MovementController.FacingRight ? enemyEnterGradedStateContext.AimingAngle : (180f - enemyEnterGradedStateContext.AimingAngle));
		Transform obj = PrimaryWeapon.OnWeaponFire(GunTipBack.position, this.GetBehavioursFaction(), Quaternion.Euler(0f, 0f, num), true);
		Bullet component = obj.GetComponent<Bullet>();
		component.SourceDamager = BattleSystemHub.CurrentDamager.Enemy;
		this.Notify<CameraFocusTargetEvent>(new CameraTargetEventContext(this, component.transform, ProCamera2DController.CameraMode.FocusFixed, 1f, true), false);
		component.OnHit = Actor.OnShotHit;
		component.IgnoreColliders.AddRange(Actor.GetShotColliderIgnore());
		if (Actor.BattleArena != null)
		{
			Actor.BattleArena.CheckForColliderIgnore(component, Actor);
		}
		component.PredictTarget(Actor.BattleArena);
		StartCoroutine(GunSmoke(PrimaryWeapon, component.transform));
		Actor.PerformingAction = true;
	}

	/// <summary>
	/// Spawns a one-off smoke animation aligned with the shot and destroys it when the animation
	/// completes; returns at once when the weapon has no smoke prefab.
	/// </summary>
	protected IEnumerator GunSmoke(ColtWeapon weapon, Transform shotInstance)
	{
		if (weapon.SmokePrefab == null)
		{
			yield break;
		}

		Transform dynamicSmokeInstance = UnityEngine.Object.Instantiate(weapon.SmokePrefab.transform);
		Spine.Unity.SkeletonAnimation dynamicSmoke = dynamicSmokeInstance.GetComponent<Spine.Unity.SkeletonAnimation>();
		// Parented under the shared dynamic-objects holder, not the gun, so the smoke stays where
		// it was spawned.
		dynamicSmoke.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;
		dynamicSmoke.transform.position = GunTipFront.position;
		dynamicSmoke.transform.rotation = shotInstance.rotation;
		dynamicSmoke.GetComponent<MeshRenderer>().enabled = true;
		dynamicSmoke.AnimationName = weapon.SmokeAnimationName;
		// The coroutine ends right after subscribing; the Complete handler does the cleanup later.
		dynamicSmoke.state.Complete += delegate
		{
			UnityEngine.Object.Destroy(dynamicSmoke.gameObject);
		};
	}
}
