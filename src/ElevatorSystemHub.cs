/*
 * Drives an elevator cabin between floor colliders. A floor's top is its collider centre plus half
 * its height, and the cabin is placed by shifting CabinObject until the top of CabinGroundCollider
 * meets that top; Start, respawn and save loading all snap this way. A call from the cabin trigger
 * or a child call button starts MoveElevator, which unsubscribes from both while moving, steps the
 * cabin each fixed update with eased speed, carries standing objects along and spins the wheels.
 * When it finishes it snaps to the floor and re-arms everything. While OutOfService is set, calls
 * only run StuckElevator, a short wheel wobble, and RespawnCount lets a respawn cut a running move
 * short.
 */
using Spine;
using Spine.Unity;using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

/// <summary>
/// As trigger, so multiple stage controllers can trigger it.
/// </summary>
public class ElevatorSystemHub : SystemHub,ISerializeLevelObject
{
    [Serializable]
    public class WheelVisual
    {
        public SpriteRenderer Renderer;
        public bool TurnClockWiseInPositiveDir;
        public float OriginalRotation;
    }

    /// <summary>
    /// Stops in index order; CurrentlyAt and every target index point into this list.
    /// </summary>
    public List<BoxCollider2D> TargetFloors;
    public BoxCollider2D CabinGroundCollider;
    public GameObject CabinObject;
    /// <summary>
    /// Active only while a move is running.
    /// </summary>
    public GameObject RestrictionCollidersObject;
    /// <summary>
    /// Units per second; SpeedCurve scales it within AccelerationLength of the start floor and of
    /// the target floor.
    /// </summary>
    public float Speed = 3f;
    public float AccelerationLength = 3f;
    public AnimationCurve SpeedCurve;
    public WheelVisual[] Wheels;
    public int CurrentlyAt;
    /// <summary>
    /// 1 travels towards higher indices and -1 towards lower ones; MoveElevatorToNextStop flips it
    /// at either end.
    /// </summary>
    public int SwingDirection = 1;
    public AreaPopulationOverwatch PopulationOverwatch;

    public AudioSource ElevatorStartSound;
    public AudioSource ElevatorMoveSound;
    public AudioSource ElevatorStopSound;
    public AudioSystem.SoundBundle ElevatorTriggerSound;
    public AudioSystem.SoundBundle ElevatorMovingSound;
    public AudioSystem.SoundBundle ElevatorStoppingSound;

    public InteractObjectControl InteractControl;

    /// <summary>
    /// Floor restored on respawn; copied from CurrentlyAt in Start and whenever the player reaches
    /// a respawn point.
    /// </summary>
    private int RevertPosition;
    [HideInInspector]
    public float DeltaYPos = 0f;
    /// <summary>
    /// Checked on every call; while true, calls only wobble the wheels. ElevatorActivatorSystemHub
    /// toggles it.
    /// </summary>
    public bool OutOfService = false;
    /// <summary>
    /// Non-null while a wobble runs, so repeated calls do not stack wobbles.
    /// </summary>
    private Coroutine StuckCoroutine;
    /// <summary>
    /// Incremented by each respawn; a move compares it with its value at the start and stops early
    /// when they differ.
    /// </summary>
    private int RespawnCount;

    //Serializable
    public string serializationTag;
    public string SerializationTag
    {
        get
        {
            return serializationTag;
        }
    }

    public override void Start()
    {
        base.Start();

        RevertPosition = CurrentlyAt;
        DeltaYPos = 0f;

        // Snap example: a floor collider at y 10 with offset 0 and height 2 has its top at 11, a
        // ground collider centred at 3 with height 1 has its top at 3.5, so the cabin rises by
        // 7.5; only y changes.
        BoxCollider2D target = TargetFloors[CurrentlyAt];
        Vector3 targetPos = (Vector2)target.transform.position + target.offset;
        targetPos.y += target.size.y / 2f;

        Vector3 grPos = (Vector2)CabinGroundCollider.transform.position + CabinGroundCollider.offset;
        grPos.y += CabinGroundCollider.size.y / 2f;
        float direction = targetPos.y - grPos.y;

        CabinObject.transform.position = new Vector3(CabinObject.transform.position.x, CabinObject.transform.position.y + direction);
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        // The trigger and CallElevatorEvent handlers are removed by MoveElevator at the start of
        // every move and subscribed again at its end.
        Subscribe<PlayerEntersRespawnPointEvent>(OnRespawnPointTaken);
        Subscribe<RespawnStartsEvent>(OnRespawn);
        SubscribeAsChild<ButtonTriggerFiresEvent>(OnButtonTriggerFiresEvent, this);
        //Elevator buttons
        SubscribeAsChild<CallElevatorEvent>(OnElevatorButtonPush, this);
        
        ForwardEvent<RegisterInteractableEvent>(this);
        ForwardEvent<InteractInfoQueryEvent>(this);
        ForwardEvent<UnregisterInteractableEvent>(this);
        
    }

    void OnRespawn(EventContextBase context)
    {
        // Bumping RespawnCount ends any running MoveElevator loop on its next check and skips that
        // move's final snap, so this snap back to RevertPosition is the one that stays.
        RespawnCount++;
        CurrentlyAt = RevertPosition;

        BoxCollider2D target = TargetFloors[CurrentlyAt];
        Vector3 targetPos = (Vector2)target.transform.position + target.offset;
        targetPos.y += target.size.y / 2f;

        Vector3 grPos = (Vector2)CabinGroundCollider.transform.position + CabinGroundCollider.offset;
        grPos.y += CabinGroundCollider.size.y / 2f;
        float direction = targetPos.y - grPos.y;

        CabinObject.transform.position = new Vector3(CabinObject.transform.position.x, CabinObject.transform.position.y + direction);

    }

    void OnRespawnPointTaken(EventContextBase context)
    {
        RevertPosition = CurrentlyAt;
    }


    void OnElevatorButtonPush(EventContextBase context)
    {
        // A DestinationFloor below 0 means the next stop in swing order; any other value is used
        // directly as a TargetFloors index.
        CallElevatorEventContext newcontext = context as CallElevatorEventContext;

        // Out of service, a call button only wobbles the elevator, as the cabin button does.
        if (OutOfService)
        {
            if (StuckCoroutine == null)
                StuckCoroutine = StartCoroutine(StuckElevator());
            // The pressed button stopped listening, so it is re-armed as at the end of a move.
            NotifyChildren<ChangeActiveInteractStateEvent>(new ToggleEventContext(this, true, 0, false, 0f, null));
        }
        else if(newcontext.DestinationFloor<0)
        {
            //Continue
            MoveElevatorToNextStop();
        }
        else
        {
            //Specifc
            StartCoroutine(MoveElevator(newcontext.DestinationFloor));            
        }
    }

    void OnButtonTriggerFiresEvent(EventContextBase context)
    {
        if(!OutOfService)
            MoveElevatorToNextStop();
        else
        {
            if (StuckCoroutine == null)
                StuckCoroutine = StartCoroutine(StuckElevator());
        }
    }

    /// <summary>
    /// Example with 3 floors: at 2 going up, SwingDirection turns to -1 and the target is 1; at 0
    /// going down, it turns to 1 and the target is 1. A running wobble is stopped before the move
    /// starts rotating the wheels.
    /// </summary>
    public void MoveElevatorToNextStop()
    {
        int targetInd = 0;
        if (SwingDirection > 0)
        {
            if (CurrentlyAt >= TargetFloors.Count - 1)
            {
                SwingDirection = -1;
                targetInd = CurrentlyAt - 1;
            }
            else
            {
                targetInd = CurrentlyAt + 1;
            }
        }
        else
        {
            if (CurrentlyAt <= 0)
            {
                SwingDirection = 1;
                targetInd = CurrentlyAt + 1;
            }
            else
            {
                targetInd = CurrentlyAt - 1;
            }
        }

        if (StuckCoroutine != null)
        {
            StopCoroutine(StuckCoroutine);
            StuckCoroutine = null;
        }

        StartCoroutine(MoveElevator(targetInd));
    }

    //WIll move all loaded characters on top of elevator with elevator it self
    public void MoveLoadedObjects()
    {
        // Objects with a solver are snapped only when their next-tick y is below 1 unit above the
        // cabin top and their vertical velocity is under 0.5; objects without a solver are always
        // snapped. A snap moves the object so its collider bottom sits on the cabin top.
        List<AreaPopulationOverwatch.PopulationWatchInfo> objects = PopulationOverwatch.LoadedObjects;

        for (int i = 0; i < objects.Count; i++)
        {
            if(objects[i].Solver != null)
            {
                if (objects[i].Solver.NextTickPos.y < this.CabinGroundCollider.bounds.max.y+1f )
                {
                    //Not yet there, but almost, this wil ntell us are they on top or not
                    if (objects[i].Solver.Velocity.y < 0.5f)
                    {
                        //They are on top, this means use this position as solver
                        float delta = this.CabinGroundCollider.bounds.max.y - objects[i].Collider.bounds.min.y;

                        objects[i].Collider.transform.position = new Vector3(objects[i].Collider.transform.position.x, objects[i].Collider.transform.position.y + delta);                        
                    }
                }

            }
            else
            {
                float delta = this.CabinGroundCollider.bounds.max.y - objects[i].Collider.bounds.min.y;

                objects[i].Collider.transform.position = new Vector3(objects[i].Collider.transform.position.x, objects[i].Collider.transform.position.y + delta);                
            }
        }
    }

    /// <summary>
    /// FloorY is where the cabin stands when snapped to CurrentlyAt rather than its current height,
    /// and CurrentlyAt changes only when a move ends, so a save taken mid-move records the last
    /// floor reached.
    /// </summary>
    public SerializationDataBase GetSerializationData()
    {
        ElevatorData res = new ElevatorData(SerializationTag);

        BoxCollider2D target = TargetFloors[CurrentlyAt];
        Vector3 targetPos = (Vector2)target.transform.position + target.offset;
        targetPos.y += target.size.y / 2f;

        Vector3 grPos = (Vector2)CabinGroundCollider.transform.position + CabinGroundCollider.offset;
        grPos.y += CabinGroundCollider.size.y / 2f;
        float direction = targetPos.y - grPos.y;


        res.CurrentFloor = CurrentlyAt;
        res.FloorY = CabinObject.transform.position.y + direction;

        return res;
    }

    public void SetSerializedData(SerializationDataBase data)
    {
        // Assumes ElevatorData; FloorY is applied directly as the cabin's y.
        ElevatorData elevatorData = data as ElevatorData;

        CurrentlyAt = elevatorData.CurrentFloor;
        CabinObject.transform.position = new Vector3(CabinObject.transform.position.x, elevatorData.FloorY);        
    }

    /// <summary>
    /// Places the cabin from the stored floor index using the same top-to-top snap as Start.
    /// </summary>
    public void LoadSerializedData(ES2Reader reader)
    {
        CurrentlyAt = reader.Read<int>();
        float prevY = reader.Read<float>();

        BoxCollider2D target = TargetFloors[CurrentlyAt];
        Vector3 targetPos = (Vector2)target.transform.position + target.offset;
        targetPos.y += target.size.y / 2f;

        Vector3 grPos = (Vector2)CabinGroundCollider.transform.position + CabinGroundCollider.offset;
        grPos.y += CabinGroundCollider.size.y / 2f;
        float direction = targetPos.y - grPos.y;

        CabinObject.transform.position = new Vector3(CabinObject.transform.position.x, CabinObject.transform.position.y + direction);
    }


    /// <summary>
    /// Wobble: an offset grows at 40 degrees per second to 7.5 and falls back to 0, twice, added to
    /// each wheel's rotation saved at the start; with fixedDeltaTime 0.02 each step adds 0.8, so
    /// one swing out takes 10 steps.
    /// </summary>
    public IEnumerator StuckElevator()
    {
        float rot = 0f;
        float spd = 40f;
        for (int i = 0; i < Wheels.Length; i++)
        {
            Wheels[i].OriginalRotation = Wheels[i].Renderer.transform.rotation.eulerAngles.z;
        }
        for(int k=0;k<2;k++)
        {
            while (rot < 7.5f)
            {
                rot += spd * Timeline.fixedDeltaTime;
                for (int i = 0; i < Wheels.Length; i++)
                {
                    Vector3 rotee = Wheels[i].Renderer.transform.rotation.eulerAngles;
                    Wheels[i].Renderer.transform.rotation = Quaternion.Euler(rotee.x, rotee.y, Wheels[i].OriginalRotation + rot);
                }

                yield return new WaitForFixedUpdate();
            }

            while (rot > 0f)
            {
                rot -= spd * Timeline.fixedDeltaTime;
                for (int i = 0; i < Wheels.Length; i++)
                {
                    Vector3 rotee = Wheels[i].Renderer.transform.rotation.eulerAngles;
                    Wheels[i].Renderer.transform.rotation = Quaternion.Euler(rotee.x, rotee.y, Wheels[i].OriginalRotation + rot);
                }
                yield return new WaitForFixedUpdate();
            }

        }

        StuckCoroutine = null;
    }

    /// <summary>
    /// Runs one move to targetInd. For its duration the cabin and button calls are unsubscribed,
    /// the restriction colliders enabled, player jumping disabled and the children told to
    /// deactivate; all of this is restored after the loop, even when a respawn cut it short.
    /// </summary>
    public IEnumerator MoveElevator(int targetInd)
    {        
        int respawnAtStart = RespawnCount;
        UnsubscribeAsChild<ButtonTriggerFiresEvent>(OnButtonTriggerFiresEvent, this);
        UnsubscribeAsChild<CallElevatorEvent>(OnElevatorButtonPush, this);

        RestrictionCollidersObject.SetActive(true);

        GameControl.Instance.Player.MovementController.Phantom.AllowJump = false;
        NotifyChildren<ChangeActiveInteractStateEvent>(new ToggleEventContext(this, false, 0, false, 0f, null));

        //Target position and our position            
        float targetY = 0f;
        BoxCollider2D target = TargetFloors[targetInd];
        BoxCollider2D start = TargetFloors[CurrentlyAt];

        Vector3 targetPos = (Vector2)target.transform.position + target.offset;
        targetY = targetPos.y + target.size.y / 2f;
        // Its sign only picks which loop runs; both loops test the cabin top against targetY.
        float direction = targetY - CabinGroundCollider.bounds.max.y;
        float delta = 0f;
        Vector2 startPos = CabinObject.transform.position;

        //Sound
        ElevatorStartSound.Play();
        ElevatorMoveSound.loop = true;
        ElevatorMoveSound.Play();

        if (direction > 0)
        {
            // Stops on a respawn, or when one more step of the last size would reach targetY; the
            // final snap closes the rest of the gap.
            while (respawnAtStart == RespawnCount && this.CabinGroundCollider.bounds.max.y + delta < targetY)
            {
                float targetDist = Mathf.Abs(target.bounds.max.y - CabinGroundCollider.bounds.max.y);
                float startDist = Mathf.Abs(start.bounds.max.y - CabinGroundCollider.bounds.max.y);

                delta = Speed  * Timeline.fixedDeltaTime;

                // Easing: within AccelerationLength of the start floor SpeedCurve is evaluated at
                // distance/AccelerationLength, else the same near the target, else full speed;
                // e.g. Speed 3, AccelerationLength 3, fixedDeltaTime 0.02 and 1.5 from the start
                // give a step of SpeedCurve(0.5) * 0.06. Nearness to the start wins when both
                // apply.
                if (startDist < AccelerationLength)
                {
                    float t = startDist / AccelerationLength;
                    delta = SpeedCurve.Evaluate(t) * Speed  * Timeline.fixedDeltaTime;
                }
                else if (targetDist < AccelerationLength)
                {
                    float t = targetDist / AccelerationLength;
                    delta = SpeedCurve.Evaluate(t) * Speed  * Timeline.fixedDeltaTime;
                }

                DeltaYPos = delta;

                // x is pinned to the start x; loaded objects are moved after the cabin, so they
                // are placed on its new top.
                CabinObject.transform.position = new Vector2(startPos.x, CabinObject.transform.position.y + delta);

                MoveLoadedObjects();

                //Wheel rotation

                for (int i = 0; i < Wheels.Length; i++)
                {
                    SpriteRenderer wheel = Wheels[i].Renderer;

                    // Arc length over half width is an angle in radians, and 57.29578 is 180/π,
                    // converting it to degrees; e.g. a delta of 0.06 on a wheel with extents.x 0.5
                    // turns about 6.9 degrees.
                    float wheelDeg = (delta * 57.29578f) / (wheel.bounds.extents.x);

                    if (!Wheels[i].TurnClockWiseInPositiveDir)
                        wheelDeg = -wheelDeg;

                    wheel.transform.localEulerAngles = new Vector3(0, 0, wheel.transform.localEulerAngles.z + wheelDeg);
                }

                yield return new WaitForFixedUpdate();
            }
        }
        else
        {
            // Mirrors the upward loop: delta stays positive and is subtracted, so DeltaYPos is
            // negated and the wheels turn the other way.
            while (respawnAtStart == RespawnCount && this.CabinGroundCollider.bounds.max.y - delta > targetY)
            {
                float test1 = this.CabinGroundCollider.bounds.max.y;
                float targetDist = Mathf.Abs(target.bounds.max.y - test1);
                float startDist = Mathf.Abs(start.bounds.max.y - test1);

                delta = Speed  * Timeline.fixedDeltaTime;

                if (startDist < AccelerationLength)
                {
                    float t = startDist / AccelerationLength;
                    delta = SpeedCurve.Evaluate(t) * Speed  * Timeline.fixedDeltaTime;
                }
                else if (targetDist < AccelerationLength)
                {
                    float t = targetDist / AccelerationLength;
                    delta = SpeedCurve.Evaluate(t) * Speed  * Timeline.fixedDeltaTime;
                }

                DeltaYPos = -delta;

                CabinObject.transform.position = new Vector2(startPos.x, CabinObject.transform.position.y - delta);

                MoveLoadedObjects();

                //Wheel rotation

                for (int i = 0; i < Wheels.Length; i++)
                {
                    SpriteRenderer wheel = Wheels[i].Renderer;

                    float wheelDeg = (delta * 57.29578f) / (wheel.bounds.extents.x);

                    if (!Wheels[i].TurnClockWiseInPositiveDir)
                        wheelDeg = -wheelDeg;

                    wheel.transform.localEulerAngles = new Vector3(0, 0, wheel.transform.localEulerAngles.z - wheelDeg);
                }

                yield return new WaitForFixedUpdate();
            }
        }

        //Slight Sound
        ElevatorStopSound.Play();
        ElevatorMoveSound.Stop();
        
        //THis is to ensure it always lands at right y position 
        if (respawnAtStart == RespawnCount)
        {
            // The final snap makes the cabin top equal the target floor's top; CurrentlyAt changes
            // only here, so an interrupted move keeps the floor the respawn set.
            delta = target.bounds.max.y - CabinGroundCollider.bounds.max.y;


            CabinObject.transform.position = new Vector2(startPos.x, CabinObject.transform.position.y + delta);

            CurrentlyAt = targetInd;
        }
        //Position is set            
        SubscribeAsChild<ButtonTriggerFiresEvent>(OnButtonTriggerFiresEvent, this);
        //Elevator buttons
        SubscribeAsChild<CallElevatorEvent>(OnElevatorButtonPush, this);

        RestrictionCollidersObject.SetActive(false);

        //Refresh buttons for new locations
        Notify<RefreshInteractibleDisplayEvent>(new EventContextBase(this));

        GameControl.Instance.Player.MovementController.Phantom.AllowJump = true;
        // Re-arms child buttons, which unsubscribe from their own trigger after a call.
        NotifyChildren<ChangeActiveInteractStateEvent>(new ToggleEventContext(this, true, 0, false, 0f, null));

        // Reset so readers of DeltaYPos see no motion once the cabin has stopped.
        DeltaYPos = 0f;
    }

    /// <summary>
    /// Nothing to do here; positioning after a load happens in LoadSerializedData or
    /// SetSerializedData.
    /// </summary>
    public void OnLevelLoaded()
    {
    }
}
