/*
 * Represents a battle participant and holds its turn-related state: faction, action points, rank,
 * alive flag, cover and arena. Most of its queries and changes go out through Notify as a typed
 * event with a context object, and the code reads fields back from that context afterwards, such
 * as the collider offset, taunt, stun or status tick result. Awake stores the position that
 * BattleArenaRestart later restores. Many virtual members have empty or placeholder bodies for
 * subclasses to override. The nested MotionCapabilities decides which navigation links an actor
 * can traverse.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

public class Actor : MyBehaviour {
	/// <summary>
	/// Values are distinct powers of two, so factions combine as bit flags;
	/// ColliderPenetrableByAmmo masks them against its Blocks field.
	/// </summary>
	public enum Factions
	{
		None = 0,
		Player = 1,
		Enemy = 2,
		WildAnimals = 4,
		Outlaw = 8
	}

	[System.Serializable]
	public class MotionCapabilities
	{
		public bool Flight;
		public int FlightOverStep;
		public bool Jump;
		public int JumpOverstep;
		public bool LedgeGrab;
		public bool LadderClimb;
		public bool MiteJump;

		public MotionCapabilities() {}

		/// <summary>
		/// Leaves FlightOverStep and JumpOverstep at zero, and mite jump stays off unless
		/// requested.
		/// </summary>
		public MotionCapabilities(bool flight, bool jump, bool ledge, bool ladder, bool mite = false)
		{
			Flight = flight;
			Jump = jump;
			LedgeGrab = ledge;
			LadderClimb = ladder;
			MiteJump = mite;
		}

		/// <summary>
		/// Checks one direction of travel. Disabled links are rejected first, and so is the
		/// negative direction of a one-way link. After that, any enabled Normal link is accepted
		/// without looking at capabilities.
		/// </summary>
		public bool CanUseLink(NavigationMesh2D.WaypointLink link, bool posDir)
		{
			if (!link.Setting.Enabled)
				return false;
			if (!posDir && link.Setting.OneWayLink)
				return false;

			NavigationMesh2D.LinkDirectionData directionData =
				posDir ? link.Setting.PositiveDirectionData : link.Setting.NegativeDirectionData;

			if (link.Setting.Type == NavigationMesh2D.LinkType.Normal)
				return true;

			// One matching capability is enough, and Flight alone accepts every non-Normal link.
			// Jump counts only when the direction does not also demand a ledge grab. For example,
			// a direction marked Jump and LedgeGrab gives false for an actor that has Jump but
			// neither LedgeGrab nor Flight.
			bool normal = 
				(directionData.LadderClimb && LadderClimb)  || 
				(directionData.LedgeGrab && LedgeGrab)      ||
				(directionData.Jump && !directionData.LedgeGrab && Jump) ||
				Flight ||
				(directionData.MiteJump && MiteJump);
			

			return normal;
		}

		/// <summary>
		/// Checks the link without a direction: an enabled link is usable unless both of its
		/// directions are blocked, and the one-way setting is not read here.
		/// </summary>
		public bool CanUseLink(NavigationMesh2D.WaypointLink link)
		{
			if (!link.Setting.Enabled)
				return false;

			if (link.Setting.Type == NavigationMesh2D.LinkType.Normal)
				return true;

			NavigationMesh2D.LinkDirectionData posDirectionData = link.Setting.PositiveDirectionData;
			NavigationMesh2D.LinkDirectionData negDirectionData = link.Setting.NegativeDirectionData;

			// A direction is blocked when there is no ladder match and either it needs a ledge
			// grab or jump the actor lacks, or it needs no jump and the actor cannot fly. Trace:
			// all direction flags false and Flight false gives !(false) && (false || false ||
			// true), so the direction is blocked.
			bool posBlocked = !(posDirectionData.LadderClimb && LadderClimb) &&
						 ((posDirectionData.LedgeGrab && !LedgeGrab) ||
						 (posDirectionData.Jump && !Jump) ||
						 (!posDirectionData.Jump && !Flight));
			// A missing mite jump blocks the direction even when the ladder check would have let
			// it through.
			posBlocked |= posDirectionData.MiteJump && !MiteJump;

			bool negBlocked = !(negDirectionData.LadderClimb && LadderClimb) &&
						 ((negDirectionData.LedgeGrab && !LedgeGrab) ||
						 (negDirectionData.Jump && !Jump) ||
						 (!negDirectionData.Jump && !Flight));
			negBlocked |= negDirectionData.MiteJump && !MiteJump;

			// True when at least one direction is passable.
			bool normal = !(negBlocked && posBlocked);

			return normal;
		}
	}

	public struct StunnedInfo
	{
		public int TurnsLeft;
		public bool IsStunned;
	}

	public MotionCapabilities Motion;

    public int MoveSpeedBase = 4;
	public int MaxAp = 2;
	[ReadOnly]
	public int CurrentAp;
	[ReadOnly]
	public bool Alive = true;
	private bool IsActive = true;
	public Factions Affiliation = Factions.Enemy;
	public int Rank = 1;

	public NavigationMesh2D.Waypoint CurrentWaypoint;

	/// <summary>
	/// Each read raises RequestColliderInfoEvent and returns the offset a handler placed in
	/// context.Current, so the value depends on whichever component answers.
	/// </summary>
	public virtual Vector2 TargetOffset
	{
		get
		{
			ColliderInfoEventContext context = new ColliderInfoEventContext(this);
			Notify<RequestColliderInfoEvent>(context);
			return context.Current.TargetOffset;
		}
	}

	public virtual bool DynamiteDiscovered { get { return false; } }

	public virtual int MoveSpeed
	{
		get
		{
			return MoveSpeedBase;
		}
	}

	/// <summary>
	/// World position plus TargetOffset, so every read raises the collider-info event again.
	/// </summary>
	public virtual Vector2 Chest
	{
		get
		{
			return (Vector2)transform.position + TargetOffset;
		}
	}

	public virtual bool CanUseCover { get { return true; } }

	public virtual SkeletonAnimation GraphicsObject
	{
		get
		{
			return null;
		}
	}

	/// <summary>
	/// Taunt value gathered by the handlers of QueryStatusEffectsEvent; it is recomputed on every
	/// read.
	/// </summary>
	public float DrawsAttention
	{
		get
		{
			QueryStatusEffectEventContext context = new QueryStatusEffectEventContext(this);
			Notify<QueryStatusEffectsEvent>(context);
			return context.Taunt; 
		}
	}

	public bool PerformingAction;

	//Just for temporary hacking
	public virtual int CurrentHealth
	{
		// The base class reports -1, the same value MaxHealth gives when no Health is found.
		get
		{
			return -1;
		}
	}

	public virtual int MaxHealth
	{
		get
		{
			// Uses the first Health component on this object or its children, and returns -1 when
			// there is none.
			Health health = GetComponentInChildren<Health>();
			if (health != null)
				return health.maxHealth;
			else
				return -1;
		}
	}

	public bool NotTargetable;
	public BattleSystemHub BattleArena;
	public TBCoverSystemHub ActiveCover;
	/// <summary>
	/// The base class returns null, so GetShotColliderIgnore adds only the cover collider unless a
	/// subclass supplies one.
	/// </summary>
	public virtual BoxCollider2D ActorCollider { get { return null; } }

	[HideInInspector]
	public Vector2 OriginalPos;

	public override void Awake()
	{
		base.Awake();

		// Captured once at Awake so BattleArenaRestart can put the actor back at this spot.
		OriginalPos = transform.position;
	}

	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();

		Subscribe<SetStatusEffectEvent>(OnStatusEffect);
		Subscribe<GetActorFactionEvent>(OnFactionRequest);
	}

	protected void OnFactionRequest(EventContextBase context)
	{
		// Expects an ActorFactionEventContext, because the as-cast gives null for any other
		// context type. Answers by writing this actor's current faction into it.
		ActorFactionEventContext realContext = context as ActorFactionEventContext;
		realContext.Faction = this.Affiliation;
	}

	protected void OnStatusEffect(EventContextBase context)
	{
		// Only a stun with a positive turn count cancels the running action; other status effect
		// contexts are ignored here. SetStun raises this same event type.
		if (context is StunStatusEffectEventContext)
		{
			StunStatusEffectEventContext realContext = context as StunStatusEffectEventContext;
			if (realContext.TurnsStunned > 0)
			{
				ClearCurrentAction();
			}
		}
	}

	//Override and then add any colliders shooters should ignore.
	public virtual List<Collider2D> GetShotColliderIgnore()
	{
		// A new list is built on each call, so callers may change it.
		List<Collider2D> ignoreList = new List<Collider2D>();

		if (ActiveCover != null)
			ignoreList.Add(ActiveCover.Collider);
		if (ActorCollider != null)
			ignoreList.Add(ActorCollider);

		return ignoreList;
	}

	public Coroutine FadeCoroutine;

	public virtual void SetToSequencer(bool set)
	{
		if (set)
		{
			Notify<SetSequencerStateEvent>(new ToggleEventContext(this, true));
		}
		else
		{
			Notify<SetSequencerStateEvent>(new ToggleEventContext(this, false));
		}
	}

	public void SetAnimationSequence(string sequenceName)
	{
		Notify<SetSequenceEvent>(new AnimationSequenceEventContext(this, sequenceName));
	}

	public void SetSequencerSignal(int signal)
	{
		Notify<SequencerSignalEvent>(new SequencerSignalEventContext(this, signal));
	}

	public virtual void ClearCurrentAction()
	{
	}

	public virtual void NavigateToStartingPoint(NavigationMesh2D navMesh, string startWay)
	{
		NavigationMesh2D.Waypoint startingPoint = null;
		//Find the first waypoint with said name
		for (int i = 0; i < navMesh.NavMeshPoints.Count; i++)
		{
			// The comparison ignores case, and the first matching waypoint in list order wins.
			if (string.Compare(navMesh.NavMeshPoints[i].Name, startWay, true) == 0)
			{
				startingPoint = navMesh.NavMeshPoints[i];
				break;
			}
		}
		// An unknown name only logs, and the actor stays where it is.
		if (startingPoint == null)
		{
			Debug.Log("Starting waypoint not found.");
			return;
		}

		NavigateToWaypoint(navMesh, startingPoint, true, EnemyMovementController.FacingMode.NoFlip);
	}

	public virtual void NavigateToWaypoint(NavigationMesh2D navMesh, NavigationMesh2D.Waypoint dest, bool dropToGround = false,
		EnemyMovementController.FacingMode forceFace = EnemyMovementController.FacingMode.NoFlip)
	{

	}

	public virtual void TurnStart()
	{
		Notify<ActorTurnBeginsEvent>(new EventContextBase(this));
	}

	public virtual void EvaluateBehaviour() { }

	public virtual void ActivateAI()
	{
	}

	public virtual void OnEnterCover(TBCoverSystemHub cover) { }
	public virtual void OnExitCover() { }

	public virtual void MeleeAttack(Actor target) { }

	public virtual int DealDamage(int damage, Vector2 origin, Ammo.DamageType dmgType, 
		BattleSystemHub.CurrentDamager sourceDamager = BattleSystemHub.CurrentDamager.Unset)
	{
		// The base class only logs, then returns the damage argument unchanged.
		Debug.Log(gameObject.name + " is being dealt damage.");
		return damage;
	}

	public virtual string GetActionName()
	{
		return string.Empty;
	}

	public virtual int GetAllowedActions()
	{
		return 0;
	}

	public void ShowHealthBar(bool show)
	{
		Notify<ShowHealthBarsEvent>(new ToggleEventContext(this, show));
	}

	public void SetStun(int turnCount)
	{
		// A dead actor or a turn count of zero or less sends nothing.
		if (!Alive) return;

		if (turnCount > 0)
		{
			Notify<SetStatusEffectEvent>(new StunStatusEffectEventContext(this, turnCount));

		}
	}

	public void ResetStunEffect()
	{
		Notify<ResetStunEvent>(new EventContextBase(this));
	}

	public bool ProcessStatusEffects()
	{
		if (Alive)
		{
			// The context starts with Toggle set to true, and the tick handlers may clear it. The
			// method returns true when Toggle was cleared or the actor is dead, and NextActor
			// treats true as a reason to skip that actor.
			ToggleEventContext context = new ToggleEventContext(this, true);
			Notify<TickStatusEffectEvent>(context);
			return !context.Toggle;
		}
		return true;
	}

	public virtual void BattleArenaRestart()
	{
		// Revives the actor and restores the Awake position before the respawn event goes out, so
		// listeners see the reset state.
		Alive = true;
		transform.position = OriginalPos;

		Notify<RespawnStartsEvent>(new EventContextBase(this));
	}

	public void ToggleActive(bool on)
	{
		if (on && !IsActive)
		{

		}
		else if (!on && IsActive)
		{
		}

		IsActive = on;
	}

	public virtual void SetFacing(bool right) { }

	public virtual void ContinueActionOnRefocus() { }

	public void AddBounty()
	{
		// Order matters: the context is built with the faction the actor held before the switch to
		// Outlaw.
		Notify<SetStatusEffectEvent>(new BountyStatusEffectEventContext(this, Affiliation));
		Affiliation = Factions.Outlaw;
	}

	public void AddPoison(int damage, int turns)
	{
		Notify<SetStatusEffectEvent>(new PoisonStatusEffectEventContext(this, turns, damage));
	}

	public virtual void OnBattleRegistered() { }

	public virtual void HealActor(int amount)
	{
		Notify<HealTargetEvent>(new HealEventContext(this, amount, true));
	}

	public virtual void SetArenaFacing()
	{
		if (ActiveCover != null)
		{
			// In cover, the left inhabitant faces right and the right inhabitant faces left; an
			// actor registered as neither keeps its facing.
			if (ActiveCover.LeftInhabitant == this)
			{
				SetFacing(true);
			}
			else if (ActiveCover.RightInhabitant == this)
			{
				SetFacing(false);
			}
		}
		else
		{
			// Out of cover, player actors face along the arena's orientation and every other
			// faction faces the opposite way, so BattleArena must be set.
			SetFacing(Affiliation == Factions.Player ? BattleArena.OrientedToRight : !BattleArena.OrientedToRight);
		}
	}

	public virtual bool CanAct()
	{
		if (!Alive)
			return false;

		// Stun state is read from the QueryStatusEffectsEvent handlers; a dead or stunned actor
		// cannot act.
		QueryStatusEffectEventContext effect = new QueryStatusEffectEventContext(this);
		Notify<QueryStatusEffectsEvent>(effect);
		if (effect.Stunned)
			return false;

		return true;
	}
}
