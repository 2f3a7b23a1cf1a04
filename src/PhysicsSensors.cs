/*
 * Tracks the character's physics state on each fixed step. Rays cast down from just inside the
 * collider's bottom edge decide whether it stands on platform geometry and which surface tag and
 * contact point apply. The vertical state and a velocity derived from position change are then
 * broadcast in one PhysicsStateChangesEvent, and rising or airborne movement is checked for
 * ceilings and side obstacles, each with its own event. Start must run first, because every cast
 * uses the corner offsets it takes from the collider. A finished ledge pull-up forces the grounded
 * state for 0.2 seconds through a coroutine flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31;

/// <summary>
/// <para>Calculates and stores the current physics states of the character.</para>
/// <para>Sends events about state changes.</para>
/// </summary> 
public class PhysicsSensors : MyBehaviour
{
    public enum VerticalStates
    {
        ON_THE_GROUND,
        IN_THE_AIR_MOVING_UP,
        IN_THE_AIR_MOVING_DOWN
    }
    [HideInInspector]
    public ForceSolver Solver;
    private VerticalStates CurrentVerticalState; //All currents states of the char
    private VerticalStates PreviousVerticalState;
    private Vector2 RealVelocity;
    private Vector2 ContactPoint;
    private CharacterController2D Controller;
    private BoxCollider2D CharacterCollider;
    /// <summary>
    /// Both positions start at the origin, so the first velocity sample is the full position
    /// divided by the fixed time step.
    /// </summary>
    private Vector2 PreviousPosition = new Vector2(0, 0);
    private Vector2 CurrentPosition = new Vector2(0, 0);
    /// <summary>
    /// Set by FixPullUpGround for 0.2 seconds; while it is true, ComputeVerticalState reports
    /// ON_THE_GROUND whatever the rays find.
    /// </summary>
    private bool PullUpGround = false;
    private Vector2 BottomLeftOffset;
    private Vector2 TopLeftOffset;
    private bool Grounded;
    private string GroundTag;
    private ContactFilter2D PlatformFilter;

    /// <summary>
    /// Must be at least 2, because the ray spacing divides by RaycastCount - 1.
    /// </summary>
    [Range(2, 8)]
    public int RaycastCount = 3;

    public override void Start()
    {
        base.Start();
        Controller = GetComponent<CharacterController2D>();
        CharacterCollider = GetComponent<BoxCollider2D>();
        // Corner offsets are relative to transform.position and moved inward. For offset (0,0) and
        // size (1,2), bottom-left becomes (-0.5,-1), then (-0.49,-0.9).
        BottomLeftOffset = CharacterCollider.offset; //BL stands for bot left
        BottomLeftOffset -= CharacterCollider.size / 2;
        BottomLeftOffset.x += 0.01f;
        BottomLeftOffset.y += 0.1f;
        TopLeftOffset = CharacterCollider.offset; //TL tands for top left
        // Top-left ends 0.1 below the top and 0.01 right of the left edge; with size (1,2) it is
        // (-0.49, 0.9).
        TopLeftOffset.y += CharacterCollider.size.y / 2 - 0.1f;
        TopLeftOffset.x -= CharacterCollider.size.x / 2 - 0.01f;
    }
    public override void PausableFixedUpdate()
    {
        //Store the previous state
        PreviousVerticalState = CurrentVerticalState;

        //Compute the current states
        ComputeVerticalState();

        //Store and compute velocity
        PreviousPosition = CurrentPosition;
        CurrentPosition = transform.position;
        // Velocity comes from the actual displacement over one fixed step, not from the
        // controller's velocity.
        RealVelocity = (CurrentPosition - PreviousPosition) / Time.fixedDeltaTime;

        //Send an event notifying all that the state has changed
        Notify<PhysicsStateChangesEvent>(new PhysicsStateChangesContext(this, CurrentVerticalState,
                                                                        PreviousVerticalState, RealVelocity,
                                                                        ContactPoint, GroundTag), true);
        CheckForCeilingCollisions();
        CheckForHorizontalObstacles();
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<LedgePullUpFinishEvent>(OnLedgeGrabFinish); 
    }

    void OnLedgeGrabFinish(EventContextBase context)
    {
        StartCoroutine(FixPullUpGround());
        // Forces the grounded state and zero velocity and broadcasts them at once, without waiting
        // for the next fixed step.
        PreviousVerticalState = CurrentVerticalState;
        CurrentVerticalState = VerticalStates.ON_THE_GROUND;
        RealVelocity = Vector2.zero;
        Notify<PhysicsStateChangesEvent>(new PhysicsStateChangesContext(this, CurrentVerticalState,
                                                                        PreviousVerticalState, RealVelocity,
                                                                        ContactPoint, GroundTag), true);
    }
    
    void CheckForHorizontalObstacles()
    {
        // Skipped when grounded or when vertical speed is under 0.1, so the obstacle test runs
        // only while rising or falling.
        if (Mathf.Abs(Controller.velocity.y) < 0.1f || Grounded)
            return;
       

        PlatformFilter.SetLayerMask(MasksHolder.Instance.PlatformMask);
        RaycastHit2D[] rayHit = new RaycastHit2D[3];
        // Sweeps the whole collider up to 1 unit along the movement direction, keeping at most 3
        // hits.
        int hits = CharacterCollider.Cast(Controller.velocity.normalized, PlatformFilter,
                                                        rayHit, 1);
        if (hits > 0)
        {
            Bounds characterBounds = CharacterCollider.bounds;
            for (int i = 0; i < hits; i++)
            {
                Bounds obstacleBounds = rayHit[i].collider.bounds;
                // True when the character's box reaches both above the top and below the bottom of
                // the obstacle.
                bool spansObstacle = characterBounds.max.y > obstacleBounds.max.y && characterBounds.min.y < obstacleBounds.min.y;
                // Each qualifying hit within 0.3 units sends its own ObstacleHitEvent, so one step
                // can send several.
                if (rayHit[i].distance < 0.3f && spansObstacle)
                    Notify<ObstacleHitEvent>(new EventContextBase(this));
            }
        }
    }

    void CheckForCeilingCollisions()
    {
        // Runs only while moving upward.
        if (Controller.velocity.y <= 0)
            return;
        Vector2 topLeft = (Vector2)transform.position + TopLeftOffset;
        // With width 1 and 3 rays, the interval is 0.51 and the rays start at x -0.49, 0.02 and
        // 0.53 relative to the position.
        float RayDistributionInterval = (CharacterCollider.size.x + 0.02f) / (RaycastCount - 1);
        for (int i = 0; i < RaycastCount; i++)
        {
            Vector2 startPoint = topLeft + Vector2.right * RayDistributionInterval * i;
            // The ray follows the velocity direction, not straight up, and each hit within 0.3
            // units sends a CeilingHitEvent.
            RaycastHit2D checkRay = Physics2D.Raycast(startPoint, Controller.velocity.normalized, 1, MasksHolder.Instance.PlatformMask);

            if (checkRay)
            {
                if (checkRay.distance < 0.3f)
                    Notify<CeilingHitEvent>(new EventContextBase(this));
            }
        }
    }
    private void ComputeVerticalState()
    {
        CalculateGroundedState();
        if (Grounded || PullUpGround)
        {
            CurrentVerticalState = VerticalStates.ON_THE_GROUND;
        }
        else if (Controller.velocity.y > 0)
        {
            CurrentVerticalState = VerticalStates.IN_THE_AIR_MOVING_UP;
        }
        else
        {
            CurrentVerticalState = VerticalStates.IN_THE_AIR_MOVING_DOWN;
        }
    }
    private void CalculateGroundedState()
    {
        Vector2 bottomLeft = (Vector2)transform.position + BottomLeftOffset;
        // With width 1 and 3 rays, the interval is 0.49, so the rays start at x -0.49, 0 and 0.49,
        // symmetric inside both edges.
        float RayDistributionInterval = (CharacterCollider.size.x - 0.02f) / (RaycastCount - 1);
        //For now we just avoid to unneccesary computations but this state must be set to true only when a ground is found
        Vector2 groundCenter = new Vector2(0,-500);
        Grounded = false;
        for (int i = 0; i < RaycastCount; i++)
        {
            Vector2 startPoint = bottomLeft + Vector2.right * RayDistributionInterval * i;
            RaycastHit2D checkRay = Physics2D.Raycast(startPoint, Vector2.down, 0.5f, MasksHolder.Instance.PlatformMask);
            if (checkRay)
            {
                float degree = Vector2.Angle(checkRay.normal, Vector2.up);
                // Rays start 0.1 above the collider bottom. A flat hit counts within 0.3; a
                // surface tilted more than 10 degrees counts up to the full 0.5 ray length.
                bool hit = checkRay.distance < 0.3f || (degree > 10 && checkRay.distance < 0.5f);
                
                //if is underground and closer to the ground than the last found point
                if (hit)
                {
                    // The highest hit point wins, setting both the contact point and the ground
                    // tag.
                    if (checkRay.point.y > groundCenter.y)
                    {
                        GroundTag = checkRay.collider.gameObject.tag;
                        groundCenter = checkRay.point;
                    }
                    Grounded = true;
                }
            }
        }
        // When nothing is hit, ContactPoint and GroundTag keep their last grounded values.
        if (Grounded)
        {
            ContactPoint = groundCenter;
        }
    } 

    private IEnumerator FixPullUpGround()
    {
        PullUpGround = true;
        // Waits 0.2 seconds as measured by Timeline before grounding is decided by rays alone
        // again.
        yield return Timeline.WaitForSeconds(0.2f);
        PullUpGround = false;
    }
}
