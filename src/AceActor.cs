/*
 * Drives a secondary player character in turn-based battles by answering and raising events
 * instead of holding most data itself. Blood values, weapon data and orientation changes come from
 * sending a request event and reading the filled context, so whichever component handles that
 * event owns the state. Movement commands turn waypoints into instructions queued on
 * MoveController and set CurrentWaypoint and PerformingAction at once; a coroutine clears
 * PerformingAction when the character arrives. State-change events start the melee coroutine the
 * same way, and the action value offered to the turn system is built from melee reach and learned
 * skills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Spine;

public class AceActor : PlayerActor
{
    [Header("Secondary Character Properties")]
    public SecondaryPCMovementController MoveController;
    public SkeletonAnimation Graphics;


    public override int MoveSpeed
    {
        get
        {          
            return MoveSpeedBase;
        }
    }

    public override int CurrentBlood
    {
        get
        {
            // Blood is the skill resource of whatever PCSkillControl a BloodManagerRequestEvent
            // handler puts into the context, so reading it needs such a handler subscribed.
            BloodManagerEventContext context = new BloodManagerEventContext(this);
            Notify<BloodManagerRequestEvent>(context);
            if (context == null)
                return 0;
            else
                return context.PCSkillControl.CurrentSkillResource;
        }
    }
    public override int MaxBlood
    {
        get
        {
            BloodManagerEventContext context = new BloodManagerEventContext(this);
            Notify<BloodManagerRequestEvent>(context);
            if (context == null)
                return 0;
            else
                return context.PCSkillControl.MaxSkillResource;
        }
    }
    public override SkeletonAnimation GraphicsObject
    {
        get
        {
            return Graphics;
        }
    }
    public override bool FacingRight
    {
        get
        {
            // Facing is read from the move controller; Flip changes it only indirectly, through an
            // orientation event.
            return MoveController.FacingRightProperty;
        }
    }


    protected override void SubscribeForEvents()
    {
        Subscribe<RequestActorEvent>(OnActorRequest);
        Subscribe<PlayerStateChangesEvent>(OnStateChange);
        Subscribe<MeleeAttackEvent>(OnMeleeAttack);
        Subscribe<HealthChangesEvent>(OnHealthChange);
        Subscribe<SkillFinishedEvent>(OnSkillFinish);
        Subscribe<CurrentActorRequestEvent>(OnCurrentActorRequest);
        Subscribe<GetActorFactionEvent>(OnFactionRequest);
        Subscribe<ShowHintsEvent>(OnShowHints);
    }
    private void OnShowHints(EventContextBase context)
    {
        var c = context as ShowHintsEventContext;
        BattleArena.Hints.ToggleActionShow(c.ShowSolid,c.ShowPenetrable,this);

    }
    private void OnCurrentActorRequest(EventContextBase context)
    {
        var c = context as CurrentActorEventContext;
        c.Act = this;
        // Reports false when no arena is set, so outside a battle this actor is never the current
        // one.
        c.IsCurrentActor = BattleArena != null ? BattleArena.ActorManager.CurrentActor == this : false;
    }
    private void OnActorRequest(EventContextBase context)
    {
        var c = context as RequestActorEventContext;
        c.Act = this;
    }
    private void OnStateChange(EventContextBase context)
    {
        var c = context as PlayerStateChangesContext;
        CurrentState = c.CurrentState;
        // Slot 0 is the state checked; the null test keeps a second wait coroutine from starting
        // while one is running.
        if(c.CurrentState[0] == PlayerStateSystemHub.StateNames.MeleeAttack &&MeleeAttackCoroutine == null)
        {
            MeleeAttackCoroutine = StartCoroutine(WaitWhileMeleeAttack());
        }
    }
    private void OnMeleeAttack(EventContextBase context)
    {
        WeaponInfoRequestEventContext weaponContext = new WeaponInfoRequestEventContext(this);
        Notify<WeaponInfoRequestEvent>(weaponContext);

        // Damage comes from the melee weapon the weapon system reports, cast to MeleeWeaponBasic,
        // and lands on the MeleeTarget chosen earlier.
        MeleeTarget.DealDamage((weaponContext.Melee.Weapon as MeleeWeaponBasic).Damage, transform.position, Ammo.DamageType.MeleeWeapon, BattleSystemHub.CurrentDamager.Player);
    }
    private void OnHealthChange(EventContextBase context)
    {
        var c = context as HealthChangesContext;
        // The HUD flashes on every health change, whether up or down.
        Notify<FlashHUDEvent>(new HUDTypeEventContext(this, RealHUD));
        if (c.CurrentHealth <= 0)
        {
            Alive = false;
        }
        else
        {
            Alive = true;
        }
    }


    /// <summary>
    /// Expects a non-empty path, since both its first and last entries are read.
    /// </summary>
    public override void MoveOverPath(NavigationMesh2D navMesh, List<NavigationMesh2D.Waypoint> path, EnemyMovementController.FacingMode forceFace = EnemyMovementController.FacingMode.NoFlip)
    {
        List<NavigationMesh2D.Waypoint> newPath = new List<NavigationMesh2D.Waypoint>();
        if (path[0] == CurrentWaypoint) // no need go to first path's point because with must be already near center
        {
            newPath.AddRange(path.GetRange(1, path.Count - 1));
        }
        else
        {
            newPath.AddRange(path);
        }
        // For a path A, B, C with CurrentWaypoint A, the instructions cover B and C and end at C's
        // position, honouring the arena's active slows.
        var instructions = navMesh.TranslateWaypointsToInstructions(newPath,
            CurrentWaypoint.Position,
            path[path.Count - 1].Position, BattleArena.SlowControl.ActiveSlows, false);
        MoveController.AddInstructions(instructions);
        // The move event is raised only when there is something queued to walk.
        if (MoveController.Instructions.Count > 0)
            Notify<ActorMovesEvent>(new EventContextBase(this));
        // CurrentWaypoint jumps to the destination before the walk starts; WaitWhileMoving then
        // measures arrival against it.
        CurrentWaypoint = path[path.Count - 1];
        PerformingAction = true;
        StartCoroutine(WaitWhileMoving());

    }


    public override void NavigateToWaypoint(NavigationMesh2D navMesh, NavigationMesh2D.Waypoint dest, bool dropToGround = false, EnemyMovementController.FacingMode forceFace = EnemyMovementController.FacingMode.NoFlip)
    {
        // The search avoids waypoints that other actors occupy or block.
        var instructions = navMesh.FindPath(this.transform.position,
            dest.Position, this.Motion, BattleArena.SlowControl.ActiveSlows, dropToGround, BattleArena.GetTakenWaypoints(this), BattleArena.GetBlockingWaypoints(this));
        // With no road the actor stays where it is and the action ends.
        if (instructions == null)
        {
            Debug.Log("No path found for " + gameObject.name + " to " + dest.Name);
            return;
        }
        MoveController.AddInstructions(instructions);
        if (MoveController.Instructions.Count > 0)
            Notify<ActorMovesEvent>(new EventContextBase(this));
        CurrentWaypoint = dest;
        PerformingAction = true;
        StartCoroutine(WaitWhileMoving());
    }

    public override void SetFacing(bool right)
    {
        
        // Flips only when current and requested facing differ, so asking for the facing already
        // held does nothing.
        if ((MoveController.FacingRightProperty && right == false) || (MoveController.FacingRightProperty == false &&right))
        {
            Flip();
        }
    }
    public override void Flip()
    {
        // Requests the opposite of the current facing; the handler of the orientation event
        // performs the turn.
        Notify<PlayerOrientationEvent>(new PlayerOrientationContext(this, MoveController.FacingRightProperty == false));
    }

    public override int GetAllowedActions()
    {
        // Starts at 1 and adds the integer value of each offered action type: Shoot or Melee,
        // every skill with a level above 0, and PassiveSkill.
        var actions = 1;
        actions += (int)MeleeOrBloodsuck();
        WeaponInfoRequestEventContext weaponSystemContext = new WeaponInfoRequestEventContext(this);
        Notify<WeaponInfoRequestEvent>(weaponSystemContext);
        var skills = GetSkills();
        for (int i = 0; i < skills.Length; i++)
        {
            if (skills[i].CurrentLevel > 0)
                actions += (int)skills[i].SkillID;
        }
        //Complete
        actions += (int)TurnBasedControlComponent.ActionType.PassiveSkill;

        return actions;
    }
    /// <summary>
    /// This character can never use dynamite, bloodsuck or melee kills on enemies.
    /// </summary>
    public override bool CanDynamite()
    {
        return false;
    }
    public override bool CanBloodsuck()
    {
        return false;
    }
    public override bool CanKillEnemyWithMelee(EnemyActor act)
    {
        return false;
    }

    public override Vector2 GetSkillTargetPosition(SkillBase skill)
    {
        return base.GetSkillTargetPosition(skill);
    }
    /// <summary>
    /// Returns Melee if any living, targetable enemy stands on a waypoint reached from
    /// CurrentWaypoint by an enabled, non-aerial link; otherwise Shoot. It never returns a
    /// bloodsuck action.
    /// </summary>
    public override TurnBasedControlComponent.ActionType MeleeOrBloodsuck()
    {
        var action = TurnBasedControlComponent.ActionType.Shoot;
        for (int j = 0; j < BattleArena.ActorManager.Actors.Count; j++)
        {
            if (!(BattleArena.ActorManager[j] is EnemyActor) || !BattleArena.ActorManager[j].Alive || BattleArena.ActorManager[j].NotTargetable)
                continue;
            for (var i = 0; i < CurrentWaypoint.Links.Count; i++)
            {
                // Aerial and disabled links do not count as melee reach.
                if (CurrentWaypoint.Links[i].Setting.Type == NavigationMesh2D.LinkType.Aerial || CurrentWaypoint.Links[i].Setting.Enabled == false)
                    continue;
                if (CurrentWaypoint.Links[i].Other(CurrentWaypoint) == BattleArena.ActorManager[j].CurrentWaypoint)
                {
                    action = TurnBasedControlComponent.ActionType.Melee;
                }
            }
        }
        return action;
    }


    public override IEnumerator WaitWhileMeleeAttack()
    {
        // Polls once per physics step until the state leaves MeleeAttack, then resets the melee
        // flag, target and coroutine handle so the next attack can start.
        while (CurrentState[0] == PlayerStateSystemHub.StateNames.MeleeAttack)
            yield return new WaitForFixedUpdate();
        ToggleMelee(false);
        PerformingAction = false;
        MeleeTarget = null;
        MeleeAttackCoroutine = null;
    }
    
    /// <summary>
    /// Finishes only when the instruction queue is empty and the character is within 0.5 units of
    /// CurrentWaypoint; at 0.6 units with nothing queued it keeps waiting.
    /// </summary>
    public override IEnumerator WaitWhileMoving()
    {
        //khm, thats not good. But it works
        while (MoveController.Instructions.Count > 0 || ((Vector2)transform.position - CurrentWaypoint.Position).magnitude > 0.5f)
            yield return new WaitForFixedUpdate();
        //check if sombody's bleeding out
        BattleArena.CheckBleedingBodies();
        // Bleed and end-of-battle checks run only after arrival, so they see the final positions.
        BattleArena.ProcessEndCheck();
        //fix facing
        SetArenaFacing();
        PerformingAction = false;
    }


    public override IEnumerator WaitForReaload()
    {
        // Marks the actor busy for as long as either reload state lasts, checked each frame.
        PerformingAction = true;
        while (CurrentState[0] == PlayerStateSystemHub.StateNames.Reloading ||
            CurrentState[0] == PlayerStateSystemHub.StateNames.ReloadBattle)
        {
            yield return null;
        }
        PerformingAction = false;
    }

}
