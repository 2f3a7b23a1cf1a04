/*
 * Runs one enemy on the battle arena: the behaviour tree fills Instructions, and the actor carries
 * them out one at a time. ActivateAI starts at index 0, and FollowInstructions sends the current
 * instruction to a move, shoot, melee, throw or special handler by its type. Completion paths
 * (ReachedTargetPositionQuery after a move, OnShotHit through the arena refocus,
 * WaitForStateChange, ContinueActionOnRefocus) advance CurrentInstruction and call
 * FollowInstructions again until the list or CurrentAp runs out. Memory holds typed tree
 * variables, seeded from the tree on Start and on arena restart. Two coroutines play keyframed
 * ladder and ledge pull-ups by moving the transform directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

/// <summary>
/// A class holding properties for any enemy.
/// </summary>
public class EnemyActor : Actor {
    #region The ActionPoints
    /// <summary>
    /// Different Action Types : Move, Shooting or Special ability
    /// </summary>
    public enum ActionTypes
    {
        /// <summary>
        /// FollowInstructions has a branch for every value; GetActionName only gives text for Pass,
        /// Shoot, Melee and a leading Move, and LogInstructions only for Move, Shoot, Pass, Special
        /// and Throw.
        /// </summary>
        Pass = 1,
        Move = 2,
        Shoot = 3,
        Special = 4,
        Melee = 5,
        Throw = 6,
        BossSpecial1 = 7,
        BossSpecial2 = 8,
        BossSpecial3 = 9,
    }
    /// <summary>
    /// A class holding any info about the action instruction given to the Enemy by AI
    /// </summary>
    public class AIInstruction
    {
        /// <summary>
        /// Picks the handler that FollowInstructions calls for this instruction.
        /// </summary>
        public ActionTypes Type;
        public Vector2 Target;
        /// <summary>
        /// Only use in case of the enemy can determine its target by the waypoint name, but cannot determine it by Vector2. Is checked first, then the Target variable is checked.
        /// </summary>
        public string WaypointName;
        public float Angle;
        public float Force;

        public AIInstruction()
        {
            // Starting from string.Empty makes MoveInstruction and LogInstructions, which compare
            // against string.Empty, take the Target branch unless a name is set.
            WaypointName = string.Empty;
        }
    }
    #endregion
    #region Behaviour Tree Variables
    /// <summary>
    /// One typed slot of the behaviour tree memory: Type says which value field holds data, and the
    /// other fields keep their defaults.
    /// </summary>
    [System.Serializable]
    public class VarBase
    {
        public NodeBase.VarTypes Type;
        public bool Bool;
        public bool EmptyString;

        public int Int;

        public float Float;

        public string Str;

        public Vector2 Vector;

        public GameObject GO;

        public VarBase(bool b)
        {
            Type = NodeBase.VarTypes.Bool;
            Bool = b;
        }

        public VarBase(int i)
        {
            Type = NodeBase.VarTypes.Int;
            Int = i;
        }

        public VarBase(float f)
        {
            Type = NodeBase.VarTypes.Float;
            Float = f;
        }

        public VarBase(string s)
        {
            Type = NodeBase.VarTypes.String;
            Str = s;
        }

        public VarBase(Vector2 vec)
        {
            Type = NodeBase.VarTypes.Vector;
            Vector = vec;
        }

        public VarBase(GameObject go)
        {
            Type = NodeBase.VarTypes.GameObject;
            GO = go;
        }

        public VarBase()
        {
            Type = NodeBase.VarTypes.Void;
        }

        /// <summary>
        /// Sets the type but leaves every value at its default; InitializeMemory uses it for
        /// GameObject variables, so GO starts null.
        /// </summary>
        public VarBase(NodeBase.VarTypes type)
        {
            Type = type;
        }

        /// <summary>
        /// Copies field by field, so the copy's GO refers to the same GameObject as the source; vb
        /// must not be null.
        /// </summary>
        public static VarBase Copy(VarBase vb)
        {
            VarBase toReturn = new VarBase()
            {
                Type = vb.Type,
                Bool = vb.Bool,
                Int = vb.Int,
                Float = vb.Float,
                Str = vb.Str,
                Vector = vb.Vector,
                GO = vb.GO
            };

            return toReturn;
        }
    }
    #endregion
    /// <summary>
    /// Mirrored from EnemyStateChangeEvent by OnStateChange; the waiting coroutines poll it every
    /// fixed step.
    /// </summary>
    [HideInInspector] public EnemyStateMachine.EnemyStates CurrentState;

    public BehaviourTreeScriptableObject Behaviour;
    /// <summary>
    /// Keyed by tree variable name and rebuilt by InitializeMemory, so values written during a
    /// fight are lost on arena restart.
    /// </summary>
    public Dictionary<string, VarBase> Memory;

    public EnemyMovementController MovementController;
    public EnemyWeaponController WeaponController;

    public bool Sucked = false;

    /// <summary>
    /// MinShootRange and ShootRange are copied into Memory as "MinRange" and "Range" for the tree
    /// to read.
    /// </summary>
    public float MinShootRange = 5.0f;
    public float ShootRange = 10.0f;

    public int BloodAmount = 2;

    public SkeletonAnimation SkeletonObject;
    public Transform GraphicsParent;
    #region Methods

    #region Getters
    /// <summary>
    /// Reads health from the parent hub cast to TBEnemySystemHub, so the parent hub must be of that
    /// type or the access throws.
    /// </summary>
    public override int CurrentHealth
    {
        get
        {
            TBEnemySystemHub ehub = ParentSystemHub as TBEnemySystemHub;
            Health hp = ehub.EnemyHealth;
            return hp.currentHealth;
        }
    }

    public override SkeletonAnimation GraphicsObject
    {
        get
        {
            return SkeletonObject;
        }
    }

    /// <summary>
    /// Subclasses override this to opt out of being bloodsucked.
    /// </summary>
    public virtual bool CanBeBloodsucked
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Replaced as a whole by EvaluateBehaviour; CurrentInstruction is the cursor into it and is
    /// reset to 0 in ActivateAI.
    /// </summary>
    public List<AIInstruction> Instructions;
    public int CurrentInstruction;

    /// <summary>
    /// Set by NavigateToStartingPoint so the next NavigateToWaypoint neither caps the path nor
    /// charges AP; NavigateToWaypoint clears it again.
    /// </summary>
    protected bool IgnoreAP;

    [HideInInspector] public BoxCollider2D Collider;

    /// <summary>
    /// Fetches the BoxCollider2D lazily if Start has not cached it yet.
    /// </summary>
    public override BoxCollider2D ActorCollider
    {
        get
        {
            if (Collider == null)
                Collider = gameObject.GetComponent<BoxCollider2D>();

            return Collider;
        }
    }

    public virtual DynamiteWeaponBasic ExplosiveWeapon
    {
        get
        {
            return null;
        }
    }

    /// <summary>
    /// Reset to 0 by ShootInstruction each time a shoot begins.
    /// </summary>
    [HideInInspector] public int ShotsFired;
    [System.Serializable]
    public class AnimationKeyFrame
    {
        /// <summary>
        /// Position is a phase's offset before scaling and mirroring; Frame marks when the phase
        /// ends, on the pull-up clock after division by 30.
        /// </summary>
        public Vector2 Position;
        public int Frame;
    }
    [Header("Pullup animations")]
    public int BloodsuckAnimation;

    public List<AnimationKeyFrame> LadderPullUp;
    /// <summary>
    /// Total play time of the ladder pull-up; LedgePullUpTime works the same way, and its 1.0f /
    /// 1.5f is about 0.667.
    /// </summary>
    public float LadderPullUpTime = 1.2f;
    public List<AnimationKeyFrame> LedgePullUp;
    public float LedgePullUpTime = 1.0f / 1.5f;

    /// <summary>
    /// Initializes the character's memory, collider and behaviour tree.
    /// </summary>
    public override void Start() {
        // InitializeMemory reads Behaviour.Variables, MoveSpeed and MaxAp, so Behaviour must be
        // assigned before Start runs.
        base.Start();
        InitializeMemory();

        // Cached here because OnHealthChange and BattleArenaRestart use the Collider field
        // directly, not ActorCollider.
        Collider = gameObject.GetComponent<BoxCollider2D>();

        Behaviour.InitializeTree();
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        Subscribe<HealthChangesEvent>(OnHealthChange);
        Subscribe<EnemyStateChangeEvent>(OnStateChange);
        Subscribe<MovementStopEvent>(OnMovementStop);
        Subscribe<RecordDamageEvent>(OnScoreDamage);
        Subscribe<RequestActorEvent>(OnActorRequest);
    }

    // Passing a reference to this actors instead of null to any request event.
    void OnActorRequest(EventContextBase context)
    {
        // Fills the request context with this actor, so whoever raised the request gets this enemy
        // back.
        RequestActorEventContext rc = context as RequestActorEventContext;
        rc.Act = this;
    }

    protected virtual void OnScoreDamage(EventContextBase context)
    {
        ScoreRecordEventContext ctx = context as ScoreRecordEventContext;

        // Abs records the damage as a positive amount whatever sign ScoreAmount carries.
        ScoreManager.Instance.RecordDamageDealt(Mathf.Abs(ctx.ScoreAmount), ctx.Type);
    }

    /// <summary>
    /// Fires at the end of a force move, updates the cover status
    /// </summary>
    /// <param name="context">The context</param>
    void OnMovementStop(EventContextBase context)
    {
        // Reports being in cover exactly when ActiveCover is still set after the forced move.
        Notify<UpdateCoverStatusEvent>(new ToggleEventContext(this, ActiveCover != null, 0));
    }

    /// <summary>
    /// Updates the current state of the enemy
    /// </summary>
    /// <param name="context"></param>
    void OnStateChange(EventContextBase context)
    {
        EnemyStateChangeContext ec = context as EnemyStateChangeContext;
        CurrentState = ec.CurrentState;
    }

    /// <summary>
    /// This event handler triggers every time the HP value of the Enemy changes. If the enemy's HP reaches 0, the Enemy is considered dead.
    /// </summary>
    public virtual void OnHealthChange(EventContextBase context)
    {
        HealthChangesContext hContext = context as HealthChangesContext;

        // A value of zero or below counts as death. The handler leaves cover, disables the
        // movement controller (except for pure flyers), disables the collider, stops shooting,
        // zeroes AP, ends the current action and tells the arena.
        if (hContext.CurrentHealth <= 0)
        {
            Alive = false;
            if (ActiveCover != null)
                ActiveCover.LeaveCover(this);

            if (!MovementController.PureFlying)
                MovementController.enabled = false;

            Collider.enabled = false;
            Notify<AIActorShootsEvent>(new ToggleEventContext(this, false));

            CurrentAp = 0;
            PerformingAction = false;
            BattleArena.EnemyDied();
        }
    }

    /// <summary>
    /// Check the conditions of the Behaviour Tree, and refresh the List of the Instructions.
    /// </summary>
    public override void EvaluateBehaviour()
    {
        base.EvaluateBehaviour();

        // LastUsedNodes is emptied, or created if null, before GetInstructions so it only reflects
        // this evaluation.
        if (Behaviour.LastUsedNodes == null)
        {
            Behaviour.LastUsedNodes = new List<int>();
        }
        else
        {
            Behaviour.LastUsedNodes.Clear();
        }

        Instructions = Behaviour.GetInstructions(this);
    }

    public override void ActivateAI()
    {
        base.ActivateAI();

        Debug.Log(LogInstructions());

        // With nothing to do, zeroing AP ends the turn and the actor faces the arena direction.
        if (Instructions.Count > 0)
        {
            CurrentInstruction = 0;
            FollowInstructions();
        }
        else
        {
            Debug.Log(gameObject.name + " has nothing to do.");
            CurrentAp = 0;
            SetArenaFacing();
        }

    }

    /// <summary>
    /// The OnEnterCover event allows Enemy Actor to enter in the certain cover
    /// </summary>
    /// <param name="cover">The cover into which the Actor enters.</param>
    public override void OnEnterCover(TBCoverSystemHub cover)
    {
        base.OnEnterCover(cover);
        ActiveCover = cover;
        // Sets ActiveCover before the entry request so the handlers of both events see the new
        // cover.
        Notify<EnemyCoverEntryRequestEvent>(new EventContextBase(this)); // Request an entry to the cover from the Cover System
        Notify<UpdateCoverStatusEvent>(new ToggleEventContext(this, true, 0));
    }

    /// <summary>
    /// The OnExitCover event allows Actor to exit the cover.
    /// </summary>
    public override void OnExitCover()
    {
        base.OnExitCover();
        ActiveCover = null;
        Notify<EnemyCoverExitRequestEvent>(new EventContextBase(this));
        Notify<UpdateCoverStatusEvent>(new ToggleEventContext(this, false, 0));
    }

    public override void SetFacing(bool right)
    {
        base.SetFacing(right);
        // Calls Flip only when the current facing disagrees with the requested one.
        if ((MovementController.FacingRight && !right) || (!MovementController.FacingRight && right))
            MovementController.Flip();
    }

    public override string GetActionName()
    {
        // Handles exactly two instructions, a Move followed by Shoot or Melee. If the move target
        // lies within 1 unit of CurrentWaypoint, the move is treated as none: a target at (3,0)
        // from a waypoint at (3.5,0) is 0.5 away, so the name is "Shoot". Any other second type
        // falls through to the loop.
        if (Instructions.Count == 2 && Instructions[0].Type == ActionTypes.Move)
        {
            // GetWaypointByName may give null here; the instruction's Target vector is then used
            // instead.
            NavigationMesh2D.Waypoint target = BattleArena.NavMesh.GetWaypointByName(Instructions[0].WaypointName);
            Vector2 targetPos = target == null ? Instructions[0].Target : target.Position;

            if (Instructions[1].Type == ActionTypes.Shoot)
                if (Vector2.Distance(targetPos, CurrentWaypoint.Position) > 1)
                    return "Move and shoot";
                else
                    return "Shoot";

            else if (Instructions[1].Type == ActionTypes.Melee)
                if (Vector2.Distance(targetPos, CurrentWaypoint.Position) > 1)
                    return "Move and Hammer";
                else
                    return "Hammer";
        }

        // Returns the name of the first Pass, Shoot or Melee in the list; Move, Special, Throw and
        // boss entries are skipped, and if none match the base name is used.
        for (int j = 0; j < Instructions.Count; j++)
        {
            switch (Instructions[j].Type)
            {
                case ActionTypes.Pass:
                    return "Pass";
                case ActionTypes.Shoot:
                    return "Shoot";

                case ActionTypes.Melee:
                    return "Hammer";

                default:
                    continue;
            }
        }

        return base.GetActionName();
    }

    public override void BattleArenaRestart()
    {
        base.BattleArenaRestart();

        // Re-enables what OnHealthChange disables on death, and resets memory to the tree
        // defaults.
        MovementController.enabled = true;
        Collider.enabled = true;

        InitializeMemory();
    }
    #endregion

    /// <summary>
    /// Used when Player dies and the enemy needs to be killed.
    /// </summary>
    public void ForceKill()
    {
        Notify<EnemyForcedDeathEvent>(new EventContextBase(this));
    }

    /// <summary>
    /// The instruction to move to a given tile.
    /// </summary>
    /// <param name="instruct">The move instruction</param>
    public virtual void MoveInstruction(AIInstruction instruct)
    {
        // Method determines the tile on which to stand. Finds the closed tile to the target and stands on it.
        if (instruct.WaypointName == string.Empty)
        {
            // Takes the first nav mesh point within 0.5 of Target; if none is that close, no
            // navigation starts and no AP is spent.
            NavigationMesh2D.Waypoint Vertex = null;

            for (int i = 0; i < BattleArena.NavMesh.NavMeshPoints.Count; i++)
            {
                if ((instruct.Target - BattleArena.NavMesh.NavMeshPoints[i].Position).magnitude < 0.5f)
                {
                    Vertex = BattleArena.NavMesh.NavMeshPoints[i];
                    break;
                }
            }
            if (Vertex != null)
            {
                NavigateToWaypoint(BattleArena.NavMesh, Vertex);
            }
        }
        else
        {
            NavigationMesh2D.Waypoint Vertex = null;

            for (int i = 0; i < BattleArena.NavMesh.NavMeshPoints.Count; i++)
            {
                // Matches waypoint names case-insensitively, and only among NavMeshPoints, not
                // AerialPoints.
                if (string.Compare(BattleArena.NavMesh.NavMeshPoints[i].Name, instruct.WaypointName, ignoreCase: true) == 0)
                {
                    Vertex = BattleArena.NavMesh.NavMeshPoints[i];
                    break;
                }
            }

            if (Vertex != null)
            {
                NavigateToWaypoint(BattleArena.NavMesh, Vertex);
            }
        }
    }

    /// <summary>
    /// The instruction to shoot a target.
    /// </summary>
    /// <param name="instruct">The shoot instruction holding the target position</param>
    public virtual void ShootInstruction(AIInstruction instruct)
    {
        // Aiming the weapon at the enemy.
        Vector2 origin = (Vector2)WeaponController.StraightAimBone.position;
        Debug.Log("Target :" + instruct.Target.ToString());
        // The aim origin keeps the aim bone's height but takes the hip bone's x, so the aim vector
        // runs from the hip line to the target.
        origin.x = WeaponController.HipBone.position.x;
        WeaponController.LastAimVector = instruct.Target - origin;
        Debug.Log("Aim Vector :" + WeaponController.LastAimVector.ToString());
        // Angle with proper sign.
        float angleAimed = WeaponController.LastAimVector.x > 0 ?
                            Vector2.Angle(Vector2.right, WeaponController.LastAimVector.normalized) :
                            Vector2.Angle(Vector2.left, WeaponController.LastAimVector.normalized);
        // Turns toward the aim direction; an aim vector with x exactly 0 counts as aiming left.
        if ((WeaponController.LastAimVector.x > 0 && !MovementController.FacingRight) ||
            WeaponController.LastAimVector.x <= 0 && MovementController.FacingRight)
            MovementController.Flip();
        // Calculating legitimate angle value from it.
        angleAimed = Mathf.Clamp(angleAimed, WeaponController.MinAimAngle, WeaponController.MaxAimAngle) * Mathf.Sign(WeaponController.LastAimVector.y);

        // The angle is measured from the horizontal on the aim side, clamped to the weapon limits,
        // then signed by the aim's y. For example, (-3,3) against Vector2.left gives 45, which
        // stays 45 if within limits, and y > 0 keeps it positive. Mathf.Sign(0) is 1, so a level
        // shot counts as upward.
        Notify<AIActorShootsEvent>(new ToggleEventContext(this, true));
        // Reset before the graded shoot state starts, so its count begins at zero for this
        // instruction.
        ShotsFired = 0;
        Notify<EnemyEnterGradedStateEvent>(new EnemyEnterGradedStateContext(this, angleAimed, "shoot"));
    }

    /// <summary>
    /// The instruction to Melee attack and specific target.
    /// </summary>
    /// <param name="instruct">The action info instruction</param>
    public virtual void OnMeleeAttack(AIInstruction instruct)
    {
        Vector2 target = Vector2.zero;
        // Null and empty both mean "use Target"; a set name must match a waypoint, or wp.Position
        // throws.
        if (instruct.WaypointName != null && instruct.WaypointName != string.Empty)
        {
            NavigationMesh2D.Waypoint wp = BattleArena.NavMesh.GetWaypointByName(instruct.WaypointName);
            WeaponController.LastAimVector = wp.Position - (Vector2)WeaponController.HipBone.position;
            target = wp.Position;
        }
        else
        {
            WeaponController.LastAimVector = instruct.Target - (Vector2)WeaponController.HipBone.position;
            target = instruct.Target;
        }

        // Picks the first other, living, targetable actor whose current waypoint is within 1 unit
        // of the target. If none qualifies, MeleeTarget keeps whatever value it already had.
        for (int i = 0; i < BattleArena.ActorManager.Actors.Count; i++)
        {
            if (BattleArena.ActorManager[i] == this || BattleArena.ActorManager[i].Alive == false
                || BattleArena.ActorManager[i].NotTargetable)
                continue;

            if (Vector2.Distance(BattleArena.ActorManager[i].CurrentWaypoint.Position, target) < 1)
            {
                WeaponController.MeleeTarget = BattleArena.ActorManager[i];
                break;
            }
        }

        if ((WeaponController.LastAimVector.x > 0 && !MovementController.FacingRight) ||
            WeaponController.LastAimVector.x <= 0 && MovementController.FacingRight)
            MovementController.Flip();

        // Marks the action as running before the melee event, whose handlers carry the attack on
        // from here.
        PerformingAction = true;
        Notify<MeleeAttackTriggeredEvent>(new EventContextBase(this));
    }

    /// <summary>
    /// The instruction to perform any kind of special action. (Override please if needed.)!
    /// </summary>
    /// <param name="instruction">The action info.</param>
    public virtual void OnSpecialAction(AIInstruction instruction)
    {

    }

    /// <summary>
    /// The instruction to perform the Dynamite Throw action.
    /// </summary>
    /// <param name="instruction">The action info.</param>
    public virtual void OnThrowAction(AIInstruction instruction)
    {

    }

    /// <summary>
    /// Shared by BossSpecial1, BossSpecial2 and BossSpecial3; overrides can tell them apart by
    /// instruction.Type.
    /// </summary>
    public virtual void OnBossSpecialAction(AIInstruction instruction)
    {

    }

    /// <summary>
    /// Executing the actions from the AI.
    /// </summary>
    public void FollowInstructions()
    {
        // Past the end of the list the turn is over: the action ends, AP goes to zero and the
        // actor faces the arena direction.
        if (CurrentInstruction >= Instructions.Count)
        {
            PerformingAction = false;
            CurrentAp = 0;
            SetArenaFacing();
            return;
        }

        // A dead actor stops its queue without changing facing.
        if (!Alive)
        {
            PerformingAction = false;
            CurrentAp = 0;
            return;
        }

        if (Instructions[CurrentInstruction].Type == ActionTypes.Move)
        {
            MoveInstruction(Instructions[CurrentInstruction]);
            Debug.Log(gameObject.name + " is moving to " + Instructions[CurrentInstruction].WaypointName);
        }
        else if (Instructions[CurrentInstruction].Type == ActionTypes.Shoot)
        {
            ShootInstruction(Instructions[CurrentInstruction]);
            Debug.Log(gameObject.name + " is shooting.");
        }
        else if (Instructions[CurrentInstruction].Type == ActionTypes.Pass)
        {
            // Pass ends the turn without advancing CurrentInstruction.
            PerformingAction = false;
            CurrentAp = 0;
            Debug.Log(gameObject.name + " decided to pass.");
        }
        else if (Instructions[CurrentInstruction].Type == ActionTypes.Special)
        {
            OnSpecialAction(Instructions[CurrentInstruction]);
            Debug.Log(gameObject.name + " does his thing.");
        }
        else if (Instructions[CurrentInstruction].Type == ActionTypes.Melee)
        {
            OnMeleeAttack(Instructions[CurrentInstruction]);
            Debug.Log(gameObject.name + " whacks the shit out of someone.");
        }
        else if (Instructions[CurrentInstruction].Type == ActionTypes.Throw)
        {
            OnThrowAction(Instructions[CurrentInstruction]);
            Debug.Log(gameObject.name + " throws some shit at " + Instructions[CurrentInstruction].Target.ToString("0.000"));
        }
        else if(Instructions[CurrentInstruction].Type == ActionTypes.BossSpecial1 ||
            Instructions[CurrentInstruction].Type == ActionTypes.BossSpecial2 ||
            Instructions[CurrentInstruction].Type == ActionTypes.BossSpecial3)
        {
            OnBossSpecialAction(Instructions[CurrentInstruction]);
        }
    }

    public override void NavigateToWaypoint(NavigationMesh2D navMesh, NavigationMesh2D.Waypoint dest, bool dropToGround = false, EnemyMovementController.FacingMode forceFace = EnemyMovementController.FacingMode.NoFlip)
    {
        // The base call always gets NoFlip; forceFace only reaches the movement coroutine below.
        base.NavigateToWaypoint(navMesh, dest, dropToGround, EnemyMovementController.FacingMode.NoFlip);
        // The path search avoids waypoints other actors have taken or block, and takes the active
        // slows and dropToGround into account.
        List<NavigationMesh2D.NavigationInstruction> instructions = navMesh.FindPath(transform.position, dest.Position, Motion, BattleArena.SlowControl.ActiveSlows, dropToGround, BattleArena.GetTakenWaypoints(this), BattleArena.GetBlockingWaypoints(this));

        // With no path, the cover status is cleared and nothing else changes: no AP is charged and
        // no completion coroutine starts.
        if (instructions == null || instructions.Count == 0)
        {
            Debug.Log("No path found for " + gameObject.name + " to " + dest.Name);
            Notify<UpdateCoverStatusEvent>(new ToggleEventContext(this, false, 0));
            return;
        }

        // offset counts path steps, minus one if the first step ends within 0.5 of the current
        // position, since that step moves almost nowhere.
        int offset = instructions.Count;
        if ((instructions[0].Destination - (Vector2)transform.position).magnitude < 0.5)
        {
            offset--;
        }

        // Unless IgnoreAP is set, the path is cut to 2 * MoveSpeed steps; offset, and so the AP
        // cost, still comes from the uncut count.
        if (!IgnoreAP && offset > 2 * MoveSpeed)
        {
            instructions = instructions.GetRange(0, 2 * MoveSpeed);
        }
        // CurrentWaypoint jumps to the final destination before the movement plays out.
        CurrentWaypoint = navMesh.GetClosestWaypoint(instructions[instructions.Count - 1].Destination);
        // AP cost is the step count divided by MoveSpeed, rounded up: with MoveSpeed 3 and 5
        // counted steps, ceil(5/3) = 2 AP.
        offset = Mathf.CeilToInt((float)(offset) / MoveSpeed);
        MovementController.AddInstrctions(instructions);
        MovementController.StartCoroutine(MovementController.Move(forceFace));

        // The movement runs on the controller, while this actor's coroutine watches for it to
        // finish and then moves the queue on.
        StartCoroutine(ReachedTargetPositionQuery());
        if (!IgnoreAP)
            CurrentAp -= offset;
        // Cleared after every navigation that finds a path, so only one call skips the AP charge.
        IgnoreAP = false;
    }

    public override void NavigateToStartingPoint(NavigationMesh2D navMesh, string startWay)
    {
        // Placement onto the starting point is not capped and costs no AP.
        IgnoreAP = true;

        // Pure flyers look up the start among aerial points, others among ground points.
        List<NavigationMesh2D.Waypoint> points = MovementController.PureFlying ? navMesh.AerialPoints : navMesh.NavMeshPoints;

        NavigationMesh2D.Waypoint start = null;

        for (int i = 0; i < points.Count; i++)
        {
            if (string.Compare(points[i].Name, startWay, ignoreCase:true) == 0)
            {
                start = points[i];
                break;
            }
        }

        // Player-faction actors face the arena's orientation; every other faction faces the
        // opposite way.
        bool toRight = BattleArena.OrientedToRight;
        if (Affiliation != Factions.Player)
            toRight = !toRight;
        // If the named start is missing, the actor only turns to the required facing and reports
        // itself out of cover; IgnoreAP stays set until the next NavigateToWaypoint.
        if (start == null)
        {
            if ((MovementController.FacingRight == false && toRight == true) ||
                (MovementController.FacingRight == true && toRight == false))
                MovementController.Flip();

            Notify<UpdateCoverStatusEvent>(new ToggleEventContext(this, false, 0));

            return;
        }

        NavigateToWaypoint(navMesh, start, true, toRight ? EnemyMovementController.FacingMode.FaceRight : EnemyMovementController.FacingMode.FaceLeft);
    }

    public override int DealDamage(int damage, Vector2 origin, Ammo.DamageType dmgType, BattleSystemHub.CurrentDamager sourceDamager = BattleSystemHub.CurrentDamager.Unset)
    {
        base.DealDamage(damage, origin, dmgType, sourceDamager);
        TBEnemySystemHub ehub = ParentSystemHub as TBEnemySystemHub;
        Health hp = ehub.EnemyHealth;
        // The damage reported is capped at the health left, so 5 damage on 3 health returns 3. An
        // Unset source falls back to BattleArena.SourceDamager when deciding whether the player
        // gets credit for the damage.
        int dmgDealt = hp.currentHealth >= damage ? damage : hp.currentHealth;
        hp.Damage(damage, origin, dmgType);

        // Save the dealed damage against the enemy.
        if (sourceDamager == BattleSystemHub.CurrentDamager.Player ||
            (sourceDamager == BattleSystemHub.CurrentDamager.Unset && BattleArena.SourceDamager == BattleSystemHub.CurrentDamager.Player))
            AchievementTracker.Instance.RegisterOverallDamage(dmgDealt);

        return dmgDealt;
    }

    public virtual void OnShotHit(Ammo ammo)
    {
        // A null ammo is accepted; it only skips the player-hit event.
        if (ammo != null && ammo.HitPlayer)
        {
            Notify<EnemyHitPlayerEvent>(new EventContextBase(this));
        }

        Notify<AIActorShootsEvent>(new ToggleEventContext(this, false));
        PerformingAction = false;

        // While in cover, the left inhabitant is turned to face right and the right inhabitant to
        // face left.
        if (ActiveCover != null)
        {
            if ((ActiveCover.LeftInhabitant == this && !MovementController.FacingRight) ||
                (ActiveCover.RightInhabitant == this && MovementController.FacingRight))
                MovementController.Flip();
        }

        // The shot costs one AP while the cursor is still inside the list; otherwise AP drops
        // straight to zero.
        if (Instructions.Count > CurrentInstruction)
            CurrentAp--;
        else
            CurrentAp = 0;

        // With AP left, the arena refocuses and then ContinueActionOnRefocusInIdle runs the next
        // instruction; at zero AP the queue stops here.
        if (CurrentAp > 0)
            BattleArena.RefocusActor(ContinueActionOnRefocusInIdle);
    }

    public void BeingBloodsucked()
    {
        // The actor is both the source and the subject of the bloodsuck request.
        Notify<BloodsuckInitiateEvent>(new BloodsuckDirectiveEventContext(this, this));

    }

    #region Initialization Logic

    public void InitializeMemory()
    {
        // The existing dictionary is reused after Clear.
        if (Memory == null)
            Memory = new Dictionary<string, VarBase>();
        else
            Memory.Clear();

        // Adds one slot per tree variable with its default value. A duplicate name makes
        // Dictionary.Add throw, and a type the switch does not list gets no slot.
        for (int i = 0; i < Behaviour.Variables.Count; i++)
        {
            BehaviourTreeScriptableObject.TreeVariable variable = Behaviour.Variables[i];

            switch (variable.VariableType)
            {
                case NodeBase.VarTypes.Bool:
                    bool b = variable.DefaultBool;

                    Memory.Add(variable.VarName, new VarBase(b));
                    break;
                case NodeBase.VarTypes.Float:
                    float f = variable.DefaultFloat;

                    Memory.Add(variable.VarName, new VarBase(f));
                    break;
                case NodeBase.VarTypes.GameObject:
                    Memory.Add(variable.VarName, new VarBase(NodeBase.VarTypes.GameObject));
                    break;
                case NodeBase.VarTypes.Int:
                    int j = variable.DefaultInt;
                    Memory.Add(variable.VarName, new VarBase(j));
                    break;
                case NodeBase.VarTypes.String:
                    string s = variable.DefaultString;
                    Memory.Add(variable.VarName, new VarBase(s));
                    break;
                case NodeBase.VarTypes.Vector:
                    Vector2 v = variable.DefaultVector;
                    Memory.Add(variable.VarName, new VarBase(v));
                    break;
            }
        }

        // Essential variables initialization
        Memory["MoveSpeed"].Int = MoveSpeed;
        // The tree must declare MoveSpeed, Range, MinRange and MaxAPCount, or the indexer throws
        // KeyNotFoundException; these lines overwrite the tree defaults with the actor's own
        // values.
        Memory["Range"].Float = ShootRange;
        Memory["MinRange"].Float = MinShootRange;
        Memory["MaxAPCount"].Int = MaxAp;
    }

    public string LogInstructions()
    {
        // Moving to "A" and then passing gives "name : [ Move to A --- Pass the turn ]". An empty
        // list yields only "name : [ ", and types with no case add just the separator.
        string log = name + " : [ ";

        for (int i = 0; i < Instructions.Count; i++)
        {
            switch (Instructions[i].Type)
            {
                case ActionTypes.Move:
                    if (Instructions[i].WaypointName != string.Empty)
                    {
                        log += "Move to " + Instructions[i].WaypointName;
                    }
                    else
                    {
                        log += "Move to " + Instructions[i].Target;
                    }
                    break;
                case ActionTypes.Shoot:
                    log += "Shoot at " + Instructions[i].Target.ToString();
                    break;
                case ActionTypes.Pass:
                    log += "Pass the turn";
                    break;
                case ActionTypes.Special:
                    log += "Special action at " + Instructions[i].Target.ToString();
                    break;
                case ActionTypes.Throw:
                    log += "Throws dynamite on " + Instructions[i].Target.ToString("0.00")
                        + " under angle " + Instructions[i].Angle.ToString();
                    break;

            }

            if (i < Instructions.Count - 1)
            {
                log += " --- ";
            }
            else
            {
                log += " ]";
            }
        }

        return log;
    }

    public override void ContinueActionOnRefocus()
    {
        base.ContinueActionOnRefocus();
        Debug.Log("Continue Instructions.");
        // Moves to the next instruction straight away, without waiting for any state.
        CurrentInstruction++;
        FollowInstructions();
    }

    public void ContinueActionOnRefocusInIdle()
    {
        // Starts the wait on this actor, so the coroutine stops if the GameObject is deactivated.
        StartCoroutine(ContinueInstrucionsOnIdle());
    }

    public IEnumerator ContinueInstrucionsOnIdle()
    {
        // Polls each fixed step until the state machine reports Idle or Cover, then moves to the
        // next instruction.
        while (CurrentState != EnemyStateMachine.EnemyStates.Idle
            && CurrentState != EnemyStateMachine.EnemyStates.Cover)
        {
            yield return new WaitForFixedUpdate();
        }

        CurrentInstruction++;
        FollowInstructions();
    }

    public IEnumerator WaitForStateChange(EnemyStateMachine.EnemyStates state)
    {
        while (CurrentState == state)
        {
            yield return new WaitForFixedUpdate();
        }

        // Once the state has changed, the actor either finishes its turn when the cursor is
        // already past the end, or moves to the next instruction.
        if (CurrentInstruction >= Instructions.Count)
        {
            PerformingAction = false;
            CurrentAp = 0;
            SetArenaFacing();
        }
        else
        {
            CurrentInstruction++;
            FollowInstructions();
        }
    }

    public virtual IEnumerator ReachedTargetPositionQuery()
    {
        // Sets PerformingAction itself, so the first check runs one fixed step later, after the
        // controller has received its path.
        PerformingAction = true;
        bool localCheck = PerformingAction;
        while (PerformingAction)
        {
            yield return new WaitForFixedUpdate();
            // Stop Performing only when both queries check for the end of this action.
            localCheck = (MovementController.CurrentInstruction < MovementController.Instructions.Count);
            // The move counts as running while the controller still holds instructions; it ends
            // once that list is empty and its index is not below the count.
            localCheck = localCheck || (MovementController.Instructions.Count > 0);
            PerformingAction = localCheck;
        }
        // Only continues the queue while AP remains; otherwise the actor just faces the arena
        // direction.
        if (CurrentAp > 0)
        {
            CurrentInstruction++;
            FollowInstructions();
        }
        else
        {
            SetArenaFacing();
        }
    }

    #endregion
    #endregion

    [HideInInspector] public ReinforcementsPortalSystemHub SpawningPortal;
    [HideInInspector] public int ListIndex;

    /// <summary>
    /// Native shit, where we deal with the ladder/platform ascending
    /// </summary>
    public virtual IEnumerator OnClimbPullUp()
    {
        // Every frame position is original plus offsets, so the climb does not build up drift from
        // earlier frames.
        Vector2 original = transform.position; // Original position
        float time = 0.0f; // Time counter

        // At least two keyframes are needed, because phases[1] is read below; cumulative has one
        // entry fewer than phases.
        Vector2[] cumulative = new Vector2[LadderPullUp.Count - 1];
        Vector2[] phases = new Vector2[LadderPullUp.Count];
        // Keyframe x offsets are mirrored when the actor faces right.
        float facing = MovementController.FacingRight ? -1.0f : 1.0f;
        Vector2 sum = Vector2.zero;

        for (int i = 0; i < phases.Length; i++)
        {
            phases[i] = LadderPullUp[i].Position; // Get relative poisitons to first in list
            phases[i].x *= facing;
            sum += phases[i];
        }

        // Scales all offsets so their y values add up to the ladder's LastStepDistance: y offsets
        // 1, 2, 1 sum to 4, so a distance of 2 gives ratio 0.5 and offsets 0.5, 1, 0.5.
        float ratio = MovementController.CurrentLadder.LastStepDistance / sum.y; // Scale by the ratio so the Xpos = original + Stepdistance
        Debug.Log(ratio);

        string log = string.Empty;
        for (int i = 0; i < phases.Length; i++)
        {
            phases[i] *= ratio;
            log += "Phase " + i.ToString() + ": " + phases[i].ToString("0.000") + "\n";
        }
        Log(log);

        // Calculate the cumulative positions, so it is easy to transition to the next phase
        cumulative[0] = phases[0] + phases[1];
        // cumulative[k] is the sum of phases[0] through phases[k+1], the full offset once phase
        // k+1 is done.
        log = "Cumulative 0: " + cumulative[0].ToString() + "\n";
        for (int i = 1; i < cumulative.Length; i++)
        {
            cumulative[i] = cumulative[i - 1] + phases[i + 1];
            log += "Cumulative " + i.ToString() + ": " + cumulative[i].ToString("0.000") + "\n";
        }
        Log(log);

        // Set count
        int phase = 0;
        // cum starts at -2 so it is -1 during phase 1, where phases[0] is added by hand, and 0 in
        // phase 2, where cumulative[0] holds phases 0 and 1.
        int cum = -2;

        // Dividing Frame by 30 turns it into an end time on the same clock as time.
        float duration = LadderPullUp[phase].Frame / 30.0f;

        float lastDuration = 0.0f;

        while (time < LadderPullUpTime) // Cunning animation gets translated into code and performed by character.
        {
            yield return new WaitForFixedUpdate();
            // At most one phase boundary is crossed per fixed step, even if time passes more than
            // one.
            time += Timeline.fixedDeltaTime;


            if (time > duration) //  Change phase
            {
                phase++;
                cum++;
                lastDuration = duration;

                if (phase < LadderPullUp.Count)
                    duration = LadderPullUp[phase].Frame / 30.0f;
                else
                    duration = LadderPullUpTime;
            }

            if (phase < LadderPullUp.Count)
            {
                // frac is how much of the current phase has elapsed: lastDuration 0.2, duration
                // 0.4 and time 0.3 give 0.5, so half of that phase's offset is applied.
                float frac = (time - lastDuration) / (duration - lastDuration);
                Log("Frac " + frac.ToString());
                Vector2 newPos = original + frac * phases[phase];

                if (cum >= 0)
                {
                    newPos += cumulative[cum];
                    Log("Cumulative " + cumulative[cum].ToString("0.000"));
                }
                else
                {
                    if (phase > 0)
                    {
                        Log("Before Addition : " + newPos.ToString("0.000"));
                        newPos += phases[0];
                    }
                }

                Log("Nu pos " + newPos.ToString("0.000"));
                transform.position = newPos;
            }
            else // Animation done, let it back go up and down some dudes
            {
                // After the last keyframe, x holds at the full offset and y is fixed at the
                // ladder's top threshold plus its last step distance.
                Vector2 newPos = original + cumulative[cumulative.Length - 1];
                newPos.y = MovementController.CurrentLadder.TopTreshold + MovementController.CurrentLadder.LastStepDistance;
                transform.position = newPos;
            }
        }

        Notify<EnemyInteractsWithLadderEvent>(new LadderEventContext(this, null));
        // Clearing the coroutine handle tells the movement controller the pull-up is done.
        MovementController.PullUpCoroutine = null;
    }

    /// <summary>
    /// This is for the agent on a ledge to pull itself up.
    /// </summary>
    /// <returns></returns>
    public virtual IEnumerator OnLedgePullUp(EnemyMovementController controller)
    {
        Vector2 original = controller.GrabbingPoint;
        Vector2 platform = controller.PlatformPosition;

        // Waits for the controller to enter PullingUp before the clock starts.
        while (controller.CurrentState != EnemyStateMachine.EnemyStates.PullingUp)
            yield return new WaitForFixedUpdate();
        float time = 0.0f;

        float sum = 0.0f;
        float facing = MovementController.FacingRight ? -1.0f : 1.0f;
        Vector2[] cumulative = new Vector2[LedgePullUp.Count - 1];
        Vector2[] phases = new Vector2[LedgePullUp.Count];
        string s = string.Empty;
        for (int i = 0; i < LedgePullUp.Count; i++)
        {
            phases[i] = LedgePullUp[i].Position;
            phases[i].x *= facing;
            sum += phases[i].y;
            s += "Phase " + i.ToString() + ": " + phases[i].ToString("0.000") + "\n";
        }

        Log(s);

        // Scales the offsets so their y values add up to the height from the grabbing point to the
        // platform.
        float ratio = (controller.PlatformPosition - original).y / sum;
        for (int i = 0; i < phases.Length; i++)
        {
            phases[i] *= ratio;        
        }
        // The extra 0.01 on the last phase puts the final y 0.01 above PlatformPosition.y.
        phases[phases.Length - 1].y += 0.01f;

        cumulative[0] = phases[0] + phases[1];
        s = "Cumulative 0: " + cumulative[0].ToString() + "\n";
        for (int i = 1; i < cumulative.Length; i++)
        {
            cumulative[i] = cumulative[i - 1] + phases[i+1];
            s += "Cumulative " + i.ToString() + ": " + cumulative[i].ToString("0.000") + "\n";
        }

        Log(s);
        int phase = 0;
        // Same phase and cumulative indexing as OnClimbPullUp.
        int cum = -2;
        float duration = LedgePullUp[phase].Frame / 30.0f;
        float lastDuraion = 0.0f;
        while (time < LedgePullUpTime)
        {
            yield return new WaitForFixedUpdate();
            time += Timeline.fixedDeltaTime;
            if (time > duration) // Nextphase
            {
                phase++;
                cum++;
                lastDuraion = duration;

                if (phase < LedgePullUp.Count)
                    duration = LedgePullUp[phase].Frame / 30.0f;
                else
                    duration = LedgePullUpTime;
            }
            if (phase < LedgePullUp.Count)
            {
                float frac = (time - lastDuraion) / (duration - lastDuraion);
                Log("Frac " + frac.ToString());
                Vector2 newPos = original + frac * phases[phase];

                if (cum >= 0)
                {
                    newPos += cumulative[cum];
                    Log("Cumulative " + cumulative[cum].ToString("0.000"));
                }
                else
                {
                    if (phase > 0)
                    {
                        Log("Before Addition : " + newPos.ToString("0.000"));
                        newPos += phases[0];
                    }
                }

                Log("Nu pos " + newPos.ToString("0.000"));
                transform.position = newPos;
            }
            else
            {
                transform.position = original + cumulative[cumulative.Length - 1];
            }
        }

        // After the loop the position snaps to the full offset, whatever point the last step
        // reached.
        transform.position = original + cumulative[cumulative.Length - 1];
        controller.LedgePullUpCoroutine = null;
    }
}
