/*
 * Controls the player's actor in turn-based battles. Most data (weapons, ammo, blood, skills, IK
 * bones) comes from sending a request event through Notify and reading the context that handlers
 * fill in. Directives such as shoot, holster, reload and heal go out the same way. Each action
 * sets PerformingAction to true, and a coroutine, callback or event handler sets it back to false
 * once the movement, shot, state or animation ends. Coroutines poll CurrentState, which
 * state-change events replace. Skill movement keeps per-callback destination waypoints that are
 * checked on every waypoint announcement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerActor : Actor
{
	public PlayerControllerMovement MovementController;
	public Ammo ShotBullet;
	/// <summary>
	/// Start creates a two-slot array, and OnStateChange swaps in the context's array. Slot 0 is
	/// read for skill, melee and bloodsuck states, and slot 1 for reload states. The coroutines
	/// index it directly, so it must always hold at least two entries.
	/// </summary>
	public PlayerStateSystemHub.StateNames[] CurrentState;
	public SkillBase ActiveSkill;
	public Sprite MeleeAttackSprite;

	public ColtWeapon PrimaryWeapon
	{
		get
		{
			// Built fresh on every access, with no caching. The result is null when no handler
			// fills Primary or when the weapon is not a ColtWeapon.
			WeaponInfoRequestEventContext context = new WeaponInfoRequestEventContext(this);
			Notify<WeaponInfoRequestEvent>(context);
			if (context.Primary == null)
				return null;
			
			return context.Primary.Weapon as ColtWeapon;
		}
	}

	public virtual bool FacingRight { get { return MovementController.FacingRightProperty; } }

	/// <summary>
	/// The skill is looked up by its SkillPath.Bad passive. The request is sent again on every
	/// access until a skill is found, so while none exists each read costs a full event round.
	/// </summary>
	private PassiveSkill QuickAndDirtyCached;
	public PassiveSkill QuickAndDirtySkill
	{
		get
		{
			if (QuickAndDirtyCached == null)
			{
				SpecificSkillEventContext context = new SpecificSkillEventContext(this, SkillControl.SkillPath.Bad, TurnBasedControlComponent.ActionType.PassiveSkill);
				Notify<SpecificSkillRequestEvent>(context);
				QuickAndDirtyCached = context.Skill as PassiveSkill;
			}

			return QuickAndDirtyCached;
		}
	}

	private PassiveSkill SharpshooterCached;
	public PassiveSkill SharpshooterSkill
	{
		get
		{
			if (SharpshooterCached == null)
			{
				// Same caching as QuickAndDirtySkill, but for the SkillPath.Good passive skill.
				SpecificSkillEventContext context = new SpecificSkillEventContext(this, SkillControl.SkillPath.Good, TurnBasedControlComponent.ActionType.PassiveSkill);
				Notify<SpecificSkillRequestEvent>(context);
				SharpshooterCached = context.Skill as PassiveSkill;
			}

			return SharpshooterCached;

		}
	}

	/// <summary>
	/// Adds the skill's move_speed value whenever the skill is found, and 0 otherwise. The skill's
	/// level is not checked here.
	/// </summary>
	public override int MoveSpeed { get { return base.MoveSpeed + (QuickAndDirtySkill != null ? QuickAndDirtySkill.GetValI("move_speed") : 0); } }

	/// <summary>
	/// Filled lazily from a BoneRequestEvent. Once a non-null script is stored, it is never
	/// requested again.
	/// </summary>
	private SkeletonBonesIK iKBones;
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
	/// CurrentHealth, MaxHealth and DealDamage all share this cache. The first two search under
	/// ParentSystemHub's object, while DealDamage searches this object's children, so whichever
	/// runs first decides which Health is cached.
	/// </summary>
	private Health healthScript;
	public override int CurrentHealth
	{
		get
		{
			if (healthScript == null)
			{
				healthScript = ParentSystemHub.gameObject.GetComponentInChildren<Health>();
			}

			if (healthScript != null)
			{
				return healthScript.currentHealth;
			}

			// Without a Health component, the base actor's value is used. MaxHealth instead
			// returns -1 in that case.
			return base.CurrentHealth;
		}
	}

	public int MaxHealth
	{
		get
		{
			if(healthScript == null)
			{
				healthScript = ParentSystemHub.gameObject.GetComponentInChildren<Health>();
			}

			if (healthScript != null)
			{
				return healthScript.maxHealth;
			}

			return -1;
		}
	}

	public AmmoInfoEventContext AmmoInfo
	{
		get
		{
			// Each read returns a new context filled by the ammo handlers, so values are current
			// but nothing is cached.
			AmmoInfoEventContext context = new AmmoInfoEventContext(this);
			Notify<RequestAmmoInfoEvent>(context);

			return context;
		}
	}

	public int HealthPotionAmount = 1;
	public virtual int CurrentBlood
	{
		get
		{
			// CurrentBlood and MaxBlood both return 0 when no blood manager answers the request.
			BloodManagerEventContext context = new BloodManagerEventContext(this);
			Notify<BloodManagerRequestEvent>(context);
			if (context.Blood == null)
				return 0;

			return context.Blood.CurrentBlood;
		}
	}

	public virtual int MaxBlood
	{
		get
		{
			BloodManagerEventContext context = new BloodManagerEventContext(this);
			Notify<BloodManagerRequestEvent>(context);
			if (context.Blood == null)
				return 0;

			return context.Blood.MaxBlood;
		}
	}

	[HideInInspector]
	public BoxCollider2D Collider;
	public List<SkillControl.WaypointCallback> SkillWaypointCallbacks;
	public Dictionary<SkillControl.WaypointCallback, NavigationMesh2D.Waypoint> TerminationCondition;


	private Coroutine DrinkingCoroutine;
	/// <summary>
	/// Lookup order: the PlayerSystemHub's collider, then the SecondaryPlayerCharacterSystemHub's
	/// collider, then this object's own BoxCollider2D, which is cached in Collider.
	/// </summary>
	public override BoxCollider2D ActorCollider
	{
		get
		{
			PlayerSystemHub hub = ParentSystemHub as PlayerSystemHub;
			if (hub != null && hub.PlayerCollider != null)
				return hub.PlayerCollider;

			SecondaryPlayerCharacterSystemHub hub2 = ParentSystemHub as SecondaryPlayerCharacterSystemHub;
			if (hub2 != null && hub2.PlayerCollider != null)
				return hub2.PlayerCollider;

			if (Collider == null)
				Collider = GetComponent<BoxCollider2D>();

			return Collider;
		}
	}

	/// <summary>
	/// In play mode the renderer is reached through IKBones, which may trigger a BoneRequestEvent.
	/// Outside play mode it is found by searching the children.
	/// </summary>
	public override Spine.Unity.SkeletonAnimation GraphicsObject { get { return (Application.isPlaying ? IKBones.SkeletonUtility.skeletonRenderer as Spine.Unity.SkeletonAnimation : GetComponentInChildren<Spine.Unity.SkeletonAnimation>()); } }
	public override bool DynamiteDiscovered { get { return base.DynamiteDiscovered; } }

	public enum HUDType { None, Jack, Ace, Queen, Eldorado }
	public HUDType HUD;
	/// <summary>
	/// Only the Jack HUD is substituted: it becomes Eldorado while the primary weapon is an
	/// EldoradoWeapon. Every other HUD value passes through unchanged.
	/// </summary>
	public HUDType RealHUD
	{
		get
		{
			if (HUD != HUDType.Jack)
				return HUD;

			if (PrimaryWeapon is EldoradoWeapon)
				return HUDType.Eldorado;

			return HUD;
		}
	}

	public BattleArenaInteractableObject ArenaInteractableObject;

	// State
	protected int ShotsHit;
	/// <summary>
	/// Set by Bloodsuck. OnStateChange clears it, together with PerformingAction, once state slot 0
	/// leaves both bloodsuck states.
	/// </summary>
	private bool Bloodsucking;

	public virtual bool CanMelee { get { return true; } }

	public override void Start()
	{
		base.Start();
		// Replaces any earlier array after base.Start, so coroutines have two slots to read before
		// the first state-change event arrives.
		CurrentState = new PlayerStateSystemHub.StateNames[2];
	}

	/// <summary>
	/// SkillProjectileHitEvent is deliberately absent here. OnSkillFinish subscribes to it only for
	/// a honey bomb, and OnProjectileHit removes it again.
	/// </summary>
	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();
		Subscribe<RequestActorEvent>(OnActorRequest);
		Subscribe<PlayerStateChangesEvent>(OnStateChange);
		Subscribe<MeleeAttackEvent>(OnMeleeAttack);
		Subscribe<HealthChangesEvent>(OnHealthChange);
		Subscribe<SkillFinishedEvent>(OnSkillFinish);
		Subscribe<WaitForStateChangeFlagEvent>(WaitWhileUsingSkill);
		Subscribe<WaitForAnimationEndEvent>(FadingEndEvent);
		Subscribe<SkillMovementRequestEvent>(OnSkillMove);
		Subscribe<WaypointReachedAnnouncementEvent>(OnWaypointAnnouncement);
		Subscribe<HealthPotionPickupEvent>(OnPotionPickup);
		Subscribe<InputHealthPotionEvent>(OnHealthPotionInput);
		Subscribe<RegisterDynamiteEvent>(OnDynamiteRegistry);
		Subscribe<CurrentActorRequestEvent>(OnCurrentActorRequest);
		Subscribe<ShowHintsEvent>(OnShowHints);
		Subscribe<RecordDamageEvent>(OnScoreDamage);
		Subscribe<RespawnStartsEvent>(OnRespawn);
		Subscribe<LevelLoadFinishedEvent>(OnLoadFinish);
	}

	private void OnLoadFinish(EventContextBase context)
	{
		LoadFinishedEventContext realContext = context as LoadFinishedEventContext;
		// A continued load keeps the current potion count. A fresh load takes the count stored in
		// the checkpoint's respawn point condition.
		if (!realContext.ContinuedLoad)
		{
			HealthPotionAmount = realContext.CurrentCheckpoint.ChildRespawnPoint.CurrentCondition.CurrentPotionCount;
		}
	}

	private void OnRespawn(EventContextBase context)
	{
		RespawnEventContext realContext = context as RespawnEventContext;
		HealthPotionAmount = realContext.CurrentlyActiveRespawnPoint.CurrentCondition.CurrentPotionCount;
	}

	private void OnScoreDamage(EventContextBase context)
	{
		ScoreRecordEventContext realContext = context as ScoreRecordEventContext;
		ScoreManager.Instance.RecordDamageRecieved(realContext.ScoreAmount);
	}

	private void OnShowHints(EventContextBase context)
	{
		ShowHintsEventContext realContext = context as ShowHintsEventContext;
		BattleArena.Hints.ToggleActionShow(realContext.ShowSolid, realContext.ShowPenetrable, this);
	}

	private void OnProjectileHit(EventContextBase context)
	{
		// Unsubscribes first so that later projectile hits do not restart the two-second wait
		// before PerformingAction is cleared.
		Unsubscribe<SkillProjectileHitEvent>(OnProjectileHit);
		StartCoroutine(WaitBeforeActionEnd());
	}

	private void OnCurrentActorRequest(EventContextBase context)
	{
		CurrentActorEventContext realContext = context as CurrentActorEventContext;
		realContext.Act = this;
		// Reports false when there is no BattleArena, instead of dereferencing it.
		realContext.IsCurrentActor = BattleArena == null ? false : BattleArena.ActorManager.CurrentActor == this;
	}

	private void OnDynamiteRegistry(EventContextBase context)
	{
		DynamiteRegistryEventContext realContext = context as DynamiteRegistryEventContext;
		// The dynamite is tied to the arena, registered with its explosion delay as the turns
		// left, and followed by the camera. WaitWhileDynamiteIsMoving then holds the action until
		// it settles.
		realContext.Dyna.Damager.BattleArena = BattleArena;
		BattleArena.ThrownDynamites.Add(new BattleSystemHub.DynamiteInfo() { Owner = this, TurnsLeft = realContext.Dyna.ExplosionDelay, DynamiteObject = realContext.Dyna });
		realContext.Dyna.Arena = BattleArena;
		Notify<CameraFocusTargetEvent>(new CameraTargetEventContext(this, realContext.Dyna.transform, ProCamera2DController.CameraMode.FocusFixed, 1.0f, true));
		StartCoroutine(WaitWhileDynamiteIsMoving(realContext.Dyna));
	}

	private void OnHealthPotionInput(EventContextBase context)
	{
		// Input is ignored entirely while no potion is held, so no drinking coroutine can start.
		if (HealthPotionAmount <= 0)
			return;

		InputHoldButtonEventContext realContext = context as InputHoldButtonEventContext;
		// Drinking is hold-to-use. Pressing starts WaitForDrink unless one is already running.
		// Releasing before it completes stops it, so no potion is consumed.
		if (realContext.IsDown)
		{
			if (DrinkingCoroutine == null)
				DrinkingCoroutine = StartCoroutine(WaitForDrink());
		}
		else if (DrinkingCoroutine != null)
		{
			StopCoroutine(DrinkingCoroutine);
			DrinkingCoroutine = null;
		}
	}

	private void OnPotionPickup(EventContextBase context)
	{
		// A pickup heals 5 instead of being stored when a potion is already held. For example, a
		// count of 0 becomes 1, while a count of 1 stays at 1 and heals.
		if (HealthPotionAmount > 0)
			Notify<HealTargetEvent>(new HealEventContext(this, 5, true));
		else
			HealthPotionAmount++;
	}

	/// <summary>
	/// Every registered callback is called with the reached waypoint. A callback whose stored
	/// destination matches is removed from both collections. The i-- keeps the loop on the element
	/// that shifted into the freed slot. For example, with callbacks [A, B] and A's destination
	/// reached, A runs, is removed, i returns to 0, and B runs next.
	/// </summary>
	private void OnWaypointAnnouncement(EventContextBase context)
	{
		if (SkillWaypointCallbacks == null || SkillWaypointCallbacks.Count == 0)
			return;

		WaypointAnnouncementEventContext realContext = context as WaypointAnnouncementEventContext;
		for (int i = 0; i < SkillWaypointCallbacks.Count; i++)
		{
			SkillWaypointCallbacks[i](this, realContext.TargetWaypoint);
			// This relies on TerminationCondition existing whenever the list is non-empty, since
			// SkillNavigation creates and fills both together.
			if (TerminationCondition.ContainsKey(SkillWaypointCallbacks[i]) && TerminationCondition[SkillWaypointCallbacks[i]] == realContext.TargetWaypoint)
			{
				TerminationCondition.Remove(SkillWaypointCallbacks[i]);
				SkillWaypointCallbacks.RemoveAt(i);
				i--;

				// Removing the last callback ends skill movement: waypoint announcements are
				// switched off and SkillMovementEndEvent is sent.
				if (SkillWaypointCallbacks.Count == 0)
				{
					MovementController.WaypointAnnouncement = false;
					Notify<SkillMovementEndEvent>(new EventContextBase(this));
				}
			}
				
		}
	}

	private void OnSkillMove(EventContextBase context)
	{
		SkillMovementRequestEventContext realContext = context as SkillMovementRequestEventContext;
		SkillNavigation(BattleArena.NavMesh, realContext.Target, realContext.ManualMovement, realContext.Speed, realContext.Callback);
	}

	/// <summary>
	/// Hands OnSkillAnimationEnd to whoever raised the event, so the skill ends when that animation
	/// completes.
	/// </summary>
	private void FadingEndEvent(EventContextBase context) { (context as WaitForAnimationEndEventContext).Action = OnSkillAnimationEnd; }
	protected virtual void OnSkillFinish(EventContextBase context) 
	{
		// For a HoneyBombSkill, PerformingAction stays true until the projectile hits plus the
		// delay in WaitBeforeActionEnd. For any other skill it is cleared at once.
		if (ActiveSkill != null && ActiveSkill is HoneyBombSkill)
			Subscribe<SkillProjectileHitEvent>(OnProjectileHit);
		else
			PerformingAction = false;
	}
	private void OnHealthChange(EventContextBase context)
	{
		HealthChangesContext realContext = context as HealthChangesContext;
		Notify<FlashHUDEvent>(new HUDTypeEventContext(this, RealHUD));
		// Health of exactly 0 counts as dead. The HUD flash is sent before Alive is updated.
		if (realContext.CurrentHealth <= 0)
		{
			Alive = false;
		}
		else
		{
			Alive = true;
		}
	}
	/// <summary>
	/// Poison is applied only when Quick and Dirty has been learned. The melee_damage bonus is
	/// added whenever QuickAndDirtySkill is found, and counts as zero otherwise.
	/// </summary>
	private void OnMeleeAttack(EventContextBase context)
	{
		WeaponInfoRequestEventContext realContext = new WeaponInfoRequestEventContext(this);
		// Poison is applied before the hit is dealt, and only when the skill has at least one
		// level.
		if (QuickAndDirtySkill != null && QuickAndDirtySkill.CurrentLevel > 0)
		{
			MeleeTarget.AddPoison(QuickAndDirtySkill.GetValI("poison_damage"), QuickAndDirtySkill.GetValI("poison_duration"));
		}
		Notify<WeaponInfoRequestEvent>(realContext);
		// This needs a melee weapon that is a MeleeWeaponBasic. With a weapon Damage of 3 and a
		// melee_damage of 2, the hit is 5.
		int damage = (realContext.Melee.Weapon as MeleeWeaponBasic).Damage + (QuickAndDirtySkill != null ? QuickAndDirtySkill.GetValI("melee_damage") : 0);
		// The value is replaced by the damage the target reports as actually dealt, and that
		// amount is what the achievement tracker records.
		damage = MeleeTarget.DealDamage(damage, transform.position, Ammo.DamageType.MeleeWeapon, BattleSystemHub.CurrentDamager.Player);
		AchievementTracker.Instance.RegisterMeleeDamage(damage);
	}
	private void OnStateChange(EventContextBase context)
	{
		PlayerStateChangesContext realContext = context as PlayerStateChangesContext;
		CurrentState = realContext.CurrentState;
		// Leaving both bloodsuck states in slot 0 is what ends a bloodsuck action started by
		// Bloodsuck.
		if (Bloodsucking && CurrentState[0] != PlayerStateSystemHub.StateNames.Bloodsuck && CurrentState[0] != PlayerStateSystemHub.StateNames.BloodsuckIdle)
		{
			Bloodsucking = false;
			PerformingAction = false;
		}

		// The null check stops a second wait coroutine from starting on repeated MeleeAttack
		// states. WaitWhileMeleeAttack resets the field when it finishes.
		if (realContext.CurrentState[0] == PlayerStateSystemHub.StateNames.MeleeAttack && MeleeAttackCoroutine == null)
			MeleeAttackCoroutine = StartCoroutine(WaitWhileMeleeAttack());
	}
	private void OnActorRequest(EventContextBase context)
	{
		RequestActorEventContext realContext = context as RequestActorEventContext;
		realContext.Act = this;
	}

	public void WaitWhileUsingSkill(EventContextBase context)
	{
		StartCoroutine(WaitWhileInUsingSkillState());
	}

	public virtual void MoveOverPath(NavigationMesh2D navMesh, List<NavigationMesh2D.Waypoint> path, EnemyMovementController.FacingMode forceFace = EnemyMovementController.FacingMode.NoFlip)
	{
		List<NavigationMesh2D.Waypoint> pathExceptCurrent = new List<NavigationMesh2D.Waypoint>();
		// The path must be non-empty. A leading entry equal to CurrentWaypoint is dropped, so a
		// one-entry path at the current waypoint leaves an empty list.
		if (path[0] == CurrentWaypoint)
		{
			pathExceptCurrent.AddRange(path.GetRange(1, path.Count - 1));
		}
		else
		{
			pathExceptCurrent.AddRange(path);
		}

		// Instructions run from the current waypoint's position to the last waypoint and take the
		// arena's active slows into account.
		List<NavigationMesh2D.NavigationInstruction> instr = navMesh.TranslateWaypointsToInstructions(pathExceptCurrent, CurrentWaypoint.Position, path[path.Count - 1].Position, BattleArena.SlowControl.ActiveSlows);
		MovementController.MoveType = PlayerControllerMovement.MovementType.Standard;
		MovementController.AddInstructions(instr);
		if (MovementController.InstructionList.Count > 0)
			Notify<ActorMovesEvent>(new EventContextBase(this));

		// CurrentWaypoint is moved to the destination before the actor arrives. WaitWhileMoving
		// uses it as the target to reach.
		CurrentWaypoint = path[path.Count - 1];
		PerformingAction = true;
		StartCoroutine(WaitWhileMoving());
	}

	public override void NavigateToWaypoint(NavigationMesh2D navMesh, NavigationMesh2D.Waypoint dest, bool dropToGround = false, EnemyMovementController.FacingMode forceFace = EnemyMovementController.FacingMode.NoFlip)
	{
		// The base call always receives NoFlip, whatever forceFace was passed in.
		base.NavigateToWaypoint(navMesh, dest, dropToGround, EnemyMovementController.FacingMode.NoFlip);
		// The search excludes waypoints that the arena reports as taken or blocking for this
		// actor.
		List<NavigationMesh2D.NavigationInstruction> instr = navMesh.FindPath(transform.position, dest.Position, Motion, BattleArena.SlowControl.ActiveSlows, dropToGround, BattleArena.GetTakenWaypoints(this), BattleArena.GetBlockingWaypoints(this));
		// With no road the actor stays where it is and the action ends.
		if (instr == null)
		{
			Debug.Log("No path found for " + gameObject.name + " to " + dest.Name);
			return;
		}
		Debug.Log("Navigation consists of " + instr.Count + " instructions.");
		MovementController.MoveType = PlayerControllerMovement.MovementType.Standard;
		MovementController.AddInstructions(instr);
		if (MovementController.InstructionList.Count > 0)
			Notify<ActorMovesEvent>(new EventContextBase(this));
		
		CurrentWaypoint = dest;
		PerformingAction = true;
		StartCoroutine(WaitWhileMoving());
	}

	public void SkillNavigation(NavigationMesh2D navMesh, NavigationMesh2D.Waypoint dest, bool manualMove, float skillMoveSpeed,  SkillControl.WaypointCallback callback, EnemyMovementController.FacingMode forceFace = EnemyMovementController.FacingMode.NoFlip)
	{
		// Unlike NavigateToWaypoint, this search ignores taken and blocking waypoints, and its
		// result is not checked for null.
		List<NavigationMesh2D.NavigationInstruction> instr = navMesh.FindPath(transform.position, dest.Position, Motion, BattleArena.SlowControl.ActiveSlows, false);
		// Automatic skill movement blocks the controller, and manual movement leaves it unblocked.
		MovementController.SkillMovementBlock = !manualMove;
		MovementController.SkillSpeed = skillMoveSpeed;
		MovementController.MoveType = PlayerControllerMovement.MovementType.Skill;
		MovementController.AddInstructions(instr);
		MovementController.WaypointAnnouncement = true;

		if (MovementController.InstructionList.Count > 0)
			Notify<ActorMovesEvent>(new EventContextBase(this));

		CurrentWaypoint = dest;
		// No WaitWhileMoving coroutine starts here. The end of the movement is reported through
		// OnWaypointAnnouncement instead.
		PerformingAction = true;

		if (SkillWaypointCallbacks == null)
			SkillWaypointCallbacks = new List<SkillControl.WaypointCallback>();

		SkillWaypointCallbacks.Add(callback);
		if (TerminationCondition == null)
			TerminationCondition = new Dictionary<SkillControl.WaypointCallback, NavigationMesh2D.Waypoint>();

		// The destination becomes the callback's termination waypoint. Dictionary.Add throws if
		// the same callback is still pending from an earlier call.
		TerminationCondition.Add(callback, dest);
	}

	public virtual void SecondaryShootPrimaryWeapon()
	{
		// The counter restarts so MultipleShotHit counts only this volley.
		ShotsHit = 0;
		WeaponDirectiveEventContext realContext = new WeaponDirectiveEventContext(this);
		Notify<SecondaryShootDirective>(realContext);
		PerformingAction = true;
		Notify<FadeTargetingLineEvent>(new EventContextBase(this));
	}

	public virtual void ShootPrimaryWeapon()
	{
		WeaponDirectiveEventContext realContext = new WeaponDirectiveEventContext(this);
		Notify<ShootDirectiveEvent>(realContext);
		ShotBullet = realContext.ShotBullet;
		PerformingAction = true;
		// PerformingAction stays true until the bullet is destroyed and BulletHit clears it.
		ShotBullet.OnShotDestroy = BulletHit;
		Notify<CameraFocusTargetEvent>(new CameraTargetEventContext(this, ShotBullet.transform, ProCamera2DController.CameraMode.FocusFixed, 1.0f, true));
		Notify<BulletCameraCallbackEvent>(new BulletCameraCallbackEventContext(this, ShotBullet));
		Notify<FadeTargetingLineEvent>(new EventContextBase(this));
	}

	public void DynamiteThrow()
	{
		// PerformingAction is cleared later by WaitWhileDynamiteIsMoving, after the thrown
		// dynamite is registered through OnDynamiteRegistry.
		PerformingAction = true;
		Notify<DynamiteThrowStartEvent>(new EventContextBase(this));
	}

	public void ToggleHealthFlask(bool toggle)
	{
		Notify<HealthPotionToggleEvent>(new ToggleEventContext(this, toggle));
	}

	public void ToggleAiming(bool toggle)
	{
		WeaponDirectiveEventContext realContext = new WeaponDirectiveEventContext(this, WeaponDirectiveEventContext.WeaponTypes.PrimaryWeapon);
		if (toggle)
			Notify<UnholsterDirectiveEvent>(realContext);
		else
			Notify<HolsterDirectiveEvent>(realContext);
	}

	public void ToggleDynamite(bool toggle)
	{
		WeaponDirectiveEventContext realContext = new WeaponDirectiveEventContext(this, WeaponDirectiveEventContext.WeaponTypes.ExplosiveWeapon);
		if (toggle)
			Notify<UnholsterDirectiveEvent>(realContext);
		else
			Notify<HolsterDirectiveEvent>(realContext);
	}

	public void ToggleMelee(bool toggle)
	{
		WeaponDirectiveEventContext realContext = new WeaponDirectiveEventContext(this, WeaponDirectiveEventContext.WeaponTypes.MeleeWeapon);
		if (toggle)
			Notify<UnholsterDirectiveEvent>(realContext);
		else
			Notify<HolsterDirectiveEvent>(realContext);
	}

	public void ToggleBloodsuck(bool toggle)
	{
		if (toggle)
			Notify<BloodsuckStateEnterEvent>(new EventContextBase(this));
		else
			Notify<BloodsuckStateExitEvent>(new EventContextBase(this));
	}

	public void ToggleReload(bool toggle)
	{
		if (toggle)
			Notify<SetReloadStateEvent>(new ToggleEventContext(this, true));
		else
			Notify<SetReloadStateEvent>(new ToggleEventContext(this, false));
	}

	/// <summary>
	/// ArenaInteractableObject must be set before either branch runs.
	/// </summary>
	public virtual void ToggleInteractObject(bool toggle)
	{
		if (toggle)
		{
			Notify<ToggleArenaInteractableEvent>(new ArenaInteractableEventContext(this, ArenaInteractableObject, true));
			ArenaInteractableObject.EnteringUseState();
		}
		else
		{
			Notify<ToggleArenaInteractableEvent>(new ArenaInteractableEventContext(this, ArenaInteractableObject, false));
			ArenaInteractableObject.ExitingUseState();
		}
	}

	public void Reload()
	{
		Notify<ReloadDirectiveEvent>(new EventContextBase(this));
		StartCoroutine(WaitForReaload());
		// The cost starts at 1, and handlers may change it before it is deducted. For example, if
		// a handler sets it to 2, CurrentAp drops by 2.
		IntEventContext cost = new IntEventContext(this, 1);
		Notify<RequestReloadAPCostEvent>(cost);
		CurrentAp -= cost.IntValue;
	}

	public void HealingPotion()
	{
		// The count is not checked here. WaitForDrink only starts while at least one potion is
		// held.
		HealthPotionAmount--;
		Notify<HealthPotionActionEvent>(new EventContextBase(this));
		Notify<HealTargetEvent>(new HealEventContext(this, 5, true));
		ScoreManager.Instance.RecordPotion();
	}

	public override void OnEnterCover(TBCoverSystemHub cover)
	{
		base.OnEnterCover(cover);
		// ActiveCover is set before the event, so handlers can read the new cover.
		ActiveCover = cover;
		Notify<ThisSystemEntersCoverEvent>(new EventContextBase(this));
	}

	public override void OnExitCover()
	{
		base.OnExitCover();
		// The event is sent before ActiveCover is cleared, so handlers still see the cover being
		// left.
		Notify<ThisSystemExitsCoverEvent>(new EventContextBase(this));
		ActiveCover = null;
	}

	/// <summary>
	/// Builds the allowed-action set as a sum of ActionType values. Move and Aim are always
	/// included. Heal, Dynamite, SecondaryShoot and each skill with a level above 0 are added
	/// conditionally.
	/// </summary>
	public override int GetAllowedActions()
	{
		int result = (int)TurnBasedControlComponent.ActionType.Move;
		result += (int)MeleeOrBloodsuck();

		if (HealthPotionAmount > 0)
			result += (int)TurnBasedControlComponent.ActionType.Heal;

		WeaponInfoRequestEventContext req = new WeaponInfoRequestEventContext(this);
		Notify<WeaponInfoRequestEvent>(req);
		if (req.Explosive != null && req.Explosive.Enabled)
			result += (int)TurnBasedControlComponent.ActionType.Dynamite;

		// The primary weapon is assumed to be present here, unlike the null check on the explosive
		// above it.
		if (req.Primary.Weapon.HasSecondaryAttack)
			result += (int)TurnBasedControlComponent.ActionType.SecondaryShoot;

		SkillBase[] skills = GetSkills();
		if (skills != null)
			for (int i = 0; i < skills.Length; i++)
				if (skills[i].CurrentLevel > 0)
					result += (int)skills[i].SkillID;

		result += (int)TurnBasedControlComponent.ActionType.Aim;
		return result;
	}

	public override void MeleeAttack(Actor target)
	{
		base.MeleeAttack(target);
		PerformingAction = true;
		// A target that is not an EnemyActor leaves MeleeTarget null, yet OnMeleeAttack uses it
		// when the attack lands.
		MeleeTarget = target as EnemyActor;
		Notify<MeleeAttackTriggeredEvent>(new EventContextBase(this));
	}

	/// <summary>
	/// Melee and bloodsuck share MeleeTarget. WaitWhileMeleeAttack clears both fields when the
	/// melee state returns to idle.
	/// </summary>
	public Coroutine MeleeAttackCoroutine;
	public EnemyActor MeleeTarget;
	public void Bloodsuck(EnemyActor actor)
	{
		PerformingAction = true;
		Bloodsucking = true;
		MeleeTarget = actor;
		// The enemy is marked as being drained before the initiate event, so handlers see it
		// already marked.
		actor.BeingBloodsucked();
		actor.Sucked = true;
		Notify<BloodsuckInitiateEvent>(new BloodsuckDirectiveEventContext(this, actor));
		// Blood and the killing damage arrive after a short delay in DelayBloodIncome, not
		// immediately.
		StartCoroutine(DelayBloodIncome(MeleeTarget));
	}

	public override void SetFacing(bool right)
	{
		base.SetFacing(right);
		// Flips only when the controller's current facing differs from the requested one, so
		// repeating the same direction does nothing.
		if (MovementController.FacingRightProperty && !right || !MovementController.FacingRightProperty && right)
			Flip();
	}

	public virtual void Flip()
	{
		// Facing is not changed directly here. An orientation event asks for the opposite of the
		// current FacingRight.
		Notify<PlayerOrientationEvent>(new PlayerOrientationContext(this, !FacingRight));
	}

	public override int DealDamage(int damage, Vector2 origin, Ammo.DamageType dmgType, BattleSystemHub.CurrentDamager sourceDamager)
	{
		base.DealDamage(damage, origin, dmgType, sourceDamager);

		if(healthScript == null)
		{
			healthScript = GetComponentInChildren<Health>();
		}

		// The returned damage is clamped to the remaining health while the full amount is still
		// applied. For example, with 3 health and 5 damage, Damage receives 5 and the method
		// returns 3.
		int actualDamage = healthScript.currentHealth >= damage ? damage : healthScript.currentHealth;
		healthScript.Damage(damage, origin, dmgType);
		return actualDamage;
	}

	public void SelectSkill(ActionSkillEventContext skillContext)
	{
		// Handlers fill SkillInfo, which then becomes the active skill.
		Notify<ActionSkillEvent>(skillContext);
		ActiveSkill = skillContext.SkillInfo;
	}

	public void DeselectSkill()
	{
		Notify<CancelSkillDirectiveEvent>(new EventContextBase(this));
		ActiveSkill = null;
	}

	public virtual bool ConfirmSkill()
	{
		PerformingAction = true;
		// ActiveSkill must be set, usually by SelectSkill.
		SkillEventContext context = new SkillEventContext(this, ActiveSkill, GetSkillTargetPosition(ActiveSkill));
		Notify<SkillActivationEvent>(context);

		// AP is spent only once the skill reports that it has finished. A LastAction skill then
		// zeroes the remaining AP. A false return means the skill did not finish in this call.
		if (ActiveSkill.SkillFinished)
		{
			if (!ActiveSkill.ContinuedActivation)
				Notify<SkillConfirmEvent>(context);

			CurrentAp -= ActiveSkill.APCost;

			if (ActiveSkill.LastAction)
				CurrentAp = 0;
		}

		return ActiveSkill.SkillFinished;
	}

	public virtual void ConfirmInteract()
	{
		ArenaInteractableObject.Use(this);
		PerformingAction = true;
		Notify<ConfirmArenaInteractEvent>(new EventContextBase(this));
		// PerformingAction clears after WaitWhileInteracting sees the object report Finished.
		StartCoroutine(WaitWhileInteracting());
	}


	public void OnSkillAnimationEnd()
	{
		Notify<SkillFinishedEvent>(new EventContextBase(this));
		PerformingAction = false;
	}

	public virtual bool CanMove()
	{
		return true;
	}

	public virtual bool CanShoot()
	{
		AmmoInfoEventContext req = new AmmoInfoEventContext(this);
		Notify<RequestAmmoInfoEvent>(req);
		// Each ammo check sends a fresh request. Shooting needs at least one primary shot.
		return req.PrimaryShotCount > 0;
	}

	public virtual bool CanUseItem()
	{
		return HealthPotionAmount > 0;
	}

	public virtual bool CanDynamite()
	{
		AmmoInfoEventContext req = new AmmoInfoEventContext(this);
		Notify<RequestAmmoInfoEvent>(req);
		return req.DynamiteCount > 0;
	}

	public virtual bool CanReload()
	{
		AmmoInfoEventContext req = new AmmoInfoEventContext(this);
		Notify<RequestAmmoInfoEvent>(req);
		// Reloading is possible only when the magazine is not full. For example, 6 of 6 shots
		// returns false.
		return req.PrimaryShotCount < req.MaxPrimaryShot;
	}

	public virtual bool CanBloodsuck()
	{
		BloodManagerEventContext context = new BloodManagerEventContext(this);
		Notify<BloodManagerRequestEvent>(context);
		return context.Blood != null;
	}

	public bool CanSkill(TurnBasedControlComponent.ActionType action)
	{
		SkillInfoEventContext skillReq = new SkillInfoEventContext(this);
		BloodManagerEventContext bloodContext = new BloodManagerEventContext(this);
		Notify<BloodManagerRequestEvent>(bloodContext);
		Notify<SkillInfoRequestEvent>(skillReq);

		SkillBase skill = null;
		// Looks up the skill whose ID matches the action. No match returns false, and a match
		// defers to the skill's own CanUseSkill.
		for (int i = 0; i < skillReq.Skills.Length; i++)
		{
			if (skillReq.Skills[i].SkillID == action)
			{
				skill = skillReq.Skills[i];
				break;
			}
		}

		if (skill == null)
			return false;

		return skill.CanUseSkill(this);
	}

	public bool CanDoAction(TurnBasedControlComponent.ActionType action)
	{
		switch (action)
		{
			case TurnBasedControlComponent.ActionType.Move:
				return CanMove();
			case TurnBasedControlComponent.ActionType.Shoot:
				return CanShoot();
			case TurnBasedControlComponent.ActionType.Heal:
				return CanUseItem();
			case TurnBasedControlComponent.ActionType.Dynamite:
				return CanDynamite();
			case TurnBasedControlComponent.ActionType.Skill1:
			case TurnBasedControlComponent.ActionType.Skill2:
			case TurnBasedControlComponent.ActionType.Skill3:
			case TurnBasedControlComponent.ActionType.Skill4:
				return CanSkill(action);
			case TurnBasedControlComponent.ActionType.Reload:
				return CanReload();
			case TurnBasedControlComponent.ActionType.Melee:
				return CanMelee;
			case TurnBasedControlComponent.ActionType.Bloodsuck:
				return CanBloodsuck();
			// Actions without a case, such as Aim or InteractObject, are reported as not possible.
			default:
				return false;
		}
	}

	public int GetMeleeDamage()
	{
		WeaponInfoRequestEventContext context = new WeaponInfoRequestEventContext(this);
		Notify<WeaponInfoRequestEvent>(context);
		MeleeWeaponBasic weapon = context.Melee.Weapon as MeleeWeaponBasic;
		// A missing weapon or one that is not a MeleeWeaponBasic counts as 0 damage, and then the
		// skill's melee_damage bonus is added.
		int toReturn = weapon != null ? weapon.Damage : 0;

		if (QuickAndDirtySkill != null)
		{
			toReturn += QuickAndDirtySkill.GetValI("melee_damage");
		}
		return toReturn;
	}

	public int GetGunDamage()
	{
		WeaponInfoRequestEventContext context = new WeaponInfoRequestEventContext(this);
		Notify<WeaponInfoRequestEvent>(context);
		ColtWeapon weapon = context.Primary.Weapon as ColtWeapon;
		int toReturn = weapon != null ? weapon.DamageDealt : 0;

		if (SharpshooterSkill != null)
		{
			// The Sharpshooter damage bonus is added whenever the skill is found.
			toReturn += SharpshooterSkill.GetValI("damage");
		}

		return toReturn;
	}

	public SkillBase[] GetSkills()
	{
		SkillInfoEventContext realContext = new SkillInfoEventContext(this);
		Notify<SkillInfoRequestEvent>(realContext);
		return realContext.Skills;
	}

	public virtual Vector2 GetSkillTargetPosition(SkillBase skill)
	{
		// Asks for the skill's aim attachment point. Only the targeting-line and sprite aiming
		// types use it.
		PointAttachmentEventContext realRealContext = new PointAttachmentEventContext(this, skill.AimPointAttachmentName);
		Notify<GetPointAttachmentEvent>(realRealContext);

		switch (skill.AimingType)
		{

			case SkillBase.SkillAimingType.SelectEnemy:
				break;
			case SkillBase.SkillAimingType.SelectGrid:
				break;
			case SkillBase.SkillAimingType.TargetingLine:
			case SkillBase.SkillAimingType.TargetingSprite:
			case SkillBase.SkillAimingType.BombTargetingLine:
				// Moves the gun tip transform to the attachment and returns its world position.
				// This changes the transform as a side effect. Enemy and grid selection fall
				// through to Vector2.zero.
				IKBones.GunTipTrans.localPosition = new Vector3(realRealContext.Attachment.X, realRealContext.Attachment.Y, 0);
				return IKBones.GunTipTrans.position;
		}

		return Vector2.zero;
	}

	public virtual bool CanKillEnemyWithMelee(EnemyActor act)
	{
		WeaponInfoRequestEventContext context = new WeaponInfoRequestEventContext(this);
		Notify<WeaponInfoRequestEvent>(context);

		// True only when melee damage reaches the enemy's health and the enemy can be bloodsucked.
		// For example, a damage of 4 against 4 health returns CanBeBloodsucked, and against 5
		// health returns false.
		if ((context.Melee.Weapon as MeleeWeaponBasic).Damage + (QuickAndDirtySkill != null ? QuickAndDirtySkill.GetValI("melee_damage") : 0) >= act.CurrentHealth)
			return act.CanBeBloodsucked;

		return false;
	}

	public virtual TurnBasedControlComponent.ActionType MeleeOrBloodsuck()
	{
		// Starts as InteractObject when the interactable can be used, and as Melee otherwise.
		TurnBasedControlComponent.ActionType result = ArenaInteractableObject != null && ArenaInteractableObject.CanUse(this) ? TurnBasedControlComponent.ActionType.InteractObject : TurnBasedControlComponent.ActionType.Melee;
		for (int i = 0; i < BattleArena.ActorManager.Actors.Count; i++)
		{
			if (!(BattleArena.ActorManager[i] is EnemyActor))
				continue;

			// Skips dead, untargetable and same-affiliation actors.
			if (!BattleArena.ActorManager[i].Alive || BattleArena.ActorManager[i].NotTargetable)
				continue;

			if (BattleArena.ActorManager[i].Affiliation == Affiliation)
				continue;

			for (int u = 0; u < CurrentWaypoint.Links.Count; u++)
			{
				// Only enabled, non-aerial links count as adjacency.
				if (CurrentWaypoint.Links[u].Setting.Type == NavigationMesh2D.LinkType.Aerial)
					continue;
				else if (!CurrentWaypoint.Links[u].Setting.Enabled)
					continue;

				if (CurrentWaypoint.Links[u].Other(CurrentWaypoint) == BattleArena.ActorManager[i].CurrentWaypoint)
				{
					// An adjacent enemy overrides InteractObject. Once Bloodsuck is chosen, later
					// adjacent enemies cannot change it back to Melee.
					if (CanKillEnemyWithMelee(BattleArena.ActorManager[i] as EnemyActor))
						result = TurnBasedControlComponent.ActionType.Bloodsuck;

					if(result != TurnBasedControlComponent.ActionType.Bloodsuck)
						result = TurnBasedControlComponent.ActionType.Melee;

				}
			}
		}

		return result;
	}

	/// <summary>
	/// Unlike MeleeOrBloodsuck, this check does not skip dead enemies or enemies with the same
	/// affiliation.
	/// </summary>
	public bool HasEnemyNextToHim()
	{
		for (int i = 0; i < BattleArena.ActorManager.Actors.Count; i++)
		{
			if (!(BattleArena.ActorManager[i] is EnemyActor))
				continue;

			if (BattleArena.ActorManager[i].NotTargetable)
				continue;

			for (int u = 0; u < CurrentWaypoint.Links.Count; u++)
			{
				if (CurrentWaypoint.Links[u].Setting.Type == NavigationMesh2D.LinkType.Aerial)
					continue;
				else if (!CurrentWaypoint.Links[u].Setting.Enabled)
					continue;

				if (CurrentWaypoint.Links[u].Other(CurrentWaypoint) == BattleArena.ActorManager[i].CurrentWaypoint)
				{
					return true;
				}
			}
		}

		return false;
	}

	public void TakeBloodBody(BleedingBodyScript body)
	{
		// Health and blood are each granted only when positive, so a body with neither sends
		// nothing.
		if(body.HealthAmount > 0)
			Notify<HealTargetEvent>(new HealEventContext(this, body.HealthAmount, true));

		if(body.BloodAmount > 0)
			Notify<BloodRecievedEvent>(new BloodChangeEventContext(this, body.BloodAmount));
	}

	public void MultipleShotHit(Ammo bullet)
	{
		ShotsHit++;
		// PrimaryWeapon is requested again on every hit. For example, with a SecondaryShotCount of
		// 3, the action ends on the third hit.
		if(ShotsHit >= PrimaryWeapon.SecondaryShotCount)
		{
			PerformingAction = false;
		}
	}
	
	public void BulletHit(Ammo bullet)
	{
		PerformingAction = false;
		// Refocuses the arena only while AP remains.
		if(CurrentAp > 0)
		{
			BattleArena.RefocusActor(null);
		}
	}

	/// <summary>
	/// Does nothing here. Derived actors may override it.
	/// </summary>
	public virtual void OnShotHit(Ammo ammo)
	{

	}

	public IEnumerator WaitBeforeActionEnd()
	{
		yield return Timeline.WaitForSeconds(2);
		PerformingAction = false;
	}

	public IEnumerator WaitWhileInteracting()
	{
		// After a short initial delay, the coroutine polls the object every fixed update until it
		// reports Finished.
		yield return new WaitForSeconds(0.2f);
		while(!ArenaInteractableObject.Finished())
			yield return new WaitForFixedUpdate();

		PerformingAction = false;
	}

	public virtual IEnumerator WaitWhileMoving()
	{
		// Waits until the instruction queue is empty and the actor is within 0.5 units of
		// CurrentWaypoint. For example, 0.6 units away keeps it waiting.
		while(MovementController.InstructionList.Count > 0 || (((Vector2)transform.position) - CurrentWaypoint.Position).magnitude > .5f)
			yield return new WaitForFixedUpdate();

		// Arrival triggers the bleeding-body check and the end check before the action is
		// released.
		BattleArena.CheckBleedingBodies();
		BattleArena.ProcessEndCheck();
		PerformingAction = false;
	}

	public IEnumerator WaitWhileShotExists()
	{
		PerformingAction = true;
		// A destroyed Unity object compares equal to null, so the loop ends when the bullet is
		// destroyed.
		while(ShotBullet != null)
			yield return new WaitForFixedUpdate();

		PerformingAction = false;
	}

	public IEnumerator WaitWhileInUsingSkillState()
	{
		PerformingAction = true;
		// Polls every frame. The SkillFinishedEvent sent afterwards also reaches OnSkillFinish
		// through the subscription.
		while (CurrentState[0] == PlayerStateSystemHub.StateNames.UsingSkill)
			yield return null;
		Notify<SkillFinishedEvent>(new EventContextBase(this));
		PerformingAction = false;
	}

	public IEnumerator WaitWhileDynamiteIsMoving(ThrowableExplosiveAmmo ammo)
	{
		PerformingAction = true;
		bool exists = true;
		// Waits until the speed drops to 0.5 or less and no accelerations remain. A dynamite that
		// leaves the arena bounds is removed and never explodes here.
		while (ammo.Force.Velocity.magnitude > 0.5f || ammo.Force.Accelerations.Count > 0)
		{
			yield return new WaitForFixedUpdate();
			if(!BattleArena.CheckDynamiteBounds(ammo))
			{
				BattleArena.RemoveDynamite(ammo);
				exists = false;
				break;
			}
		}

		// Only a zero-delay dynamite explodes immediately, and the coroutine waits for the
		// explosion to finish. Delayed ones stay in ThrownDynamites.
		if(exists && ammo.ExplosionDelay == 0)
		{
			BattleArena.ExplodeDynamite(ammo);
			while (!BattleArena.DynamiteExploded)
				yield return new WaitForFixedUpdate();
		}
		// Input blocking ends on every path, whether the dynamite exploded, stayed or was removed.
		Notify<ArenaInputBlockEndEvent>(new EventContextBase(this));
		
		PerformingAction = false;
	}

	public virtual IEnumerator WaitWhileMeleeAttack()
	{
		while (CurrentState[0] != PlayerStateSystemHub.StateNames.MeleeAttackIdle)
		{
			yield return new WaitForFixedUpdate();
		}
		// Runs once the melee state returns to idle: the weapon is holstered and the shared melee
		// fields are reset.
		ToggleMelee(false);
		PerformingAction = false;
		MeleeTarget = null;
		MeleeAttackCoroutine = null;
	}

	public IEnumerator DelayBloodIncome(EnemyActor actor)
	{
		yield return Timeline.WaitForSeconds(0.15f);
		// The blood gained equals the enemy's BloodAmount. The damage equals its full current
		// health, so the enemy is drained to zero.
		AchievementTracker.Instance.RegisterBloodSucked(actor.BloodAmount);
		Notify<BloodRecievedEvent>(new BloodChangeEventContext(this, actor.BloodAmount));
		int dmg = actor.DealDamage(actor.CurrentHealth, transform.position, Ammo.DamageType.Bloodsuck, BattleSystemHub.CurrentDamager.Player);
		AchievementTracker.Instance.RegisterMeleeDamage(dmg);
		yield return Timeline.WaitForSeconds(0.15f);
	}



	public virtual IEnumerator WaitForReaload()
	{
		PerformingAction = true;
		// Holds the action while state slot 1 is in either reload state.
		while (CurrentState[1] == PlayerStateSystemHub.StateNames.Reloading || CurrentState[1] == PlayerStateSystemHub.StateNames.ReloadBattle)
			yield return null;

		PerformingAction = false;
	}

	public IEnumerator WaitForDrink()
	{
		float time = 0;
		// Accumulates the fixed timestep until half a second has passed. With a 0.02 step, that is
		// roughly 25 fixed updates.
		while(time < 0.5f)
		{
			time += Timeline.fixedDeltaTime;
			yield return new WaitForFixedUpdate();
		}

		HealingPotion();
		DrinkingCoroutine = null;
	}
}
