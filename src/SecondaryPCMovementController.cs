/*
 * Moves a character along queued navigation instructions on each pausable fixed update.
 * IterationCheck first advances past any instruction already reached. FollowInstructions then sets
 * horizontal speed, or launches a ballistic jump on aerial links, and gravity is applied. Finally
 * the CharacterController2D moves by Velocity times the fixed step. Ground contact, player state
 * and facing requests arrive as events. When the index passes the end, SetInstruction clears the
 * queue, resets the index, announces ActorStopsEvent and asks the actor to face the arena. Start
 * must run first because it creates the instruction list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SecondaryPCMovementController : MyBehaviour
{
    public Prime31.CharacterController2D Controller;
    public PlayerActor Actor;

    [Tooltip("Max speed that Ace can reach when walking.")]
    public float WalkSpeed;

    [SerializeField]
    private bool isGrounded;

    /// <summary>
    /// Private and changed only by Flip; it starts facing right.
    /// </summary>
    private bool FacingRight = true;

    /// <summary>
    /// Used as the downward acceleration and also as the cap on falling speed in ProcessGravity.
    /// </summary>
    public float Gravity = 10;

    /// <summary>
    /// When true, a jump's velocity is held back until the animation's jump event arrives.
    /// </summary>
    public bool EventFlight = false;

    public List<NavigationMesh2D.NavigationInstruction> Instructions;
    /// <summary>
    /// Index into Instructions; 0 means either idle or still on the first step.
    /// </summary>
    private int CurrentInstruction;

    public Vector2 Velocity;

    private PlayerControllerMovement.InstructionType InstructType;
    private PlayerControllerMovement.InstructionType LastFrameType;
    private NavigationMesh2D.NavigationInstruction LastFrameInstruction;

    public bool FacingRightProperty
    {
        get
        {
            return FacingRight;
        }
    }

    public PlayerStateSystemHub.StateNames[] CurrentState;

    public override void Start()
    {
        base.Start();

        Instructions = new List<NavigationMesh2D.NavigationInstruction>();
        Controller = GetComponent<Prime31.CharacterController2D>();
        Actor = GetComponent<PlayerActor>();
    }

    public override void PausableFixedUpdate()
    {
        base.PausableFixedUpdate();

        // Completion is checked before following, so a reached instruction is replaced before this
        // step's velocity is set.
        IterationCheck();

        // With no instructions the horizontal motion stops, but gravity still acts vertically.
        if (Instructions.Count == 0)
        {
            InputX = 0;
            Velocity.x = 0;
        }
        else
        {
            FollowInstructions();
        }

        ProcessGravity();

        Controller.move(Velocity * Timeline.fixedDeltaTime);

        // The horizontal value reported is the direction input, not the actual horizontal speed.
        Notify<VelocityUpdateEvent>(new VelocityEventContext(this, new Vector2(InputX, Velocity.y)));
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        Subscribe<PhysicsStateChangesEvent>(OnPhysicsStateChange);
        Subscribe<PlayerStateChangesEvent>(OnStateChange);
        Subscribe<AimerFlipsEvent>(OnAimerFlips);
        Subscribe<PlayerOrientationEvent>(OnForceOrientation);
        Subscribe<SpineEventJumpEvent>(OnSpineJump);
    }

    void OnSpineJump(EventContextBase context)
    {
        JumpEventRecieved = true;
    }

    void OnPhysicsStateChange(EventContextBase context)
    {
        PhysicsStateChangesContext psc = context as PhysicsStateChangesContext;

        if (psc.CurrentVerticalState == PhysicsSensors.VerticalStates.ON_THE_GROUND)
        {
            isGrounded = true;
        }
        else
        {
            isGrounded = false;
        }
    }

    void OnStateChange(EventContextBase context)
    {
        PlayerStateChangesContext psc = (PlayerStateChangesContext)context;
        CurrentState = psc.CurrentState;
    }

    void OnAimerFlips(EventContextBase context)
    {
        Flip();
    }

    void OnForceOrientation(EventContextBase context)
    {
        PlayerOrientationContext poc = context as PlayerOrientationContext;

        if (poc.FaceRight)
        {
            if (!FacingRight)
            {
                Flip();
            }
        }
        else
        {
            if (FacingRight)
            {
                Flip();
            }
        }
    }

    public void AddInstructions(List<NavigationMesh2D.NavigationInstruction> instructions)
    {
        Instructions.AddRange(instructions);

        // SetInstruction is called only at index 0. Appending during a route that has moved past
        // the first step leaves the current instruction type unchanged.
        if (CurrentInstruction == 0)
        {
            SetInstruction();
        }
    }

    public void IterationCheck()
    {
        if (CurrentInstruction >= Instructions.Count)
        {
            return;
        }

        NavigationMesh2D.NavigationInstruction instruct = Instructions[CurrentInstruction];

        Vector2 dist = instruct.Destination - (Vector2)transform.position;

        NavigationMesh2D.WaypointLink link = instruct.TargetLink;

        NavigationMesh2D.LinkDirectionData set = (instruct.Direction > 0) ? link.Setting.PositiveDirectionData : link.Setting.NegativeDirectionData;

        // Positive means travel toward increasing x along this link in the current direction.
        float lorient = link.Orientation * instruct.Direction;

        bool done = false;

        switch (InstructType)
        {
            // A flight step ends only once the actor is horizontally there and grounded. Flight is
            // then switched off and a 0.3 second pause is started.
            case PlayerControllerMovement.InstructionType.Flight:
                done = CheckFlightDestination(instruct);
                if (done)
                {
                    Notify<FlightToggleEvent>(new ToggleEventContext(this, false));
                    StartCoroutine(InstructionBlock());
                }
                break;
            case PlayerControllerMovement.InstructionType.Normal:
                // A walk step ends within 0.02 units, or once the destination is passed, e.g.
                // lorient > 0 with dist.x = -0.1 counts as done.
                done = dist.magnitude < 0.020f || ((lorient > 0) ? dist.x <= 0 : dist.x >= 0);
                break;
        }

        if (done)
        {
            // Snapping to the destination stops small position errors from building up across
            // steps.
            transform.position = instruct.Destination;

            CurrentInstruction++;

            SetInstruction();
        }
    }

    public void FollowInstructions()
    {
        // During the pause after landing no new velocity is set, though IterationCheck still runs.
        if (WaitBeforeNextInstruct)
        {
            return;
        }

        NavigationMesh2D.NavigationInstruction instruct = Instructions[CurrentInstruction];

        Vector2 dist = instruct.TargetLink.SecondPoint.Position - instruct.TargetLink.FirstPoint.Position;
        float dist2 = dist.x * instruct.Direction;

        // The input is only a direction sign taken from the link's x span times travel direction;
        // Mathf.Sign gives 1 for zero.
        InputX = Mathf.Sign(dist2);

        if (dist2 > 0 && !FacingRight ||
            dist2 < 0 && FacingRight)
        {
            if (InstructType != PlayerControllerMovement.InstructionType.LadderClimb)
            {
                Flip();
            }
        }

        if (Actor.ActiveCover != null)
        {
            Vector2 waypoint = Actor.ActiveCover.LeftInhabitant == Actor ? Actor.ActiveCover.LeftWaypoint.Position : Actor.ActiveCover.RightWaypoint.Position;

            // The actor leaves cover when the route's final destination is more than 1 unit from
            // its side of the cover, e.g. 1.4 leaves and 0.8 stays.
            if ((waypoint - Instructions[Instructions.Count - 1].Destination).magnitude > 1.0f)
            {
                Actor.ActiveCover.LeaveCover(Actor);
            }
        }

        switch (InstructType)
        {
            case PlayerControllerMovement.InstructionType.Normal:
                FollowInstruction_Normal();
                break;
            case PlayerControllerMovement.InstructionType.Flight:
                FollowInstruction_Flight();
                break;
        }
    }

    public void FollowInstruction_Normal()
    {
        // Horizontal speed is applied only in Idle, Walk or Sprint; any other state holds the
        // actor still while the direction input stays set.
        if (CurrentState[0] != PlayerStateSystemHub.StateNames.Idle &&
            CurrentState[0] != PlayerStateSystemHub.StateNames.Walk &&
            CurrentState[0] != PlayerStateSystemHub.StateNames.Sprint)
        {
            Velocity.x = 0;
            return;
        }

        NavigationMesh2D.NavigationInstruction instruct = Instructions[CurrentInstruction];

        Vector2 dist = instruct.TargetLink.SecondPoint.Position - instruct.TargetLink.FirstPoint.Position;
        float dist2 = dist.x * instruct.Direction;

        // In the air the previous horizontal speed is kept.
        if (isGrounded)
        {
            Velocity.x = InputX * WalkSpeed;
        }
    }

    public void FollowInstruction_Flight()
    {
        NavigationMesh2D.NavigationInstruction instruct = Instructions[CurrentInstruction];

        Vector2 dist = instruct.TargetLink.SecondPoint.Position - instruct.TargetLink.FirstPoint.Position;
        float dist2 = dist.x * instruct.Direction;

        // Processed makes the jump launch only once per instruction; while in cover the launch
        // waits.
        if (!instruct.Processed)
        {
            if (CurrentState[0] == PlayerStateSystemHub.StateNames.InCover)
            {
                return;
            }

            float oy = dist.y * instruct.Direction;

            Velocity = Vector2.zero;
            instruct.Processed = true;

            float overstep = instruct.TargetLink.Overstep;

            float totalDist = Mathf.Abs(dist.y) + overstep;

            float horSpan;
            float speedY;
            float offset;

            // Rising: the peak is |dy| + overstep above the start, and the fall afterwards is the
            // overstep. Dropping: the rise is just the overstep, and the fall is the whole total.
            // Example: dy = 2, overstep 0.5, Gravity 10 gives speedY = √50 ≈ 7.07. Span is 0.707 +
            // √0.1 ≈ 1.02 s, so dx = 3 gives about 2.93 units per second horizontally.
            if (oy > 0)
            {
                speedY = Mathf.Sqrt(2 * totalDist * Gravity);
                offset = overstep;
            }
            else
            {
                speedY = Mathf.Sqrt(2 * overstep * Gravity);
                offset = totalDist;
            }

            float span = (speedY / Gravity) + Mathf.Sqrt(2 * offset / Gravity);

            horSpan = Mathf.Abs(dist.x) / span * Mathf.Sign(dist2);

            if (EventFlight)
            {
                StartCoroutine(JumpEventDelayCoroutine(new Vector2(horSpan, speedY)));
            }
            else
            {
                Velocity = new Vector2(horSpan, speedY);
            }

            // Flight is announced at launch, even when the velocity is still waiting for the jump
            // event.
            Notify<FlightToggleEvent>(new ToggleEventContext(this, true));
        }
    }

    public void SetInstruction()
    {
        // Past the end, the queue is emptied and the index returns to 0, so the next
        // AddInstructions starts fresh.
        if (CurrentInstruction >= Instructions.Count)
        {
            Instructions.Clear();

            Notify<ActorStopsEvent>(new EventContextBase(this));

            CurrentInstruction = 0;
            InstructType = PlayerControllerMovement.InstructionType.None;

            Actor.SetArenaFacing();

            return;
        }

        NavigationMesh2D.NavigationInstruction instruct = Instructions[CurrentInstruction];

        NavigationMesh2D.LinkDirectionData set = (instruct.Direction > 0) ? instruct.TargetLink.Setting.PositiveDirectionData : instruct.TargetLink.Setting.NegativeDirectionData;

        // Only normal and aerial links are usable. Any other type logs a message and keeps the
        // previous InstructType.
        if (instruct.TargetLink.Setting.Type == NavigationMesh2D.LinkType.Normal)
        {
            InstructType = PlayerControllerMovement.InstructionType.Normal;
        }
        else if (instruct.TargetLink.Setting.Type == NavigationMesh2D.LinkType.Aerial)
        {
            InstructType = PlayerControllerMovement.InstructionType.Flight;
        }
        else
        {
            Debug.Log("Unuseable instruction found.");
        }
    }

    public bool CheckFlightDestination(NavigationMesh2D.NavigationInstruction instruct)
    {
        Vector2 dist = instruct.TargetLink.SecondPoint.Position - instruct.TargetLink.FirstPoint.Position;
        float dist2 = dist.x * instruct.Direction;

        // Within 0.01 units horizontally counts as reached, even before the destination x is
        // passed.
        bool tempStop = Mathf.Abs(instruct.Destination.x - transform.position.x) < 0.010f;

        if (dist2 > 0)
        {
            if (instruct.Destination.x <= transform.position.x || tempStop)
            {
                Velocity.x = 0;
                // Horizontal motion stops at the target x, but the step completes only after
                // landing.
                return isGrounded;
            }
        }
        else
        {
            if (instruct.Destination.x >= transform.position.x || tempStop)
            {
                Velocity.x = 0;
                return isGrounded;
            }
        }

        return false;
    }

    private void ProcessGravity()
    {
        // Rising speed loses Gravity per second. Falling speed grows downward but is clamped to
        // between -Gravity and 0, e.g. at most 10 with Gravity 10.
        if (!isGrounded)
        {
            if (Velocity.y > 0)
            {
                Velocity.y -= Gravity * Timeline.fixedDeltaTime;
            }
            else
            {
                float rate = Gravity;
                Velocity.y -= rate * Timeline.fixedDeltaTime;
                Velocity.y = Mathf.Clamp(Velocity.y, -rate, 0);
            }
        }
        else
        {
            // On the ground any downward speed is replaced by a fixed -2, so landing speed is not
            // carried into the next step.
            if (Velocity.y < 0)
            {
                Velocity.y = 0 - 2.0f;
            }
        }
    }

    private void Flip()
    {
        FacingRight = !FacingRight;

        Notify<FacingChangesEvent>(new FacingChangesContext(this, FacingRight), true);
    }

    public void FixInstructionHorizontalOvershoot()
    {
        if (LastFrameInstruction == null)
        {
            return;
        }

        // The sign of the travel direction along x, as in IterationCheck.
        float lorient = LastFrameInstruction.TargetLink.Orientation * LastFrameInstruction.Direction;

        Vector2 dist = LastFrameInstruction.Destination - (Vector2)transform.position;

        if (LastFrameType == PlayerControllerMovement.InstructionType.Jump || LastFrameType == PlayerControllerMovement.InstructionType.Flight)
        {
            // The position expected after the next step is used, so the overshoot is caught before
            // it happens.
            Vector2 frPos = (Vector2)transform.position + (Velocity * Timeline.fixedDeltaTime);
            dist = LastFrameInstruction.Destination - frPos;

            if (lorient * dist.x <= 0)
            {
                // The x speed is changed so that the next step ends on the destination, e.g. with
                // a 0.02 s step and dist.x = -0.01 the speed drops by 0.5.
                Velocity.x += dist.x / Timeline.fixedDeltaTime;
                Log("As an overshoot result, reducing velocity.x to " + Velocity.x.ToString("0.000"));
            }
        }
    }

    public bool WaitBeforeNextInstruct = false;
    /// <summary>
    /// Sets WaitBeforeNextInstruct for 0.3 seconds of Timeline time.
    /// </summary>
    public IEnumerator InstructionBlock()
    {
        WaitBeforeNextInstruct = true;
        yield return Timeline.WaitForSeconds(0.30f);
        WaitBeforeNextInstruct = false;
    }

    public float InputX = 0.0f;

    public bool JumpEventRecieved = false;

    /// <summary>
    /// The flag is cleared and PreJumpEvent is announced. The coroutine then polls every frame
    /// until OnSpineJump sets the flag, and only then applies the stored jump velocity.
    /// </summary>
    public IEnumerator JumpEventDelayCoroutine(Vector2 velocity)
    {
        JumpEventRecieved = false;

        Notify<PreJumpEvent>(new EventContextBase(this));

        while (!JumpEventRecieved)
        {
            yield return null;
        }

        Log("Jumping with velocity: " + velocity.ToString());
        Velocity = velocity;
    }
}
