/*
 * Moves an enemy along a list of navigation instructions, one instruction at a time. Move or
 * MoveFlying runs as a per-fixed-step coroutine that calls IterationCheck to detect arrival,
 * FollowInstructions to set Velocity for the current instruction type, ProcessGravity, and then
 * Controller.move. SetInstruction picks the instruction type from the link's settings and the
 * actor's motion abilities. Jumps, flights, ledge grabs and ladders launch helper coroutines that
 * change Velocity later, and event handlers feed ladder, ledge and jump signals back into shared
 * fields such as CurrentLadder, GrabbingPoint and JumpEventRecieved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static NavigationMesh2D;

public class EnemyMovementController : MyBehaviour
{
    /// <summary>
    /// Final facing applied when Move or MoveFlying finishes: FaceRight and FaceLeft flip the enemy
    /// if needed, and NoFlip leaves it as it is.
    /// </summary>
    public enum FacingMode
    {
        FaceRight,
        FaceLeft,
        NoFlip,
    }

    /// <summary>
    /// Snapshot of the instruction now being followed. Destination is copied from the instruction,
    /// Target names the link waypoint closest to it, and Origin names that link's other waypoint.
    /// </summary>
    [Serializable]
    public class InstructInfo
    {
        public Vector2 Destination;
        public string Origin;
        public string Target;

        public static InstructInfo SetInfo(Vector2 dst, string org, string targ)
        {
            return new InstructInfo()
            {
                Destination = dst,
                Origin = org,
                Target = targ,
            };
        }
    }

    /// <summary>
    /// When set, PausableFixedUpdate skips the ground raycasts and always reports the enemy as
    /// airborne.
    /// </summary>
    public bool PureFlying;
    /// <summary>
    /// When set, jumps wait for a SpineEventJumpEvent (see OnJump) instead of a fixed JumpDelay.
    /// </summary>
    public bool EventJump;
    /// <summary>
    /// When set, flights also wait for the jump event before taking their launch velocity.
    /// </summary>
    public bool EventFlight;
    public bool FacingRight;
    /// <summary>
    /// Raised for 0.3 seconds by InstructionBlock after a non-walking instruction completes. While
    /// it is raised, FollowInstructions does nothing, but arrival checks and gravity still run.
    /// </summary>
    public bool WaitBeforeNextInstruct;

    public float WalkSpeed = 4f;
    public float Gravity = 10f;
    public float JumpDelay = 1f;
    /// <summary>
    /// Units per second. Every step, Move multiplies it by Timeline.fixedDeltaTime before passing
    /// it to Controller.move.
    /// </summary>
    public Vector2 Velocity = Vector2.zero;
    public Prime31.CharacterController2D Controller;
    public List<NavigationInstruction> Instructions;
    public EnemyActor Actor;
    /// <summary>
    /// Index into Instructions. It advances only when IterationCheck or MoveFlying sees arrival,
    /// and it returns to 0 when the list is cleared.
    /// </summary>
    [ReadOnly]
    public int CurrentInstruction;
    [ReadOnly]
    public InstructInfo CurrentInstructionInfo;
    /// <summary>
    /// Total count after the last AddInstrctions call. Clearing the list does not update it.
    /// </summary>
    [ReadOnly]
    public int InstructionCount;

    public Vector2 LadderOffset;
    public bool Moving;
    /// <summary>
    /// Seconds for one climb animation cycle. The ladder speed covers two steps per cycle.
    /// </summary>
    public float LadderAnimationDuration;
    public Coroutine MovementCoroutine;
    public EnemyStateMachine.EnemyStates CurrentState;

    /// <summary>
    /// Type chosen by SetInstruction for the current instruction. If no branch matches, the
    /// previous value is kept.
    /// </summary>
    PlayerControllerMovement.InstructionType InstructType;
    /// <summary>
    /// Copied from InstructType at the start of each IterationCheck.
    /// FixInstructionHorizontalOvershoot reads it later in the same step.
    /// </summary>
    PlayerControllerMovement.InstructionType LastFrameType;
    NavigationInstruction LastFrameInstruction;
    [HideInInspector]
    public LadderSystemHub CurrentLadder;
    Coroutine ClimbCoroutine;
    public Coroutine PullUpCoroutine;
    public Coroutine LedgePullUpCoroutine;
    int CurrentStep;
    /// <summary>
    /// Ladder progress: 1 or -1 while climbing up or down, and 2 or -2 once the top or bottom
    /// threshold is passed. IterationCheck treats a magnitude above 1 as ladder completion.
    /// </summary>
    int ClimbState;
    /// <summary>
    /// Hanging position received from LedgeGrabEvent. FollowInstruction_LedgeGrab pins the enemy
    /// here while it grabs or hangs.
    /// </summary>
    [HideInInspector]
    public Vector2 GrabbingPoint;
    [HideInInspector]
    public Vector2 PlatformPosition;
    string CurrentTag;
    float GroundDistance;
    BoxCollider2D CharacterCollider;
    PhysicsSensors.VerticalStates CurrentVerticalState;
    bool JumpEventRecieved;

    [ReadOnly]
    public bool Grounded;
    /// <summary>
    /// Set by OnFlyerDies so the flying branch of PausableFixedUpdate stops forcing the
    /// airborne-moving-up state.
    /// </summary>
    bool DeadFalling;
    Actor currentActor;

    /// <summary>
    /// Lazily resolves the owning actor by raising RequestActorEvent and reading the context's Act.
    /// A non-null result is cached, and a null result is requested again on the next access.
    /// </summary>
    public Actor CurrentActor {
        get {
            if (currentActor == null)
            {
                var context = new RequestActorEventContext(this);
                Notify<RequestActorEvent>(context);
                currentActor = context.Act;
            }
            return currentActor;
        }
    }

    public override void Start()
    {
        base.Start();

        CharacterCollider = gameObject.GetComponent<BoxCollider2D>();
    }

    /// <summary>
    /// Runs every unpaused fixed step and publishes the vertical physics state. For walkers,
    /// SpecifyGround runs after the controller's grounded check and overrides it, so the raycast
    /// result is what gets reported.
    /// </summary>
    public override void PausableFixedUpdate()
    {
        base.PausableFixedUpdate();

        if (!PureFlying)
        {
            CurrentVerticalState = Controller.isGrounded ? PhysicsSensors.VerticalStates.ON_THE_GROUND : PhysicsSensors.VerticalStates.IN_THE_AIR_MOVING_UP;
            
            SpecifyGround();

            Notify<PhysicsStateChangesEvent>(new PhysicsStateChangesContext(this, CurrentVerticalState,
                   PhysicsSensors.VerticalStates.ON_THE_GROUND, Velocity, Vector2.zero, CurrentTag));
        }
        else
        {

            if (!DeadFalling)
                CurrentVerticalState = PhysicsSensors.VerticalStates.IN_THE_AIR_MOVING_UP;

            Notify<PhysicsStateChangesEvent>(new PhysicsStateChangesContext(this, CurrentVerticalState,
                   PhysicsSensors.VerticalStates.IN_THE_AIR_MOVING_UP, Velocity, Vector2.zero, CurrentTag, true));
        }
    }

    /// <summary>
    /// Wires the handlers below to this behaviour's events. The ladder, ledge and jump handlers
    /// write the shared fields that the instruction followers read each step.
    /// </summary>
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        Subscribe<EnemyStateChangeEvent>(EnemyStateChanges);
        Subscribe<EnemyInteractsWithLadderEvent>(OnLadderInteract);
        Subscribe<LedgePullUpStartEvent>(OnLedgePullUp);
        Subscribe<LedgeGrabEvent>(OnLedgeGrab);
        Subscribe<LadderMovementUpdateEvent>(OnLadderUpdate);
        Subscribe<SpineEventJumpEvent>(OnJump);
        Subscribe<FlyerDiedEvent>(OnFlyerDies);
        Subscribe<MiteJumpStartEvent>(OnMiteJump);
    }

    /// <summary>
    /// Computes a launch toward the target waypoint, rising 1.5 units above the height gap. For
    /// example, with Gravity 10 and a target 6 units away at the same height: verticalDist is 1.5,
    /// verticalForce is sqrt(30) ≈ 5.48, and timeToReact is 0.548 up plus 0.548 down ≈ 1.095 s, so
    /// horForce ≈ 6 / 1.095 ≈ 5.48.
    /// </summary>
    void OnMiteJump(EventContextBase context)
    {
        var mjumpContext = context as MiteJumpEventContext;

        Velocity = Vector2.zero;

        Vector2 distancVec = mjumpContext.TargetWaypoint.Position - (Vector2)transform.position;

        float attemptX = distancVec.x / 4;
        float verticalDist = Mathf.Abs(distancVec.y) + 1.5f;
        float verticalForce = Mathf.Sqrt(2 * verticalDist * Gravity);
        float timeToReact = verticalForce / Gravity + Mathf.Sqrt((2f * verticalDist / Gravity));
        float horForce = distancVec.x / timeToReact;

        StartCoroutine(MiteJump(new Vector2(horForce, verticalForce), mjumpContext.TargetWaypoint));

    }

    /// <summary>
    /// Switches a dead flyer to falling and runs FallTilGround, which disables this component after
    /// landing.
    /// </summary>
    void OnFlyerDies(EventContextBase context)
    {
        DeadFalling = true;
        
        StartCoroutine(FallTilGround());
    }

    /// <summary>
    /// Only raises the flag. JumpEventDelayCoroutine and MiteJump poll it to release a jump that is
    /// waiting on the animation event.
    /// </summary>
    void OnJump(EventContextBase context)
    {
        Debug.Log("Jump event recieved.");
        JumpEventRecieved = true;
    }

    /// <summary>
    /// A state below -1 means LadderClimbCoroutine has passed the bottom threshold. The ladder
    /// event is re-sent with a null ladder, which OnLadderInteract treats as letting go.
    /// </summary>
    void OnLadderUpdate(EventContextBase context)
    {
        var eventContext = context as LadderMovementEventContext;

        if(eventContext.LadderMovementState < -1)
        {
            Notify<EnemyInteractsWithLadderEvent>(new LadderEventContext(this, null));
        }
    }

    void OnLedgeGrab(EventContextBase context)
    {
        var ledgeEvent = (context as LedgeGrabEventContext);

        GrabbingPoint = ledgeEvent.TargetPoint;
        PlatformPosition = ledgeEvent.PlatformPos;
    }

    /// <summary>
    /// Restarts the actor's pull-up routine. While LedgePullUpCoroutine is non-null, Move skips
    /// Controller.move so the routine owns the position.
    /// </summary>
    void OnLedgePullUp(EventContextBase context)
    {
        if (LedgePullUpCoroutine != null)
            StopCoroutine(LedgePullUpCoroutine);

        LedgePullUpCoroutine = StartCoroutine(Actor.OnLedgePullUp(this));
    }

    /// <summary>
    /// Records the new enemy state after reacting to it. The current state must still be the old
    /// one when the ladder pull-up check runs.
    /// </summary>
    void EnemyStateChanges(EventContextBase context)
    {
        var stateContext = context as EnemyStateChangeContext;

        // Starts the climb pull-up only on the LadderClimbUp to LadderPullUp transition, and only
        // once while PullUpCoroutine is unset.
        if (stateContext.CurrentState == EnemyStateMachine.EnemyStates.LadderPullUp && CurrentState == EnemyStateMachine.EnemyStates.LadderClimbUp && PullUpCoroutine == null)
            PullUpCoroutine = StartCoroutine(Actor.OnClimbPullUp());

        if(stateContext.CurrentState == EnemyStateMachine.EnemyStates.LadderClimbDown || stateContext.CurrentState == EnemyStateMachine.EnemyStates.LadderClimbUp)
        {
            var offset = CurrentLadder.BottomPivotPoint + LadderOffset;
            offset.x *= CurrentLadder.FacingRight ? 1f : -1f;
            // Integer division snaps to even steps. For example, with step 5 and StepDistance 0.5:
            // 5 / 2 = 2, and 2 × 0.5 × 2 = 2 units above the pivot, which is the height of step 4.
            offset.y += (CurrentLadder.GetCurrentStep(LadderOffset) / 2) * CurrentLadder.StepDistance * 2f;
            transform.position = (Vector2)CurrentLadder.transform.position + offset;
            Debug.Log((Vector2)CurrentLadder.transform.position + offset);

        }

        CurrentState = stateContext.CurrentState;
    }

    /// <summary>
    /// A null ladder releases it and stops the climb loop, so ProcessGravity, which is suspended
    /// while CurrentLadder is set, takes effect again. Otherwise the handler records the ladder and
    /// step and turns to match the ladder's facing.
    /// </summary>
    void OnLadderInteract(EventContextBase context)
    {
        var eventContext = context as LadderEventContext;

        if (eventContext.LadderUsed == null)
        {
            CurrentLadder = null;
            if(ClimbCoroutine != null)
            {
                StopCoroutine(ClimbCoroutine);
                ClimbCoroutine = null;
            }

            return;
        }

        CurrentStep = eventContext.LadderUsed.GetCurrentStep(LadderOffset);
        CurrentLadder = eventContext.LadderUsed;

        if((!FacingRight && eventContext.LadderUsed.FacingRight) || (FacingRight && !eventContext.LadderUsed.FacingRight))
        {
            Flip();
        }
    }

    /// <summary>
    /// Checks whether the current instruction has been reached. If it has, the enemy snaps to the
    /// destination, the index advances and the next type is set. Returns true once every
    /// instruction is done, which ends the Move loop.
    /// </summary>
    public bool IterationCheck ()
    {
        if (CurrentInstruction >= Instructions.Count)
            return true;

        var inst = Instructions[CurrentInstruction];
        LastFrameInstruction = inst;
        LastFrameType = InstructType;


        Vector2 distVec = inst.Destination - (Vector2)transform.position;
        // The link orientation times the travel direction gives the sign of the intended
        // horizontal motion. The Normal case uses it to detect that the destination has been
        // passed.
        float orientationMag = inst.TargetLink.Orientation * inst.Direction;
        bool satisfied = false;

        switch (InstructType)
        {
            case PlayerControllerMovement.InstructionType.Normal:
                // Arrival means being within 0.02 units or already past the destination. For
                // example, moving right (orientationMag > 0) with the destination at x = 5 and the
                // enemy at 5.1 gives distVec.x = -0.1, which is at most 0, so the instruction is
                // satisfied.
                satisfied = (distVec.magnitude < 0.02f || (orientationMag > 0f ? (distVec.x <= 0f) : (distVec.x >= 0f)));
                break;
            case PlayerControllerMovement.InstructionType.Jump:

                Log(distVec.magnitude);

                // Drops horizontal speed once it points away from the destination, so a jump that
                // has passed its target stops drifting.
                if (distVec.x * Velocity.x < 0)
                    Velocity.x = 0f;

                satisfied = distVec.magnitude < 0.2f;


                if (satisfied)
                {
                    StartCoroutine(InstructionBlock());
                }

                break;
            case PlayerControllerMovement.InstructionType.Flight:
                satisfied = CheckFlightDestination(inst);

                if (satisfied)
                {
                    Notify<FlightToggleEvent>(new ToggleEventContext(this, false));
                    StartCoroutine(InstructionBlock());
                }

                break;
            case PlayerControllerMovement.InstructionType.LedgeGrab:
                var LedgeData = inst.Direction > 0 ? inst.TargetLink.Setting.PositiveDirectionData : inst.TargetLink.Setting.NegativeDirectionData;
                // Completes only on links that allow ledge grabs, once no climb pull-up is running
                // and the enemy is within 1 unit.
                satisfied = (LedgeData.LedgeGrab && PullUpCoroutine == null && distVec.magnitude < 1f);

                if (satisfied)
                {
                    StartCoroutine(InstructionBlock());
                }

                break;
            case PlayerControllerMovement.InstructionType.LadderClimb:
                // Completes when the climb has passed a threshold (ClimbState ±2), the enemy is
                // grounded and no pull-up is running.
                satisfied = Grounded && Mathf.Abs(ClimbState) > 1 && PullUpCoroutine == null;

                if (satisfied)
                {
                    StartCoroutine(InstructionBlock());
                }
                    
                break;
        }

        if (satisfied)
        {
            // Sends false to BlockLedgeGrabToggleEvent, reversing the true sent when a jump
            // starts.
            Notify<BlockLedgeGrabToggleEvent>(new ToggleEventContext(this, false));
            transform.position = inst.Destination;

            CurrentInstruction++;
            if (CurrentInstruction < Instructions.Count)
            {
                Waypoint original = Instructions[CurrentInstruction].TargetLink.GetWaypointClosest(Instructions[CurrentInstruction].Destination);

                CurrentInstructionInfo =  InstructInfo.SetInfo(
                            Instructions[CurrentInstruction].Destination,
                            Instructions[CurrentInstruction].TargetLink.Other(original).Name, original.Name);
            }
            
            // Returns true when the advanced index has run off the list. In that case
            // SetInstruction clears the list and resets the index.
            return SetInstruction();
        }

        return false;
    }

    /// <summary>
    /// Turns the enemy toward the link's horizontal direction for every type except ladders, then
    /// sets Velocity through the handler for the current type. It does nothing while
    /// InstructionBlock holds WaitBeforeNextInstruct.
    /// </summary>
    public void FollowInstructions ()
    {
        if (WaitBeforeNextInstruct)
        {
            return;
        }

        var inst = Instructions[CurrentInstruction];

        Vector2 normVec = inst.TargetLink.SecondPoint.Position - inst.TargetLink.FirstPoint.Position;
        float directionalMag = normVec.x * inst.Direction;

        if (((directionalMag > 0f && !FacingRight) || (directionalMag < 0 && FacingRight)))
        {
            if(InstructType == PlayerControllerMovement.InstructionType.Normal || InstructType == PlayerControllerMovement.InstructionType.Flight
                || InstructType == PlayerControllerMovement.InstructionType.LedgeGrab || InstructType == PlayerControllerMovement.InstructionType.Jump)
                Flip();
        }

        // handling for different iinstruction
        switch (InstructType)
        {
            case PlayerControllerMovement.InstructionType.Normal:
                FollowInstruction_Normal();
                break;
            case PlayerControllerMovement.InstructionType.LedgeGrab:
                FollowInstruction_LedgeGrab();
                break;
            case PlayerControllerMovement.InstructionType.Jump:
                FollowInstruction_Jump();
                break;
            case PlayerControllerMovement.InstructionType.Flight:
                FollowInstruction_Flight();
                break;
            case PlayerControllerMovement.InstructionType.LadderClimb:
                FollowInstruction_Ladder();
                break;
        }
    }

    void FollowInstruction_Normal()
    {
        // Only walks in Walk or Idle states; any other state holds the enemy still.
        if(CurrentState != EnemyStateMachine.EnemyStates.Walk && CurrentState != EnemyStateMachine.EnemyStates.Idle)
        {
            Velocity.x = 0;
            return;
        }

        var inst = Instructions[CurrentInstruction];

        Vector2 normVec = inst.TargetLink.SecondPoint.Position - inst.TargetLink.FirstPoint.Position;
        float directionalMag = normVec.x * inst.Direction;

        #region Normal

        // Walking speed is applied only on the ground. In the air, the horizontal speed from the
        // previous step is kept.
        if (Grounded)
        {
           
            Velocity.x = WalkSpeed * Mathf.Sign(directionalMag);
        }

        #endregion
    }

    /// <summary>
    /// On first visit, schedules a jump that peaks at the ledge. On later visits, holds the enemy
    /// at GrabbingPoint while it grabs or hangs, and asks for a pull-up each step while hanging.
    /// </summary>
    void FollowInstruction_LedgeGrab()
    {
        var inst = Instructions[CurrentInstruction];

        Vector2 normVec = inst.TargetLink.SecondPoint.Position - inst.TargetLink.FirstPoint.Position;
        float directionalMag = normVec.x * inst.Direction;

        #region Ledge
        if (!inst.Processed)
        {

            if (CurrentState != EnemyStateMachine.EnemyStates.Cover && CurrentState != EnemyStateMachine.EnemyStates.Transition)
            {
                // Going up, the peak is 1.5 units below the link's height gap. Otherwise it is 1
                // unit. For example, with a 3.5-unit rise and Gravity 10: h = 2, verticalForce =
                // sqrt(40) ≈ 6.32, and timeToReact ≈ 0.632 s.
                float verticalDis = normVec.y * inst.Direction > 0 ? (Mathf.Abs(normVec.y) - 1.5f) : 1f;
                float verticalForce = Mathf.Sqrt(2 * verticalDis * Gravity);
                float timeToReact = verticalForce / Gravity;
                // The horizontal gap is shortened by half the collider width plus 0.2 so the body
                // reaches the ledge edge at the peak. For example, with a 3-unit gap and a
                // 1-unit-wide collider: (3 - 0.5 - 0.2) / 0.632 ≈ 3.64.
                float horForce = (Mathf.Abs(normVec.x) - CharacterCollider.size.x / 2 - 0.2f) / timeToReact * Mathf.Sign(directionalMag);

                // Setting Processed first keeps later steps from scheduling the jump again while
                // JumpDelayCoroutine is still waiting.
                inst.Processed = true;
                Velocity = Vector2.zero;

                StartCoroutine(JumpDelayCoroutine(new Vector2(horForce, verticalForce)));
            }

        }
        else
        {
            if (CurrentState == EnemyStateMachine.EnemyStates.LedgeHanging)
            {
                Velocity = Vector2.zero;
                transform.position = GrabbingPoint;
                Notify<PullUpDirectiveEvent>();

            }

            if (CurrentState == EnemyStateMachine.EnemyStates.LedgeGrabing)
            {
                Velocity = Vector2.zero;
                transform.position = GrabbingPoint;
            }
        }
        #endregion
    }

    /// <summary>
    /// On first visit, computes a ballistic launch and waits for a delay or the animation event
    /// before applying it. After that, it zeroes horizontal speed once the enemy is past the
    /// destination's x.
    /// </summary>
    void FollowInstruction_Jump()
    {
        var inst = Instructions[CurrentInstruction];

        Vector2 normVec = inst.TargetLink.SecondPoint.Position - inst.TargetLink.FirstPoint.Position;
        float directionalMag = normVec.x * inst.Direction;

        #region Jump
        if (!inst.Processed)
        {
            if (CurrentState != EnemyStateMachine.EnemyStates.Cover && CurrentState != EnemyStateMachine.EnemyStates.Transition)
            {
                Notify<BlockLedgeGrabToggleEvent>(new ToggleEventContext(this, true));
                float verticalMag = normVec.y * inst.Direction;
                Velocity = Vector2.zero;
                inst.Processed = true;

                float overstep = inst.TargetLink.Overstep;
                float verticalDis = Mathf.Abs(normVec.y) + overstep;

                float verticalForce;
                float timeToReact;
                float horForce;
                float maxHigh;

                // Going up, the enemy rises the gap plus the overstep and falls the overstep.
                // Going down, it rises the overstep and falls the gap plus the overstep. For
                // example, with a 2-unit rise, overstep 0.5 and Gravity 10: verticalForce =
                // sqrt(50) ≈ 7.07, and timeToReact = 0.707 + sqrt(0.1) ≈ 1.02 s, so a 4-unit gap
                // gives horForce ≈ 3.91.
                if (verticalMag > 0f)
                {
                    verticalForce = Mathf.Sqrt(2 * verticalDis * Gravity);
                    maxHigh = overstep;
                }
                else
                {
                    verticalForce = Mathf.Sqrt(2 * overstep * Gravity);
                    maxHigh = verticalDis;
                }

                timeToReact = verticalForce / Gravity + Mathf.Sqrt((2f * maxHigh / Gravity));
                horForce = Mathf.Abs(normVec.x) / timeToReact * Mathf.Sign(directionalMag);

                if (EventJump)
                    StartCoroutine(JumpEventDelayCoroutine(new Vector2(horForce, verticalForce)));
                else
                    StartCoroutine(JumpDelayCoroutine(new Vector2(horForce, verticalForce)));
            }
        }
        else if ((directionalMag > 0f && transform.position.x > inst.Destination.x) || (directionalMag < 0f && transform.position.x < inst.Destination.x))
        {
            Velocity.x = 0;
        }
        #endregion
    }

    /// <summary>
    /// Uses the same launch arithmetic as FollowInstruction_Jump, but applies it at once unless
    /// EventFlight is set. It then turns flight mode on, and IterationCheck turns it off when
    /// CheckFlightDestination reports arrival.
    /// </summary>
    void FollowInstruction_Flight()
    {
        var inst = Instructions[CurrentInstruction];

        Vector2 normVec = inst.TargetLink.SecondPoint.Position - inst.TargetLink.FirstPoint.Position;
        float directionalMag = normVec.x * inst.Direction;

        #region Flight

        if (!inst.Processed)
        {
            if (CurrentState != EnemyStateMachine.EnemyStates.Cover && CurrentState != EnemyStateMachine.EnemyStates.Transition)
            {

                float verticalMag = normVec.y * inst.Direction;
                Velocity = Vector2.zero;
                inst.Processed = true;

                float overstep = inst.TargetLink.Overstep;
                float verticalDis = Mathf.Abs(normVec.y) + overstep;

                float verticalForce;
                float timeToReact;
                float horForce;
                float maxHigh;

                if (verticalMag > 0f)
                {
                    verticalForce = Mathf.Sqrt(2 * verticalDis * Gravity);
                    maxHigh = overstep;
                }
                else
                {
                    verticalForce = Mathf.Sqrt(2 * overstep * Gravity);
                    maxHigh = verticalDis;
                }

                timeToReact = verticalForce / Gravity + Mathf.Sqrt((2f * maxHigh / Gravity));
                horForce = Mathf.Abs(normVec.x) / timeToReact * Mathf.Sign(directionalMag);

                if (EventFlight)
                    StartCoroutine(JumpEventDelayCoroutine(new Vector2(horForce, verticalForce)));
                else Velocity = new Vector2(horForce, verticalForce);

                Notify<FlightToggleEvent>(new ToggleEventContext(this, true));

            }
        }
        #endregion 
    }

    /// <summary>
    /// On first visit, looks up the ladder through the battle arena by the waypoint nearest the
    /// destination, claims it, and starts LadderClimbCoroutine. On later visits, it keeps the climb
    /// speed while in a climb state and otherwise stops vertical motion unless falling.
    /// </summary>
    void FollowInstruction_Ladder()
    {
        var inst = Instructions[CurrentInstruction];

        Vector2 normVec = inst.TargetLink.SecondPoint.Position - inst.TargetLink.FirstPoint.Position;

        #region Ladder
        if (!inst.Processed)
        {
            Waypoint wp = inst.TargetLink.GetWaypointClosest(inst.Destination);
            var temp = Actor.BattleArena.GetLadderWithWaypoint(wp.Name);

            CurrentLadder = temp.TargetLadder;
            temp.TargetLadder.CurrentUser = this.gameObject;
            Notify<EnemyInteractsWithLadderEvent>(new LadderEventContext(this, CurrentLadder));

            Velocity.x = 0;
            // The climb direction comes from the sign of the link's vertical delta times the
            // direction. The speed is two steps per animation cycle, so StepDistance 0.5 and
            // LadderAnimationDuration 0.5 give 2 units per second.
            Velocity.y = Mathf.Sign(inst.Direction * normVec.y) * ((CurrentLadder.StepDistance * 2) / LadderAnimationDuration);
            // The coroutine reads the sign of Velocity.y to set the initial ClimbState, so
            // Velocity.y must be set first.
            ClimbCoroutine = StartCoroutine(LadderClimbCoroutine());
            inst.Processed = true;
        }
        else
        {
            if (CurrentLadder != null && (CurrentState == EnemyStateMachine.EnemyStates.LadderClimbDown || CurrentState == EnemyStateMachine.EnemyStates.LadderClimbUp))
            {
                Velocity.y = Mathf.Sign(inst.Direction * normVec.y) * ((CurrentLadder.StepDistance * 2) / LadderAnimationDuration);
                return;
            }

            if(CurrentState != EnemyStateMachine.EnemyStates.Fall)
                Velocity.y = 0;
        }
        #endregion
    }

    /// <summary>
    /// Appends to any instructions already queued instead of replacing them.
    /// </summary>
    public void AddInstrctions(List<NavigationInstruction> list)
    {
        if (Instructions == null)
            Instructions = new List<NavigationInstruction>();

        Instructions.AddRange(list);
        InstructionCount = Instructions.Count;
    }

    /// <summary>
    /// Stops every coroutine on this behaviour, including a running Move, and resets all movement
    /// state so that a new Move starts from index 0 with an empty list.
    /// </summary>
    public void StopMovement ()
    {
        StopAllCoroutines();
        PullUpCoroutine = null;
        LedgePullUpCoroutine = null;
        ClimbCoroutine = null;
        CurrentLadder = null;
        Velocity = Vector2.zero;
        WaitBeforeNextInstruct = false;
        JumpEventRecieved = false;

        CurrentInstruction = 0;

        if (Instructions != null)
            Instructions.Clear();
    }

    public void Flip()
    {
        FacingRight = !FacingRight;
        Notify<FacingChangesEvent>(new FacingChangesContext (this, FacingRight));
    }

    /// <summary>
    /// Does nothing while on a ladder, and freezes the enemy during ledge hanging, grabbing and
    /// pulling up. Falling speed is capped at Gravity, so with Gravity 10 the enemy falls at most
    /// 10 units per second. On the ground, a small downward speed of -2 keeps the controller
    /// pressed against the floor.
    /// </summary>
    void ProcessGravity ()
    {
        if (CurrentLadder != null)
            return;

        if (CurrentState == EnemyStateMachine.EnemyStates.LedgeHanging || CurrentState == EnemyStateMachine.EnemyStates.LedgeGrabing || CurrentState == EnemyStateMachine.EnemyStates.PullingUp)
        {
            Velocity = Vector2.zero;
            return;
        }

        if (!Grounded)
        {
            if(Velocity.y > 0)
            {
                Velocity.y -= Gravity * Timeline.fixedDeltaTime;
            }
            else
            {
                float maxSpeed = Gravity;
                Velocity.y -=  maxSpeed * Timeline.fixedDeltaTime;
                Velocity.y = Mathf.Clamp(Velocity.y, -maxSpeed, 0f);
            }
        }
        else if(Velocity.y < 0.001f)
        {
            Velocity.y = -2f;
        }
    }

    // Set next instruction, return TRUE if all is finished
    bool SetInstruction ()
    {
        if (CurrentInstruction >= Instructions.Count)
        {
            Instructions.Clear();
            CurrentInstruction = 0;
            Velocity = Vector2.zero;
            Notify<LeanInOutCoverEvent> (new LeaningEventContext(this, gameObject, false));

            if (Actor.ActiveCover != null && ((Actor.ActiveCover.LeftInhabitant == Actor && !FacingRight) || (Actor.ActiveCover.RightInhabitant == Actor && FacingRight)))
                Flip();

            return true;
        }

        var instruct = Instructions[CurrentInstruction];

        // The per-direction settings decide which special moves the link allows. Each move also
        // requires the actor's matching motion ability.
        var LinkData = instruct.Direction > 0 ? instruct.TargetLink.Setting.PositiveDirectionData : instruct.TargetLink.Setting.NegativeDirectionData;

        // Priority order: a plain link means walking, then a mite jump (run as Jump), ladder,
        // ledge grab, and normal jump. Flight is the fallback for any other link when the actor
        // can fly.
        if (instruct.TargetLink.Setting.Type == NavigationMesh2D.LinkType.Normal)
            InstructType = PlayerControllerMovement.InstructionType.Normal;
        else if (LinkData.MiteJump && Actor.Motion.MiteJump)
            InstructType = PlayerControllerMovement.InstructionType.Jump;
        else if (LinkData.LadderClimb && Actor.Motion.LadderClimb)
            InstructType = PlayerControllerMovement.InstructionType.LadderClimb;
        else if (LinkData.LedgeGrab && Actor.Motion.LedgeGrab)
            InstructType = PlayerControllerMovement.InstructionType.LedgeGrab;
        else if (LinkData.Jump && Actor.Motion.Jump)
        {
            InstructType = PlayerControllerMovement.InstructionType.Jump;

            // Clearing the previous jump or flight type stops FixInstructionHorizontalOvershoot,
            // later in the same step, from correcting toward the instruction that just finished.
            if (LastFrameType == PlayerControllerMovement.InstructionType.Flight || LastFrameType == PlayerControllerMovement.InstructionType.Jump)
                LastFrameType = PlayerControllerMovement.InstructionType.None;
        }
        else if (Actor.Motion.Flight)
        {
            InstructType = PlayerControllerMovement.InstructionType.Flight;

            if (LastFrameType == PlayerControllerMovement.InstructionType.Flight || LastFrameType == PlayerControllerMovement.InstructionType.Jump)
                LastFrameType = PlayerControllerMovement.InstructionType.None;
        }
        else
            Debug.Log("Unuseable instruction found.");


        return false;
    }

    #region Waypoint Overshoot Fixers
    /// <summary>
    /// Casts two 2-unit rays down from the collider's bottom corners and keeps the nearer platform
    /// hit and its tag. Within 0.1 units, the enemy counts as grounded and its y is snapped. For
    /// example, with a hit at y = 0, a collider 2 high and offset 0, the snapped y is 1.05, leaving
    /// the box bottom 0.05 above the floor when the transform is unscaled.
    /// </summary>
    public void SpecifyGround()
    {

        Vector2 rayOrigin = CharacterCollider.bounds.min;
        Vector2 secondOrigin = CharacterCollider.bounds.min;
        secondOrigin.x += CharacterCollider.size.x;

        RaycastHit2D hitInfo = Physics2D.Raycast(rayOrigin, Vector2.down, 2f, MasksHolder.Instance.PlatformMask);
        RaycastHit2D hitSecondInfo = Physics2D.Raycast(secondOrigin, Vector2.down, 2f, MasksHolder.Instance.PlatformMask);

        // Starts above the 2-unit ray length, so it only changes when a ray actually hits.
        float distance = 10f;
        Vector2 closestVec = Vector2.zero;

        if (hitInfo && hitInfo.distance < distance)
        {
            distance = hitInfo.distance;
            closestVec = hitInfo.point;
            CurrentTag = hitInfo.collider.gameObject.tag;
        }

        if (hitSecondInfo && hitSecondInfo.distance < distance)
        {
            distance = hitSecondInfo.distance;

            if(!hitInfo || hitSecondInfo.distance < hitInfo.distance)
                closestVec = hitSecondInfo.point;

            CurrentTag = hitSecondInfo.collider.gameObject.tag;
        }
        
        if (distance < 0.1f)
        {
            Grounded = true;
            transform.position = new Vector3(transform.position.x, closestVec.y + 0.05f + CharacterCollider.size.y / 2 - CharacterCollider.offset.y, transform.position.z);
            CurrentVerticalState = PhysicsSensors.VerticalStates.ON_THE_GROUND;
        }else
        {
            Grounded = false;
            CurrentVerticalState = PhysicsSensors.VerticalStates.IN_THE_AIR_MOVING_DOWN;
        }

    }

    /// <summary>
    /// Arrival for flight means the enemy's x has reached or passed the destination in the travel
    /// direction, or is within 0.01 of it. Height is not checked.
    /// </summary>
    public bool CheckFlightDestination (NavigationInstruction instruct)
    {
        Vector2 normVec = instruct.TargetLink.SecondPoint.Position - instruct.TargetLink.FirstPoint.Position;
        float directionalMag = normVec.x * instruct.Direction;
        bool shortlimit = Mathf.Abs(instruct.Destination.x - transform.position.x) < 0.01f;

        if(directionalMag > 0f)
        {
            return (instruct.Destination.x) <= transform.position.x || shortlimit;
        }
        else
        {
            return (instruct.Destination.x) >= transform.position.x || shortlimit;
        }
    }

    /// <summary>
    /// After a jump or flight, predicts the next step's position. If that position would cross the
    /// destination x, it adds the remaining gap divided by the step time to Velocity.x. For
    /// example, with the destination at 10, the enemy at 9.9, speed 10 and step 0.02: the
    /// prediction is 10.1, the gap is -0.1, and Velocity.x drops by 5 to 5, so the move covers
    /// exactly 0.1.
    /// </summary>
    public void FixInstructionHorizontalOvershoot()
    {

        if (LastFrameInstruction == null)
            return;

        float directionalMag = LastFrameInstruction.TargetLink.Orientation * LastFrameInstruction.Direction;
        Vector2 distVec = LastFrameInstruction.Destination - (Vector2)transform.position;

        if (LastFrameType == PlayerControllerMovement.InstructionType.Jump || LastFrameType == PlayerControllerMovement.InstructionType.Flight)
        {

            Vector2 nextFrame = (Vector2)transform.position + Velocity * Timeline.fixedDeltaTime;
            distVec = LastFrameInstruction.Destination - nextFrame;

            if (directionalMag * distVec.x <= 0)
            {
                Velocity.x += distVec.x / Timeline.fixedDeltaTime;

                if (Velocity.x < 0.01f)
                {
                    if(Mathf.Abs(LastFrameInstruction.Destination.x - transform.position.x) < 0.05f)
                    transform.position = new Vector3(LastFrameInstruction.Destination.x, transform.position.y, transform.position.z);
                }
            }

        }
    }
    #endregion

    #region COROUTINES

    /// <summary>
    /// Holds WaitBeforeNextInstruct for 0.3 seconds of timeline time after a special move
    /// completes.
    /// </summary>
    public IEnumerator InstructionBlock ()
    {
        WaitBeforeNextInstruct = true;
        yield return Timeline.WaitForSeconds(0.3f);
        WaitBeforeNextInstruct = false;
    }

    /// <summary>
    /// Announces the jump, waits JumpDelay seconds with Unity's WaitForSeconds, then applies the
    /// launch velocity.
    /// </summary>
    public IEnumerator JumpDelayCoroutine(Vector2 velocity)
    {
        Notify<PreJumpEvent>();
        yield return new WaitForSeconds(JumpDelay);
        Velocity = velocity;
    }

    /// <summary>
    /// Clears the flag before announcing the jump so an older jump event cannot release this
    /// launch. It then polls once per frame until OnJump sets the flag.
    /// </summary>
    public IEnumerator JumpEventDelayCoroutine(Vector2 velocity)
    {
        JumpEventRecieved = false;
        Notify<PreJumpEvent>();

        while (!JumpEventRecieved)
        {
            yield return null;
        }

        Log("Jumping with velocity: " + velocity.ToString());
        Velocity = velocity;
    }

    /// <summary>
    /// Move this actor along the pathfinding instructions
    /// </summary>
    public IEnumerator Move(FacingMode facing = FacingMode.NoFlip)
    {
        // Sets up the first instruction. If the list is already empty, SetInstruction returns
        // true, the loop and MovementStopEvent are skipped, and only the final facing is applied.
        Notify<LeanInOutCoverEvent>(new LeaningEventContext(this, gameObject, true));

        if(!SetInstruction())
        {
            while (CurrentInstruction < Instructions.Count && Instructions.Count > 0)
            {
                if (IterationCheck())
                    break;

                FollowInstructions();
                ProcessGravity();

                // Moves the controller only while neither pull-up coroutine is running. Those
                // coroutines are left to move the enemy during pull-ups.
                if (PullUpCoroutine == null && LedgePullUpCoroutine == null)
                {
                    Log("Moving towards: " + Instructions[CurrentInstruction].Destination.ToString() + " with Velocity: " + Velocity.ToString());
                    FixInstructionHorizontalOvershoot();
                    Controller.move(Velocity * Timeline.fixedDeltaTime);
                }

                yield return new WaitForFixedUpdate();
            }
            Notify<MovementStopEvent>();
        }

        if ((FacingRight && facing == FacingMode.FaceLeft) || (!FacingRight && facing == FacingMode.FaceRight))
            Flip();
    }

    /// <summary>
    /// Gathers opposing, targetable actors that lie between the current waypoint and the landing
    /// waypoint within 1 unit of height. It waits for the delay or the jump event, then flies the
    /// arc under gravity until landing. Each target overlapped along the way takes 1 melee damage
    /// at most once, then the enemy snaps to the landing waypoint and records it.
    /// </summary>
    public IEnumerator MiteJump(Vector2 force, Waypoint way)
    {
        JumpEventRecieved = false;
        float minX = force.x < 0 ? way.Position.x : Actor.CurrentWaypoint.Position.x;
        float maxX = force.x < 0 ? Actor.CurrentWaypoint.Position.x : way.Position.x;

        List<Actor> targets = new List<Actor>();

        for (int i = 0; i < Actor.BattleArena.ActorManager.Actors.Count; i++)
        {
            var actor = Actor.BattleArena.ActorManager[i];

            if (actor.Affiliation == Actor.Affiliation || actor.NotTargetable)
                continue;

            var vertiDis = Mathf.Abs(transform.position.y - actor.transform.position.y);

            if (actor.transform.position.x < maxX)
            {
                if (actor.transform.position.x > minX && vertiDis < 1f)
                {
                    targets.Add(actor);
                }
            }
        }

        if (EventJump)
        {
            while (!JumpEventRecieved)
            {
                yield return new WaitForFixedUpdate();
            }
        }
        else
        {
            float time = 0f;

            while (time <= JumpDelay)
            {
                yield return new WaitForFixedUpdate();
                time += Timeline.fixedDeltaTime;
            }
        }

        Velocity = force;

        // Only the first 5 overlapping character colliders are inspected each step.
        Collider2D[] results = new Collider2D[5];
        ContactFilter2D filt = new ContactFilter2D();
        filt.SetLayerMask(MasksHolder.Instance.CharactersMask);

        // The loop runs while the enemy rises or is not grounded. Grounded is refreshed outside
        // this coroutine, so landing depends on that update.
        while( Velocity.y > 0f  || !Grounded)
        {
            
            ProcessGravity();
            Controller.move(Velocity * Timeline.fixedDeltaTime);

            int count = CharacterCollider.OverlapCollider(filt, results);

            if(count > 0)
            {
                for (int i = 0; i < targets.Count; i++)
                {
                    for (int j = 0; j < count; j++)
                    {
                        if (targets[i].ActorCollider == results[j])
                        {
                            targets[i].DealDamage(1, transform.position, Ammo.DamageType.MeleeWeapon, BattleSystemHub.CurrentDamager.Enemy);
                            // Removing the target and stepping i back keeps the loop index valid
                            // and stops the same actor being hit again on later steps.
                            targets.RemoveAt(i);
                            i--;
                            break;
                        }
                    }
                }
            }

            yield return new WaitForFixedUpdate();
        }

        Velocity.x = 0;
        transform.position = way.Position;
        Actor.CurrentWaypoint = way;

        Notify<MiteJumpEndEvent>();
    }

    /// <summary>
    /// Movement Coroutine but for flying
    /// </summary>
    public IEnumerator MoveFlying(FacingMode facing = FacingMode.NoFlip)
    {

        while (CurrentInstruction < Instructions.Count && Instructions.Count > 0)
        {

            var inst = Instructions[CurrentInstruction];

            Vector2 distVec = inst.Destination - (Vector2)transform.position;
            Velocity = (inst.TargetLink.SecondPoint.Position - inst.TargetLink.FirstPoint.Position).normalized * System.Math.Sign(inst.Direction) * WalkSpeed;

            Vector2 deltaVec = Velocity * Timeline.fixedDeltaTime;


            if ((Velocity.x > 0f && !FacingRight) || (Velocity.x < 0 && FacingRight))
            {
                Flip();
            }

            bool overshoot = Vector2.Angle(Velocity, distVec) > 90f;

            if (distVec.magnitude < deltaVec.magnitude || overshoot)
            {
                transform.position = inst.Destination;
                CurrentInstruction++;

                if (CurrentInstruction < Instructions.Count)
                {
                    Waypoint original = Instructions[CurrentInstruction].TargetLink.GetWaypointClosest(Instructions[CurrentInstruction].Destination);

                    CurrentInstructionInfo = InstructInfo.SetInfo(
                        Instructions[CurrentInstruction].Destination,
                        Instructions[CurrentInstruction].TargetLink.Other(original).Name, original.Name);
                }
            }
            else
            {
                Controller.move(deltaVec);
            }

            yield return new WaitForFixedUpdate();
        }

        Instructions.Clear();
        CurrentInstruction = 0;
        Velocity = Vector2.zero;
        Notify<MovementStopEvent>();

        if ((FacingRight && facing == FacingMode.FaceLeft) || (!FacingRight && facing == FacingMode.FaceRight))
            Flip();
    }

    /// <summary>
    /// Publishes the ladder progress every fixed step until the ladder is released. ClimbState
    /// starts at ±1 from the climb direction (Mathf.Sign gives 1 for 0) and becomes ±2 once the top
    /// or bottom threshold is crossed.
    /// </summary>
    public IEnumerator LadderClimbCoroutine ()
    {
        ClimbState = Mathf.RoundToInt(Mathf.Sign(Velocity.y));
        Notify<LadderMovementUpdateEvent>(new LadderMovementEventContext(this, ClimbState));

        while (CurrentLadder != null)
        {
            yield return new WaitForFixedUpdate();

            // The ladder can be released by an event handler during the wait, so it is checked
            // again before its thresholds are read.
            if (CurrentLadder == null)
                break;

            if(ClimbState > 0)
            {
                if(transform.position.y > CurrentLadder.TopTreshold)
                {
                    ClimbState = 2;
                }
            }else if(transform.position.y < CurrentLadder.BottomTreshold)
            {
                ClimbState = -2;
            }

            Notify<LadderMovementUpdateEvent>(new LadderMovementEventContext(this, ClimbState));
        }
    }

    /// <summary>
    /// Accelerates a dead flyer downward at Gravity, capped at Gravity units per second, until the
    /// raycasts report ground. It then waits one second and disables this component.
    /// </summary>
    public IEnumerator FallTilGround()
    {
        SpecifyGround();
        Vector2 grav = Vector2.down * Gravity;

        while (!Grounded)
        {
            Velocity += grav * Timeline.fixedDeltaTime;

            if (Mathf.Abs(Velocity.y) > Gravity)
                Velocity.y = -Gravity;

            Controller.move(Velocity * Timeline.fixedDeltaTime);
            yield return new WaitForFixedUpdate();
            SpecifyGround();
        }

        yield return Timeline.WaitForSeconds(1f);

        enabled = false;
    }

    #endregion
}
