/*
 * Moves the player character by turning player input or navigation instructions into a per-step
 * velocity for a Prime31 CharacterController2D. Each PausableFixedUpdate first updates the
 * PhantomGroundTracker. It then either runs the per-state real-time handling in
 * ProcessRealTimeInputs or, in battle, advances and follows InstructionList through IterationCheck
 * and FollowInstructions. The resulting Velocity plus the ForceSolver velocity becomes
 * LastMovement, which is handed to Controller.move. Event handlers fill shared fields such as
 * InputX, InputY, CurrentState, isGrounded and the jump flags, and BattleEnter/BattleEnd swap the
 * input subscriptions between the two modes. Jumps, ladder steps and pull-up animations run as
 * coroutines that either add accelerations to the ForceSolver or write transform.position
 * directly.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Prime31;


public class PlayerControllerMovement : MyBehaviour
{

	#region VARIABLES  

	#region General  
	/// <summary>
	/// Self-driven velocity in units per second, set by the state and instruction logic; external
	/// forces are added to it only when LastMovement is built in PausableFixedUpdate.
	/// </summary>
	[Header("General")]
	public Vector2 Velocity;

	[HideInInspector]
	public Prime31.CharacterController2D Controller;

	/// <summary>
	/// Changed only through Flip, so every change of facing also raises FacingChangesEvent.
	/// </summary>
	private bool FacingRight = true;
	private bool WeaponDrawn;

	/// <summary>
	/// Speed taken from DodgeOccuredEvent; used only while SlideMoving is true, which holds between
	/// DodgeStartEvent and DodgeEndEvent.
	/// </summary>
	private float SlideSpeed;
	private bool SlideMoving;

	[HideInInspector]
	public PlayerActor Actor;

	/// <summary>
	/// ForceSolver on the same GameObject; jumps push accelerations into it, and its Velocity is
	/// added to LastMovement whenever gravity is active for the step.
	/// </summary>
	private ForceSolver ExternalForces;

	// *********************  MOVEMENT DATA

	public Vector2 LastMovement;

	/// <summary>
	/// Index 0 is tested against movement states (Walk, Ladder_*, Hanging, PushingObject and so on)
	/// and index 1 against cover and aiming states; OnStateChange replaces the whole array with the
	/// one from the event context.
	/// </summary>
	private PlayerStateSystemHub.StateNames[] CurrentState = new PlayerStateSystemHub.StateNames[2] { PlayerStateSystemHub.StateNames.Idle, PlayerStateSystemHub.StateNames.Idle };

	/// <summary>
	/// Chooses the branch in PausableFixedUpdate; flipped only by SubscribeRealTimeInput and
	/// SubscribeTurnBasedInput, which test it first so handlers are not subscribed twice.
	/// </summary>
	private bool RealTimeInput = true;

	// ********************  
	// Colisions  
	private Vector2 ContactPoint;

	/// <summary>
	/// Comes from PhysicsStateChangesEvent, separate from Controller.isGrounded; instruction
	/// arrival and the ObstacleHit reset read this one.
	/// </summary>
	[SerializeField]
	private bool isGrounded;

	/// <summary>
	/// Set to 2 when falling through a one-way platform and decreased by one on every fixed step,
	/// so it counts down from 2 and keeps going below zero.
	/// </summary>
	[HideInInspector]
	public int IgnoreOneWayPlatform = 0;

	/// <summary>
	/// Turn-based instructions are followed only after PlayerBattleReadyEvent; OnBattleEnd clears
	/// it.
	/// </summary>
	private bool BattleReady;

	[ReadOnly]
	public bool CrouchPressed;
	public Coroutine CrouchCoroutine;

	/// <summary>
	/// -1, 0 or 1: the sign of horizontal input, or the direction of the current navigation
	/// instruction.
	/// </summary>
	private float InputX;
	/// <summary>
	/// Raw vertical input, or during a ladder instruction the height difference between its two
	/// waypoints; ladder code treats values beyond ±0.5 as climbing.
	/// </summary>
	private float InputY;

	// ********************* 
	// Added properties  

	public float WalkJumpDistance = 5f;
	/// <summary>
	/// Horizontal distance covered over one full airborne arc of HighJumpHeight;
	/// ProcessHorizontalMovement converts it to an air speed.
	/// </summary>
	public float SprintJumpDistance = 7f;

	/// <summary>
	/// Seconds after leaving the ground during which PhantomGroundTracker.CanJump still allows a
	/// jump.
	/// </summary>
	public float PhantomJumpTrsh = 0.2f;

	#endregion
	// General

	#region Horizontal movement  

	[Header("Horizontal movement")]
	// Movement data

	[Tooltip("Max speed that Jack can reach when walking.")]
	public float WalkSpeed;
	/// <summary>
	/// WalkSpeed and SprintSpeed are the grounded speeds chosen by SprintDirection in
	/// ProcessHorizontalMovement.
	/// </summary>
	[Tooltip("Max speed that Jack can reach when sprinting.")]
	public float SprintSpeed;
	/// <summary>
	/// Subtracted once per fixed step in DampenMovement, not scaled by delta time.
	/// </summary>
	[Tooltip("Force that brings Jack to halt. Uses same units as speed.")]
	public float DefaultSpeedDampening;

	// ********************  
	// Colisions  
	private bool CeilingHit = false;
	/// <summary>
	/// Raised by ObstacleHitEvent; zeroes Velocity.x for one ProcessHorizontalMovement call, which
	/// then clears it.
	/// </summary>
	private bool ObstacleHit = false;

	/// <summary>
	/// Set by the down-plus-jump event and consumed on the next ProcessVerticalMovement.
	/// </summary>
	private bool FallThrough;

	/// <summary>
	/// Sampled at PushingTime, clamped to the curve's last key time, to scale push/pull speed.
	/// </summary>
	public AnimationCurve AccelerationOfPushPullObject;

	/// <summary>
	/// 0 when walking, the rounded InputX when sprinting; in the air it is kept only while input
	/// points the same way.
	/// </summary>
	private int SprintDirection;

	/// <summary>
	/// Set on entering a push/pull object or entering a push/pull state; blocks horizontal motion
	/// and flipping outside the push/pull states.
	/// </summary>
	private bool CurrentlyInteractingWithPushPullObject;
	private BoxCollider2D InteractedObjectCollider;
	private PushPullBaseSystemHub ActivePushPullObject;
	/// <summary>
	/// Seconds of pushing or pulling, growing while moving and shrinking while PushPullIdle; it
	/// drives the acceleration curve.
	/// </summary>
	private float PushingTime;

	/// <summary>
	/// Where the player is held while in the Webbed state.
	/// </summary>
	private Vector2 WebPosition;

	#endregion
	// Movement

	#region Verritical Movement  

	public float HighJumpHeight;

	/// <summary>
	/// IsJumpPressed tracks the held button, JumpProcessed stops one press from starting more than
	/// one jump, and the held-jump boost in JumpDelayCoroutine lasts while IsJumpPressed stays
	/// true.
	/// </summary>
	private bool IsJumpPressed;
	private bool JumpProcessed = true;
	private bool ContinousJump;

	[Tooltip("Parameter that multiplies Gravity modifier when gliding. 0 - max reduction no gravity ; 1 - no reduction")]
	[Range(0f, 1f)]
	public float JumpDelay = 0.1f;
	public float GlidingParameter = 0.1f;

	[Tooltip("Time to reach max speed in Air.")]
	public float AirManuvering;

	/// <summary>
	/// When true, instruction jumps wait for SpineEventJumpEvent instead of the fixed JumpDelay.
	/// </summary>
	public bool UseEventJumpInBA = false;

	/// <summary>
	/// Filled from LedgeGrabEvent; the player is pinned here while Hanging, and the ledge pull-up
	/// starts from here.
	/// </summary>
	[HideInInspector]
	public Vector3 TargetHangingPoint;
	public Coroutine LedgePullUpCoroutine;
	/// <summary>
	/// Keeps DelayPullUpOnInstruction from being started more than once per ledge-grab instruction;
	/// reset when the ledge jump is computed.
	/// </summary>
	public bool LadderInstructionPullUp;

	#endregion
	// Vertical Movement

	#endregion
	// VARIABLES

	#region SAVED VALUES  

	[HideInInspector]
	public PhantomGroundTracker Phantom;

	#endregion
	// SAVED VALUES

	#region METHODS  

	#region MyBehaviour methods  

	public bool FacingRightProperty { get { return FacingRight; } }

	/// <summary>
	/// Gathers sibling components and starts in Standard movement with both state slots Idle;
	/// ForceSolver, CharacterController2D and PlayerActor must be on this GameObject, because the
	/// fixed update uses them without null checks.
	/// </summary>
	public override void Start()
	{
		base.Start();
		ExternalForces = GetComponent<ForceSolver>();
		CurrentState[0] = PlayerStateSystemHub.StateNames.Idle;
		CurrentState[1] = PlayerStateSystemHub.StateNames.Idle;

		Controller = GetComponent<Prime31.CharacterController2D>();
		Actor = GetComponent<PlayerActor>();
		// Created here with the Inspector threshold, so changes to PhantomJumpTrsh after Start do
		// not reach the tracker.
		Phantom = new PhantomGroundTracker(PhantomJumpTrsh);

		WaitBeforeNextInstruct = false;
		MoveType = MovementType.Standard;
	}

	public override void PausableFixedUpdate()
	{
		base.PausableFixedUpdate();

		// Updated first so that CanJump reflects this step's grounding before
		// ProcessVerticalMovement asks for it.
		Phantom.UpdateState(Controller.isGrounded, Timeline.fixedDeltaTime, ContactPoint, LastMovement);
		// Uses the collision state left by the previous move to cancel upward self velocity after
		// a head bump.
		CollisionCheck();
		// Process player states

		bool Gravity = true;
		bool FlipCheck = true;

		if (RealTimeInput)
		{

			ProcessRealTimeInputs(ref Gravity, ref FlipCheck);

			// Runs after the state logic so that friction applies only when that logic left no
			// horizontal input.
			DampenMovement();

			LastMovement = Velocity;

			if (Gravity)
			{
				// External velocity is added only when gravity is active for this step.
				LastMovement += ExternalForces.Velocity;
				if (Mathf.Approximately(ExternalForces.Velocity.y, 0))
				{
					// A constant 7 units/s downward is added when external vertical velocity is
					// about zero; e.g. Velocity (3,0) with external (0,0) gives LastMovement
					// (3,-7), moved by (3,-7) times the fixed delta.
					LastMovement += Vector2.down * 7f;
				}
			}
			else
			{
				// With gravity off, external velocity stays out of this step's movement and the
				// solver's pending DeltaVelocity is dropped.
				ExternalForces.DeltaVelocity = Vector2.zero;
			}

			// Controller.move takes a displacement, so velocity is scaled by the fixed step here.
			Controller.move(LastMovement * Timeline.fixedDeltaTime);

			if (FlipCheck)
				FlippingCheck();
		}
		else
		{
			// Runs before FollowInstructions so that an instruction reached this step is replaced
			// by the next one before any new velocity is set.
			IterationCheck();

			// With no instructions left, horizontal motion is stopped; vertical velocity and
			// external forces still apply below.
			if (InstructionList.Count == 0)
			{
				InputX = 0;
				Velocity.x = 0;
			}
			else
			{
				if (BattleReady)
					FollowInstructions();
			}

			// Hanging, pulling up or being on a ladder suspends gravity, as in real-time mode.
			if (CurrentState[0] == PlayerStateSystemHub.StateNames.Hanging
				|| CurrentState[0] == PlayerStateSystemHub.StateNames.PullingUp
				|| IsOnLadder() )
			{
				FlipCheck = false;
				Gravity = false;
			}

			LastMovement = Velocity;

			if (Gravity)
			{
				LastMovement += ExternalForces.Velocity;
				if (Mathf.Approximately(ExternalForces.Velocity.y, 0))
				{
					LastMovement += Vector2.down * 7f;
				}
			}
			else
			{
				ExternalForces.DeltaVelocity = Vector2.zero;
			}

			// Must run after external velocity is added and before the move, because it adjusts
			// the final LastMovement.x.
			FixInstructionHorizontalOvershoot();
			Controller.move(LastMovement * Timeline.fixedDeltaTime);
		}
		// Decremented once per step in both modes, whether or not a fall-through started.
		IgnoreOneWayPlatform--;

		// Sent every fixed step in both modes, so listeners receive InputX even when it comes from
		// instructions.
		this.Notify<HorizontalUpdateEvent>(new InputEventContext(this, "Horizontal", InputX, false));
	}

	/// <summary>
	/// Starts in real-time mode: RealTimeInput is forced false first so the guard in
	/// SubscribeRealTimeInput passes, and false is passed because no SpineEventJumpEvent handler
	/// exists yet to remove.
	/// </summary>
	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();

		this.Subscribe<PlayerStateChangesEvent>(OnStateChange);
		this.Subscribe<InputDownAndJumpTogetherEvent>(OnDownAndJumpPressed);
		this.Subscribe<AimerFlipsEvent>(OnAimerFlips);

		this.Subscribe<DrawCompleteEvent>(OnDrawComplete);
		this.Subscribe<HolsterWeaponEvent>(OnHolster);

		this.Subscribe<InputStopMovementEvent>(OnMovementInterupt);
		this.Subscribe<PlayerOrientationEvent>(OnForceOrientation);

		this.Subscribe<LedgeGrabEvent>(OnLedgeGrab);
		this.Subscribe<DodgeOccuredEvent>(OnDodgeInfoAquisition);
		this.Subscribe<DodgeStartEvent>(OnDodgeMovementStrat);
		this.Subscribe<DodgeEndEvent>(OnDodgeMovementEnd);

		this.Subscribe<PlayerInteractsWithLadderEvent>(OnLadderInteract);

		this.Subscribe<BattleEnteredEvent>(OnBattleEnter);
		this.Subscribe<BattleEndsEvent>(OnBattleEnd);

		this.Subscribe<PhysicsStateChangesEvent>(OnPhysicsStateChange);

		this.Subscribe<PlayerCaughtInWebEvent>(OnCaughtInWeb);

		this.Subscribe<LedgePullUpStartEvent>(OnLedgePullUp);

		this.Subscribe<CeilingHitEvent>(OnCeilingHit);

		this.Subscribe<PlayerBattleReadyEvent>(OnBattleReady);

		this.Subscribe<RequestMovementControllerEvent>(OnControllerRequest);

		this.Subscribe<SkillMovementUnblockEvent>(OnSkillMovementUnblock);

		this.Subscribe<GameViewChangeEvent>(OnGameViewChange);
		this.Subscribe<CinematicStartsEvent>(OnCinematicStart);

		RealTimeInput = false;

		SubscribeRealTimeInput(false);
	}

	private void OnCinematicStart(EventContextBase context)
	{
		Velocity.x = 0;
		InputX = 0;
		InputY = 0;
	}

	/// <summary>
	/// Any view other than InGameFree clears held directions so the player does not keep walking
	/// after returning.
	/// </summary>
	private void OnGameViewChange(EventContextBase context)
	{
		var Context = context as GameViewChangeEventContext;
		if (Context.CurrentGameViewMode != GUIControl.GameViewMode.InGameFree)
		{
			InputX = 0;
			InputY = 0;
		}
	}

	private void OnSkillMovementUnblock(EventContextBase context)
	{
		SkillMovementBlock = false;
	}

	/// <summary>
	/// Answers the request by writing this component into the event context, so the sender gets the
	/// reference back through the context it sent.
	/// </summary>
	private void OnControllerRequest(EventContextBase context)
	{
		RequestMovementControllerEventContext Context = context as RequestMovementControllerEventContext;
		Context.PlayerController = this;
	}

	private void OnBattleReady(EventContextBase context)
	{
		BattleReady = true;
	}

	/// <summary>
	/// Ends the held-jump boost loop in JumpDelayCoroutine.
	/// </summary>
	private void OnCeilingHit(EventContextBase context)
	{
		CeilingHit = true;
	}

	/// <summary>
	/// Stores the web position and removes all motion, including forces queued in the solver.
	/// </summary>
	private void OnCaughtInWeb(EventContextBase context)
	{
		WebCaughtEventContext Con = context as WebCaughtEventContext;
		WebPosition = Con.Position;
		LastMovement = Vector2.zero;
		Velocity = Vector2.zero;
		ExternalForces.ClearForces();
	}

	/// <summary>
	/// Records the ground contact point for the PhantomGroundTracker and sets isGrounded only for
	/// ON_THE_GROUND.
	/// </summary>
	void OnPhysicsStateChange(EventContextBase context)
	{
		PhysicsStateChangesContext Context = context as PhysicsStateChangesContext;
		ContactPoint = Context.ContactPoint;
		if (Context.CurrentVerticalState == PhysicsSensors.VerticalStates.ON_THE_GROUND)
		{
			isGrounded = true;
		}
		else
			isGrounded = false;
	}

	/// <summary>
	/// Restarts the ledge pull-up animation, stopping an earlier run so two coroutines never write
	/// the position at once.
	/// </summary>
	void OnLedgePullUp(EventContextBase context)
	{
		if (LedgePullUpCoroutine != null)
			StopCoroutine(LedgePullUpCoroutine);
		LedgePullUpCoroutine = StartCoroutine(MovePlayerOnLedgePullUp());
	}

	/// <summary>
	/// A null ladder means leaving: the ladder reference, both ladder coroutines and ClimbState are
	/// cleared. Otherwise the player is snapped onto the ladder's nearest even step and turned to
	/// face the ladder.
	/// </summary>
	private void OnLadderInteract(EventContextBase context)
	{
		LadderEventContext LadderContext = context as LadderEventContext;

		if (LadderContext.LadderUsed == null)
		{
			CurrentLadder = null;
			if (LadderInputCoroutine != null)
			{
				StopCoroutine(LadderInputCoroutine);
				LadderInputCoroutine = null;
			}
			if (LadderMovementCoroutine != null)
			{
				StopCoroutine(LadderMovementCoroutine);
				LadderMovementCoroutine = null;
			}

			ClimbState = 0;
		}
		else
		{
			// Integer division then multiplication rounds the step down to an even number, e.g. 5
			// becomes 4, because climbing moves two steps at a time.
			CurrentStep = LadderContext.LadderUsed.GetCurrentStep(LadderOffset) / 2 * 2;

			Vector2 Orientation = LadderContext.LadderUsed.BottomPivotPoint + LadderOffset;

			// The offset from the ladder's pivot is mirrored for ladders facing left.
			Orientation.x *= (LadderContext.LadderUsed.FacingRight) ? 1 : -1;
			// Adds the even step count times StepDistance; for step 5 this is 2 * StepDistance *
			// 2, that is 4 steps.
			Orientation.y += LadderContext.LadderUsed.GetCurrentStep(LadderOffset) / 2 * LadderContext.LadderUsed.StepDistance * 2;

			transform.position = (Vector2)LadderContext.LadderUsed.transform.position + Orientation;

			CurrentLadder = LadderContext.LadderUsed;

			// Flips whenever the player's facing differs from the ladder's.
			if ((!FacingRight && LadderContext.LadderUsed.FacingRight) || (FacingRight && !LadderContext.LadderUsed.FacingRight))
			{
				Flip();
			}

		}


	}

	/// <summary>
	/// Restores dual gravity and real-time input; SubscribeRealTimeInput also removes the
	/// SpineEventJumpEvent handler.
	/// </summary>
	private void OnBattleEnd(EventContextBase context)
	{
		BattleReady = false;
		ExternalForces.UseDualGravity = true;
		SubscribeRealTimeInput();
	}

	/// <summary>
	/// Clears horizontal input and all jump flags so nothing pressed before the battle carries
	/// over, then switches to instruction-driven movement.
	/// </summary>
	private void OnBattleEnter(EventContextBase context)
	{
		InputX = 0;
		InstructType = InstructionType.None;

		ContinousJump = false;
		JumpProcessed = false;
		IsJumpPressed = false;
		Velocity.x = 0;

		ExternalForces.UseDualGravity = false;

		SubscribeTurnBasedInput();
	}

	/// <summary>
	/// Does nothing if already in real-time mode.
	/// </summary>
	private void SubscribeRealTimeInput(bool unsubscribe = true)
	{
		if (!RealTimeInput)
		{
			this.Subscribe<InputHorizontalEvent>(OnInputHorizontal);
			this.Subscribe<InputVerticalEvent>(OnInputVertical);
			this.Subscribe<InputJumpOrContinueEvent>(OnJumpPressed);
			this.Subscribe<InputJumpStopEvent>(OnJumpReleased);
			this.Subscribe<PlayerInteractsWithPushPullObjectEvent>(OnPushPullInteract);
			this.Subscribe<ObstacleHitEvent>(OnObstacleHit);
			RealTimeInput = true;
			if (unsubscribe)
				this.Unsubscribe<SpineEventJumpEvent>(OnJump);
		}
	}

	private void OnObstacleHit(EventContextBase context)
	{
		ObstacleHit = true;
	}

	/// <summary>
	/// Also subscribes SpineEventJumpEvent, which JumpOnEventCoroutine waits for; does nothing if
	/// already in turn-based mode.
	/// </summary>
	private void SubscribeTurnBasedInput(bool unsubscribe = true)
	{
		if (RealTimeInput)
		{
			RealTimeInput = false;
			if (unsubscribe)
			{
				this.Unsubscribe<InputHorizontalEvent>(OnInputHorizontal);
				this.Unsubscribe<InputVerticalEvent>(OnInputVertical);
				this.Unsubscribe<InputJumpOrContinueEvent>(OnJumpPressed);
				this.Unsubscribe<InputJumpStopEvent>(OnJumpReleased);
				this.Unsubscribe<PlayerInteractsWithPushPullObjectEvent>(OnPushPullInteract);
				this.Unsubscribe<ObstacleHitEvent>(OnObstacleHit);
			}
			this.Subscribe<SpineEventJumpEvent>(OnJump);
		}
	}

	/// <summary>
	/// Releases the wait loop in JumpOnEventCoroutine.
	/// </summary>
	private void OnJump(EventContextBase context)
	{
		JumpRecieved = true;
	}

	private void OnDodgeMovementEnd(EventContextBase context)
	{
		SlideMoving = false;
	}

	private void OnDodgeMovementStrat(EventContextBase context)
	{
		SlideMoving = true;
	}

	private void OnDodgeInfoAquisition(EventContextBase context)
	{
		SlideSpeed = (context as DodgeEventContext).Speed;
	}

	private void OnLedgeGrab(EventContextBase context)
	{
		LedgeGrabEventContext LedgeContext = context as LedgeGrabEventContext;

		TargetHangingPoint = LedgeContext.TargetPoint;
	}

	/// <summary>
	/// Flips only when the requested facing differs, so FacingChangesEvent fires only on an actual
	/// change.
	/// </summary>
	private void OnForceOrientation(EventContextBase context)
	{
		PlayerOrientationContext PlayerContext = context as PlayerOrientationContext;

		if (PlayerContext.FaceRight)
		{
			if (!FacingRight)
				Flip();
		}
		else
		{
			if (FacingRight)
				Flip();
		}

	}

	void OnMovementInterupt(EventContextBase context)
	{
		InputX = 0;
	}

	/// <summary>
	/// On entering, the player turns to face the object, judged by which side of the player its x
	/// position lies; horizontal velocity is zeroed on both entering and leaving.
	/// </summary>
	void OnPushPullInteract(EventContextBase context)
	{
		PlayerInteractsWithPushPullObjectContext PushPullContext = context as PlayerInteractsWithPushPullObjectContext;

		bool Right = PushPullContext.PushPullObject.transform.position.x > transform.position.x;

		ActivePushPullObject = PushPullContext.PushPullObject;

		InteractedObjectCollider = PushPullContext.PushPullObject.ObjectCollider;

		Velocity.x = 0;

		if (PushPullContext.IsEntering)
		{
			if (Right && !FacingRight || !Right && FacingRight)
				Flip();
			CurrentlyInteractingWithPushPullObject = true;
		}
		else
			CurrentlyInteractingWithPushPullObject = false;



	}


	/// <summary>
	/// Sets push/pull and cover effects from slot 1 of the new state before storing it. The pull-up
	/// coroutine is started only when none is running, and ClimbPullUp clears the reference when it
	/// finishes.
	/// </summary>
	void OnStateChange(EventContextBase context)
	{
		PlayerStateChangesContext stateContext = (PlayerStateChangesContext)context;

		switch( stateContext.CurrentState[ 1])
		{
			case PlayerStateSystemHub.StateNames.PushPullIdle:
			case PlayerStateSystemHub.StateNames.PushingObject:
			case PlayerStateSystemHub.StateNames.PullingObject:
				CurrentlyInteractingWithPushPullObject = true;
				break;
			case PlayerStateSystemHub.StateNames.InCover:
			case PlayerStateSystemHub.StateNames.InCoverAiming:
				Velocity = Vector2.zero;
				break;
		}

		CurrentState = stateContext.CurrentState;

		if( CurrentState[0] == PlayerStateSystemHub.StateNames.Ladder_PullingUp && LadderPullUpCoroutine == null)
		{
			LadderPullUpCoroutine = StartCoroutine(ClimbPullUp());
		}


	}

	void OnInputVertical(EventContextBase icontext)
	{
		InputEventContext Context = icontext as InputEventContext;

		InputY = Context.FloatValue;

	}

	/// <summary>
	/// Only the sign is kept, e.g. an analog 0.4 becomes 1; releasing the key sets 0.
	/// </summary>
	void OnInputHorizontal(EventContextBase context)
	{
		InputEventContext Context = context as InputEventContext;

		if (Context.KeyDown == true)
		{
			// Set current direction
			InputX = Mathf.Sign(Context.FloatValue);
		}
		else
		{
			InputX = 0;
		}

	}

	/// <summary>
	/// Arms one jump: ProcessVerticalMovement sets JumpProcessed back to true once it starts the
	/// jump.
	/// </summary>
	void OnJumpPressed(EventContextBase context)
	{
		IsJumpPressed = true;
		JumpProcessed = false;
	}

	/// <summary>
	/// Clearing IsJumpPressed ends the held-jump boost early, giving a shorter jump.
	/// </summary>
	void OnJumpReleased(EventContextBase context)
	{
		ContinousJump = false;
		JumpProcessed = false;
		IsJumpPressed = false;
	}

	void OnDownAndJumpPressed(EventContextBase context)
	{
		FallThrough = true;
	}

	void OnAimerFlips(EventContextBase context)
	{
		Flip();
	}

	void OnDrawComplete(EventContextBase context)
	{
		WeaponDrawn = true;
	}

	void OnHolster(EventContextBase context)
	{
		WeaponDrawn = false;
	}


	/// <summary>
	/// Speed = WalkSpeed * object SpeedScale * curve value at the clamped PushingTime; e.g.
	/// WalkSpeed 4, SpeedScale 0.5 and a curve value of 0.8 give 1.6. Clamping holds PushingTime at
	/// the last key, so long pushes keep the curve's final value.
	/// </summary>
	float GetPushPullSpeed()
	{

		float MaxTime = GetMaxTimeOfCurve(AccelerationOfPushPullObject);

		PushingTime = PushingTime > MaxTime ? MaxTime : PushingTime;

		float Scalar = AccelerationOfPushPullObject.Evaluate(PushingTime);

		float PPSpeed = WalkSpeed * ActivePushPullObject.SpeedScale * Scalar;

		return PPSpeed;
	}

	#endregion
	// MyBehaviour methods

	#region Movement Processing   

	/// <summary>
	///  Check for collision that might have occured in Move() method and respond accordingly. 
	/// </summary>
	private void CollisionCheck()
	{
		// Head collision  
		if (Controller.collisionState.above)
		{
			// Removes upward self velocity after a head contact: 3 becomes 0, while -5 is kept.
			Velocity.y = Mathf.Clamp(Velocity.y, -100, 0);
		}
	}

	/// <summary>
	/// Fall-through takes priority and returns, so no jump can start on the same step.
	/// </summary>
	private void ProcessVerticalMovement()
	{

		if (FallThrough)
		{
			Controller.ignoreOneWayPlatformsThisFrame = true;
			// The controller ignores one-way platforms for this frame, and the counter is started
			// at 2.
			IgnoreOneWayPlatform = 2;
			FallThrough = false;
			return;
		}


		// A jump starts only if the tracker allows it and the press has not yet been used;
		// ContinousJump records that a jump is in progress.
		if (Phantom.CanJump && IsJumpPressed && !JumpProcessed)
		{
			StartCoroutine(JumpDelayCoroutine());
			JumpProcessed = true;
			ContinousJump = true;
		}
	}

	/// <summary>
	/// Zeroes horizontal speed when blocked by an obstacle or by push/pull outside its states.
	/// Otherwise grounded non-jump calls use walk or sprint speed, and airborne calls derive a
	/// speed from the jump arc.
	/// </summary>
	private void ProcessHorizontalMovement(bool Jump = false)
	{
		if (isGrounded)
		{
			// A grounded player drops any obstacle flag before it can block this step.
			ObstacleHit = false;
		}

		// Check push pull here and block it
		if ((CurrentlyInteractingWithPushPullObject && CurrentState[0] != PlayerStateSystemHub.StateNames.PushingObject
			   && CurrentState[0] != PlayerStateSystemHub.StateNames.PullingObject && CurrentState[0] != PlayerStateSystemHub.StateNames.PushPullIdle)
			 || ObstacleHit)
		{
			Velocity.x = 0;
		}
		else if (Controller.isGrounded && !Jump)
		{
			float MaxSpd = (SprintDirection != 0) ? SprintSpeed : WalkSpeed;

			Velocity.x = (InputX * MaxSpd);
		}
		else
		{
			// Sprint air speed is kept only while input points in the sprint direction; otherwise
			// SprintDirection resets to 0.
			bool Sprinting = ((SprintDirection * InputX) > 0.1f);

			float g = ExternalForces.Gravity.magnitude;

			if (!Sprinting)
				SprintDirection = 0;

			// A ballistic arc of HighJumpHeight: rise time vert/g equals fall time sqrt(2h/g).
			// With h=2 and g=20 each is about 0.447 s, so a WalkJumpDistance of 5 gives 5 / 0.894
			// ≈ 5.59 units/s times InputX.
			float vert = Mathf.Sqrt(2 * HighJumpHeight * g);
			float tUp = (vert / g);
			float tDown = Mathf.Sqrt(2 * HighJumpHeight / g);

			Velocity.x = ((Sprinting) ? SprintJumpDistance : WalkJumpDistance) / (tUp + tDown) * InputX;

		}

		// Cleared here so an obstacle hit affects only one call.
		ObstacleHit = false;
	}


	#endregion


	#region Movement specifics  

	/// <summary>
	/// Applies only when grounded, without input above 0.1 and not sliding. E.g. with a dampening
	/// of 2, 5 becomes 3, then 1, then 0, because values at or below the dampening snap to zero.
	/// </summary>
	private void DampenMovement()
	{
		// Apply deceleration in horizontal direction if grounded but no analog input  


		// SLIDE IS NOT STOPPPED!
		if (Controller.isGrounded && (Mathf.Abs(InputX) < 0.1f) && !SlideMoving)
		{
			if (Mathf.Abs(Velocity.x) <= DefaultSpeedDampening)
				Velocity.x = 0;
			else
				Velocity.x -= DefaultSpeedDampening * Mathf.Sign(Velocity.x);
		}

	}

	/// <summary>
	/// Flips toward input beyond a 0.1 dead zone, unless weapon, push/pull, cover, aiming, hanging,
	/// pulling up or a ladder fixes the facing.
	/// </summary>
	private void FlippingCheck()
	{
		if ((InputX > 0.1f && !FacingRight) || (InputX < -0.1f && FacingRight))
		{
			if (	!WeaponDrawn
					&& !CurrentlyInteractingWithPushPullObject
					&&  CurrentState[1] != PlayerStateSystemHub.StateNames.InCover
					&& !( CurrentState[1] == PlayerStateSystemHub.StateNames.InCoverAiming )
					&& CurrentState[1] != PlayerStateSystemHub.StateNames.Aiming
					&& CurrentState[0] != PlayerStateSystemHub.StateNames.Hanging
					&& CurrentState[0] != PlayerStateSystemHub.StateNames.PullingUp
					&& !IsOnLadder())
			{
				Flip();
			}
		}
	}

	private void Flip()
	{
		FacingRight = !FacingRight;
		Notify<FacingChangesEvent>(new FacingChangesContext(this, FacingRight), true);
	}

	/// <summary>
	/// Returns true when no object is being interacted with. The box covers the object plus the
	/// player's width, at the object's height less 0.2, starting from the leftmost of the two min x
	/// values. It is cast 2 units in the input direction (left when InputX is not positive), and
	/// any other collider hit within 0.3 returns false.
	/// </summary>
	public bool CheckInteractedObjectCollision2()
	{
		if (InteractedObjectCollider == null)
			return true;

		Vector2 BoxExtents = Vector2.zero;
		BoxExtents.y = (InteractedObjectCollider.bounds.extents.y * 2) - 0.2f;
		BoxExtents.x = (InteractedObjectCollider.bounds.extents.x * 2) + Actor.Collider.size.x;

		Vector2 BoxCenter = Vector2.zero;
		BoxCenter.y = InteractedObjectCollider.bounds.center.y;
		float xCenter = Mathf.Min(InteractedObjectCollider.bounds.min.x, Actor.Collider.bounds.min.x);
		BoxCenter.x = xCenter + (BoxExtents.x / 2);

		Vector2 Direction = (InputX > 0) ? Vector2.right : Vector2.left;

		LayerMask Mask = MasksHolder.Instance.PlatformWithoutOneWay;

		RaycastHit2D[] Hits = Physics2D.BoxCastAll(BoxCenter, BoxExtents, 0.0f, Direction, 2f, Mask);
		for (int i = 0; i < Hits.Length; i++)
		{
			// The player's own collider and the pushed object are skipped.
			if (Hits[i].collider != GameControl.Instance.Player.PlayerCollider && Hits[i].collider != InteractedObjectCollider)
				if (Hits[i])
				{
					if (Hits[i].distance < 0.3f)
					{
						return false;
					}
				}
		}

		return true;
	}

	// parameter == speed

	public bool PredictRails(float spd)
	{
		if (ActivePushPullObject == null)
			return true;

		if (ActivePushPullObject.MovesOnRails)
		{
			if (spd > 0.1f)
			{
				if (!ActivePushPullObject.CollisionState.BottomRight)
					return false;

			}
			else
			if (spd < -0.1f)
			{
				if (!ActivePushPullObject.CollisionState.BottomLeft)
					return false;
			}
		}
		return true;
	}

	#endregion

	#region Navigation mesh processing  

	[HideInInspector]
	public List<NavigationMesh2D.NavigationInstruction> InstructionList = new List<NavigationMesh2D.NavigationInstruction>();

	private int CurrentInstruction;

	/// <summary>
	/// When set, each reached instruction announces the waypoint closest to its destination.
	/// </summary>
	public bool WaypointAnnouncement;

	/// <summary>
	/// New instructions are only appended while a run is in progress; SetInstruction is called only
	/// if the list was empty. Adding an empty list to an empty list goes straight to the completion
	/// path.
	/// </summary>
	public void AddInstructions(List<NavigationMesh2D.NavigationInstruction> instructions)
	{
		bool Idle = InstructionList.Count == 0;
		InstructionList.AddRange(instructions);

		if (Idle)
		{
			SetInstruction();
		}
	}

	/// <summary>
	/// Tests the current instruction for arrival with a rule per type. On arrival it snaps to the
	/// destination, advances, and may start a 0.3 s InstructionBlock pause.
	/// </summary>
	public void IterationCheck()
	{

		if (CurrentInstruction >= InstructionList.Count)
			return;

		NavigationMesh2D.NavigationInstruction Instruction = InstructionList[CurrentInstruction];

		// Recorded before any advance, so FixInstructionHorizontalOvershoot works on the
		// instruction active at the start of this step.
		LastFrameInstruction = Instruction;
		LastFrameType = InstructType;

		Vector2 PosDifference = Instruction.Destination - (Vector2)transform.position;
		NavigationMesh2D.WaypointLink TargetLink = Instruction.TargetLink;
		// The sign of Direction selects which end's settings apply.
		NavigationMesh2D.LinkDirectionData DirectionData = Instruction.Direction > 0 ? TargetLink.Setting.PositiveDirectionData : TargetLink.Setting.NegativeDirectionData;
		float Orientation = TargetLink.Orientation * Instruction.Direction;

		bool ReachedTarget = false;

		switch (InstructType)
		{
			case InstructionType.Flight:

				ReachedTarget = PosDifference.magnitude < 0.2;

				if (ReachedTarget)
				{
					StartCoroutine(InstructionBlock());
				}
				break;

			case InstructionType.Normal:
				// Reached when within 0.02 or once the destination lies behind along the
				// orientation; e.g. with Orientation 1, a PosDifference.x of -0.1 means the target
				// was passed.
				ReachedTarget = PosDifference.magnitude < 0.02 || ((Orientation) > 0 ? PosDifference.x <= 0 : PosDifference.x >= 0);
				break;

			case InstructionType.Jump:

				// JumpExecuted becomes true 0.2 s after the launch impulse, so a landing before
				// the launch cannot count.
				ReachedTarget = (isGrounded && JumpExecuted);

				if (ReachedTarget)
				{
					StartCoroutine(InstructionBlock());

					if (Mathf.Abs(ExternalForces.Velocity.x) > 0)
					{
						// An acceleration of -vx/dt removes the leftover horizontal external
						// velocity vx over one fixed step.
						Vector2 NewAcceleration = new Vector2(-ExternalForces.Velocity.x, 0) / Timeline.fixedDeltaTime;

						ExternalForces.AddAcceleration(NewAcceleration, ForceSolver.ForceTypes.Continuous, 0);
						Debug.Log("Fixing forces in size " + NewAcceleration.magnitude.ToString("0.0000"));
					}

				}
				break;

			case InstructionType.LedgeGrab:

				ReachedTarget = DirectionData.LedgeGrab && PosDifference.magnitude < 0.6;

				if (ReachedTarget)
				{
					StartCoroutine(InstructionBlock());
				}

				break;

			case InstructionType.LadderClimb:

				// Complete only once the player is off the ladder and within one unit.
				ReachedTarget = PosDifference.magnitude < 1 && !IsOnLadder();

				if (ReachedTarget)
				{
					// No need for fixing y position.
					StartCoroutine(InstructionBlock());
				}
				break;
		}

		if (ReachedTarget)
		{
			// Send notify here to reposition player if decition to use ledge grab was made

			this.Notify<BlockLedgeGrabToggleEvent>(new ToggleEventContext(this, false));

			// Snapping removes any drift before the next instruction begins.
			transform.position = Instruction.Destination;
			CurrentInstruction++;

			SetInstruction();
			if (WaypointAnnouncement)
				Notify<WaypointReachedAnnouncementEvent>(new WaypointAnnouncementEventContext(this, Instruction.TargetLink.GetWaypointClosest(Instruction.Destination)));
		}

	}

	/// <summary>
	/// Set during InstructionBlock; FollowInstructions does nothing while it is true.
	/// </summary>
	public bool WaitBeforeNextInstruct;

	public bool SkillMovementBlock;


	/// <summary>
	/// Assumes InstructionList is not empty, which PausableFixedUpdate checks. Sets InputX from the
	/// link's first-to-second x direction times Direction, faces that way except on ladders, leaves
	/// cover when the final destination is more than one unit from the actor's cover waypoint, then
	/// dispatches by InstructType.
	/// </summary>
	public void FollowInstructions()
	{
		if (WaitBeforeNextInstruct)
		{
			return;
		}

		NavigationMesh2D.NavigationInstruction Instruction = InstructionList[CurrentInstruction];

		Vector2 From = Instruction.TargetLink.SecondPoint.Position - Instruction.TargetLink.FirstPoint.Position;

		float ActingDirectionHorizontal = From.x * Instruction.Direction;

		InputX = Mathf.Sign(ActingDirectionHorizontal);

		if ((ActingDirectionHorizontal > 0 && !FacingRight) || (ActingDirectionHorizontal < 0 && FacingRight))
		{
			// If ladder is unoriented no orientation is needed!
			if (InstructType != InstructionType.LadderClimb)
				Flip();
		}

		if(Actor.ActiveCover != null)
		{
			Vector2 CoverPosition = (Actor.ActiveCover.LeftInhabitant == Actor) ? Actor.ActiveCover.LeftWaypoint.Position : Actor.ActiveCover.RightWaypoint.Position ;

			if( ( CoverPosition - InstructionList[InstructionList.Count-1].Destination).magnitude > 1 )
			{ 
				Actor.ActiveCover.LeaveCover(Actor);
			}
		}

		if (InstructType == InstructionType.Normal)
		{
			FollowInstruction_Normal();

		}
		else
		if (InstructType == InstructionType.LadderClimb)
		{
			FollowInstruction_LaddderClimb();

		}
		else
		if (InstructType == InstructionType.LedgeGrab)
		{
			FollowInstruction_LedgeGrab();
		}
		else
		if (InstructType == InstructionType.Jump)
		{
			FollowInstruction_Jump();
		}
		else
		if (InstructType == InstructionType.Flight)
		{
			FollowInstruction_Flight();
		}

	}


	/// <summary>
	/// Moves only when grounded and in Idle, Walk or an unblocked UsingSkill state; the speed
	/// depends on MoveType.
	/// </summary>
	public void FollowInstruction_Normal()
	{
		if( isGrounded )
			if (CurrentState[0] == PlayerStateSystemHub.StateNames.Idle 
				|| CurrentState[0] == PlayerStateSystemHub.StateNames.Walk
				|| (CurrentState[0] == PlayerStateSystemHub.StateNames.UsingSkill && !SkillMovementBlock) )
			{
				var spd = (MoveType == MovementType.Standard) ? WalkSpeed : SkillSpeed;

				Velocity.x = InputX * spd;
			}
	}
	/// <summary>
	/// On the first call, computes a launch whose apex lies Overstep above the higher end.
	/// Afterwards it stops horizontal motion, including external x velocity, once the destination x
	/// is passed.
	/// </summary>
	public void FollowInstruction_Jump()
	{
		NavigationMesh2D.NavigationInstruction Instruction = InstructionList[CurrentInstruction];

		Vector2 From = Instruction.TargetLink.SecondPoint.Position - Instruction.TargetLink.FirstPoint.Position;
		float g = ExternalForces.Gravity.magnitude;

		float ActingDirectionHorizontal = From.x * Instruction.Direction;

		if (Instruction.Processed == false)
		{
			// Vertical  
			// Calculate offset of ledge here
			this.Notify<BlockLedgeGrabToggleEvent>(new ToggleEventContext(this, true));

			float ActingDirectionVertical = From.y * Instruction.Direction;

			Velocity = Vector2.zero;

			Instruction.Processed = true;

			// Modified for exact climbing, it have proven to work!
			float exactOffset = Instruction.TargetLink.Overstep ;

			float ModifiedFrom = Mathf.Abs(From.y) + exactOffset; 

			float vert;
			float tUp;
			float tDown;

			// Rising example: dy=3, Overstep 0.5, g=20 give vert=√140≈11.83, tUp≈0.592,
			// tDown=√0.05≈0.224; with dx=4, horiz ≈ 4/0.815 ≈ 4.91. Falling swaps the roles,
			// rising by Overstep and falling |dy|+Overstep.
			if (ActingDirectionVertical > 0)
			{
				vert = Mathf.Sqrt(2 * ModifiedFrom * g);
				tUp = (vert / g);
				tDown = Mathf.Sqrt(2 * exactOffset / g);
			}
			else
			{
				vert = Mathf.Sqrt(2 * exactOffset * g);
				tUp = (vert / g);
				tDown = Mathf.Sqrt(2 * ModifiedFrom / g);
			}

			// Horizontal
			float horiz = Mathf.Abs(From.x) / (tUp + tDown) * InputX;

			if (UseEventJumpInBA)
				StartCoroutine(JumpOnEventCoroutine(new Vector2(horiz, vert)));
			else
				StartCoroutine(JumpDelayCoroutine(new Vector2(horiz, vert)));

		}
		else
		{
			if ((ActingDirectionHorizontal > 0 && transform.position.x > Instruction.Destination.x)
			  || (ActingDirectionHorizontal < 0 && transform.position.x < Instruction.Destination.x))
			{
				Debug.Log("Reach target position.");

				if (Mathf.Abs(ExternalForces.Velocity.x) > 0)
				{
					Vector2 NewAcceleration = new Vector2(-ExternalForces.Velocity.x, 0) / Timeline.fixedDeltaTime;

					ExternalForces.AddAcceleration(NewAcceleration, ForceSolver.ForceTypes.Continuous, 0);
					Debug.Log("Fixing forces in size " + NewAcceleration.magnitude.ToString("0.0000"));
				}

				Velocity.x = 0;
			}
		} // Not on position yet

	}


	/// <summary>
	/// On the first call, claims the ladder found through the battle arena and snaps onto it.
	/// InputY gets the climb direction, positive when the destination is the higher waypoint, and
	/// the step loop starts. Later calls move two steps per AnimationDuration until the bottom or a
	/// pull-up is reached, then release the ladder.
	/// </summary>
	public void FollowInstruction_LaddderClimb()
	{
		NavigationMesh2D.NavigationInstruction Instruction = InstructionList[CurrentInstruction];

		if (Instruction.Processed == false)
		{
			NavigationMesh2D.Waypoint WaypointClose = Instruction.TargetLink.GetWaypointClosest(Instruction.Destination);

			LadderBattleEnabler Enabler = Actor.BattleArena.GetLadderWithWaypoint(WaypointClose.Name);

			CurrentLadder = Enabler.TargetLadder;

			Enabler.TargetLadder.CurrentUser = this.gameObject;

			// This class's own OnLadderInteract also handles this event and snaps the position;
			// the explicit snap follows regardless.
			this.Notify<PlayerInteractsWithLadderEvent>(new LadderEventContext(this, Enabler.TargetLadder));

			InputY = WaypointClose.Position.y - Instruction.TargetLink.Other(WaypointClose).Position.y;

			Vector2 CurrentLadderOrientation = CurrentLadder.BottomPivotPoint + LadderOffset;

			CurrentLadderOrientation.x *= (Enabler.TargetLadder.FacingRight) ? 1 : -1;
			CurrentLadderOrientation.y += CurrentLadder.GetCurrentStep(LadderOffset) / 2 * CurrentLadder.StepDistance * 2;

			transform.position = (Vector2)CurrentLadder.transform.position + CurrentLadderOrientation;

			if (Mathf.Abs(InputY) > 0.5f)
			{

				if (LadderInputCoroutine == null)
				{
					LadderInputCoroutine = StartCoroutine(LadderInputControl());
				}
			}

			Instruction.Processed = true;
		}
		else
		{
			// ClimbState -2 means the bottom was reached; either that or a pull-up ends the climb
			// and frees the ladder.
			if (ClimbState == -2 || CurrentState[0] == PlayerStateSystemHub.StateNames.Ladder_PullingUp)
			{
				Velocity.y = 0;
				if (CurrentLadder != null)
				{
					CurrentLadder.CurrentUser = null;
					CurrentLadder = null;

					InputY = 0;

					this.Notify<PlayerInteractsWithLadderEvent>(new LadderEventContext(this, null));
				}

			}
			else
			{
				if (CurrentLadder != null)
				{
					// e.g. StepDistance 0.25 and AnimationDuration 0.66667 give 0.5 / 0.66667 ≈
					// 0.75 units/s.
					Velocity.y = Mathf.Sign(ClimbState) * CurrentLadder.StepDistance * 2 / AnimationDuration;
				}
			}

			Velocity.x = 0;
		}

	}
	/// <summary>
	/// Jumps so the apex lands beside the platform corner nearest the destination, then waits for
	/// Hanging and schedules a pull-up 0.7 s later.
	/// </summary>
	public void FollowInstruction_LedgeGrab()
	{
		NavigationMesh2D.NavigationInstruction Instruction = InstructionList[CurrentInstruction];

		Vector2 From = Instruction.TargetLink.SecondPoint.Position - Instruction.TargetLink.FirstPoint.Position;
		float g = ExternalForces.Gravity.magnitude;

		if (Instruction.Processed == false)
		{
			// Search Platform on destination point  

			RaycastHit2D Hit = Physics2D.Raycast(Instruction.Destination + Vector2.up, Vector2.down, 3f, MasksHolder.Instance.PlatformMask);

			// With no platform found, Processed stays false, so the search repeats on the next
			// step.
			if (!Hit)
			{
				Debug.Log("NO LEDGE FOUND???");
				return;
			}

			// Disable ledge grabbing on jump  
			this.Notify<BlockLedgeGrabToggleEvent>(new ToggleEventContext(this, true));

			PlayerSystemHub ThisPlayer = ParentSystemHub as PlayerSystemHub;

			Vector2 ContactPointGround = GetClosestPointOnBoxCollider(Instruction.Destination, Hit.collider as BoxCollider2D);

			NavigationMesh2D.Waypoint WaypointClose = Instruction.TargetLink.GetWaypointClosest(Instruction.Destination);

			Vector2 FromCenter = ContactPointGround - Instruction.TargetLink.Other(WaypointClose).Position;

			// The horizontal distance is shortened by half the player width and the height
			// adjusted by player height plus 0.75. E.g. FromCenter (2,3) with a (0.5,1.8) collider
			// gives From (1.75,1.95); with g=20, vert≈8.83, tUp≈0.442 and horiz≈3.96. Its sign
			// comes from FromCenter.x, not InputX.
			From.x = (Mathf.Abs(FromCenter.x) - (ThisPlayer.PlayerCollider.size.x / 2)) * Mathf.Sign(FromCenter.x);
			From.y = Mathf.Abs(FromCenter.y) - ThisPlayer.PlayerCollider.size.y + 0.75f;


			float vert = Mathf.Sqrt(2 * From.y * g);
			float tUp = (vert / g);
			float horiz = From.x / tUp;

			Instruction.Processed = true;

			Velocity = Vector2.zero;
			LadderInstructionPullUp = false;

			if (UseEventJumpInBA)
				StartCoroutine(JumpOnEventCoroutine(new Vector2(horiz, vert)));
			else
				StartCoroutine(JumpDelayCoroutine(new Vector2(horiz, vert)));

		}
		else
		{
			#region WaitForLedgeGrab

			if (CurrentState[0] == PlayerStateSystemHub.StateNames.Hanging)
			{
				Velocity = Vector2.zero;

				if (!LadderInstructionPullUp)
				{
					StartCoroutine(DelayPullUpOnInstruction());
					LadderInstructionPullUp = true;
				}
			}


			#endregion

		}
	}

	/// <summary>
	/// Uses the same launch arc as FollowInstruction_Jump but always waits JumpDelay and leaves
	/// ledge grabbing alone; afterwards only Velocity.x is zeroed once past the destination.
	/// </summary>
	public void FollowInstruction_Flight()
	{
		NavigationMesh2D.NavigationInstruction Instruction = InstructionList[CurrentInstruction];

		Vector2 From = Instruction.TargetLink.SecondPoint.Position - Instruction.TargetLink.FirstPoint.Position;

		float g = ExternalForces.Gravity.magnitude;

		float ActingDirectionHorizontal = From.x * Instruction.Direction;

		if (Instruction.Processed == false)
		{
			// Vertical  

			float ActingDirectionVertical = From.y * Instruction.Direction;

			Velocity = Vector2.zero;

			Instruction.Processed = true;

			// Modified for exact climbing, it have proven to work!
			float exactOffset = Instruction.TargetLink.Overstep ;

			float ModifiedFrom = Mathf.Abs(From.y) + exactOffset; 

			float vert;
			float tUp;
			float tDown;

			if (ActingDirectionVertical > 0)
			{
				vert = Mathf.Sqrt(2 * ModifiedFrom * g);
				tUp = (vert / g);
				tDown = Mathf.Sqrt(2 * exactOffset / g);
			}
			else
			{
				vert = Mathf.Sqrt(2 * exactOffset * g);
				tUp = (vert / g);
				tDown = Mathf.Sqrt(2 * ModifiedFrom / g);
			}

			// Horizontal

			float horiz = Mathf.Abs(From.x) / (tUp + tDown) * InputX;

			StartCoroutine(JumpDelayCoroutine(new Vector2(horiz, vert)));
		}
		else
		{
			if ((ActingDirectionHorizontal > 0 && transform.position.x > Instruction.Destination.x)
			  || (ActingDirectionHorizontal < 0 && transform.position.x < Instruction.Destination.x))
			{
				Velocity.x = 0;
			}
		} // Not on position yet

	}


	/// <summary>
	/// When the list is used up, it clears it, announces the stop and turns to the cover's side or
	/// the arena orientation. Otherwise it picks the current type: Normal links walk, and other
	/// links take the first of MiteJump, LadderClimb, LedgeGrab, Jump or Flight that both the link
	/// direction and the actor's Motion allow.
	/// </summary>
	public void SetInstruction()
	{
		if (CurrentInstruction >= InstructionList.Count)
		{
			InstructionList.Clear();
			Notify<ActorStopsEvent>(new EventContextBase(this));
			CurrentInstruction = 0;
			JumpExecuted = false;
			InstructType = InstructionType.None;


			bool Orientation = Actor.BattleArena.OrientedToRight;

			if (Actor.ActiveCover != null)
			{
				// Inside cover the left inhabitant ends facing right and the right inhabitant
				// facing left.
				if ((Actor.ActiveCover.LeftInhabitant == Actor && !FacingRight) || (Actor.ActiveCover.RightInhabitant == Actor && FacingRight))
				{
					Flip();
				}
			}
			else
			if (FacingRight != Orientation)
				Flip();
		}
		else
		{
			NavigationMesh2D.NavigationInstruction Instruction = InstructionList[CurrentInstruction];

			NavigationMesh2D.LinkDirectionData DirectionData = Instruction.Direction > 0 ? Instruction.TargetLink.Setting.PositiveDirectionData : Instruction.TargetLink.Setting.NegativeDirectionData;

			if (Instruction.TargetLink.Setting.Type == NavigationMesh2D.LinkType.Normal)
			{
				InstructType = InstructionType.Normal;
			}
			else
			{
				if (DirectionData.MiteJump && Actor.Motion.MiteJump)
				{
					JumpExecuted = false;
					InstructType = InstructionType.Jump;
				}
				else
				if (DirectionData.LadderClimb && Actor.Motion.LadderClimb)
				{
					InstructType = InstructionType.LadderClimb;
				}
				else
				if (DirectionData.LedgeGrab && Actor.Motion.LedgeGrab)
				{
					InstructType = InstructionType.LedgeGrab;
				}
				else
				if (DirectionData.Jump && Actor.Motion.Jump)
				{
					JumpExecuted = false;
					InstructType = InstructionType.Jump;
				}
				else
				if (Actor.Motion.Flight)
				{
					InstructType = InstructionType.Flight;

				}
				else
				{
					Debug.Log("Unuseable instruction found.");
				}
			}

		}
	}

	/// <summary>
	/// Returns the nearest of the box's four corners, not the nearest edge point, built from
	/// transform position, offset and size only; ties keep the earlier corner, TopLeft first,
	/// because the test is strict.
	/// </summary>
	public Vector2 GetClosestPointOnBoxCollider(Vector2 pos, BoxCollider2D box)
	{
		Vector2 size = box.size / 2;

		Vector2 TopLeft = (Vector2)box.transform.position + box.offset + new Vector2(-size.x, size.y);
		Vector2 TopRight = (Vector2)box.transform.position + box.offset + new Vector2(size.x, size.y);
		Vector2 BottomRight = (Vector2)box.transform.position + box.offset + new Vector2(size.x, -size.y);
		Vector2 BottomLeft = (Vector2)box.transform.position + box.offset + new Vector2(-size.x, -size.y);

		float Closeness = (TopLeft - pos).magnitude;
		Vector2 Target = TopLeft;

		if (Closeness > (TopRight - pos).magnitude)
		{
			Closeness = (TopRight - pos).magnitude;
			Target = TopRight;
		}
		if (Closeness > (BottomRight - pos).magnitude)
		{
			Closeness = (BottomRight - pos).magnitude;
			Target = BottomRight;
		}
		if (Closeness > (BottomLeft - pos).magnitude)
		{
			Closeness = (BottomLeft - pos).magnitude;
			Target = BottomLeft;
		}

		return Target;

	}

	#endregion

	#region Ladder climb specific  

	/// <summary>
	/// True in any ladder state, or while a ladder is still assigned.
	/// </summary>
	public bool IsOnLadder()
	{
		return
			CurrentState[0] == PlayerStateSystemHub.StateNames.Ladder_Down
			|| CurrentState[0] == PlayerStateSystemHub.StateNames.Ladder_Idle
			|| CurrentState[0] == PlayerStateSystemHub.StateNames.Ladder_PullingUp
			|| CurrentState[0] == PlayerStateSystemHub.StateNames.Ladder_Up
			|| CurrentLadder != null;
	}



	[Header("Ladder Climb")]
	public Vector2 LadderOffset;

	/// <summary>
	/// Positions and 30 fps frame numbers for ClimbPullUp; at least two entries are needed, because
	/// the first cumulative value adds entries 0 and 1.
	/// </summary>
	public List<EnemyActor.AnimationKeyFrame> LadderPullUpKeyframes;



	[ReadOnly]
	public LadderSystemHub CurrentLadder;
	public Coroutine LadderPullUpCoroutine;

	[ReadOnly]
	public int ClimbState;

	[ReadOnly]
	public int CurrentStep;

	public Coroutine LadderInputCoroutine;
	public Coroutine LadderMovementCoroutine;

	public bool Climbing;

	/// <summary>
	/// Seconds for one two-step climb cycle, so climb speed is 2 * StepDistance /
	/// AnimationDuration.
	/// </summary>
	public float AnimationDuration = 0.66667f;

	/// <summary>
	/// Independent checks on state slot 0 each set velocity and may switch off gravity or flipping
	/// for this step; the final push/pull check overrides horizontal speed in every state.
	/// </summary>
	public void ProcessRealTimeInputs(ref bool gravity, ref bool flipCheck)
	{
		#region Ground   

		// Idle and Crouch only handle jumping and falling through; Idle leaves horizontal speed to
		// DampenMovement.
		if ((CurrentState[0] == PlayerStateSystemHub.StateNames.Idle) || (CurrentState[0] == PlayerStateSystemHub.StateNames.Crouch))
		{
			ProcessVerticalMovement();

			if (CurrentState[0] == PlayerStateSystemHub.StateNames.Crouch)
				Velocity.x = 0;
		}

		if (CurrentState[0] == PlayerStateSystemHub.StateNames.Walk)
		{
			SprintDirection = 0;
			ProcessHorizontalMovement();
			ProcessVerticalMovement();
		}



		if (CurrentState[0] == PlayerStateSystemHub.StateNames.Sprint)
		{
			// Rounds ±1 input to the sprint direction, so ProcessHorizontalMovement uses
			// SprintSpeed.
			SprintDirection = Mathf.RoundToInt(InputX);

			ProcessHorizontalMovement();
			ProcessVerticalMovement();
		}

		#endregion
		// Ground

		#region Ladder  

		if (CurrentState[0] == PlayerStateSystemHub.StateNames.Ladder_Idle)
		{

			gravity = false;
			flipCheck = false;

			Velocity.y = 0;
			Velocity.x = 0;

			if (CurrentLadder != null)
			{
				if (LadderInputCoroutine == null)
				{
					LadderInputCoroutine = StartCoroutine(LadderInputControl());
				}

				// The position is snapped to the current step only while no pull-up is animating
				// it.
				if (LadderPullUpCoroutine == null)
				{
					Vector2 Orientation = CurrentLadder.BottomPivotPoint + LadderOffset;
					Orientation.x *= (CurrentLadder.FacingRight) ? 1 : -1;

					// The step is capped at StepCount, e.g. step 6 with StepCount 5 and
					// StepDistance 0.3 gives 1.5.
					Orientation.y += (CurrentStep <= CurrentLadder.StepCount) ? CurrentStep * CurrentLadder.StepDistance : CurrentLadder.StepCount * CurrentLadder.StepDistance;

					transform.position = (Vector2)CurrentLadder.transform.position + Orientation;
				}
			}
		}

		if ((CurrentState[0] == PlayerStateSystemHub.StateNames.Ladder_Up)
			|| (CurrentState[0] == PlayerStateSystemHub.StateNames.Ladder_Down))
		{
			gravity = false;
			flipCheck = false;
			 

			Velocity.y = 0;

			if (CurrentLadder != null)
			{
				if (CurrentStep <= CurrentLadder.StepCount)
				{
					// Sign(ClimbState) is ±1 for both ±1 and ±2; motion stops once CurrentStep
					// passes StepCount.
					Velocity.y = Mathf.Sign(ClimbState) * CurrentLadder.StepDistance * 2 / AnimationDuration; ;
				}
			}

			Velocity.x = 0;

		}

		if (CurrentState[0] == PlayerStateSystemHub.StateNames.Ladder_PullingUp)
		{
			gravity = false;
			flipCheck = false;
			 

			Velocity.y = 0;
			Velocity.x = 0;

			// Get player out of ladder
			if (CurrentLadder != null)
			{
				// Sent only while a ladder is assigned; OnLadderInteract clears CurrentLadder in
				// response.
				Notify<PlayerInteractsWithLadderEvent>(new LadderEventContext(this, null));
			}



		}
		#endregion
		// Ladder

		#region Web

		if (CurrentState[0] == PlayerStateSystemHub.StateNames.Webbed)
		{
			gravity = false;
			transform.position = WebPosition;
			Velocity = Vector2.zero;
		}

		#endregion

		#region TookHit  

		if (CurrentState[0] == PlayerStateSystemHub.StateNames.TakingHit)
		{
			if (IsOnLadder())
			{
				gravity = false;
				Velocity.y = 0;
			}
		}

		#endregion

		#region Evade  

		if (CurrentState[0] == PlayerStateSystemHub.StateNames.DodgeSlide)
		{
			if (SlideMoving)
				Velocity.x = (((FacingRight) ? Vector2.right : Vector2.left) * SlideSpeed).x;
			else
				Velocity.x = 0;
		}

		#endregion
		// Evade

		#region Midair  

		if ((CurrentState[0] == PlayerStateSystemHub.StateNames.JumpUp) || (CurrentState[0] == PlayerStateSystemHub.StateNames.JumpFall))
		{
			// Passing true selects the airborne arc speed even if the controller reports ground.
			ProcessHorizontalMovement(true);
			ProcessVerticalMovement();
		}

		#endregion

		#region Ledge Grab  

		if (CurrentState[0] == PlayerStateSystemHub.StateNames.PullingUp)
		{
			gravity = false;
			flipCheck = false;
			Velocity = Vector2.zero;
		}

		if (CurrentState[0] == PlayerStateSystemHub.StateNames.Hanging)
		{
			gravity = false;
			flipCheck = false;

			Velocity = Vector2.zero;
			transform.position = TargetHangingPoint;
		}

		#endregion

		#region Push Pull  

		if ((CurrentState[0] == PlayerStateSystemHub.StateNames.PushPullIdle) ||
			(CurrentState[0] == PlayerStateSystemHub.StateNames.PushingObject) ||
			(CurrentState[0] == PlayerStateSystemHub.StateNames.PullingObject))
		{
			// Idle time drains PushingTime and moving time builds it, so stopping briefly does not
			// restart from zero.
			if (CurrentState[0] == PlayerStateSystemHub.StateNames.PushPullIdle)
				PushingTime -= Timeline.fixedDeltaTime;
			else
				PushingTime += Timeline.fixedDeltaTime;


			// Input beyond ±0.2 maps to a direction of ±1; anything smaller stops the object.
			float TargetSpeed = (InputX > 0.2f) ? 1 : (InputX < -0.2) ? -1 : 0;

			if (CheckInteractedObjectCollision2() && PredictRails(TargetSpeed) )
			{
				// Negative time from idling is floored at 0 before sampling the curve.
				PushingTime = PushingTime < 0 ? 0 : PushingTime;
				Velocity.x = GetPushPullSpeed() * TargetSpeed;
			}
			else
			{
				PushingTime = 0;
				Velocity.x = 0;
			}

			flipCheck = false;
		}


		#endregion
		// Push Pull

		if (PushPullCheck())
			Velocity.x = 0;
	}

	/// <summary>
	/// Largest key time, or 0 for an empty curve or one whose keys all lie at or before 0.
	/// </summary>
	public float GetMaxTimeOfCurve(AnimationCurve curve)
	{
		float Max = 0;
		for (int i = 0; i < curve.keys.Length; i++)
		{
			Max = (curve.keys[i].time > Max) ? curve.keys[i].time : Max;
		}
		return Max;
	}

	/// <summary>
	/// True while engaged with a push/pull object but not in a push/pull state; horizontal motion
	/// is then blocked.
	/// </summary>
	public bool PushPullCheck()
	{ 
		return (	CurrentlyInteractingWithPushPullObject 
					&& (CurrentState[0] != PlayerStateSystemHub.StateNames.PushingObject)
					&& (CurrentState[0] != PlayerStateSystemHub.StateNames.PushPullIdle)
					&& (CurrentState[0] != PlayerStateSystemHub.StateNames.PullingObject));
	}

	/// <summary>
	/// For jump and flight steps, if the predicted position has reached or passed the destination x
	/// along the link direction, LastMovement.x is changed so this step ends exactly at it. E.g.
	/// destination 10 and a predicted 10.3 give a Jerk of -0.3, and subtracting 0.3/dt lands on 10.
	/// </summary>
	public void FixInstructionHorizontalOvershoot()
	{ 
		if( LastFrameInstruction == null )
			return;

		float ActingDirectionHorizontal = LastFrameInstruction.TargetLink.Orientation * LastFrameInstruction.Direction;

		if( LastFrameType == InstructionType.Jump || LastFrameType == InstructionType.Flight )
		{
			Vector2 PredictedPos = (Vector2)transform.position + ( LastMovement * Timeline.fixedDeltaTime );

			Vector2 Jerk = LastFrameInstruction.Destination - PredictedPos;

			// Mismatch in orientations - correct with added velocity!
			if( ActingDirectionHorizontal * Jerk.x <= 0 )
			{
				LastMovement.x += Jerk.x / Timeline.fixedDeltaTime;
			}
		}
	}

	#endregion  

	#region Coroutines  

	/// <summary>
	/// Pauses instruction following for 0.3 s with input cleared.
	/// </summary>
	public IEnumerator InstructionBlock()
	{
		WaitBeforeNextInstruct = true;
		InputX = 0;
		yield return Timeline.WaitForSeconds(0.3f);
		WaitBeforeNextInstruct = false;
	}

	/// <summary>
	/// Gives the hang 0.7 s before asking for the pull-up.
	/// </summary>
	public IEnumerator DelayPullUpOnInstruction()
	{
		yield return Timeline.WaitForSeconds(0.7f);
		Notify<PullUpDirectiveEvent>(new EventContextBase(this));
	}

	/// <summary>
	/// Runs while a ladder is assigned. Each fixed step it reads InputY with a 0.5 dead zone and,
	/// when no step is in progress, sets ClimbState, turning it into ±2 at the top or bottom; for
	/// ±1 it starts a two-step LadderMovement. E.g. ladder y 0, pivot 0.2, step 4, up, StepDistance
	/// 0.3 gives a target of 0.2 + 6·0.3 = 2.0.
	/// </summary>
	public IEnumerator LadderInputControl()
	{
		while (CurrentLadder != null)
		{
			int state = (InputY > 0.5) ? 1 : (InputY < -0.5) ? -1 : 0;

			if (LadderMovementCoroutine == null)
			{
				if (Mathf.Abs(state) > 0)
				{
					if (state > 0 && CurrentStep >= CurrentLadder.StepCount)
					{
						state = 2;
					}
					if (state < 0 && CurrentStep <= 0)
					{
						state = -2;
						CurrentStep = 0;
					}
					ClimbState = state;

					if (Mathf.Abs(ClimbState) != 2)
					{
						if (ClimbState != 0)
						{
							float NewY = CurrentLadder.transform.position.y + CurrentLadder.BottomPivotPoint.y + (CurrentStep + 2 * state) * CurrentLadder.StepDistance;
							LadderMovementCoroutine = StartCoroutine(LadderMovement(NewY, state));
						}
					}
				}
			}

			Notify<LadderMovementUpdateEvent>(new LadderMovementEventContext(this, ClimbState));

			yield return new WaitForFixedUpdate();
		}

		// On leaving the ladder, the reference is cleared and any running step is stopped.
		LadderInputCoroutine = null;

		if (LadderMovementCoroutine != null)
			StopCoroutine(LadderMovementCoroutine);

		LadderMovementCoroutine = null;

	}


	/// <summary>
	/// Waits until the velocity from the ladder states carries the player past targetY, then
	/// records the two steps. While input is still held it chains the next segment from the exact
	/// target height, stopping with ±2 at either end.
	/// </summary>
	public IEnumerator LadderMovement(float targetY, int direction)
	{
		Climbing = true;

		if (direction > 0)
		{
			while (transform.position.y < targetY)
			{
				yield return new WaitForFixedUpdate();
			}
			CurrentStep += 2;
		}
		else
		{
			while (transform.position.y > targetY)
			{
				yield return new WaitForFixedUpdate();
			}
			CurrentStep -= 2;
		}

		int state = (InputY > 0.5) ? 1 : (InputY < -0.5) ? -1 : 0;

		if (Math.Abs(state) > 0)
		{
			if (state > 0 && CurrentStep >= CurrentLadder.StepCount)
			{
				state = 2;
			}
			if (state < 0 && CurrentStep <= 0)
			{
				state = -2;
				CurrentStep = 0;

				LadderMovementCoroutine = null;
			}
			ClimbState = state;

			if (Mathf.Abs(ClimbState) == 2)
			{
				yield break;
			}

			if (ClimbState != 0)
			{
				float NewY = targetY + 2 * state * CurrentLadder.StepDistance;
				LadderMovementCoroutine = StartCoroutine(LadderMovement(NewY, state));
			}

		}
		else
		{
			ClimbState = state;
			LadderMovementCoroutine = null;
		}
	}
	/// <summary>
	/// Waits until the ladder's top threshold is passed or the ladder is released, then publishes
	/// ClimbState 2.
	/// </summary>
	public IEnumerator OnLastPullUp()
	{
		while (CurrentLadder != null && transform.position.y < CurrentLadder.TopTreshold)
		{
			yield return new WaitForFixedUpdate();
		}

		ClimbState = 2;
		Notify<LadderMovementUpdateEvent>(new LadderMovementEventContext(this, ClimbState));

	}

	/// <summary>
	/// Read by IterationCheck for Jump arrival; the launch coroutines set it.
	/// </summary>
	private bool JumpExecuted = false;
	private bool JumpRecieved = false;

	/// <summary>
	/// Sends PreJumpEvent and waits for the SpineEventJumpEvent handled by OnJump. The launch
	/// velocity is passed as velocity / fixedDeltaTime, so that acceleration times one step equals
	/// the velocity.
	/// </summary>
	public IEnumerator JumpOnEventCoroutine(Vector2 velocity)
	{
		JumpExecuted = false;
		JumpRecieved = false;

		Notify<PreJumpEvent>(new EventContextBase(this));

		while(!JumpRecieved)
		{
			yield return new WaitForFixedUpdate();
		}

		Debug.Log("Adding Force " + velocity.ToString("0.0000"));
		ExternalForces.AddAcceleration(velocity / Timeline.fixedDeltaTime, ForceSolver.ForceTypes.Continuous, 0);

		yield return new WaitForSeconds(0.2f);

		JumpExecuted = true;
	}
	
	/// <summary>
	/// Same as JumpOnEventCoroutine but launches after JumpDelay.
	/// </summary>
	public IEnumerator JumpDelayCoroutine(Vector2 velocity)
	{
		JumpExecuted = false;

		Notify<PreJumpEvent>(new EventContextBase(this));

		yield return Timeline.WaitForSeconds(JumpDelay);

		Debug.Log("Adding Force " + velocity.ToString("0.0000"));
		ExternalForces.AddAcceleration(velocity / Timeline.fixedDeltaTime, ForceSolver.ForceTypes.Continuous, 0);

		yield return new WaitForSeconds(0.2f);

		JumpExecuted = true;
	}

	/// <summary>
	/// Ground height when the jump began, compared against HighJumpHeight / 2 in the held-jump
	/// loop.
	/// </summary>
	public float InitialY = 0;

	/// <summary>
	/// After JumpDelay, launches upward at sqrt(HighJumpHeight * g), cancelling downward external
	/// velocity first when jumping off a ledge. Then, while the button is held, no ceiling is hit
	/// and the rise is under half the height, it cancels gravity each step. E.g. h=2, g=20 give a
	/// launch of ≈6.32 with gravity cancelled over the first unit.
	/// </summary>
	public IEnumerator JumpDelayCoroutine()
	{
		Notify<PreJumpEvent>(new EventContextBase(this));

		yield return new WaitForSeconds(JumpDelay);

		// Cleared before the launch so a head bump from an earlier jump cannot end this one.
		CeilingHit = false;
		// Jump here on parabole from start to max with halt and second from max with halt to start
		if (Phantom.CanJump)
		{
			if (!Controller.isGrounded)
			{
				// Reset falling speed
				if (ExternalForces.Velocity.y < 0)
				{
					ExternalForces.AddAcceleration(new Vector2(0, -ExternalForces.Velocity.y / Timeline.fixedDeltaTime), ForceSolver.ForceTypes.Continuous, 0, true);
				}
			}

			ExternalForces.AddAcceleration(Mathf.Sqrt(HighJumpHeight * ExternalForces.Gravity.magnitude) * Vector2.up / Timeline.fixedDeltaTime, ForceSolver.ForceTypes.Continuous, 0, true);

			// Phantom.OnJump blocks another jump until ground is touched more than 0.2 s later.
			InitialY = Phantom.GroundY;
			Phantom.OnJump();

			yield return new WaitForFixedUpdate();

			float half = HighJumpHeight / 2;

			while ((transform.position.y - InitialY) < half
			   && IsJumpPressed && !CeilingHit)
			{
				ExternalForces.AddAcceleration(-ExternalForces.Gravity, ForceSolver.ForceTypes.Continuous, 0, true);
				yield return new WaitForFixedUpdate();
			}
		}

	}


	/// <summary>
	/// Animates the ladder exit: keyframe positions are mirrored for facing and scaled so their
	/// total height equals LastStepDistance, then each phase is interpolated over its frame span at
	/// 30 fps with the earlier phases added. E.g. keyframe heights summing to 2 with
	/// LastStepDistance 0.5 give a ratio of 0.25.
	/// </summary>
	public virtual IEnumerator ClimbPullUp()
	{
		Vector2 original = transform.position;
		// Held locally because leaving the ladder clears CurrentLadder while this runs;
		// CurrentLadder must still be set when the coroutine starts.
		LadderSystemHub ladder = CurrentLadder;
		original.y = CurrentLadder.TopTreshold;

		float time = 0;
		 
		Vector2[] cumulative = new Vector2[LadderPullUpKeyframes.Count - 1];
		Vector2[] phases = new Vector2[LadderPullUpKeyframes.Count];

		float facing = (FacingRight) ? 1 : -1;

		Vector2 sum = Vector2.zero;
		// Calculate total distance and phase distances  
		for (int i = 0; i < phases.Length; i++)
		{
			phases[i] = LadderPullUpKeyframes[i].Position;
			phases[i].x *= facing;
 			sum += phases[i];
		}

		float ratio = ladder.LastStepDistance / sum.y;

		Debug.Log(ratio);

		{
			string debugphase = string.Empty;
			// Fit phases on step diatnce here  

			for (int i = 0; i < phases.Length; i++)
			{
				phases[i] *= ratio;
				debugphase += "Phase " + i + ": " + phases[i].ToString("0.000") + "\n";
			}

			Log(debugphase);

			// Calculate cumulative l, li + li+1 etc.  
			cumulative[0] = phases[0] + phases[1];
			string debugposition = "Cumulative 0: " + cumulative[0].ToString() + "\n";

			for (int i = 1; i < cumulative.Length; i++)
			{
				cumulative[i] = cumulative[i - 1] + phases[i + 1];
				debugposition += "Cumulative " + i + ": " + cumulative[i].ToString("0.000") + "\n";
 
			}

			Log(debugposition);
		}

		int phase = 0;
		// Starts at -2 so phase 0 adds no offset, phase 1 adds phases[0], and phase k ≥ 2 adds
		// cumulative[k-2], the sum of phases 0 to k-1.
		int cum = -2;
		float duration = LadderPullUpKeyframes[phase].Frame / 30f;
		float lastDuration = 0;
		float pullUpDuration = LadderPullUpKeyframes[LadderPullUpKeyframes.Count - 1].Frame / 30f;

		while (time < pullUpDuration)
		{
			yield return new WaitForFixedUpdate();
			time += Timeline.fixedDeltaTime;

			if (time > duration)
			{
				phase++;
				cum++;
				lastDuration = duration;
				if (phase < LadderPullUpKeyframes.Count)
				{
					duration = LadderPullUpKeyframes[phase].Frame / 30f;
				}
				else
				{
					duration = pullUpDuration;
				}
			}

			if (phase < LadderPullUpKeyframes.Count)
			{
				float frac = (time - lastDuration) / (duration - lastDuration);
				Log("Frac " + frac.ToString());
				Vector2 pos = original + frac * phases[phase];

				if (cum >= 0)
				{
					pos += cumulative[cum];
					Log("Cumulative " + cumulative[cum].ToString("0.000")) ;
				}
				else
				{
					if (phase > 0)
					{
						Log("Before Addition : " + pos.ToString("0.000")) ;
						pos += phases[0];
					}
				}

				Log("Nu pos " + pos.ToString("0.000"));

				transform.position = pos;
			}
			else
			{
				Vector2 pos = original + cumulative[cumulative.Length - 1];

				pos.y = ladder.TopTreshold + ladder.LastStepDistance;

				transform.position = pos;
			}
		}

		// The ladder is told its top was reached only in real-time mode.
		if (RealTimeInput)
			if (ladder != null)
				ladder.OnTopReached();

		ClimbState = 0 ;
		// Clearing the reference lets OnStateChange start another pull-up later.
		LadderPullUpCoroutine = null ;

	}

    /// <summary>
    /// Moves the player from TargetHangingPoint through five fixed displacement segments ending at
    /// about 0.167, 0.3, 0.4, 0.5 and 0.667 s, mirrored when facing left. Each segment is
    /// interpolated linearly on top of the earlier ones, and the end position is snapped exactly.
    /// </summary>
    public IEnumerator MovePlayerOnLedgePullUp()
	{
		Vector2 original = TargetHangingPoint;

		float time = 0;

		Vector2 phase1 = new Vector2(-0.1805f, 0.7365f);  // 0.1666
		Vector2 phase2 = new Vector2(0.312f, 1.1015f);    // 0.1333-0.9
		Vector2 phase3 = new Vector2(0.1355f, 0.181f);    // 0.1 - 0.1
		Vector2 phase4 = new Vector2(0.331f, 0.721f);    // 0.1 - 0.1
		Vector2 phase5 = new Vector2(0.5825f, 0.5035f);   // 0.0666

		if (!FacingRightProperty)
		{
			phase1.x = -phase1.x;
			phase2.x = -phase2.x;
			phase3.x = -phase3.x;
			phase4.x = -phase4.x;
			phase5.x = -phase5.x;
		}

		Vector2 cum1 = phase1 + phase2;
		Vector2 cum2 = cum1 + phase3;
		Vector2 cum3 = cum2 + phase4;

		while (time < 0.666667f)
		{
			yield return new WaitForFixedUpdate();
			time += Timeline.fixedDeltaTime ;

			float frac = 0;

			if (time <= 0.16666667f)
			{
				frac = time / 0.166666f;
				transform.position = original + phase1 * frac;
			}
			else
			if (time <= 0.3f)
			{
				frac = (time - 0.166666f) / 0.133334f;
				transform.position = original + phase1 + phase2 * frac;
			}
			else
			if (time <= 0.4f)
			{
				frac = (time - 0.3f) / 0.1f;
				transform.position = original + cum1 + phase3 * frac;
			}
			else
			if (time <= 0.5f)
			{
				frac = (time - 0.4f) / 0.1f;
				transform.position = original + cum2 + phase4 * frac;
			}
			else
			{
				frac = (time - 0.5f) / 0.06666667f;
				if (frac > 1)
					frac = 1;
				transform.position = original + cum3 + phase5 * frac;
			}

		}

		transform.position = original + cum3 + phase5;

		LadderPullUpCoroutine = null;
	}

	#endregion
	// Coroutines

	#region New Jump  

	public class PhantomGroundTracker
	{
		public float PhantomJumpTresh;
		/// <summary>
		/// External switch that can forbid jumping regardless of timing.
		/// </summary>
		public bool AllowJump = true;


		/// <summary>
		/// Cleared only when grounded and more than 0.2 s after the jump, so touching ground right
		/// after takeoff cannot re-arm it.
		/// </summary>
		private bool Jumped;
		private float TimerSinceGround;

		/// <summary>
		/// Contact height from the last grounded step, used as the jump's starting height.
		/// </summary>
		public float GroundY;

		public float LastJumpTimer;

		public PhantomGroundTracker(float tresh)
		{
			PhantomJumpTresh = tresh;

		}

		/// <summary>
		/// With a 0.2 threshold and 0.02 s steps, jumping is still allowed after 10 airborne steps
		/// (0.2 s) but not after 11 (0.22 s).
		/// </summary>
		public bool CanJump { get { return (TimerSinceGround <= PhantomJumpTresh) && (!Jumped) && AllowJump; } }

		public void UpdateState(bool ground, float delta, Vector2 contact, Vector2 velocity)
		{
			LastJumpTimer += delta; 

			if (ground == true)
			{
				if ( Jumped && LastJumpTimer > 0.2f)
				{
					Jumped = false;
				}
				TimerSinceGround = 0;
				GroundY = contact.y;
			}
			else
			{
				TimerSinceGround += delta;
			}
		}


		public void OnJump()
		{
			Jumped = true;
			LastJumpTimer = 0;
		}

	}


	#endregion

	#region Instruction / movement schema  

	/// <summary>
	/// None marks no active instruction.
	/// </summary>
	public enum InstructionType
	{
		Normal,
		Jump,
		Flight,
		LedgeGrab,
		LadderClimb,
		None
	}

	public enum MovementType
	{
		Standard,
		Skill
	}

	/// <summary>
	/// Chooses WalkSpeed or SkillSpeed for Normal instructions.
	/// </summary>
	public MovementType MoveType;

	public float SkillSpeed;

	/// <summary>
	/// Type of the instruction being followed, set by SetInstruction.
	/// </summary>
	InstructionType InstructType;

	InstructionType LastFrameType;

	/// <summary>
	/// Set by IterationCheck each step and read by FixInstructionHorizontalOvershoot; it stays null
	/// until the first instruction is checked.
	/// </summary>
	NavigationMesh2D.NavigationInstruction LastFrameInstruction;

	#endregion

	#endregion
	// METHODS
}
