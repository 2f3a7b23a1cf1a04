/*
 * Enemy AI that runs a sense, think and act loop for each turn. Act starts ActionCycle. On each
 * pass, Sense scores the living player actors to pick PreferableTarget, and Think calls FindPath,
 * a depth-first search over waypoint links that scores line of sight, range and cover, then picks
 * approach, shoot or pass. Moving and shooting both set ActionInProgress, and the cycle yields on
 * fixed updates until MoveEnemy or the ConfirmHit callback clears it. RemainingAP is shared
 * between ActionCycle and FindPath so that paths fit the points left; EndTurn is invoked once the
 * loop ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

public class EnemyActor_Mockup : Actor_Mockup
{
    public enum EnemyType
    {
        Defender, Attacker
    }

    public SkeletonUtilityBone Eyes;
    public Transform GunTip;
    public float Range;

    public LayerMask SightMask;

    /// <summary>
    /// Invoked unconditionally at the end of ActionCycle, so it must be assigned before Act.
    /// </summary>
    public TrainingShot.Confirmation EndTurn;

    public EnemyType BehaviourType;

    PossibleTarget PreferableTarget;
    PlayerActor_Mockup[] PlayerActors;
    bool ActionInProgress;
    TemporalPath CurrentPath;
    /// <summary>
    /// Kept at int.MaxValue outside a turn, so FindPath called outside ActionCycle is not limited
    /// by action points.
    /// </summary>
    int RemainingAP = int.MaxValue;

    public override void Start()
    {
        base.Start();

        PlayerActors = FindObjectsOfType<PlayerActor_Mockup>();
    }

    public override TrainingShot Shoot()
    {
        base.Shoot();
        // Needs PreferableTarget from Sense. Vector2.Angle is unsigned (0 to 180), so the sign of
        // y picks up or down. Example: a vector of (0, -1) gives 90, signed -90, and the shot
        // faces straight down.
        Vector3 vectorToOtherObject = PreferableTarget.Actor.Center - GunTip.position;
        float angle = ((vectorToOtherObject.y > 0) ? 1 : -1) *
            Vector2.Angle(vectorToOtherObject, Vector2.right);

        Quaternion q = Quaternion.Euler(0, 0, angle);

        var spawnedShot = Instantiate(ShotPrefab, GunTip.transform.position, q);
        var shotRB = spawnedShot.GetComponent<Rigidbody2D>();
        shotRB.AddForce(spawnedShot.transform.right * Force);
        var newShot = spawnedShot.GetComponent<TrainingShot>();
        newShot.enabled = true;
        newShot.PlayerShot = false;
        // When invoked, ConfirmHit clears ActionInProgress, which releases ActionCycle's wait
        // after a shot.
        newShot.ConfirmHit = ConfirmHit;


        return newShot;
    }

    // API

    public void Act()
    {
        StartCoroutine(ActionCycle());
    }

    public void Sense()
    {

        PreferableTarget = null;

        for (int i = 0; i < PlayerActors.Length; i++)
        {
            if (!PlayerActors[i].Alive) continue;

            var vecToObject = PlayerActors[i].Center - transform.position;

            var hit = Physics2D.Raycast(Eyes.transform.position, vecToObject.normalized, Range, SightMask);

            // Score: a clear line (no hit, or a hit beyond the target) is +2, being within Range
            // is +1, and a target in cover is -2. Example: visible, in range and in cover scores
            // 1. The strict < below keeps the earlier actor on ties.
            int points = (!hit || (hit.distance > vecToObject.magnitude)) ? 2 : 0;
            points += vecToObject.magnitude < Range ? 1 : 0;
            points -= PlayerActors[i].ActiveCover != null ? 2 : 0;

            if (PreferableTarget == null)
            {
                PreferableTarget = new PossibleTarget(PlayerActors[i], points, vecToObject.magnitude);
                // CanSee is stored apart from the score because Think's shoot check needs it.
                PreferableTarget.CanSee = !hit || (hit.distance > vecToObject.magnitude);
            }
            else
            {
                if (PreferableTarget.Points < points)
                {
                    PreferableTarget = new PossibleTarget(PlayerActors[i], points, vecToObject.magnitude);
                    PreferableTarget.CanSee = !hit || (hit.distance > vecToObject.magnitude);
                }
            }
        }
    }
     
    

    public ActionTypes Think()
    {
        // With no living target the enemy passes. Any non-empty best path means it approaches,
        // even when it could shoot from where it stands. An empty path means staying put is best,
        // and it shoots only if the target is visible and within Range.
        if (PreferableTarget != null)
        {
            FindPath();
            if (CurrentPath.Path.Count > 0)
                return ActionTypes.Aproach;
            else if (PreferableTarget.CanSee && PreferableTarget.TargetDistance < Range)
                return ActionTypes.Shoot;
        }

        return ActionTypes.Pass;
    }

    public void ConfirmHit()
    {
        ActionInProgress = false;
    }

    public void FindPath()
    {
        Stack<TemporalPath> UncheckedPaths = new Stack<TemporalPath>();

        Vector2 vecToObject = PreferableTarget.Actor.Center - Eyes.transform.position;
        var hit = Physics2D.Linecast(Eyes.transform.position, PreferableTarget.Actor.Center, SightMask);
        // Score for staying put. Any Linecast hit counts as blocked here, unlike the distance
        // comparison used for candidates. Being in range adds 1 for Defender and 4 for Attacker,
        // and current cover adds 2.
        int points = !hit ? 2 : 0;
        points += vecToObject.magnitude < Range ? BehaviourType == EnemyType.Defender ? 1 : 4 : 0;
        points += ActiveCover != null ? 2 : 0;

        UncheckedPaths.Push(new TemporalPath(null, null, CurrentWaypoint, points, 0));

        // BestPath changes only on a strictly higher score, so staying put wins ties, and among
        // equal candidates the first popped wins.
        TemporalPath BestPath = UncheckedPaths.Peek();

        // Waypoints are marked when pushed, so each gets at most one path: the first found in this
        // depth-first order, not necessarily the shortest.
        List<NavigationMesh2D.Waypoint> CheckedWaypoints = new List<NavigationMesh2D.Waypoint>();

        CheckedWaypoints.Add(CurrentWaypoint);

        while (UncheckedPaths.Count > 0)
        {
            TemporalPath Temp = UncheckedPaths.Pop();

            if (Temp.Points > BestPath.Points)
                BestPath = Temp;

            // Paths of Speed * 2 links are still scored but not extended; with Speed 5 that is at
            // most 10 links.
            if (Temp.Path.Count >= Speed * 2)
                continue;

            for (int i = 0; i < Temp.LastWaypoint.Links.Count; i++)
            {
                var way = Temp.LastWaypoint.Links[i].Other(Temp.LastWaypoint);

                if (CheckedWaypoints.Contains(way))
                    continue;

                // The view from a candidate waypoint is estimated by shifting the eye position by
                // that waypoint's offset from CurrentWaypoint.
                var directionShift = way.Position - CurrentWaypoint.Position;

                var consideredPosition = (Vector2)Eyes.transform.position + directionShift;

                vecToObject = PreferableTarget.Actor.Center - (Vector3)consideredPosition;
                hit = Physics2D.Linecast(consideredPosition, PreferableTarget.Actor.Center, SightMask);
                points = (!hit || (hit.distance > vecToObject.magnitude)) ? 2 : 0;
                points += vecToObject.magnitude < Range ? BehaviourType == EnemyType.Defender ? 1 : 4 : 0;

                Cover_Mockup cover = Parent.GetCoverWithWaypoint(way, PreferableTarget.Actor.transform.position);
                points += cover != null ? 2 : 0;

                // Example: with Speed 5, extending a 5-link path to 6 links needs ceil(6 / 5) = 2
                // action points. Paths that need more than RemainingAP are dropped.
                int movesNeeded = Mathf.CeilToInt((Temp.Path.Count + 1) / ((float)Speed));

                if (movesNeeded > RemainingAP)
                    continue;

                UncheckedPaths.Push(new TemporalPath(Temp.Path, Temp.LastWaypoint.Links[i], way, points, movesNeeded));

                CheckedWaypoints.Add(way);
            }
        }

        CurrentPath = BestPath;
    }

    public IEnumerator ActionCycle()
    {
        for (int i = 0; i < MaxAPCount; i++)
        {
            Sense();

            // With MaxAPCount 2, the first pass allows 2 points; after a 1-point move, the second
            // pass allows 1.
            RemainingAP = MaxAPCount - i;
            var action = Think();

            switch (action)
            {
                case ActionTypes.Aproach:
                    ActionInProgress = true;
                    StartCoroutine(MoveEnemy());

                    // Adding APNeeded - 1 on top of the loop increment spends APNeeded points.
                    // Example: APNeeded 2 at i = 0 gives i = 1, then the increment gives 2 and the
                    // loop ends.
                    i += CurrentPath.APNeeded - 1;

                    while (ActionInProgress)
                        yield return new WaitForFixedUpdate();

                    break;
                case ActionTypes.Shoot:
                    // Shooting ends the turn after this action; Pass below does the same.
                    i = MaxAPCount;

                    ActionInProgress = true;
                    Shoot();

                    while (ActionInProgress)
                        yield return new WaitForFixedUpdate();

                    break;
                case ActionTypes.Pass:
                    i = MaxAPCount;
                    break;
            }
        }

        // Restored so searches outside a turn are unbounded again.
        RemainingAP = int.MaxValue;

        EndTurn();
    }

    public IEnumerator MoveEnemy()
    {
        Parent.LeaveCover();
        int ind = 0;
        var startWay = CurrentWaypoint;
        // Other gives the far end of the link from startWay, and Direction gives the travel
        // direction used to detect overshoot.
        Vector2 direction = CurrentPath.Path[ind].Direction(startWay);
        var other = CurrentPath.Path[ind].Other(startWay);

        while (ind < CurrentPath.Path.Count)
        {
            Vector2 distVec = other.Position - (Vector2)transform.position;
            float dist = distVec.magnitude;
            float angle = Vector2.Angle(distVec, direction);

            // Moves TransitionSpeed * fixedDeltaTime per step (4 * 0.02 = 0.08 units with a 0.02 s
            // step). An angle of 90 or more means the waypoint was passed, and within 0.1 counts
            // as arrived; either case snaps to the waypoint and starts the next link.
            if (angle < 90 && dist > 0.1f)
                transform.position = (Vector2)transform.position + TransitionSpeed * Time.fixedDeltaTime * direction.normalized;
            else
            {
                transform.position = other.Position;
                ind++;
                if (ind >= CurrentPath.Path.Count)
                    break;

                startWay = other;
                other = CurrentPath.Path[ind].Other(startWay);
                direction = CurrentPath.Path[ind].Direction(startWay);
            }

            yield return new WaitForFixedUpdate();
        }

        // CurrentWaypoint is updated only after the whole path, then covers are rechecked, and
        // clearing the flag resumes ActionCycle.
        CurrentWaypoint = other;
        Parent.CheckForCovers();

        ActionInProgress = false;
    }

    /// <summary>
    /// Target chosen by Sense, with its score and its distance measured from the enemy's pivot.
    /// </summary>
    public class PossibleTarget
    {
        public PlayerActor_Mockup Actor;
        public int Points;
        public float TargetDistance;

        public bool CanSee;

        public PossibleTarget(PlayerActor_Mockup act, int points, float dist)
        {
            Actor = act;
            Points = points;
            TargetDistance = dist;
        }
    }

    /// <summary>
    /// Candidate route from CurrentWaypoint: the links taken, the waypoint it ends on, that
    /// waypoint's score and the action points it needs.
    /// </summary>
    public class TemporalPath
    {
        public List<NavigationMesh2D.WaypointLink> Path;
        public NavigationMesh2D.Waypoint LastWaypoint;
        public int Points;
        public int APNeeded;

        public TemporalPath(List<NavigationMesh2D.WaypointLink> prevPath, NavigationMesh2D.WaypointLink next, NavigationMesh2D.Waypoint lastW,
            int points, int ap)
        {
            // A fresh list copies prevPath, so branches pushed from the same parent never share or
            // alter one another's links.
            Path = new List<NavigationMesh2D.WaypointLink>();

            if (prevPath != null)
                Path.AddRange(prevPath);
            if (next != null)
                Path.Add(next);

            LastWaypoint = lastW;
            Points = points;
            APNeeded = ap;
        }
    }

    public enum ActionTypes
    {
        Aproach, Shoot, FindCover, Pass
    }
}
