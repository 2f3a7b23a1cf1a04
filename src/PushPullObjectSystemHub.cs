/*
 * Runs a pushable crate each fixed step: it raycasts below its two bottom corners to fill
 * collisionState, forces the player out of the interaction when the crate is airborne or the
 * player has nothing under either foot, and otherwise lets the crate fall while no one holds it.
 * Button trigger events toggle holding, which raises the sorting order, notifies listeners and
 * makes the follower track the player's x position. Respawn drops the hold without that
 * notification and passes the event to children.
 */
using System;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PushPullObjectSystemHub : PushPullBaseSystemHub
{
    public float Gravity;

    [SerializeField, ReadOnly] private bool CurrentlyInteracting;
    private Renderer ThisRenderer;
    private InteractObjectControl InteractControl;
    private bool ForwardingInputEvents;
    private Vector2 BottomLeftOffset;
    private Vector2 BottomRightOffset;

    public override void Start()
    {
        base.Start();

        ObjectCollider = this.gameObject.GetComponent<BoxCollider2D>();
        // Corners come from the box collider's offset plus or minus half its size; with size (2,
        // 1) and offset (0, 0.5), BottomLeftOffset is (-1, 0) and BottomRightOffset is (1, 0).
        var colliderSize = ObjectCollider.size / 2;
        BottomLeftOffset = ObjectCollider.offset - colliderSize;
        BottomRightOffset = ObjectCollider.offset;
        BottomRightOffset.x += colliderSize.x;
        BottomRightOffset.y -= colliderSize.y;
        
        ThisRenderer = this.gameObject.GetComponent<Renderer>();
        InteractControl = GetComponent<InteractObjectControl>();

        if (InteractControl == null)
        {
            InteractControl = GetComponentInChildren<InteractObjectControl>();
        }

        ThisRenderer.sortingOrder = SortingOrderWhileIdle;
    }

    public override void PausableFixedUpdate()
    {
        base.PausableFixedUpdate();

        if (MasksHolder.Instance == null)
        {
            //exception only for the main menu, where these managers don't exist
            return;
        }

        // GravityCheck runs first so collisionState holds this step's raycast results before the
        // force-out and fall checks read it.
        GravityCheck();
        CheckForceOut();
        
        if (!CurrentlyInteracting && collisionState.IsMidAir)
        {
            Vector2 gravityDist = Vector2.down * Gravity * Timeline.fixedDeltaTime;

            // A fall step that would pass the ground is replaced by a snap that puts the
            // collider's bottom edge on the lower ground point. Example: Gravity 10 and a fixed
            // step of 0.02 give 0.2 units, so with LowerDist at 0.1 the crate snaps instead of
            // moving.
            if (gravityDist.magnitude > collisionState.LowerDist)
            {
                Vector2 newPosition = new Vector2(transform.position.x,
                    CollisionState.LowerDistPoint.y - BottomLeftOffset.y);
                transform.position = newPosition;
            }
            else
            {
                transform.position = (Vector2) transform.position + gravityDist;
            }
        }
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        this.Subscribe<RespawnStartsEvent>(OnRespawnStarts);
        
        this.SubscribeAsChild<ButtonTriggerFiresEvent>(OnButtonTriggerFires);
        this.ForwardEventToChildren<PlayerStateChangesEvent>();
        this.ForwardEvent<RegisterInteractableEvent>();
        this.ForwardEvent<InteractInfoQueryEvent>();
        this.ForwardEvent<UnregisterInteractableEvent>();
    }

    private void OnButtonTriggerFires(EventContextBase context)
    {
        Log("Button did fire to set " + !CurrentlyInteracting);
        // Each firing flips the state, so two firings return the crate to idle.
        CurrentlyInteracting = !CurrentlyInteracting;
        ToggleInteractionState(CurrentlyInteracting);
    }

    private void OnRespawnStarts(EventContextBase context)
    {
        CurrentlyInteracting = false;
        // Passing false for notify skips the PlayerInteractsWithPushPullObjectEvent while still
        // resetting sorting order, children and follower.
        ToggleInteractionState(false, false);
        this.NotifyChildren<RespawnStartsEvent>(context);
    }
    
    private void OnAllGuiWindowsClose(EventContextBase context)
    {
        Log("Gui window closes");
        this.ForwardEventToChildren<InputInteractEvent>();
        this.Unsubscribe<AllGuiWindowsCloseEvent>(OnAllGuiWindowsClose);
    }
    
    private void CheckForceOut()
    {
        //If being interacted with is on a top of a push/pull object, then get unmounted
        if (CurrentlyInteracting)
        {
            var bounds = GameControl.Instance.Player.PlayerCollider.bounds;
            // Probe points sit 0.05 below the player collider's bottom corners; the rays have no
            // layer mask, so any collider within 0.2 counts as ground.
            Vector2 bottomLeft = new Vector2(bounds.min.x, bounds.min.y - 0.05f);
            Vector2 bottomRight = new Vector2(bounds.max.x, bounds.min.y - 0.05f);

            if (collisionState.IsMidAir)
            {
                // This notice and the one below can both be sent in the same step.
                this.Notify<ForceOutOfInteractibleEvent>(new RegisterEventContext(this, InteractControl));
            }

            RaycastHit2D hit = Physics2D.Raycast(bottomLeft, Vector2.down, 0.2f);
            if (!hit)
            {
                hit = Physics2D.Raycast(bottomRight, Vector2.down, 0.2f);
                if (!hit)
                {
                    this.Notify<ForceOutOfInteractibleEvent>(new RegisterEventContext(this, InteractControl));
                }
            }
        }
    }
    
    private void GravityCheck()
    {
        // Ray starts are pushed 0.05 outward and downward from each corner, and Gravity doubles as
        // the ray length; a corner counts as grounded when its hit is within 0.2.
        Vector2 bottomLeft = (Vector2)transform.position + BottomLeftOffset + new Vector2(-0.05f, -0.05f);
        Vector2 bottomRight = (Vector2)transform.position + BottomRightOffset + new Vector2(0.05f, -0.05f);
        
        //Bottom Left raycast
        RaycastHit2D hit = Physics2D.Raycast(bottomLeft, Vector2.down, Gravity, (int) MasksHolder.Instance.PlatformMask);

        if (hit)
        {
            collisionState.DistBottomLeft = (hit.point - bottomLeft).magnitude;
            collisionState.BottomLeft = collisionState.DistBottomLeft <= 0.2f; 
            collisionState.PointBottomLeft = hit.point;
        }
        else
        {
            // On a miss the distance is set to the full ray length.
            collisionState.BottomLeft = false;
            collisionState.PointBottomLeft = transform.position - Vector3.down * Gravity;
            collisionState.DistBottomLeft = Gravity;
        }

        //Bottom right raycast
        hit = Physics2D.Raycast(bottomRight, Vector2.down, Gravity, (int) MasksHolder.Instance.PlatformMask);

        if (hit)
        {
            collisionState.DistBottomRight = (hit.point - bottomRight).magnitude;
            collisionState.BottomRight = collisionState.DistBottomRight <= 0.2f;
            collisionState.PointBottomRight = hit.point;
        }
        else
        {
            collisionState.BottomRight = false;
            collisionState.PointBottomRight = transform.position - Vector3.down * Gravity;
            collisionState.DistBottomRight = Gravity;
        }
    }
    
    private void ToggleInteractionState(bool goToInteractionState, bool notify = true)
    {
        ThisRenderer.sortingOrder = goToInteractionState
            ? SortingOrderWhileInteracting
            : SortingOrderWhileIdle;

        if (notify)
        {
            Log("Notification sent.");
            this.Notify<PlayerInteractsWithPushPullObjectEvent>(
                new PlayerInteractsWithPushPullObjectContext(
                    this,
                    goToInteractionState,
                    ObjectCollider
                ));
        }
        
        // Children get CurrentlyInteracting rather than the argument, so callers set that field
        // before calling, as both callers here do.
        this.NotifyChildren<ToggleInteractWithObjectEvent>(new ToggleEventContext(this, CurrentlyInteracting));
        
        if (goToInteractionState)
        {
            FollowerToUse.Target = GameControl.Instance.Player.transform;
            // The follower tracks x only, held OffsetX times OffsetSign away from the player.
            FollowerToUse.Offset = new Vector2(OffsetX * OffsetSign, 0);
            FollowerToUse.FollowX = true;
            FollowerToUse.FollowY = false;
            FollowerToUse.CurrentlyFollowing = true;
        }
        else
        {
            FollowerToUse.CurrentlyFollowing = false;
        }
    }

    public void DisableWagon()
    {
        InteractControl.DisableInteract(true);
    }
}
