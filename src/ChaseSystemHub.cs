using System.Collections;
using System.Collections.Generic;
using UnityEngine;




/// <summary>
/// This hub implements a point-to-point chase system, through which the player must navigate a chaser
/// The chaser moves across population areas and, if the player does not trigger appropriately, defeats them.
/// Also offers the ability to configure a time-out on goals, after which the chaser will move onto the next goal regardless of player input.
/// </summary>
public class ChaseSystemHub : SystemHubBase, ISerializeLevelObject
{
    public NavigationMesh2D NavMesh;
    public List<ChaseGoal> ChasePath;
    public ChaseActor Actor;

    public string OriginWaypointName;
    public NavigationMesh2D.Waypoint OriginWaypoint;
    public bool OriginFacingRight;
    /// <summary>
    /// -1 means the chaser is at its origin and no goal is active.
    /// </summary>
    public int CurrentGoal;

    public Coroutine TimerCoroutine;

    [System.Serializable]
    public class ChaseGoal
    {
        public string WaypointName;
        [System.NonSerialized]
        public NavigationMesh2D.Waypoint Waypoint;
        public bool FacingRight;
        public float TimeToWait;
    }


    // Editor configuration
    public bool ListFoldout;
    public List<bool> ItemFoldouts;

    /// <summary>
    /// We use this value so that multiple, sequential checkpoints do not count as successful respawn at the next goal in the chase
    /// </summary>
    [ReadOnly]
    public bool CheckpointTaken;

    public override void Start()
    {
        base.Start();
        // Waypoints are resolved by name once at start; a misspelled goal name leaves that goal's
        // Waypoint null.
        CurrentGoal = -1;
        Actor.SetFacing(OriginFacingRight);
        for (int i = 0; i < ChasePath.Count; i++)
        {
            NavigationMesh2D.Waypoint w = NavMesh.GetWaypointByName(ChasePath[i].WaypointName);
            ChasePath[i].Waypoint = w;
        }
        NavigationMesh2D.Waypoint orig = NavMesh.GetWaypointByName(OriginWaypointName);
        if (orig == null)
        {
            // Falls back to the waypoint nearest the hub when the named origin cannot be found.
            orig = NavMesh.GetClosestWaypoint(transform.position);
        }
        OriginWaypoint = orig;
    }

    private bool ChaseFinished;


    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        this.SubscribeAsChild<AdvanceChaseEvent>(OnAdvance);
        this.ForwardEvent<ShowDefeatScreenEvent>();
        //We absorb this to prevent players being defeated by the underlying elements of a chase (rockfalls)
        this.ForwardEvent<ObjectTouchesKillerEvent>();
        this.Subscribe<PlayerEntersRespawnPointEvent>(OnRespawnTaken);
        this.Subscribe<CheckpointTakenEvent>(OnCheckpointTaken);
        this.Subscribe<RespawnStartsEvent>(OnRespawn);
    }

    private int LastGoal = -1;

    private void OnCheckpointTaken(EventContextBase context)
    {
        if(ChaseFinished)
        {
            // Only a checkpoint taken after the chase is finished locks the hub against later
            // respawn resets.
            CheckpointTaken = true;
        }
        this.NotifyChildren<CheckpointTakenEvent>(context);
    }

    private void OnRespawnTaken(EventContextBase context)
    {
        // The goal active when a respawn point was entered is the goal the chaser returns to on a
        // normal respawn.
        LastGoal = CurrentGoal;
    }

    private void OnRespawn(EventContextBase context)
    {
        if(CheckpointTaken)
        {
            return;
        }
        RespawnEventContext c = context as RespawnEventContext;
        this.StopAllCoroutines();
        // A checkpoint respawn, or one before any respawn point was recorded, sends the chaser
        // back to its origin and restarts the chase.
        if (c.CheckpointRespawn || LastGoal < 0)
        {
            Actor.StopMovement();
            Actor.CurrentWaypoint = OriginWaypoint;
            Actor.transform.position = OriginWaypoint.Position;
            Actor.SetFacing(OriginFacingRight);
            this.NotifyChildren<RespawnStartsEvent>(context);
            CurrentGoal = -1;
            LastGoal = -1;
        }
        else
        {
            // With no active goal there is nothing to rewind, so only the children are told about
            // the respawn.
            if (CurrentGoal >= 0)
            {
                Actor.StopMovement();
                CurrentGoal = LastGoal;
                Actor.CurrentWaypoint = ChasePath[LastGoal].Waypoint;
                Actor.SetFacing(ChasePath[LastGoal].FacingRight);
                Actor.transform.position = ChasePath[LastGoal].Waypoint.Position;
                this.NotifyChildren<RespawnStartsEvent>(context);
            }
            else
            {
                this.NotifyChildren<RespawnStartsEvent>(context);
            }
        }
    }

    private void OnAdvance(EventContextBase context)
    {

        SetGoalEventContext c = context as SetGoalEventContext;

        if (TimerCoroutine != null)
        {
            Debug.Log("Stopping Timer");
            // Any running countdown is cancelled first, so an earlier timer cannot defeat the
            // player after the next goal is requested.
            StopAllCoroutines();
            TimerCoroutine = null;
        }                

        if (ChaseFinished)
        {
            return;
        }

        
        CurrentGoal = c.GoalIndex;

        // A goal outside the path completes the objective once; ChaseFinished then makes later
        // advances do nothing.
        if (CurrentGoal < 0 || CurrentGoal >= ChasePath.Count)
        {
            this.Notify<ObjectiveCompleteEvent>(new EventContextBase(this));
            ChaseFinished = true;
            return;
        }

        ChaseGoal g = ChasePath[CurrentGoal];
        
        Actor.ChaseMechanic = this;
        Actor.NavigateToWaypoint(NavMesh, g.Waypoint);
    }

    /// <summary>
    /// After the player triggers a chase sequencer.
    /// The chaser (Actor) sets up the new goal and may trigger a timer.
    /// The Actor notifies the hub the target has been reached to handle the countdown.
    /// </summary>
    public void TargetReached()
    {
        Actor.NotifyTargetReached(CurrentGoal);
        if (CurrentGoal >= 0 && CurrentGoal < ChasePath.Count)
        {
            Actor.SetFacing(ChasePath[CurrentGoal].FacingRight);
            // Each reached goal starts its own countdown; a TimeToWait of 0 ends it after one
            // physics step.
            TimerCoroutine = StartCoroutine(WaitBeforeDefeat());
        }            
    }

    /// <summary>
    /// Run the count down for the current goal. If the timer runs out, notify the children.
    /// </summary>
    /// <returns></returns>
    public IEnumerator WaitBeforeDefeat()
    {
        ChaseGoal goal = ChasePath[CurrentGoal];
        float time = 0;
        while (time < goal.TimeToWait)
        {
            yield return new WaitForFixedUpdate();
            time += Timeline.fixedDeltaTime;
        }
        // Children decide the outcome: advancing or showing the defeat screen.
        this.NotifyChildren<TimerRunOutEvent>(new EventContextBase(this));
        TimerCoroutine = null;
    }

    public SerializationDataBase GetSerializationData()
    {
        // Only a finished chase with a later checkpoint saves as triggered, and loading it
        // restores both flags together.
        return new TrapBasicData(serializationTag)
        {
            Triggered = CheckpointTaken && ChaseFinished
        };
    }

    public void SetSerializedData(SerializationDataBase data)
    {
        TrapBasicData basicTrapData = data as TrapBasicData;
        ChaseFinished = basicTrapData.Triggered;
        CheckpointTaken = basicTrapData.Triggered;
    }

    public void LoadSerializedData(ES2Reader reader)
    {
        bool triggered = reader.Read<bool>();
        ChaseFinished = triggered;
        CheckpointTaken = triggered;
    }

    public string serializationTag;

    /// <summary>
    /// The serialization tag must be unique.
    /// </summary>
    public string SerializationTag
    {
        get => serializationTag;
    }

    /// <summary>
    /// Serialization callback we may need at some point.
    /// </summary>
    public void OnLevelLoaded()
    {
        
    }
}
