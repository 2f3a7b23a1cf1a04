/*
 * Drives an enemy's Unity Animator from gameplay events and Spine animation callbacks.
 * SubscribeForEvents maps each gameplay event to Animator parameters, and Animation_Event turns
 * Spine timeline events back into gameplay notifications. AnimationState_Complete queues
 * completions of registered animations, and AnimationEndQueueController turns each one into an
 * AnimationEnd trigger. InitializeState links every EnemyState behaviour on the Animator to this
 * machine and hooks the Spine callbacks once; it may run from Start or from a behaviour that
 * entered first. StateChanged, called by those behaviours, announces the new state and starts a
 * five-second fallback that fires AnimationEnd if no completion arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Animations;

[RequireComponent(typeof(AimingGradeTable))]
public class EnemyStateMachine : MyBehaviour
{
	public enum EnemyStates { Idle, Walk, Jump, Fall, Fly, Aim, Shoot, Transition, Cover, Death, LadderClimbDown, LadderClimbUp, LadderPullUp, MeleeAttack, LedgeGrabing, LedgeHanging, PullingUp, Stunned, Sucked, Throwing, MiteJump, BossSpecial, Sequencer }

	public Animator StateController;
	public SkeletonAnimation Animation;
	public bool HasAimingVar;
	public bool ChecksForJumpEvent;
	/// <summary>
	/// Guards the one-time Spine subscription in InitializeState, so repeated calls from Start and
	/// from behaviours don't register the callbacks twice.
	/// </summary>
	bool Initialized = false;
	/// <summary>
	/// Non-null while AnimationEndQueueController is running; AnimationState_Complete starts a new
	/// one only when this is null.
	/// </summary>
	public Coroutine AnimationEndCoroutine;
	/// <summary>
	/// The pending five-second AnimationEnd fallback; StateChanged stops and replaces it on every
	/// state change.
	/// </summary>
	public Coroutine SafeGuardCoroutine;
	/// <summary>
	/// Animation names of states with NotifyAnimationEnd, gathered by InitializeState without
	/// duplicates and matched as substrings of completed animation names.
	/// </summary>
	public List<string> CompletedCallbackAnimations = new List<string>();
	public Queue<string> AnimationEndQueue = new Queue<string>();
	/// <summary>
	/// Set by OnEnemyForcedDeath and kept on the component, so OnEnable reapplies the death
	/// parameters each time the object is enabled again.
	/// </summary>
	public bool ForcedDeath;


	public override void Start()
	{
		base.Start();
		// InitializeState may already have run, because an EnemyState that entered before Start
		// can initialize the machine itself.
		if (!Initialized)
		{
			InitializeState();
		}
		else Debug.Log("Machine Already initialized.");
	}

	public override void OnEnable()
	{
		base.OnEnable();
		if (ForcedDeath)
		{
			StateController.SetBool("ForcedDeath", true);
			StateController.SetTrigger("Death");
		}
	}

	#region GeneralEvents
	protected virtual void Animation_Event(TrackEntry trackEntry, Spine.Event e)
	{
		// The event's string form is matched; names not listed below are only logged.
		var name = e.ToString();
		Log(name);
		switch (name)
		{
			case "horn_hit":
				TurnOffSlot("horn");
				break;
			//Shooting Events
			case "gunshot":
				this.Notify<PrimaryWeaponShootsEvent>(new EnemyShootingEventContext(this, true));
				break;
			case "melee_hit":
				this.Notify<MeleeAttackEvent>(new EventContextBase(this));
				break;
			case "gunshot_front":
				this.Notify<PrimaryWeaponShootsEvent>(new EnemyShootingEventContext(this, true));
				break;
			case "gunshot_back":
				this.Notify<PrimaryWeaponShootsEvent>(new EnemyShootingEventContext(this, false));
				break;
			case "gunshot_back_bottom":
				this.Notify<PrimaryWeaponShootsEvent>(new EnemyShootingEventContext(this, 1));
				break;
			case "gunshot_back_top":
				this.Notify<PrimaryWeaponShootsEvent>(new EnemyShootingEventContext(this, 3));
				break;
			case "gunshot_front_bottom":
				this.Notify<PrimaryWeaponShootsEvent>(new EnemyShootingEventContext(this, 0));
				break;
			case "gunshot_front_top":
				this.Notify<PrimaryWeaponShootsEvent>(new EnemyShootingEventContext(this, 2));
				break;
			//Movement Events
			case "jump_up":
			// JumpRecieved is set here when ChecksForJumpEvent is on, and OnJump clears it again
			// on the next PreJumpEvent.
			case "jump":
				Debug.Log("Spine Jump recieved, sending event.");
				this.Notify<SpineEventJumpEvent>(new EventContextBase(this));
				if(ChecksForJumpEvent)
				{
					StateController.SetBool("JumpRecieved", true);
				}
				break;
			case "footstep":
				this.Notify<FootstepEvent>(new EventContextBase(this));
				break;
			case "impact":
				this.Notify<ImpactEvent>(new EventContextBase(this));
				break;
			case "fall_start":
				this.Notify<FlyerDiedEvent>(new EventContextBase(this));
				break;
			//Grading events
			case "+3_shoot":
			case "+2_shoot":
			case "+1_shoot":
			case "0_shoot":
			case "-1_shoot":
			case "-2_shoot":
				// The grade is parsed from the name: "+2_shoot" becomes "+2", then "2", so 2. The
				// throw fires only when this equals the current AimGrade parameter, so only the
				// event matching the chosen grade releases the dynamite.
				string s = name.Replace("_shoot", string.Empty);
				s = s.Replace("+", string.Empty);
				int lineShot = Int32.Parse(s);
				int curGrade = StateController.GetInteger("AimGrade");
				if (curGrade == lineShot)
				{
					this.Notify<DynamiteWeaponThrowEvent>(new EventContextBase(this));
				}
				break;
			case "knife_throw":
				this.Notify<KnifeWeaponThrowEvent>(new EventContextBase(this));
				break;
			case "fan_of_knives_throw":
				this.Notify<FanOfKnivesReleaseEvent>(new EventContextBase(this));
				break;
			case "sky_strike_trigger":
				this.Notify<SkyStrikeReleaseEvent>(new EventContextBase(this));
				break;
		}
	}

	protected virtual void AnimationState_Complete(TrackEntry trackEntry)
	{
		var name = trackEntry.Animation.Name;
		var completedAnim = string.Empty;
		// For each registered name contained in the completed animation's name, such as "shoot" in
		// "shoot_front", that name is queued once; if it is already waiting in the queue, the
		// whole scan stops there.
		for (int i = 0; i < CompletedCallbackAnimations.Count; i++)
		{
			if (name.Contains(CompletedCallbackAnimations[i]))
			{
				if(AnimationEndQueue.Contains(CompletedCallbackAnimations[i]))
				{
					break;
				}
				AnimationEndQueue.Enqueue(CompletedCallbackAnimations[i]);
				Log("Setting Animation end on " + name);
				// Only one queue consumer runs at a time; it clears this handle when it finishes.
				if (AnimationEndCoroutine == null)
				{
					AnimationEndCoroutine = StartCoroutine(AnimationEndQueueController());
				}
			}
		}
		
	}

	#endregion

	/// <summary>
	/// Each handler below only writes Animator parameters, apart from OnGradeStateEnter, which also
	/// raises GradeRequestEvent.
	/// </summary>
	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();
		this.Subscribe<PreJumpEvent>(OnJump);
		this.Subscribe<ActorMovesEvent>(OnActorMoves);
		this.Subscribe<ActorStopsEvent>(OnActorStop);
		this.Subscribe<PhysicsStateChangesEvent>(OnPhysicsStateChange);
		this.Subscribe<EnemyEnterGradedStateEvent>(OnGradeStateEnter);
		this.Subscribe<LeanInOutCoverEvent>(OnLeanOutOfCover);
		this.Subscribe<EnemyCoverEntryRequestEvent>(OnCoverEntry);
		this.Subscribe<EnemyCoverExitRequestEvent>(OnCoverExit);
		this.Subscribe<HealthChangesEvent>(OnHealthChanges);
		this.Subscribe<LadderMovementUpdateEvent>(OnLadderUpdate);
		this.Subscribe<EnemyInteractsWithLadderEvent>(OnLadderInteract);
		this.Subscribe<RespawnStartsEvent>(OnRespawn);
		this.Subscribe<MeleeAttackTriggeredEvent>(OnMeleeAttack);
		this.Subscribe<ActionSuicideEvent>(OnSuicide);
		this.Subscribe<LedgePullUpStartEvent>(OnLedgePullUp);
		this.Subscribe<LedgeGrabEvent>(OnLedgeGrab);
		this.Subscribe<FlightToggleEvent>(OnFlightToggle);
		this.Subscribe<HornBreakEvent>(OnHornBreaking);
		this.Subscribe<BloodsuckInitiateEvent>(OnBeingBloodsucked);
		this.Subscribe<SetStatusEffectEvent>(OnStatusEffectAdd);
		this.Subscribe<ClearStatusEffectEvent>(OnClearStatusEffect);
		this.Subscribe<ResetStunEvent>(OnResetStun);
		this.Subscribe<MiteJumpStartEvent>(OnMiteJump);
		this.Subscribe<EnemyForcedDeathEvent>(OnEnemyForcedDeath);
		this.Subscribe<SetSequencerStateEvent>(OnSetSequencer);
		this.Subscribe<AIActorShootsEvent>(OnAIActorShot);
	}

	private void OnEnemyForcedDeath(EventContextBase context)
	{
		StateController.SetBool("ForcedDeath", true);
		StateController.SetTrigger("Death");
		ForcedDeath = true;
	}

	/// <summary>
	/// Entering sets the Sequencer bool and fires SequencerEnter; leaving only clears the bool and
	/// fires no trigger.
	/// </summary>
	private void OnSetSequencer(EventContextBase context)
	{
		ToggleEventContext enterSequencerContext = context as ToggleEventContext;
		if (enterSequencerContext.Toggle)
		{
			StateController.SetBool("Sequencer", true);
			StateController.SetTrigger("SequencerEnter");
		}
		else
		{
			StateController.SetBool("Sequencer", false);
		}
	}

	private void OnActorStop(EventContextBase context)
	{
		StateController.SetBool("ScheduledMovement", false);		
	}

	private void OnActorMoves(EventContextBase context)
	{
		StateController.SetBool("ScheduledMovement", true);
	}

	private void OnAIActorShot(EventContextBase context)
	{
		ToggleEventContext aimContext = context as ToggleEventContext;
		StateController.SetBool("IsShooting", aimContext.Toggle);
	}

	private void OnMiteJump(EventContextBase context)
	{
		StateController.SetTrigger("JumpAttack");
	}

	private void OnResetStun(EventContextBase context)
	{
		StateController.SetBool("Stunned", false);
	}

	private void OnSuicide(EventContextBase context)
	{
		StateController.SetTrigger("Suicide");
	}

	private void OnClearStatusEffect(EventContextBase context)
	{
		if (context is StunStatusEffectEventContext)
		{
			StateController.SetBool("Stunned", false);
		}
	}

	private void OnStatusEffectAdd(EventContextBase context)
	{
		// Stun applies only while Alive and with at least one stunned turn; a pending Hit trigger
		// is cleared first, and Stun is held for at most three seconds through FlashTrigger.
		if (context is StunStatusEffectEventContext)
		{
			var alive = StateController.GetBool("Alive");
			var addContext = context as StunStatusEffectEventContext;
			if (addContext.TurnsStunned > 0 && alive)
			{
				StateController.ResetTrigger("Hit");
				StateController.SetBool("Stunned", true);
				StartCoroutine(FlashTrigger("Stun"));
			}
		}
	}

	private void OnBeingBloodsucked(EventContextBase context)
	{
		StateController.SetBool("Bloodsucked", true);
		StateController.SetTrigger("Suck");
	}

	private void OnHornBreaking(EventContextBase context)
	{
		StateController.SetTrigger("HitHorn");
	}

	private void OnFlightToggle(EventContextBase context)
	{
		ToggleEventContext fToggleContext = context as ToggleEventContext;
		StateController.SetBool("Flight", fToggleContext.Toggle);
	}

	private void OnLedgeGrab(EventContextBase context)
	{
		StateController.SetTrigger("LedgeGrab");
	}

	private void OnLedgePullUp(EventContextBase context)
	{
		StateController.SetTrigger("PullUp");
	}

	private void OnMeleeAttack(EventContextBase context)
	{
		StateController.SetTrigger("Melee");
		// When the enemy is in cover, ForceOutOfCover is raised alongside Melee for up to three
		// seconds.
		var inCover = StateController.GetBool("InCover");
		if (inCover)
			StartCoroutine(FlashTrigger("ForceOutOfCover"));
	}

	private void OnRespawn(EventContextBase context)
	{
		// Clears the death, flight, movement, stun and bloodsuck flags and triggers, then fires
		// Reset last; Aiming is cleared only when the source is a SharpshooterActor.
		StateController.SetBool("Alive", true);
		StateController.SetBool("Flight", false);
		StateController.SetBool("OnMove", false);
		StateController.SetBool("Stunned", false);
		StateController.SetBool("ScheduledMovement", false);
		StateController.ResetTrigger("Death");
		StateController.ResetTrigger("Suck");
		StateController.SetBool("Bloodsucked", false);
		if(context.Source is SharpshooterActor)
		{
			StateController.SetBool("Aiming", false);
		}
		StateController.SetTrigger("Reset");
	}

	private void OnLadderInteract(EventContextBase context)
	{
		LadderEventContext ladderContext = context as LadderEventContext;
		// A non-null ladder means grabbing and starts climbing at ClimbState 0; null releases the
		// grab.
		if (ladderContext.LadderUsed != null)
		{
			StateController.SetBool("LadderGrab", true);
			StateController.SetInteger("ClimbState", 0);
		}
		else
		{
			StateController.SetBool("LadderGrab", false);
		}
	}

	private void OnLadderUpdate(EventContextBase context)
	{
		LadderMovementEventContext ladderContext = context as LadderMovementEventContext;
		StateController.SetInteger("ClimbState", ladderContext.LadderMovementState);
		// Movement states beyond ±1, such as 2 or -2, also release the grab, while -1, 0 and 1
		// keep it.
		if (Mathf.Abs(ladderContext.LadderMovementState) > 1)
		{
			StateController.SetBool("LadderGrab", false);
		}
	}

	private void OnHealthChanges(EventContextBase context)
	{
		HealthChangesContext healthContext = context as HealthChangesContext;
		// Zero or negative health takes the death path even if HealthChange is also negative; only
		// a drop that leaves health above zero flashes Hit.
		if (healthContext.CurrentHealth <= 0)
		{
			StateController.SetBool("Alive", false);
			StateController.SetTrigger("Death");
		}
		else if (healthContext.HealthChange < 0)
		{
			StartCoroutine(FlashTrigger("Hit"));
		}
	}

	private void OnCoverExit(EventContextBase context)
	{
		StateController.SetBool("InCover", false);
	}

	private void OnCoverEntry(EventContextBase context)
	{
		StateController.SetBool("InCover", true);
	}

	private void OnLeanOutOfCover(EventContextBase context)
	{
		LeaningEventContext leaningContext = context as LeaningEventContext;
		if (leaningContext.LeaningOut)
		{
			StateController.SetBool("OnMove", true);
		}
		else
		{
			StateController.SetBool("OnMove", false);
		}
	}

	protected virtual void OnGradeStateEnter(EventContextBase context)
	{
		// The same context object is forwarded as a GradeRequestEvent before Grade is read, so the
		// switch uses Grade as it stands after that call returns. Unrecognised State strings
		// change nothing.
		this.Notify<GradeRequestEvent>(context);
		EnemyEnterGradedStateContext gradeContext = context as EnemyEnterGradedStateContext;			
		switch (gradeContext.State)
		{
			case "aim":
				StateController.SetInteger("AimGrade", gradeContext.Grade);
				StateController.SetBool("Aiming", true);
				break;
			case "shoot":
				StateController.SetInteger("AimGrade", gradeContext.Grade);
				StateController.SetTrigger("Shoot");
				// Aiming is cleared on shoot only for controllers that declare it through
				// HasAimingVar.
				if (HasAimingVar)
				{
					StateController.SetBool("Aiming", false);
				}
				break;
			case "throw":
				StateController.SetInteger("AimGrade", gradeContext.Grade);
				StateController.SetTrigger("Throw");
				break;
		}
	}

	private void OnPhysicsStateChange(EventContextBase context)
	{
		PhysicsStateChangesContext physicsContext = context as PhysicsStateChangesContext;
		// SpeedY is written only in pure flight; otherwise only SpeedX is updated and SpeedY keeps
		// its last value.
		if (physicsContext.PureFlight)
		{
			StateController.SetFloat("SpeedX", physicsContext.RigidbodyVelocity.x);
			StateController.SetFloat("SpeedY", physicsContext.RigidbodyVelocity.y);
		}
		else
		{
			StateController.SetFloat("SpeedX", physicsContext.RigidbodyVelocity.x);
		}
		if (physicsContext.CurrentVerticalState == PhysicsSensors.VerticalStates.ON_THE_GROUND)
		{
			StateController.SetBool("Grounded", true);
		}
		else
		{
			StateController.SetBool("Grounded", false);
			// Ascending changes only while airborne: a vertical speed below 1 counts as not
			// ascending, so 0.5 gives false and 1 gives true.
			if(physicsContext.RigidbodyVelocity.y < 1)
			{
				StateController.SetBool("Ascending", false);
			}else
			{
				StateController.SetBool("Ascending", true);
			}
		}
	}

	protected virtual void OnJump(EventContextBase context)
	{
		if(ChecksForJumpEvent)
		{
			StateController.SetBool("JumpRecieved", false);
		}
		StateController.SetTrigger("Jumped");
	}

	public void InitializeState()
	{
		// Every EnemyState on the controller gets this machine as its parent; a behaviour that
		// deferred its enter (ReEnterState) has that enter replayed now with the stored arguments.
		EnemyState[] states = StateController.GetBehaviours<EnemyState>();
		for (int i = 0; i < states.Length; i++)
		{
			states[i].ParentMachine = this;
			if (states[i].ReEnterState)
			{
				var reentry = states[i].ReentryInfo;
				states[i].OnStateEnter(reentry.Anim, reentry.State, reentry.Index, reentry.ACP);
			}
			if (states[i].NotifyAnimationEnd && !CompletedCallbackAnimations.Contains(states[i].StateAnimation))
			{
				CompletedCallbackAnimations.Add(states[i].StateAnimation);
			}
		}
		// Subscribing only on the first call keeps each Spine callback registered once across
		// repeated initialization.
		if (!Initialized)
		{
			Animation.AnimationState.Complete += AnimationState_Complete;
			Animation.AnimationState.Event += Animation_Event;

		}
		Initialized = true;
	}

	public void StateChanged(EnemyState state)
	{
		// A state change cancels the previous state's fallback, and AnimationEnd is reset so a
		// leftover trigger isn't carried into the new state.
		if(SafeGuardCoroutine != null)
		{
			StopCoroutine(SafeGuardCoroutine);
			SafeGuardCoroutine = null;
		}
		StateController.ResetTrigger("AnimationEnd");
		this.Notify<EnemyStateChangeEvent>(new EnemyStateChangeContext(this, state.State));
		// States waiting for an animation end get a fallback that fires AnimationEnd after five
		// seconds, unless the next StateChanged cancels it first.
		if(state.NotifyAnimationEnd)
		{
			SafeGuardCoroutine = StartCoroutine(SafeGuardAnimationEnd());
		}
	}

    /// <summary>
    /// Clears the attachment of each slot whose data name compares equal to slotName, hiding it;
    /// for example, "horn" on a horn_hit event.
    /// </summary>
    public void TurnOffSlot(string slotName)
    {
        Skeleton skeleton = Animation.Skeleton;
        Skin skin = skeleton.Skin ?? Animation.SkeletonDataAsset.GetSkeletonData(true).DefaultSkin;
        for (int i = 0; i < skeleton.Slots.Count; i++)
        {
            if (string.Compare(skeleton.Slots.Items[i].Data.Name, slotName) == 0)
            {
                skeleton.Slots.Items[i].Attachment = null;
            }
        }
    }

	public IEnumerator SafeGuardAnimationEnd()
	{
		yield return new WaitForSeconds(5);
		StateController.SetTrigger("AnimationEnd");
		Debug.Log("Animation End set");
		SafeGuardCoroutine = null;
	}

	public IEnumerator AnimationEndQueueController()
	{
		// Consumes one queued completion per AnimationEnd: the trigger is set, then the loop waits
		// each fixed update until GetBool reports it unset, meaning a transition consumed it,
		// before handling the next entry.
		while (AnimationEndQueue.Count > 0)
		{
			AnimationEndQueue.Dequeue();
			StateController.SetTrigger("AnimationEnd");
			Log("Animation End set");
			while (StateController.GetBool("AnimationEnd"))
			{
				yield return new WaitForFixedUpdate();
			}
		}
		// Once the queue is empty, the trigger is reset and the handle cleared, so the next
		// completion starts a new consumer.
		StateController.ResetTrigger("AnimationEnd");
		AnimationEndCoroutine = null;

	}

	/// <summary>
	/// Sets the trigger and resets it after three seconds, so an unconsumed trigger doesn't fire a
	/// transition much later.
	/// </summary>
	public IEnumerator FlashTrigger(string name, bool stopping = false)
	{
		StateController.SetTrigger(name);
		yield return new WaitForSeconds(3);
		StateController.ResetTrigger(name);
	}

}
