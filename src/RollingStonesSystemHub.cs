/*
 * Spawns rolling stones along an authored path while something is inside the hub's area, and turns
 * stone events into configured messages. Entering starts SpawnStones, which places each stone at
 * the first path point and gives it this hub as Parent; leaving clears Active and stops the loop.
 * After each deserialization, the Next links and per-segment Distance values are rebuilt from the
 * Path list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RollingStonesSystemHub : SystemHubBase , ISerializationCallbackReceiver
{
    public List<PathPoint> Path;
    public bool PathFoldout;
    public bool PointsFoldout;
    public bool ConditionFoldout;
    [System.Serializable]
    public class PathPoint
    {
        public Vector2 Position;
        public Vector2 ControlPoint;
        public bool Curved;
        public PathPoint Next;
        public float Distance;
        public bool InspectorDrop;
        public bool Impact = true;
      
        /// <summary>
        /// Vector to the next point, or zero when Next is null.
        /// </summary>
        public Vector2 Direction
        {
            get
            {
                if (Next == null)
                    return Vector2.zero;
                return Next.Position - Position;
            }
        }
        /// <summary>
        /// Point at t along the quadratic Bezier from Position through ControlPoint to the next
        /// point; zero when Next is null.
        /// </summary>
        public Vector2 GetCurvePoint(float t)
        {
            if (Next == null)
                return Vector2.zero;
            return NavigationMesh2D.QuadraticBezier(t, Position, ControlPoint, Next.Position);
        }
    }   
    public float SpawnInterval = 4f;
    [System.Serializable]
    public class StoneMessage  
    {
        public MessageOcasion Condition;
        public int Index;
        public string Message;
    }

    public enum MessageOcasion
    {
        StoneSpawn, StoneReachWaypoint, StoneDestruction
    }

    public List<StoneMessage> EventConditions = new List<StoneMessage>();
    public RollingStoneObject RollingStonePrefab;
    public Coroutine SpawnningCouroutine;
    public bool Active;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        // No tag is checked here, so every enter or exit reported by a child area starts or stops
        // spawning.
        SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnPlayerEntersArea, this);
    }
    private void OnPlayerEntersArea(EventContextBase context)
    {
        AreaEventContext areaContext = context as AreaEventContext;
        if (areaContext.IsEntering)
        {
            // Repeated entries while already active are ignored, so only one spawn loop runs.
            if (Active)
                return;
            Active = true;
            if (SpawnningCouroutine != null)
                StopCoroutine(SpawnningCouroutine);
            SpawnningCouroutine = StartCoroutine(SpawnStones());
        }
        else
        {
            Active = false;
            if (SpawnningCouroutine != null)
                StopCoroutine(SpawnningCouroutine);
            SpawnningCouroutine = null;
        }
    }
    public void ProcessMessages(MessageOcasion msg,int index)
    {
        for (int i = 0; i < EventConditions.Count; i++)
        {
            if (EventConditions[i].Condition == msg)
            {
                // Spawn and destruction entries match any index. Waypoint entries fire only when
                // their Index equals the reached waypoint, so an entry with Index 2 fires for
                // waypoint 2 alone.
                if (msg != MessageOcasion.StoneReachWaypoint || EventConditions[i].Index == index)
                Notify<GeneralMessageEvent>(new GeneralMessageEventContext(this, EventConditions[i].Message));
            }
        }
    }
    public IEnumerator SpawnStones()
    {
        while(Active)
        {
            // The wait comes first, so the first stone appears SpawnInterval seconds after entry.
            yield return Timeline.WaitForSeconds(SpawnInterval);
            // Raised by the collider radius so the stone rests on the first point instead of being
            // centred on it.
            Transform rollingStoneObject = Instantiate(RollingStonePrefab.transform, Path[0].Position+Vector2.up* RollingStonePrefab.Collider.radius,Quaternion.identity);
            RollingStoneObject roll = rollingStoneObject.GetComponent<RollingStoneObject>();
            ProcessMessages(MessageOcasion.StoneSpawn, 0);
            roll.Parent = this;
            roll.StartMoving();
        }
    }

    public void OnBeforeSerialize()
    {
        return;
    }

    public void OnAfterDeserialize()
    {
        // Links each point to its successor; the last point's Next is left as deserialized.
        for (int i = 0; i < Path.Count-1; i++)
        {
            Path[i].Next = Path[i + 1];
        }
        for (int i = 0; i < Path.Count - 1; i++)
        {
            if (Path[i].Curved)
            {
                Path[i].Distance = 0;
                Vector2 lastPoint = NavigationMesh2D.QuadraticBezier(0,Path[i].Position, Path[i].ControlPoint
                        , Path[i].Next.Position), p;
                // Curve length is approximated by summing 20 chords between samples at t = 0,
                // 0.05, up to 1.0. The last point gets no Distance.
                for (int j = 1; j <= 20; j++)
                {
                    p = NavigationMesh2D.QuadraticBezier(0.05f * j, Path[i].Position, Path[i].ControlPoint
                        ,Path[i].Next.Position);
                    Path[i].Distance += (p - lastPoint).magnitude;
                    lastPoint = p;
                }
            }
            else
            Path[i].Distance = (Path[i + 1].Position - Path[i].Position).magnitude;
        }
    }
}
