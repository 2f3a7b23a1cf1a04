/*
 * Detects and performs ledge grabs for either the player or an enemy, as selected by PlayerScript.
 * Entering a falling state starts a coroutine that raycasts down once per fixed update, just ahead
 * of the top corner on the facing side. ProcessRaycast finds the nearest top point of the platform
 * it hits, and if that point is in reach with no ground too close below it, Grab moves the
 * character to hang there. While hanging, upward input or pull-up events start the pull up, and
 * downward input lets go. Input is ignored until GrabTransitionEnd is true, which
 * LedgeGrabFinishEvent or a 2.5 second fallback timer sets.
 */
using System.Collections;
using UnityEngine;
using Spine.Unity;
using Spine;

public class LedgeGrab : MyBehaviour
{
    // Script activates when player is above specified Threshold and in falling state.
    public float GrabTreshold;
    // Ledge grab may happen only if distance between body and platform top edge isn't too small.
    public float MinimumHeight;
    
    /// <summary>
    /// Selects player or enemy mode. It decides which state event is subscribed, which movement
    /// script supplies facing and velocity, and whether vertical input is listened to while
    /// hanging.
    /// </summary>
    public bool PlayerScript;
    /// <summary>
    /// When set, each grab clears GrabTransitionEnd, so pull-up and let-go input wait for the
    /// transition end event or the 2.5 second fallback.
    /// </summary>
    public bool WaitForTransitionAnimationToFinish;
    /// <summary>
    /// External block, toggled by BlockLedgeGrabToggleEvent and cleared when a battle ends. While
    /// it is set, the scan coroutines keep looping but skip the raycast.
    /// </summary>
    public bool BlockLedgeGrab;

    // After player start pulling up, pull length is sum of this approximation and Y delta between position where character
    // grabed the ledge and position where pull up animation would if not corrected by specific ledge profile.
    public float PullUpLength = 3f;
    // Used to counter offset the limb offset that is otherwise transfered to body offset when pullup animation starts.
    public float GrabOffsetX;

    // Offsets from global point of body position (its pivot point) to 2 points on both sides of body.
    // There is checked, if there is some platform corner near to body.
    [HideInInspector]
    public Vector2 TopRightOffset;
    [HideInInspector]
    public Vector2 TopLeftOffset;

    /// <summary>
    /// Set for two seconds after letting go, so the character is not caught by the same ledge
    /// straight away.
    /// </summary>
    bool GrabBlock = false;
    /// <summary>
    /// True from the start of a pull up until idle starts or, for enemies, any state other than
    /// Fall or PullingUp. It stops OnPullUpDirective from starting a second pull up.
    /// </summary>
    bool PullingUp = false;
    bool FacingRight = true;

    /// <summary>
    /// Handle of the running ledge scan, kept so that a new falling state replaces the scan instead
    /// of running a second one.
    /// </summary>
    Coroutine LedgeGrabCoroutine;

    public float CharacterHeight;
    public float CharacterWidth;

    // Enemy & Player
    public PlayerControllerMovement PlayerMovementScript;
    public EnemyMovementController EnemyMovementScript;
    public BoxCollider2D CharacterCollider;
    public Transform CharacterObject;

    public Spine.Unity.SkeletonAnimation SkeletonAnim;

    SkeletonBonesIK iKBones;

    bool transEnd;
    bool Grabbed;

    Coroutine TransitionEndCoroutine;
    [ReadOnly]
    public Collider2D PlatformCollider;
    [ReadOnly]
    public Collider2D ControlCollider;
    Vector2 ColliderOffset;
    /// <summary>
    /// Player animator layer states from the last state change event; CanGrab reads index 0.
    /// </summary>
    [ReadOnly]
    public PlayerStateSystemHub.StateNames[] CurrentState = new PlayerStateSystemHub.StateNames[2];

    /// <summary>
    /// The player can grab while layer 0 is in JumpUp or JumpFall. An enemy needs downward velocity
    /// and motion settings that allow ledge grabbing.
    /// </summary>
    public bool CanGrab
    {
        get
        {
            if (PlayerScript)
            {
                return CurrentState[0] == PlayerStateSystemHub.StateNames.JumpFall || CurrentState[0] == PlayerStateSystemHub.StateNames.JumpUp; 
            }
            
            return EnemyMovementScript.Velocity.y < 0 && EnemyMovementScript.Actor.Motion.LedgeGrab;
        }
    }

    // Axis hand ik bone
    SkeletonBonesIK IKBones
    {
        get
        {
            // Fetched with a BoneRequestEvent on first read and then cached; a null reply means
            // the request is sent again on the next read.
            if (iKBones == null)
            {
                IKScriptRequestContext ConIKRequest = new IKScriptRequestContext(this);
                Notify<BoneRequestEvent>(ConIKRequest);
                iKBones = ConIKRequest.SkeletonIKScript;
            }

            return iKBones;
        }
    }

    /// <summary>
    /// Any assignment stops a pending fallback timer. Assigning false starts a new 2.5 second timer
    /// that sets the value back to true.
    /// </summary>
    bool GrabTransitionEnd
    {
        get { return transEnd; }
        set
        {
            transEnd = value;
            if (TransitionEndCoroutine != null)
                StopCoroutine(TransitionEndCoroutine);
            if (!value)
                TransitionEndCoroutine = StartCoroutine(UnblockPullUp());
        }
    }

    /// <summary>
    /// Falls back to this object's BoxCollider2D when none is assigned. Corner offsets come from
    /// CharacterWidth and CharacterHeight, so SetLedgeOffsets must be called again if those sizes
    /// change later.
    /// </summary>
    public override void Start()
    {
        base.Start();

        if (CharacterCollider == null)
        {
            CharacterCollider = gameObject.GetComponent<BoxCollider2D>();
        }

        SetLedgeOffsets();
    }

    /// <summary>
    /// Vertical input is not subscribed here: Grab subscribes the player to it, and each path out
    /// of hanging unsubscribes it.
    /// </summary>
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        if (PlayerScript)
        {
            Subscribe<PlayerStateChangesEvent>(OnPlayerStateChange);
        }
        else
        {
            Subscribe<EnemyStateChangeEvent>(OnEnemyStateChange);
        }

        Subscribe<IdleStartedEvent>(OnPullUpFinish);
        Subscribe<FacingChangesEvent>(OnFacingChange);
        Subscribe<PullUpDirectiveEvent>(OnPullUpDirective);
        Subscribe<LedgeGrabFinishEvent>(OnLedgeGrabFinish);
        Subscribe<InputLedgePullUpEvent>(OnHiddenPullUp);
        Subscribe<BlockLedgeGrabToggleEvent>(OnLedgeGrabBlock);
        Subscribe<BattleEndsEvent>(OnBattleEnd);
    }

    /// <summary>
    /// Battle end lifts the external block whatever the toggle last set.
    /// </summary>
    private void OnBattleEnd(EventContextBase context)
    {
        BlockLedgeGrab = false;
    }

    private void OnLedgeGrabBlock(EventContextBase context)
    {
        ToggleEventContext Con = context as ToggleEventContext;
        BlockLedgeGrab = Con.Toggle;


        if (PlayerScript)
        {
            Debug.Log("Setting ledge grab to " + BlockLedgeGrab);
        }

    }

    /// <summary>
    /// Pull-up request that skips the stick threshold. Like upward input, it requires the grab
    /// transition to have ended and the character to still be hanging.
    /// </summary>
    private void OnHiddenPullUp(EventContextBase context)
    {
        if (!GrabTransitionEnd || !Grabbed)
            return;

        Grabbed = false;
        Notify<LedgePullUpStartEvent>(new EventContextBase(this));
        PullingUp = true;
        if (PlayerScript)
            Unsubscribe<InputVerticalEvent>(OnVerticalInput);
    }

    private void OnLedgeGrabFinish(EventContextBase context)
    {
        GrabTransitionEnd = true;
    }

    /// <summary>
    /// Fall restarts the enemy scan, and PullingUp stops it. Any other state only clears PullingUp
    /// and leaves a running scan untouched.
    /// </summary>
    void OnEnemyStateChange(EventContextBase context)
    {
        EnemyStateChangeContext StateCon = context as EnemyStateChangeContext;
        if (StateCon.CurrentState == EnemyStateMachine.EnemyStates.Fall)
        {
            if (LedgeGrabCoroutine != null)
                StopCoroutine(LedgeGrabCoroutine);

            LedgeGrabCoroutine = StartCoroutine(EnemyLedgeCheck());
        }
        else if (StateCon.CurrentState != EnemyStateMachine.EnemyStates.PullingUp)
        {
            if (PullingUp)
                PullingUp = false;
        }
        else
        {
            if (LedgeGrabCoroutine != null)
            {
                StopCoroutine(LedgeGrabCoroutine);
                LedgeGrabCoroutine = null;
            }
        }
    }

    private void OnFacingChange(EventContextBase context)
    {
        FacingChangesContext Con = context as FacingChangesContext;
        FacingRight = Con.FacingRight;
    }

    /// <summary>
    /// Idle starting ends a pull up. Scanning does not restart here; it waits for the next falling
    /// state.
    /// </summary>
    private void OnPullUpFinish(EventContextBase context)
    {
        if (PullingUp)
        {
            PullingUp = false;
        }
    }

    /// <summary>
    /// Entering JumpFall on layer 0 restarts the player scan and leaving it stops the scan, so
    /// ledges are searched only while falling even though CanGrab also accepts JumpUp.
    /// </summary>
    void OnPlayerStateChange(EventContextBase context)
    {
        PlayerStateChangesContext StateCon = context as PlayerStateChangesContext;
        if (StateCon.CurrentState[0] == PlayerStateSystemHub.StateNames.JumpFall)
        {
            if (LedgeGrabCoroutine != null)
                StopCoroutine(LedgeGrabCoroutine);

            LedgeGrabCoroutine = StartCoroutine(PlayerLedgeCheck());
        }
        else if (StateCon.PreviousState[0] == PlayerStateSystemHub.StateNames.JumpFall)
        {
            if (LedgeGrabCoroutine != null)
            {
                StopCoroutine(LedgeGrabCoroutine);
                LedgeGrabCoroutine = null;
            }
        }

        // StartCoroutine above runs the first scan pass at once, so that pass's CanGrab check
        // reads the states stored by the previous event.
        CurrentState = StateCon.CurrentState;
    }

    private void OnVerticalInput(EventContextBase context)
    {
        if (!GrabTransitionEnd)
            return;

        InputEventContext Con = context as InputEventContext;
        // Only axis values beyond 0.7 either way act; anything in between leaves the character
        // hanging. Up starts the pull up. Down shifts the character clear of the ledge, lets go,
        // and blocks regrabbing for two seconds.
        if (Con.FloatValue > 0.7f)
        {
            Grabbed = false;
            Notify<LedgePullUpStartEvent>(new EventContextBase(this));
            PullingUp = true;
            if (PlayerScript)
                Unsubscribe<InputVerticalEvent>(OnVerticalInput);
        }
        else if (Con.FloatValue < -0.7f)
        {
            Grabbed = false;
            SolveOffsetOnLetGo();
            Notify<LedgeLetGoEvent>(new EventContextBase(this));
            StartCoroutine(BlockGrabForTime(2));

            if (PlayerScript)
                Unsubscribe<InputVerticalEvent>(OnVerticalInput);
        }
    }

    /// <summary>
    /// Forced pull up. It skips the transition-end check that the input paths apply and only guards
    /// against a pull up already in progress.
    /// </summary>
    void OnPullUpDirective(EventContextBase context)
    {
        if (!PullingUp)
        {
            Grabbed = false;
            Notify<LedgePullUpStartEvent>(new EventContextBase(this));
            if (PlayerScript)
                Unsubscribe<InputVerticalEvent>(OnVerticalInput);

            PullingUp = true;
        }
    }

    /// <summary>
    /// Top corners of the character, half the width to each side. For example, width 1 and height 2
    /// give (0.5, 2) and (-0.5, 2).
    /// </summary>
    public void SetLedgeOffsets()
    {
        float HalfWidth = CharacterWidth / 2f;

        TopRightOffset = new Vector2(HalfWidth, CharacterHeight);
        TopLeftOffset = new Vector2(-HalfWidth, CharacterHeight); 
    }

    /// <summary>
    /// Moves the character sideways so its width no longer overlaps the platform's nearest top
    /// corner before it drops. Example: x 10, half width 0.5, corner at 10.2. XRight 10.5 passes
    /// the corner, so the character moves left by 0.3 to x 9.7.
    /// </summary>
    public void SolveOffsetOnLetGo()
    {
        Vector2 RaycastPos = (Vector2)transform.position;
        // The nearest corner is measured from a point two units above the character's top.
        RaycastPos.y = transform.position.y + TopRightOffset.y + 2;

        float XLeft = transform.position.x + TopLeftOffset.x;
        float XRight = transform.position.x + TopRightOffset.x;

        Vector2 FoundClosestPoint = FindClosestPointOfCollider(RaycastPos, PlatformCollider);
        if ((FoundClosestPoint.x >= transform.position.x) && (XRight > FoundClosestPoint.x))
        {
            float XOffset = XRight - FoundClosestPoint.x;
            transform.position = new Vector3(transform.position.x - XOffset, transform.position.y, 0);
        }
        else if ((XLeft < FoundClosestPoint.x) && (FoundClosestPoint.x < transform.position.x))
        {
            float XOffset = FoundClosestPoint.x - XLeft;
            transform.position = new Vector3(transform.position.x + XOffset, transform.position.y, 0);
        }
    }

    /// <summary>
    /// Hangs the character below and beside the grab point. Example facing right: point (5, 10),
    /// hanging width 1, offset x 0, GrabOffsetX 0.1 and PullUpLength 3 give (5 + 0.1 - 0.5 - 0, 7)
    /// = (4.6, 7). Facing left mirrors the x terms.
    /// </summary>
    public void Grab(Vector2 grabingPoint)
    {
        Vector3 PosToMove = Vector3.zero;

        // The handler of RequestColliderInfoEvent fills in the hanging collider settings on this
        // context.
        ColliderInfoEventContext HangingGetter = new ColliderInfoEventContext(this);
        Notify<RequestColliderInfoEvent>(HangingGetter);

        float HangingSize = HangingGetter.HangingSetting.Size.x / 2f;
        bool isFacingRight = PlayerScript ? PlayerMovementScript.FacingRightProperty : EnemyMovementScript.FacingRight;
        if (isFacingRight)
        {
            PosToMove = grabingPoint + new Vector2(GrabOffsetX - HangingSize - HangingGetter.HangingSetting.Offset.x, -PullUpLength); 
        }
        else
        {
            PosToMove = grabingPoint + new Vector2(HangingSize - GrabOffsetX + HangingGetter.HangingSetting.Offset.x, -PullUpLength); 
        }

        CharacterObject.position = PosToMove;
        if (PlayerScript)
            Subscribe<InputVerticalEvent>(OnVerticalInput);
        Log(PosToMove);
        // Listeners receive both the hang position and the ledge point.
        Notify<LedgeGrabEvent>(new LedgeGrabEventContext(this, PosToMove, grabingPoint));
        Grabbed = true;
        // This also ends the ledge-scan coroutine that called Grab, so one fall yields one grab.
        // It also cancels any running grab-block timer. Only the transition fallback timer is
        // started after this line in Grab.
        StopAllCoroutines();
        if (WaitForTransitionAnimationToFinish)
            GrabTransitionEnd = false;
    }


    /// <summary>
    /// Returns whichever candidate point of the collider is nearest to the given point: polygon
    /// vertices in world space, edge collider points shifted by the transform position, or a box's
    /// two top corners.
    /// </summary>
    public Vector2 FindClosestPointOfCollider(Vector2 point, Collider2D collider)
    {
        Vector2[] points = new Vector2[2];

        //Figure out the type of collider

        //Get points if its a polygon
        if (collider is PolygonCollider2D)
        {
            points = (collider as PolygonCollider2D).points;

            for (int i = 0; i < points.Length; i++)
            {
                // Polygon points are local and exclude the collider offset, so the offset is added
                // before TransformPoint applies position, rotation and scale.
                points[i] = collider.transform.TransformPoint(points[i] + collider.offset);
            }
        }

        //Get the points if its an edge collider
        if (collider is EdgeCollider2D)
        {
            points = (collider as EdgeCollider2D).points;

            for (int i = 0; i < points.Length; i++)
            {
                // Edge points get only the transform position added, without rotation, scale or
                // collider offset.
                points[i].x += (collider as EdgeCollider2D).transform.position.x;
                points[i].y += (collider as EdgeCollider2D).transform.position.y;
            }
        }

        if (collider is BoxCollider2D)
        {
            Bounds bounds = (collider as BoxCollider2D).bounds;
            points[0] = new Vector2(bounds.min.x, bounds.max.y);
            points[1] = new Vector2(bounds.max.x, bounds.max.y);
        }

        Vector2 answer = points[0];
        Vector2 diff = points[0] - point;
        //Find the closest one
        for (int i = 1; i < points.Length; i++)
        {
            Vector2 curDiff = points[i] - point;
            if (curDiff.magnitude < diff.magnitude)
            {
                answer = points[i];
                diff = curDiff;
            }
        }

        return answer;
    }

    /// <summary>
    /// Casts one unit down, against platform layers, from a point one unit past the given corner
    /// toward the facing side. Returns the hit platform even when no grab happens, or null when
    /// nothing is hit.
    /// </summary>
    public Collider2D ProcessRaycast(Vector2 originPoint, bool right)
    {
        Vector2 DistanceVector = Vector2.zero;
        Vector2 RaycastPos = originPoint + (right ? Vector2.right : Vector2.left);
        var hit = Physics2D.Raycast(RaycastPos, Vector2.down, 1, MasksHolder.Instance.PlatformWithoutObstacles);

        // Circle colliders are never treated as ledges.
        if(hit && !(hit.collider is CircleCollider2D))
        {
            if(hit.collider is BoxCollider2D)
            {
                LedgeGrabBlocker Blocker = hit.collider.GetComponent<LedgeGrabBlocker>();
                if (Blocker != null)
                {
                    // Moving right reaches a platform's left edge, so it needs LeftLedgeGrab;
                    // moving left needs RightLedgeGrab. A refused blocker still returns its
                    // collider.
                    if (!right && !Blocker.RightLedgeGrab || right && !Blocker.LeftLedgeGrab)
                        return hit.collider;
                }
            }

            Vector2 FoundClosestPoint = FindClosestPointOfCollider(originPoint, hit.collider);
            DistanceVector = FoundClosestPoint - originPoint;

            // Check character size from ruunning position.
            Vector2 GridCheckClosePoint = FoundClosestPoint + (right ? Vector2.left : Vector2.right) * 0.2f;
            // The ground test starts 0.2 units back from the corner toward the character. If floor
            // lies within MinimumHeight below that point, the grab is refused.
            var grid = Physics2D.Raycast(GridCheckClosePoint, Vector2.down, MinimumHeight, MasksHolder.Instance.PlatformWithoutObstacles);

            if (grid) Log("Grabbed point is too close to ground. Point is " + FoundClosestPoint.ToString("0.00"));

            // Grab only one platform at a time and only point which is bellow the character
            if (DistanceVector.magnitude <= GrabTreshold && CanGrab && !grid)
            {
                // Set before Grab so that SolveOffsetOnLetGo later measures against this platform.
                PlatformCollider = hit.collider;
                Grab(FoundClosestPoint);
            }
            
            return hit.collider;
        }

        return null;
    }

    /// <summary>
    /// Loops until a state change or Grab stops it. While blocked it only waits, so scanning
    /// resumes by itself once the block clears.
    /// </summary>
    IEnumerator EnemyLedgeCheck()
    {
        while (true)
        {
            if (GrabBlock || BlockLedgeGrab)
            {
                yield return new WaitForFixedUpdate();
                continue;
            }

            if (EnemyMovementScript.FacingRight)
            {
                PlatformCollider = ProcessRaycast((Vector2)transform.position + TopRightOffset, true);
            }
            else
            {
                PlatformCollider = ProcessRaycast((Vector2)transform.position + TopLeftOffset, false);
            }
            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// Same loop as the enemy scan, with facing read from the player movement script.
    /// </summary>
    IEnumerator PlayerLedgeCheck()
    {
        while (true)
        {
            if (GrabBlock || BlockLedgeGrab)
            {
                yield return new WaitForFixedUpdate();
                continue;
            }

            if (PlayerMovementScript.FacingRightProperty)
            {
                PlatformCollider = ProcessRaycast((Vector2)transform.position + TopRightOffset, true);
            }
            else
            {
                PlatformCollider = ProcessRaycast((Vector2)transform.position + TopLeftOffset, false);
            }
            yield return new WaitForFixedUpdate();
        }
    }

    // Legacy.
    IEnumerator DelayTranslation()
    {
        Vector3 pos = GameControl.Instance.Player.transform.position;
        GameControl.Instance.Player.transform.position = new Vector3(pos.x + (FacingRight ? 1 : -1) * 1.677f, pos.y + 3.2805f, pos.z);
        yield return null;
    }

    /// <summary>
    /// WaitForSeconds uses scaled time, so slowing or pausing the game lengthens the block.
    /// </summary>
    IEnumerator BlockGrabForTime(float time)
    {
        GrabBlock = true;
        yield return new WaitForSeconds(time);
        GrabBlock = false;
    }

    /// <summary>
    /// Fallback that releases input if LedgeGrabFinishEvent does not arrive within 2.5 seconds of
    /// Timeline time.
    /// </summary>
    IEnumerator UnblockPullUp()
    {
        yield return Timeline.WaitForSeconds(2.5f);
        GrabTransitionEnd = true;
    }
}
