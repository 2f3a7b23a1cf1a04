/*
 * Player-side actor that answers queries and starts actions through the event bus. Blood, weapon
 * info, faction and current-actor status are read or supplied by filling event contexts passed to
 * Notify. Movement is handed to SecondaryPCMovementController as navigation instructions. Moving
 * and shooting set PerformingAction to true. It is cleared later by a coroutine once the actor
 * arrives, by OnShotHit once enough pellets land, or by a projectile hit after a honey bomb.
 * CurrentWaypoint must already be set before path moves, since it is compared against, used as the
 * start position, and overwritten with the destination.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class QueenActor : PlayerActor
{
    [Header("Secondary Character Properties")]
    public SecondaryPCMovementController MoveController;
    public PCWeaponController WeaponControls;
    public Spine.Unity.SkeletonAnimation Graphics;

    public override int MoveSpeed => MoveSpeedBase;
    public override int CurrentBlood
    {
        get
        {
            // Each read sends a fresh BloodManagerRequestEvent; blood is the skill resource of
            // whatever PCSkillControl a listener stores in the context.
            BloodManagerEventContext con = new BloodManagerEventContext(this);
            Notify<BloodManagerRequestEvent>(con);
            return con == null ? 0 : con.PCSkillControl.CurrentSkillResource;
        }
    }
    public override int MaxBlood
    {
        get
        {
            BloodManagerEventContext con = new BloodManagerEventContext(this);
            Notify<BloodManagerRequestEvent>(con);
            return con == null ? 0 : con.PCSkillControl.MaxSkillResource;
        }
    }

    public override Spine.Unity.SkeletonAnimation GraphicsObject => Graphics;

    public override bool FacingRight => MoveController.FacingRightProperty;

    public override bool CanMelee => false;

    protected override void SubscribeForEvents()
    {
        Subscribe<RequestActorEvent>(OnActorRequest);
        Subscribe<PlayerStateChangesEvent>(OnStateChange);
        Subscribe<MeleeAttackEvent>(OnMeleeAttack);
        Subscribe<HealthChangesEvent>(OnHealthChange);
        Subscribe<SkillFinishedEvent>(OnSkillFinish);
        Subscribe<CurrentActorRequestEvent>(OnCurrentActorRequest);
        Subscribe<RequestReloadAPCostEvent>(OnReloadAPRequest);
        Subscribe<GetActorFactionEvent>(OnFactionRequest);
        Subscribe<ShowHintsEvent>(OnShowHints);
    }

    void OnShowHints(EventContextBase context)
    {
        ShowHintsEventContext shhc = context as ShowHintsEventContext;
        BattleArena.Hints.ToggleActionShow(shhc.ShowSolid, shhc.ShowPenetrable, this);
    }

    void OnFactionRequest(EventContextBase context)
    {
        ActorFactionEventContext aefc = context as ActorFactionEventContext;
        aefc.Faction = Affiliation;
    }

    void OnReloadAPRequest(EventContextBase context)
    {
        IntEventContext iec = context as IntEventContext;
        // This actor's reload always costs 1 action point, returned through the shared context.
        iec.IntValue = 1;
    }

    void OnCurrentActorRequest(EventContextBase context)
    {
        CurrentActorEventContext ccc = context as CurrentActorEventContext;
        ccc.Act = this;
        // When the actor is not in an arena, it reports that it is not the current actor instead
        // of asking the actor manager.
        ccc.IsCurrentActor = BattleArena != null ? BattleArena.ActorManager.CurrentActor == this : false;
    }

    void OnActorRequest(EventContextBase context)
    {
        RequestActorEventContext rac = context as RequestActorEventContext;
        rac.Act = this;
    }

    protected override void OnSkillFinish(EventContextBase context)
    {
        // For a honey bomb the base finish handling is skipped. The action stays active until a
        // SkillProjectileHitEvent arrives, and OnSkillProjectileHit clears it.
        if (ActiveSkill is HoneyBombSkill)
        {
            Subscribe<SkillProjectileHitEvent>(OnSkillProjectileHit);
            return;
        }

        base.OnSkillFinish(context);
    }

    void OnSkillProjectileHit(EventContextBase context)
    {
        PerformingAction = false;
    }

    void OnStateChange(EventContextBase context)
    {
        PlayerStateChangesContext psc = context as PlayerStateChangesContext;

        CurrentState = psc.CurrentState;

        // The null check keeps a second state change during the same melee attack from starting
        // another waiting coroutine.
        if ((psc.CurrentState[0] == PlayerStateSystemHub.StateNames.MeleeAttack) && (MeleeAttackCoroutine == null))
        {
            MeleeAttackCoroutine = StartCoroutine(WaitWhileMeleeAttack());
        }
    }

    void OnMeleeAttack(EventContextBase context)
    {
        WeaponInfoRequestEventContext wirec = new WeaponInfoRequestEventContext(this);
        Notify<WeaponInfoRequestEvent>(wirec);

        // Damage is the melee weapon's damage plus the QuickAndDirtySkill "melee_damage" value
        // when that skill exists, e.g. 10 + 3 = 13. MeleeTarget must already be set.
        MeleeTarget.DealDamage((wirec.Melee.Weapon as MeleeWeaponBasic).Damage + (QuickAndDirtySkill != null ? QuickAndDirtySkill.GetValI("melee_damage") : 0), transform.position, Ammo.DamageType.MeleeWeapon, BattleSystemHub.CurrentDamager.Player);
    }

    void OnHealthChange(EventContextBase context)
    {
        HealthChangesContext hcf = context as HealthChangesContext;

        // The HUD flashes on every health change, whether it is damage or healing.
        Notify<FlashHUDEvent>(new HUDTypeEventContext(this, RealHUD));

        // Health of 0 or less counts as dead, e.g. -2 gives Alive = false; any positive value
        // revives the flag.
        if (hcf.CurrentHealth <= 0)
        {
            Alive = false;
        }
        else
        {
            Alive = true;
        }
    }

    public override void MoveOverPath(NavigationMesh2D navMesh, List<NavigationMesh2D.Waypoint> path, EnemyMovementController.FacingMode forceFace = EnemyMovementController.FacingMode.NoFlip)
    {
        List<NavigationMesh2D.Waypoint> temp = new List<NavigationMesh2D.Waypoint>();

        // A path that starts on the occupied waypoint loses that first entry, e.g. [A, B, C] with
        // CurrentWaypoint A becomes [B, C]. The path must hold at least one waypoint.
        if (path[0] == CurrentWaypoint)
        {
            temp.AddRange(path.GetRange(1, path.Count - 1));
        }
        else
        {
            temp.AddRange(path);
        }

        // Instructions run from CurrentWaypoint's position to the last waypoint of the full path,
        // adjusted for the arena's active slows.
        List<NavigationMesh2D.NavigationInstruction> instructs = navMesh.TranslateWaypointsToInstructions(temp, CurrentWaypoint.Position, path[path.Count - 1].Position, BattleArena.SlowControl.ActiveSlows);
        MoveController.AddInstructions(instructs);

        // The count includes instructions already queued, so ActorMovesEvent can also fire when
        // this call added none.
        if (MoveController.Instructions.Count > 0)
        {
            Notify<ActorMovesEvent>(new EventContextBase(this));
        }

        // CurrentWaypoint jumps to the destination now, before the body moves; WaitWhileMoving
        // uses it as the arrival target.
        CurrentWaypoint = path[path.Count - 1];

        PerformingAction = true;

        StartCoroutine(WaitWhileMoving());
    }

    public override void NavigateToWaypoint(NavigationMesh2D navMesh, NavigationMesh2D.Waypoint dest, bool dropToGround = false, EnemyMovementController.FacingMode forceFace = EnemyMovementController.FacingMode.NoFlip)
    {
        // Waypoints that the arena reports as taken or blocking for this actor are passed in so
        // the path finder can route around them.
        List<NavigationMesh2D.NavigationInstruction> instructs = navMesh.FindPath(transform.position, dest.Position, Motion, BattleArena.SlowControl.ActiveSlows, dropToGround, BattleArena.GetTakenWaypoints(this), BattleArena.GetBlockingWaypoints(this));
        // With no road the actor stays where it is and the action ends.
        if (instructs == null)
        {
            Debug.Log("No path found for " + gameObject.name + " to " + dest.Name);
            return;
        }
        MoveController.AddInstructions(instructs);

        if (MoveController.Instructions.Count > 0)
        {
            Notify<ActorMovesEvent>(new EventContextBase(this));
        }

        CurrentWaypoint = dest;

        PerformingAction = true;

        StartCoroutine(WaitWhileMoving());
    }

    public override void ShootPrimaryWeapon()
    {
        // The hit counter restarts per shot so OnShotHit can end the action after this shot's
        // pellets land.
        ShotsHit = 0;

        WeaponDirectiveEventContext wdc = new WeaponDirectiveEventContext(this);
        Notify<ShootDirectiveEvent>(wdc);

        PerformingAction = true;
    }

    public override void SecondaryShootPrimaryWeapon()
    {
        // Secondary fire shares the pellet counter and the ending rule in OnShotHit.
        ShotsHit = 0;

        WeaponDirectiveEventContext wdc = new WeaponDirectiveEventContext(this);
        Notify<SecondaryShootDirective>(wdc);

        PerformingAction = true;
    }

    public override void SetFacing(bool right)
    {
        // A flip is requested only when the current facing differs from the requested one.
        if ((MoveController.FacingRightProperty && !right) || (!MoveController.FacingRightProperty && right))
        {
            Flip();
        }
    }

    public override void Flip()
    {
        // Facing is not toggled here. A PlayerOrientationEvent asks for the opposite side, and the
        // movement controller's orientation handler performs the flip.
        Notify<PlayerOrientationEvent>(new PlayerOrientationContext(this, !MoveController.FacingRightProperty));
    }

    /// <summary>
    /// Builds a bit-flag style sum of ActionType values. Move, Finisher (Shoot) and Items (Heal) are always
    /// present. Secondary fire and each learned skill, meaning a skill with level above 0, are
    /// added by their enum value.
    /// </summary>
    public override int GetAllowedActions()
    {
        int val = (int)TurnBasedControlComponent.ActionType.Move;
        val += (int)TurnBasedControlComponent.ActionType.Shoot;

        WeaponInfoRequestEventContext wirec = new WeaponInfoRequestEventContext(this);
        Notify<WeaponInfoRequestEvent>(wirec);

        // The primary weapon comes from whichever listener fills the WeaponInfoRequestEvent
        // context.
        if (wirec.Primary.Weapon.HasSecondaryAttack)
        {
            val += (int)TurnBasedControlComponent.ActionType.SecondaryShoot;
        }

        SkillBase[] skills = GetSkills();
        for (int i = 0; i < skills.Length; i++)
        {
            // Skills at level 0 add nothing, so unlearned skills stay out of the sum.
            if (skills[i].CurrentLevel > 0)
            {
                val += (int)skills[i].SkillID;
            }
        }

        val += (int)TurnBasedControlComponent.ActionType.Heal;

        return val;
    }

    public override bool CanDynamite()
    {
        return false;
    }

    public override bool CanBloodsuck()
    {
        return false;
    }

    public override void OnShotHit(Ammo ammo)
    {
        base.OnShotHit(ammo);
        ShotsHit++;
        // The action ends once hits reach the shotgun's pellet count, e.g. with 6 pellets on the
        // sixth hit. The primary weapon must be a ShotgunWeapon.
        if (ShotsHit >= (WeaponControls.PrimaryWeapon as ShotgunWeapon).PelletCount)
        {
            PerformingAction = false;
        }
    }

    public override bool CanKillEnemyWithMelee(EnemyActor act)
    {
        return false;
    }

    public override TurnBasedControlComponent.ActionType MeleeOrBloodsuck()
    {
        // Melee is chosen if any living, targetable enemy stands on a waypoint reached from
        // CurrentWaypoint by an enabled, non-aerial link. Otherwise Shoot is returned.
        TurnBasedControlComponent.ActionType choise = TurnBasedControlComponent.ActionType.Shoot;

        for (int j = 0; j < BattleArena.ActorManager.Actors.Count; j++)
        {
            if (!(BattleArena.ActorManager[j] is EnemyActor) || !BattleArena.ActorManager[j].Alive || BattleArena.ActorManager[j].NotTargetable)
            {
                continue;
            }

            for (int i = 0; i < CurrentWaypoint.Links.Count; i++)
            {
                if (CurrentWaypoint.Links[i].Setting.Type == NavigationMesh2D.LinkType.Aerial || !CurrentWaypoint.Links[i].Setting.Enabled)
                {
                    continue;
                }

                if (CurrentWaypoint.Links[i].Other(CurrentWaypoint) == BattleArena.ActorManager[j].CurrentWaypoint)
                {
                    choise = TurnBasedControlComponent.ActionType.Melee;
                }
            }
        }

        return choise;
    }

    public override Vector2 GetSkillTargetPosition(SkillBase skill)
    {
        // Bomb-line aiming uses the grenade bone, targeting-line aiming uses the knife bone, and
        // any other aiming type falls back to the grenade bone.
        switch (skill.AimingType)
        {
            case SkillBase.SkillAimingType.BombTargetingLine:
                return WeaponControls.SkillGuntipGrenadeBone.transform.position;
            case SkillBase.SkillAimingType.TargetingLine:
                return WeaponControls.SkillGuntipKnifeBone.transform.position;
        }

        return WeaponControls.SkillGuntipGrenadeBone.transform.position;
    }

    public override IEnumerator WaitWhileMoving()
    {
        // The wait checks once per physics step until the queue is empty and the actor is within
        // 0.5 units of CurrentWaypoint; at 0.6 units it keeps waiting.
        while (MoveController.Instructions.Count > 0 || ((Vector2)transform.position - CurrentWaypoint.Position).magnitude > 0.5f)
        {
            yield return new WaitForFixedUpdate();
        }

        // Arrival triggers the bleeding-body and end-of-battle checks before the action is
        // released.
        BattleArena.CheckBleedingBodies();
        BattleArena.ProcessEndCheck();

        PerformingAction = false;
    }

    public override IEnumerator WaitForReaload()
    {
        // The action stays active while the first state is Reloading or ReloadBattle, checked once
        // per frame.
        PerformingAction = true;

        while (CurrentState[0] == PlayerStateSystemHub.StateNames.Reloading || CurrentState[0] == PlayerStateSystemHub.StateNames.ReloadBattle)
        {
            yield return null;
        }

        PerformingAction = false;
    }
}
