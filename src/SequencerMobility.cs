/*
 * Moves a target transform along scripted transitions that sequencer signals start, either through
 * a fixed list of points or along a path found on a 2D navigation mesh. A SequencerSignalEvent
 * whose signal matches a transition's ConditionSignal leads to StartTransition, which resets
 * MoveIndex, finds the navmesh path if needed and hands off to StartMovement. StartMovement sets
 * the initial facing and starts one of two coroutines. Each coroutine calls a per-step mover once
 * per fixed update, advancing MoveIndex and Bezier as segments finish, and when the data runs out
 * it notifies the transition's OutputSignal. CurrentTransition, MoveIndex, Bezier and
 * MoveCoroutine are shared by all of these methods, and a move interrupted by disabling resumes
 * from the same index on re-enable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SequencerMobility : MyBehaviour // : SystemHubBase
{
    /// <summary>
    /// Target falls back to this object's own transform, so movement applies to the carrying object
    /// unless another transform is assigned. Motion gets a default capability set when none is
    /// serialized; StartTransition passes it to path finding.
    /// </summary>
    public override void Start()
    {
        base.Start();
        RestartMovement = false;
        Sequencer = GetComponent<AnimationSequencer>();
        if (Target == null)
        {
            Target = this.transform;
        }

        if (Motion == null)
        {
            Motion = new Actor.MotionCapabilities(true, true, false, false, false);
        }
    }

    /// <summary>
    /// StopAllCoroutines stops every coroutine on this behaviour, not only the move.
    /// RestartMovement records that a move was in progress so OnEnable can resume it; both move
    /// coroutines clear MoveCoroutine when they finish, so a completed move is not restarted.
    /// </summary>
    public override void OnDisable()
    {
        base.OnDisable();

        if (MoveCoroutine != null)
        {
            RestartMovement = true;
            StopAllCoroutines();
            MoveCoroutine = null;
        }
    }

    /// <summary>
    /// Resumes the interrupted coroutine from the current MoveIndex and Bezier rather than calling
    /// StartTransition, so the path is not searched again and the initial facing is not reapplied.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();

        if (RestartMovement)
        {
            RestartMovement = false;
            if (CurrentTransition.DataType == InputDataType.NavMeshData)
            {
                MoveCoroutine = StartCoroutine(MoveNavMeshCoroutine());
            }
            else if (CurrentTransition.DataType == InputDataType.VectorData)
            {
                MoveCoroutine = StartCoroutine(MoveVectorCoroutine());
            }
            else
            {
                Debug.Log("What a peculiar thing.");
            }
        }
    }

    #region Event Subscription
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        Subscribe<SequencerSignalEvent>(OnSignalRecieved);
    }
    #endregion

    #region Event Recievers
    /// <summary>
    /// Signal 0 is ignored, so a transition left with ConditionSignal 0 can never be started by a
    /// signal. Every matching transition is started in list order, and each StartTransition stops
    /// the running coroutine; when two transitions share a signal, only the last one in the list
    /// keeps moving.
    /// </summary>
    private void OnSignalRecieved(EventContextBase context)
    {
        SequencerSignalEventContext signalContext = context as SequencerSignalEventContext;
        if (signalContext.Signal == 0)
        {
            return;
        }
        for (int i = 0; i < Transitions.Count; i++)
        {
            if (Transitions[i].ConditionSignal == signalContext.Signal)
            {
                StartTransition(Transitions[i]);
            }
        }
    }
    #endregion

    #region Navigation

    /// <summary>
    /// Serialized description of one movement. VectorData transitions read VectorData, and
    /// NavMeshData transitions read TargetWaypoint; their NavMeshData list is overwritten with a
    /// newly found path every time the transition starts.
    /// </summary>
    [System.Serializable]
    public class MovementTransition
    {
        public string Name;
        public InputDataType DataType;
        public float Speed = 1;
        public int ConditionSignal;
        public int OutputSignal;
        public int TerminationSignal;

        public Vector2[] VectorData;
        public string TargetWaypoint;
        public List<NavigationMesh2D.NavigationInstruction> NavMeshData;
        public bool ModifyFacing;

        /// <summary>
        /// All signals start at 0, which OnSignalRecieved ignores, so a new transition is not
        /// triggered by signals until ConditionSignal is set.
        /// </summary>
        public MovementTransition(string name)
        {
            Name = name;
            DataType = InputDataType.VectorData;
            ConditionSignal = 0;
            OutputSignal = 0;
            TerminationSignal = 0;
            TargetWaypoint = string.Empty;
            NavMeshData = new List<NavigationMesh2D.NavigationInstruction>();
            ModifyFacing = false;
        }
    }

    public enum InputDataType
    {
        VectorData,
        NavMeshData,
    }

    // Parameters
    public NavigationMesh2D NavMesh;
    public List<MovementTransition> Transitions = new List<MovementTransition>();

    // State
    public int MoveIndex = 0;
    /// <summary>
    /// Fraction from 0 to 1 travelled along the current curved link; MoveStraight and MoveCurved
    /// reset it to 0 when an instruction ends.
    /// </summary>
    public float Bezier = 0;
    public MovementTransition CurrentTransition;

    // Dependencies
    private AnimationSequencer Sequencer;
    /// <summary>
    /// Handle of the running move coroutine. StartTransition uses it to stop the current move, and
    /// OnDisable uses it to decide whether to resume.
    /// </summary>
    private Coroutine MoveCoroutine;

    public Actor.MotionCapabilities Motion;
    public Transform Target;

    private bool RestartMovement;

    /// <summary>
    /// The path is searched from the Target's current position to the named waypoint when the
    /// transition starts, so the same transition can yield different paths from different places.
    /// The running move is stopped before StartMovement, so a new transition replaces the previous
    /// one; StartMovement checks for a null path.
    /// </summary>
    public void StartTransition(MovementTransition transition)
    {
        CurrentTransition = transition;
        MoveIndex = 0;
        if (CurrentTransition.DataType == InputDataType.NavMeshData)
        {
            NavigationMesh2D.Waypoint target = NavMesh.GetWaypointByName(CurrentTransition.TargetWaypoint);
            CurrentTransition.NavMeshData = NavMesh.FindPath(this.Target.position, target.Position, Motion, null, false, null, null);
        }
        if (MoveCoroutine != null)
        {
            StopCoroutine(MoveCoroutine);
            MoveCoroutine = null;
        }
        StartMovement();
    }

    public void StopTransition()
    {

    }
    
    /// <summary>
    /// Sets the initial facing, then starts the coroutine that matches the data type. Facing
    /// multiplies the sign of the horizontal direction by the sequencer's default facing. For
    /// example, a first point at x 2 with the target at x 5 gives -3; with DefaultFacingRight true
    /// the product is -1, so the target is turned 180 degrees around Y. Mathf.Sign returns 1 for 0,
    /// so a purely vertical start counts as positive.
    /// </summary>
    public void StartMovement()
    {
        switch (CurrentTransition.DataType)
        {
            case InputDataType.VectorData:
                if (CurrentTransition.ModifyFacing)
                {
                    Vector2 facingDirection = CurrentTransition.VectorData[0] - (Vector2)Target.position;
                    float facingRight = Mathf.Sign(facingDirection.x) * (Sequencer.DefaultFacingRight ? 1 : -1);
                    if (facingRight > 0)
                    {
                        Target.rotation = Quaternion.Euler(0, 0, 0);
                    }
                    else
                    {
                        Target.rotation = Quaternion.Euler(0, 180, 0);
                    }
                }
                MoveCoroutine = StartCoroutine(MoveVectorCoroutine());
                break;
            case InputDataType.NavMeshData:
                if (CurrentTransition.ModifyFacing && CurrentTransition.NavMeshData != null && CurrentTransition.NavMeshData.Count > 0)
                {
                    // Facing is only set when a path with at least one instruction exists; a
                    // missing path is logged below.
                    Vector2 facingDirection = CurrentTransition.NavMeshData[0].TargetLink.Direction(CurrentTransition.NavMeshData[0].Direction > 0 ? CurrentTransition.NavMeshData[0].TargetLink.FirstPoint : CurrentTransition.NavMeshData[0].TargetLink.SecondPoint);
                    float facingRight = Mathf.Sign(facingDirection.x) * (Sequencer.DefaultFacingRight ? 1 : -1);
                    if (facingRight > 0)
                    {
                        Target.rotation = Quaternion.Euler(0, 0, 0);
                    }
                    else
                    {
                        Target.rotation = Quaternion.Euler(0, 180, 0);
                    }
                }
                // Without a path no coroutine starts, so the transition's OutputSignal is not sent
                // and MoveCoroutine stays null.
                if (CurrentTransition.NavMeshData == null)
                {
                    Debug.Log("Sequencer mobility NavMeshData not found. Actor possibly not on navmesh.");
                }
                else
                {
                    MoveCoroutine = StartCoroutine(MoveNavMeshCoroutine());
                }
                
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Moves one fixed step along the segment from point MoveIndex to MoveIndex+1. For a segment
    /// from (0,0) to (4,1) with the target at x 4.2, percent is 4.2/4 = 1.05. Only after
    /// overshooting does the target snap to the next point. If that was the last point it stays
    /// there; otherwise it turns toward the following segment and still moves a full step along it
    /// in the same call.
    /// </summary>
    public void MoveVectors()
    {
        Vector2 dir = CurrentTransition.VectorData[MoveIndex + 1] - CurrentTransition.VectorData[MoveIndex];

        // Progress along the segment is measured on the axis with the larger component, so only a
        // segment with zero length divides by zero.
        float percent = Mathf.Abs(dir.x) > Mathf.Abs(dir.y) ? ((Target.position.x - CurrentTransition.VectorData[MoveIndex].x) / dir.x) : ((Target.position.y - CurrentTransition.VectorData[MoveIndex].y) / dir.y);


        // percent must exceed 1, so a target landing exactly on the end point takes one more step
        // past it before snapping.
        if (percent > 1)
        {
            MoveIndex++;
            Target.position = CurrentTransition.VectorData[MoveIndex];
            // Returning here leaves MoveIndex at the last index, which ends the loop in
            // MoveVectorCoroutine.
            if (MoveIndex >= CurrentTransition.VectorData.Length - 1)
            {
                return;
            }
            dir = CurrentTransition.VectorData[MoveIndex + 1] - CurrentTransition.VectorData[MoveIndex];
            if (CurrentTransition.ModifyFacing)
            {
                float facingRight = Mathf.Sign(dir.x) * (Sequencer.DefaultFacingRight ? 1 : -1);
                if (facingRight > 0)
                {
                    Target.rotation = Quaternion.Euler(0, 0, 0);
                }
                else
                {
                    Target.rotation = Quaternion.Euler(0, 180, 0);
                }
            }
        }

        // The step length is Speed times the fixed timestep, whatever the segment length; Speed 2
        // with a 0.02 timestep moves 0.04 units.
        dir.Normalize();

        Target.position += (Vector3)(dir * CurrentTransition.Speed * Timeline.fixedDeltaTime);
    }

    /// <summary>
    /// Moves one fixed step along a straight link. The link's waypoint used here is FirstPoint when
    /// the instruction's Direction is positive and SecondPoint otherwise. A candidate position one
    /// step ahead is tested before it is applied: when its offset from that waypoint, divided by
    /// the link direction on the dominant axis, is 1 or more, the target is snapped to the
    /// instruction's Destination instead and moves no further in this call.
    /// </summary>
    public void MoveStraight()
    {
        NavigationMesh2D.Waypoint destination = CurrentTransition.NavMeshData[MoveIndex].Direction > 0 ? CurrentTransition.NavMeshData[MoveIndex].TargetLink.FirstPoint : CurrentTransition.NavMeshData[MoveIndex].TargetLink.SecondPoint;
        Vector2 dir = CurrentTransition.NavMeshData[MoveIndex].TargetLink.Direction(destination);
        Vector3 post = dir.normalized * CurrentTransition.Speed * Timeline.fixedDeltaTime;
        Vector3 check = Target.position + post;

        float percent = Mathf.Abs(dir.x) > Mathf.Abs(dir.y) ? ((check.x - destination.Position.x) / dir.x) : ((check.y - destination.Position.y) / dir.y);

        if (percent >= 1)
        {
            Target.position = CurrentTransition.NavMeshData[MoveIndex].Destination;
            MoveIndex++;
            // Past the last instruction the method returns and MoveNavMeshCoroutine's loop ends.
            // Otherwise Bezier is reset so a following curved link starts at its beginning, and
            // facing turns toward the new link.
            if (MoveIndex >= CurrentTransition.NavMeshData.Count)
            {
                return;
            }
            Bezier = 0;
            destination = CurrentTransition.NavMeshData[MoveIndex].Direction > 0 ? CurrentTransition.NavMeshData[MoveIndex].TargetLink.FirstPoint : CurrentTransition.NavMeshData[MoveIndex].TargetLink.SecondPoint;
            dir = CurrentTransition.NavMeshData[MoveIndex].TargetLink.Direction(destination);
            if (CurrentTransition.ModifyFacing)
            {
                float facingRight = Mathf.Sign(dir.x) * (Sequencer.DefaultFacingRight ? 1 : -1);
                if (facingRight > 0)
                {
                    Target.rotation = Quaternion.Euler(0, 0, 0);
                }
                else
                {
                    Target.rotation = Quaternion.Euler(0, 180, 0);
                }
            }
            
        }
        else
        {
            Target.position = check;
        }
        // A log line is written on every step.
        Log("Moving on navmesh at time " + Time.timeSinceLevelLoad.ToString() + " and moving at delta " + post.ToString("0.00"));
    }

    /// <summary>
    /// Moves along a curved link as a quadratic Bezier from the chosen waypoint, through the link's
    /// ControlPoint, to the link's other waypoint. Bezier advances by Speed divided by the curve
    /// length per second, so a curve of length 5 at Speed 2 takes 2.5 s. That adds 0.4 per second,
    /// or 0.008 per step at a 0.02 timestep. The curve parameter grows evenly, so speed along the
    /// curve itself need not be constant.
    /// </summary>
    public void MoveCurved()
    {
        NavigationMesh2D.Waypoint destination = CurrentTransition.NavMeshData[MoveIndex].Direction > 0 ? CurrentTransition.NavMeshData[MoveIndex].TargetLink.FirstPoint : CurrentTransition.NavMeshData[MoveIndex].TargetLink.SecondPoint;
        Vector2 controlPoint = CurrentTransition.NavMeshData[MoveIndex].TargetLink.ControlPoint;
        NavigationMesh2D.Waypoint destinationTwo = CurrentTransition.NavMeshData[MoveIndex].TargetLink.Other(destination);

        float curveLength = CurrentTransition.NavMeshData[MoveIndex].TargetLink.GetDistance(20);
        float linearTime = curveLength / CurrentTransition.Speed;
        float linearSpeed = 1 / linearTime;

        Bezier += linearSpeed * Timeline.fixedDeltaTime;

        // At the end the target is placed exactly on the curve's end point, and Bezier restarts at
        // 0 for the next instruction.
        if (Bezier >= 1)
        {
            Target.position = NavigationMesh2D.QuadraticBezier(1, destination.Position, controlPoint, destinationTwo.Position);
            Bezier = 0;
            MoveIndex++;
            if (MoveIndex >= CurrentTransition.NavMeshData.Count)
            {
                return;
            }
            if (CurrentTransition.ModifyFacing)
            {
                Vector2 dir = CurrentTransition.NavMeshData[MoveIndex].TargetLink.Direction(destination);
                float facingRight = Mathf.Sign(dir.x) * (Sequencer.DefaultFacingRight ? 1 : -1);
                if (facingRight > 0)
                {
                    Target.rotation = Quaternion.Euler(0, 0, 0);
                }
                else
                {
                    Target.rotation = Quaternion.Euler(0, 180, 0);
                }
            }
            
        }
        else
        {
            Target.position = NavigationMesh2D.QuadraticBezier(Bezier, destination.Position, controlPoint, destinationTwo.Position);
        }
    }

    /// <summary>
    /// Runs MoveVectors once per fixed update until MoveIndex reaches the last point, then notifies
    /// OutputSignal and clears MoveCoroutine. With fewer than two points the loop does not run and
    /// the signal is sent at once.
    /// </summary>
    public IEnumerator MoveVectorCoroutine()
    {
        while (MoveIndex < CurrentTransition.VectorData.Length - 1)
        {
            MoveVectors();
            yield return new WaitForFixedUpdate();
        }

        Notify<SequencerSignalEvent>(new SequencerSignalEventContext(this, CurrentTransition.OutputSignal));
        MoveCoroutine = null;
    }

    /// <summary>
    /// Chooses the mover per instruction by link type: MoveStraight for Normal links and MoveCurved
    /// for every other type, one call per fixed update. It notifies OutputSignal once all
    /// instructions are done; an empty path sends it immediately.
    /// </summary>
    public IEnumerator MoveNavMeshCoroutine()
    {
        while (MoveIndex < CurrentTransition.NavMeshData.Count)
        {
            if (CurrentTransition.NavMeshData[MoveIndex].TargetLink.Setting.Type == NavigationMesh2D.LinkType.Normal)
            {
                MoveStraight();
            }
            else
            {
                MoveCurved();
            }
            yield return new WaitForFixedUpdate();
        }

        Notify<SequencerSignalEvent>(new SequencerSignalEventContext(this, CurrentTransition.OutputSignal));
        MoveCoroutine = null;
    }

    /// <summary>
    /// OBSOLETE USE COROUTINES INSTEAD
    /// </summary>
    /// <returns></returns>
    [System.Obsolete] // USE COROUTINE INSTEAD
    public IEnumerator Move()
    {
        // Combines the facing and stepping of StartMovement and the two coroutines in one routine.
        // It yields a float each step, which Unity treats as waiting one frame rather than one
        // fixed update, and it neither sets nor clears MoveCoroutine.
        switch (CurrentTransition.DataType)
        {
            case InputDataType.VectorData:
                if (CurrentTransition.ModifyFacing)
                {
                    Vector2 facingDirection = CurrentTransition.VectorData[0] - (Vector2)Target.position;
                    float facingRight = Mathf.Sign(facingDirection.x) * (Sequencer.DefaultFacingRight ? 1 : -1);
                    if (facingRight > 0)
                    {
                        Target.rotation = Quaternion.Euler(0, 0, 0);
                    }
                    else
                    {
                        Target.rotation = Quaternion.Euler(0, 180, 0);
                    }
                }
                while (MoveIndex < CurrentTransition.VectorData.Length - 1)
                {
                    MoveVectors();
                    yield return Timeline.fixedDeltaTime;
                }
                break;
            case InputDataType.NavMeshData:
                if (CurrentTransition.ModifyFacing)
                {
                    Vector2 facingDirection = CurrentTransition.NavMeshData[0].TargetLink.Direction(CurrentTransition.NavMeshData[0].Direction > 0 ? CurrentTransition.NavMeshData[0].TargetLink.FirstPoint : CurrentTransition.NavMeshData[0].TargetLink.SecondPoint);
                    float facingRight = Mathf.Sign(facingDirection.x) * (Sequencer.DefaultFacingRight ? 1 : -1);
                    if (facingRight > 0)
                    {
                        Target.rotation = Quaternion.Euler(0, 0, 0);
                    }
                    else
                    {
                        Target.rotation = Quaternion.Euler(0, 180, 0);
                    }
                }
                while (MoveIndex < CurrentTransition.NavMeshData.Count)
                {
                    if (CurrentTransition.NavMeshData[MoveIndex].TargetLink.Setting.Type == NavigationMesh2D.LinkType.Normal)
                    {
                        MoveStraight();
                    }
                    else
                    {
                        MoveCurved();
                    }
                    yield return Timeline.fixedDeltaTime;
                }
                break;
            default:
                break;
        }

        Notify<SequencerSignalEvent>(new SequencerSignalEventContext(this, CurrentTransition.OutputSignal));
    }
    #endregion
}
