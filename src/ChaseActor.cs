using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Spine.Unity;

/// <summary>
/// Actor used for the Chase minigame. It does not receive damage and waits from signals from the top level hub to know when to defeat the player.
/// </summary>
public class ChaseActor : EnemyActor
{
    [Header("Chase properties")]
    public ChaseSystemHub ChaseMechanic;

    public bool StartFacingRight;
    
    public Coroutine MoveCoroutine;

    public bool IsMoving;

    /// <summary>
    /// Health is always reported as 1 and the actor cannot be bloodsucked, so it never counts as
    /// weakened during the chase.
    /// </summary>
    public override int CurrentHealth { get => 1; }
    public override bool CanBeBloodsucked { get => false; }

    public override void Start()
    {
        // Base Start is not called, so only the subscriptions below and the collider lookup happen
        // at start-up.
        SubscribeForEvents();
        Collider = gameObject.GetComponent<BoxCollider2D>();
    }

    protected override void SubscribeForEvents()
    {

        this.Subscribe<SetStatusEffectEvent>(OnStatusEffect);
        this.Subscribe<GetActorFactionEvent>(OnFactionRequest);
        this.Subscribe<SetSequencerStateEvent>(OnSetSequencer);
        this.Subscribe<HealthChangesEvent>(OnHealthChange);
    }

    public override void OnHealthChange(EventContextBase context)
    {
        
    }

    private void OnSetSequencer(EventContextBase context)
    {
        ToggleEventContext c = context as ToggleEventContext;
        if (c.Toggle)
        {
            // The collider is off while a sequencer runs, so the player cannot touch the chaser
            // then.
            Collider.enabled = false;
        }
        else
        {
            Collider.enabled = true;
        }
    }

    public void StopMovement()
    {
        this.Notify<ActorStopsEvent>(new EventContextBase(this));
        // Stopping also raises a respawn start on this actor before the movement controller is
        // halted.
        this.Notify<RespawnStartsEvent>(new EventContextBase(this));
        MovementController.StopMovement();
        MoveCoroutine = null;
        SetFacing(StartFacingRight);
        StopAllCoroutines();
    }

    public override void NavigateToWaypoint(NavigationMesh2D navMesh, NavigationMesh2D.Waypoint dest, bool dropToGround = false, EnemyMovementController.FacingMode forceFace = EnemyMovementController.FacingMode.NoFlip)
    {
        // Paths start from the last waypoint the actor was sent to rather than its transform, once
        // one has been set.
        Vector2 origin = CurrentWaypoint == null ? transform.position : CurrentWaypoint.Position;
        List<NavigationMesh2D.NavigationInstruction> i = navMesh.FindPath(origin, dest.Position, Motion, null);
        if (i == null || i.Count == 0)
        {
            Debug.Log("No path found for " + this.gameObject.name + " to " + dest.Name);
            return;
        }
        IsMoving = true;
        // CurrentWaypoint is updated to the path end before moving, so the next path is planned
        // from where this one ends.
        CurrentWaypoint = navMesh.GetClosestWaypoint(i[i.Count - 1].Destination);
        MovementController.AddInstrctions(i);
        // Instructions are appended to the running movement, and only one Move coroutine and one
        // poll are started, so requests made while moving end with a single TargetReached call.
        if (MoveCoroutine == null)
        {
            MoveCoroutine = MovementController.StartCoroutine(MovementController.Move(forceFace));
            StartCoroutine(ReachedTargetPositionQuery());
        }
        this.Notify<ActorMovesEvent>(new EventContextBase(this));
    }

    public override void NavigateToStartingPoint(NavigationMesh2D navMesh, string startWay)
    {
        NavigationMesh2D.Waypoint startingWaypoint = navMesh.GetWaypointByName(startWay);
        NavigateToWaypoint(navMesh, startingWaypoint);
    }
    /// <summary>
    /// We don't care if the player hurts the enemy during this mior game.
    /// </summary>
    /// <param name="ammo"></param>
    public override void OnShotHit(Ammo ammo)
    {
    }

    /// <summary>
    /// Simplified damage cycle since we only need to know when the actor is touched by the player.
    /// Leftover artifact.
    /// </summary>
    /// <param name="damage"></param>
    /// <param name="origin"></param>
    /// <param name="dmgType"></param>
    /// <returns></returns>
    public override int DealDamage(int damage, Vector2 origin, Ammo.DamageType dmgType, BattleSystemHub.CurrentDamager sourceDamager = BattleSystemHub.CurrentDamager.Unset)
    {

        return base.DealDamage(damage, origin, dmgType);
    }

    public override void ContinueActionOnRefocus()
    {
    }

    public void NotifyTargetReached(int goalInd)
    {
        this.Notify<ChaseSignalEvent>(new ChaseSignalEventContext(this, goalInd));
    }

    /// <summary>
    /// Coroutine that polls whether the actor has reached their movement destination.
    /// </summary>
    /// <returns></returns>
    public override IEnumerator ReachedTargetPositionQuery()
    {

        bool localCheck = true;
        while (localCheck)
        {
            yield return new WaitForFixedUpdate();
            // Movement counts as finished only once the instruction list is empty.
            localCheck = MovementController.CurrentInstruction < MovementController.Instructions.Count || MovementController.Instructions.Count > 0;
        }
        MoveCoroutine = null;
        this.Notify<ActorStopsEvent>(new EventContextBase(this));

        IsMoving = false;
        // ChaseMechanic must be set before navigation finishes; the hub sets it in OnAdvance.
        ChaseMechanic.TargetReached();
    }
}
