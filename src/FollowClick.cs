/*
 * Moves this object toward Target along a path found by NavigationMesh2D. CommandNavigation runs
 * DelayNavigation, which waits until the current instruction is not an aerial hop, pauses 0.2
 * seconds, then calls StartWalking. StartWalking replaces any running Navigate coroutine with one
 * for a freshly found path. Navigate advances once per fixed update, moving along straight links
 * at RunSpeed and along aerial links on a quadratic Bezier at FlightSpeed. Progress indexes the
 * current instruction and is shared by Navigate, DelayNavigation and CurrentLink.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FollowClick : MyBehaviour
{
    public delegate Vector2 ParametricEq(float s);

    public NavigationMesh2D NavMesh2D;
    public Vector2 Target;
    private Camera MainCamera;
    public List<NavigationMesh2D.NavigationInstruction> MovementInstructions;
    private int Progress;
    public bool Moving;
    private Vector2 CurrentDirection;
    private Coroutine NavigationCoroutine;

    public float RunSpeed = 2.0f;
    public float FlightSpeed = 8.0f;
    /// <summary>
    /// Returns null when there is no path or Progress has passed the last instruction, which is how
    /// observers such as the animation switcher see that a path has ended.
    /// </summary>
    public NavigationMesh2D.WaypointLink CurrentLink
    {
        get
        {
            if(MovementInstructions == null || MovementInstructions.Count <= Progress)
            {
                return null;
            }
            return MovementInstructions[Progress].TargetLink;
        }
    }
    public override void Start()
    {
        base.Start();
        if(NavMesh2D == null)
        {
            NavMesh2D = FindObjectOfType<NavigationMesh2D>();
        }
        if(MainCamera == null)
        {
            MainCamera = Camera.main;
        }
    }

    public override void Update()
    {
        base.Update();
    }

    public void CommandNavigation()
    {
        StartCoroutine(DelayNavigation());
    }

    public void StartWalking()
    {
        Progress = 0;
        if(NavigationCoroutine != null)
        {
            StopCoroutine(NavigationCoroutine);
        }
        // Passes a MotionCapabilities with only its first flag set and restricts the search to
        // Regular waypoints; a null path starts nothing.
        MovementInstructions = NavMesh2D.FindPath(transform.position, Target, new Actor.MotionCapabilities(true, false, false, false), null, gridType:NavigationMesh2D.WaypointType.Regular);
        if (MovementInstructions != null)
        {
            Progress = 0;
            NavigationCoroutine = StartCoroutine(Navigate());
        }
        
    }

    public IEnumerator DelayNavigation()
    {
        // Waiting out an aerial segment keeps a new path from starting while the object is partway
        // along a curve.
        while (MovementInstructions != null && (MovementInstructions.Count > Progress &&
               MovementInstructions[Progress].TargetLink.Setting.Type == NavigationMesh2D.LinkType.Aerial))
        {
            yield return new WaitForFixedUpdate();
        }
        yield return new WaitForSeconds(0.2f);
        StartWalking();
    }

    public IEnumerator Navigate()
    {
        bool bezier = false;
        float distance = 1.0f;
        Moving = true;
        float bezierParam = 0.0f;
        ParametricEq Eq = s => Vector2.zero;
        Progress = 0;
        // The first instruction always starts in straight-line mode, because bezier is only set
        // when Progress advances.
        NavigationMesh2D.NavigationInstruction inst = MovementInstructions[Progress];
        CurrentDirection = inst.TargetLink.SecondPoint.Position - inst.TargetLink.FirstPoint.Position;
        CurrentDirection.Normalize();
        // Direction scales the unit vector from FirstPoint to SecondPoint, so a negative value
        // walks the link backwards.
        CurrentDirection *= inst.Direction;
        while (Progress < MovementInstructions.Count)
        {
            // Arrived at next waypoint?
            if(((Vector2)transform.position - MovementInstructions[Progress].Destination).magnitude < 0.5f || bezierParam >= 1.0f)
            {
                Progress++;
                if(Progress == MovementInstructions.Count)
                {
                    break;
                }
                inst = MovementInstructions[Progress];
                bezierParam = 0.0f;
                CurrentDirection = inst.TargetLink.SecondPoint.Position - inst.TargetLink.FirstPoint.Position;
                CurrentDirection.Normalize();
                CurrentDirection *= inst.Direction;
                bezier = inst.TargetLink.Setting.Type == NavigationMesh2D.LinkType.Aerial;
                if (bezier)
                {
                    Eq = (s) => NavigationMesh2D.QuadraticBezier(s, inst.TargetLink.FirstPoint.Position, inst.TargetLink.ControlPoint, inst.TargetLink.SecondPoint.Position);
                    bezierParam = 0.0f;
                    Vector2 prev = Eq(0.0f);
                    Vector2 next;
                    distance = 0.0f;
                    // Approximates the curve length by summing chords between samples at s = 0,
                    // 0.1 and so on up to 0.9, so that FlightSpeed divided by that length gives
                    // the increase of the parameter per second.
                    for (int i = 1; i < 10; i++)
                    {
                        next = Eq(i / 10.0f);
                        distance += (prev - next).magnitude;
                        prev = next;
                    }
                }
            }
            if(bezier)
            {
                // Example: with distance 4, FlightSpeed 8 and a step of 0.02, bezierParam rises by
                // 0.04 per step and finishes the curve in 25 steps.
                bezierParam += (FlightSpeed / distance) * Timeline.fixedDeltaTime;
                if(inst.Direction > 0.0f)
                {
                    transform.position = Eq(bezierParam);
                }
                else
                {
                    // A negative Direction traverses the curve from SecondPoint back toward
                    // FirstPoint.
                    transform.position = Eq(1 - bezierParam);
                }
                
            }
            else
            {
                // Straight movement does not snap to the destination; it keeps stepping until the
                // object comes within the 0.5 arrival distance.
                transform.position = (Vector2)transform.position + CurrentDirection * RunSpeed * Timeline.fixedDeltaTime;
            }
            
            yield return new WaitForFixedUpdate();
        }
        
        
        Moving = false;
        Debug.Log("Journey End");
    }
}
