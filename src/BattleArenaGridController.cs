/*
 * Draws a battle grid of waypoint circles and link lines over a 2D navigation mesh, and turns
 * player input into a marked movement path. CreateGrid builds one SpriteNavMesh per waypoint and
 * per link inside BoundsBox, and every later lookup goes through GetWaypoint and GetLink on those
 * lists. ShowWalkablePaths and EnableGridInDist flood out from the player actor's waypoint with a
 * stack to reveal what a cost budget can reach, sharing each link's ShortestFound as per-link
 * state. MarkedPath holds the chosen route from the actor's own waypoint, and MarkPathToPoint,
 * MarkNext, UnmarkLast and MarkPath keep its red marks, PathLength and icon in step. A link costs
 * 1, or its active slow amount, and the AP cost is that total divided by MoveSpeed, rounded up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Start must run before any marking call, because MarkedPath is created there. CreateGrid must run
/// before the show, hide and lookup methods, because they read the sprite lists and MoveIndicator
/// it builds.
/// </summary>
public class BattleArenaGridController : MyBehaviour
{
    #region Nested Classes
    /// <summary>
    /// Pairs one navigation item with its visuals: a waypoint keeps only its SpriteRenderer and a
    /// link keeps only its LineRenderer. For links, Points holds the full polyline and Fractions
    /// holds the share of its length reached at each point, so SetFractionalPoints can draw any
    /// leading part of the line.
    /// </summary>
    public class SpriteNavMesh<T>
    {
        /// <summary>
        /// Point count of a half-circle arc from GetHalfCircle; GetQuarterCircle uses its own count
        /// of 18.
        /// </summary>
        public const int LineSegments = 36;
        public float Angle;

        /// <summary>
        /// The waypoint or link this entry draws; GetWaypoint and GetLink find entries by comparing
        /// against it.
        /// </summary>
        public T DataBlock;
        /// <summary>
        /// Total length of Points, set by CalculateFractions.
        /// </summary>
        public float LineLength;
        public SpriteRenderer SpriteRenderer;
        public LineRenderer LineRenderer;

        /// <summary>
        /// Lowest path cost seen at the near end of this link during the current flood.
        /// SetAllUnreachable resets it to 1000, and a later visit with a higher cost is skipped.
        /// </summary>
        public int ShortestFound;
        public int MarkedSize;
        /// <summary>
        /// Picks the solid white material over the dotted one when Unmark restores the link.
        /// </summary>
        public bool Full;

        /// <summary>
        /// Polyline of the link; index 0 is where drawing starts when the line grows.
        /// </summary>
        public Vector3[] Points;
        /// <summary>
        /// Fractions[i] is the share of LineLength covered from Points[0] to Points[i], so the
        /// values rise from 0 to 1.
        /// </summary>
        public float[] Fractions;

        /// <summary>
        /// The unused renderer is removed with Destroy, inherited from the outer MonoBehaviour
        /// type, which Unity carries out at the end of the frame. An item that is neither type
        /// keeps both renderers as they were.
        /// </summary>
        public SpriteNavMesh(T data, SpriteRenderer sprite, LineRenderer line)
        {
            DataBlock = data;
            LineRenderer = line;
            SpriteRenderer = sprite;

            if (DataBlock is NavigationMesh2D.Waypoint)
            {
                Destroy(LineRenderer);
                SpriteRenderer.enabled = true;
            }
            else if (DataBlock is NavigationMesh2D.WaypointLink)
            {
                Destroy(SpriteRenderer);
                LineRenderer.enabled = true;
            }
        }

        /// <summary>
        /// Switches to red. Waypoints always get the red circle; links get the solid red material
        /// when markFull is true and the dotted one otherwise. Other DataBlock types are left
        /// unchanged.
        /// </summary>
        public void Mark(bool markFull)
        {
            if (DataBlock is NavigationMesh2D.Waypoint)
            {
                SpriteRenderer.sprite = SpriteManager.Instance.RedCircle;
            }
            else if (DataBlock is NavigationMesh2D.WaypointLink)
            {
                LineRenderer.material = markFull
                    ? SpriteManager.Instance.SolidMaterialRed
                    : SpriteManager.Instance.DottedMaterialRed;
            }

        }

        /// <summary>
        /// Restores the white look. For links, the solid or dotted choice comes from Full rather
        /// than from a parameter, so Full must be set before this runs.
        /// </summary>
        public void Unmark()
        {
            if (DataBlock is NavigationMesh2D.Waypoint)
            {
                SpriteRenderer.sprite = SpriteManager.Instance.WhiteCircle;
            }
            else if (DataBlock is NavigationMesh2D.WaypointLink)
            {
                LineRenderer.material = Full
                    ? SpriteManager.Instance.SolidMaterialWhite
                    : SpriteManager.Instance.DottedMaterialWhite;
            }
        }

        /// <summary>
        /// Gives a link a straight two-point line from fst to snd, resets it to its empty start
        /// through SetFractionalPoints(0), and picks the white material from full.
        /// </summary>
        public void SetNormal(Vector2 fst, Vector2 snd, bool full)
        {
            Points = new Vector3[2];
            Points[0] = fst;
            Points[1] = snd;

            Vector2 dir = (snd - fst).normalized;
            fst += dir * 0.1f;
            snd -= dir * 0.1f;

            LineRenderer.positionCount = Points.Length;
            LineRenderer.SetPositions(Points);
            LineRenderer.startColor = Color.white;
            LineRenderer.endColor = Color.white;
            // Fractions must be rebuilt whenever Points changes, since SetFractionalPoints indexes
            // both arrays together.
            CalculateFractions();
            SetFractionalPoints(0f);
            Full = full;
            if (full) LineRenderer.material = SpriteManager.Instance.SolidMaterialWhite;
            else LineRenderer.material = SpriteManager.Instance.DottedMaterialWhite;
        }

        /// <summary>
        /// Shows the link's line with the given material. Arc geometry is built from the two ends
        /// only when no Points exist yet, so a link that already has a line keeps its old shape
        /// here.
        /// </summary>
        public void SetLineProperties(Vector2 fst, Vector2 snd, Material mat)
        {
            LineRenderer.enabled = true;

            if (Points == null)
                RebuildLinePoints(fst, snd);
            LineRenderer.SetPositions(Points);
            LineRenderer.startColor = Color.white;
            LineRenderer.endColor = Color.white;
            LineRenderer.material = mat;
            CalculateFractions();
            SetFractionalPoints(0f);
        }

        /// <summary>
        /// Works in two passes: first it sums the segment lengths, then it stores the running share
        /// of that sum at each point. Example: points (0,0), (3,0), (3,4) give LineLength 7 and
        /// Fractions 0, 0.4286, 1.
        /// </summary>
        public void CalculateFractions()
        {
            LineLength = 0;
            Vector3 last = Points[0];
            for (int i = 1; i < Points.Length; i++)
            {
                LineLength += (Points[i] - last).magnitude;
                last = Points[i];
            }

            Fractions = new float[Points.Length];
            last = Points[0];
            Fractions[0] = 0;
            float fraction = 0;
            for (int i = 1; i < Points.Length; i++)
            {
                float len = (last - Points[i]).magnitude / LineLength;
                fraction += len;
                Fractions[i] = fraction;
                last = Points[i];
            }
        }

        /// <summary>
        /// Draws the line up to share frac of its length. Every point whose fraction is at most
        /// frac is kept, then one point is interpolated on the segment that crosses frac and the
        /// loop stops. With the points above and frac 0.5, the first two points are kept and the
        /// third becomes (3,0.5), since (0.5-0.4286)/(1-0.4286) puts it 0.125 of the way up the
        /// last segment.
        /// </summary>
        public void SetFractionalPoints(float frac)
        {
            List<Vector3> _points = new List<Vector3>();
            for (int i = 0; i < Fractions.Length; i++)
            {
                // Fractions[0] is 0, so for any frac of 0 or more the first point is always kept
                // and the else branch can read index i-1. At frac 0 the interpolated point equals
                // the first point, which gives a two-point line of zero length.
                if (Fractions[i] <= frac)
                {
                    _points.Add(Points[i]);
                }
                else
                {
                    float f_in_section = (frac - Fractions[i - 1]) / (Fractions[i] - Fractions[i - 1]);

                    Vector3 add = Points[i] - Points[i - 1];
                    add = add * f_in_section + Points[i - 1];
                    _points.Add(add);
                    break;
                }
            }

            LineRenderer.positionCount = _points.Count;
            LineRenderer.SetPositions(_points.ToArray());
        }

        /// <summary>
        /// Builds an arc for links that span more in x than in y. The arc sits at the height of the
        /// higher end, centred halfway between the ends in x, with a radius of half their x
        /// distance. When both ends share a height, all 36 points lie on the semicircle; otherwise
        /// 35 lie on it and the last point is the lower end, so the line drops down to it.
        /// </summary>
        public Vector3[] GetHalfCircle(Vector2 fst, Vector2 snd)
        {
            Vector3[] res = new Vector3[SpriteNavMesh<T>.LineSegments];

            // Calculate Basics for circle
            Vector2 mid = new Vector2((fst.x + snd.x) / 2f, Mathf.Max(fst.y, snd.y));
            float rad = Mathf.Abs(fst.x - snd.x) / 2f;
            // wrongDir is true when the left end is the higher one. It decides whether the arc is
            // walked left to right or right to left, so that the line always ends at the lower
            // end.
            bool wrongDir = (fst.y > snd.y && fst.x < snd.x) || (fst.y < snd.y && fst.x > snd.x);

            // Arc direction and curve angle
            if (Mathf.Approximately(fst.y, snd.y))
            {
                // Dividing by 35 spreads the 36 points over 0 to 180 degrees inclusive, so the arc
                // runs from mid.x + rad on the right to mid.x - rad on the left.
                float part = 180f / 35f;
                for (int i = 0; i < LineSegments; i++)
                {
                    float angle = Mathf.Deg2Rad * (part * i);
                    float x = Mathf.Cos(angle) * rad;
                    float y = Mathf.Sin(angle) * rad;

                    res[i] = new Vector3(mid.x + x, mid.y + y);
                }
            }
            else if (wrongDir)
            {
                // Here the arc uses 35 points at steps of 180/34 degrees, from 180 down to 0, that
                // is from the higher left end rightwards; the final point is the lower right end.
                float part = 180f / (LineSegments - 2);
                for (int i = 0; i < LineSegments - 1; i++)
                {
                    float angle = Mathf.Deg2Rad * (part * (SpriteNavMesh<T>.LineSegments - i - 2));
                    float x = Mathf.Cos(angle) * rad;
                    float y = Mathf.Sin(angle) * rad;

                    res[i] = new Vector3(mid.x + x, mid.y + y);
                }
                res[SpriteNavMesh<T>.LineSegments - 1] = fst.x > snd.x ? (Vector3)fst : (Vector3)snd;
            }
            else
            {
                // The same 35-point arc walked from 0 to 180 degrees starts at the higher right
                // end and moves left; the final point is the lower left end.
                float part = 180f / (LineSegments - 2);
                for (int i = 0; i < LineSegments - 1; i++)
                {
                    float angle = Mathf.Deg2Rad * (part * i);
                    float x = Mathf.Cos(angle) * rad;
                    float y = Mathf.Sin(angle) * rad;
                    res[i] = new Vector3(mid.x + x, mid.y + y);
                }
                res[SpriteNavMesh<T>.LineSegments - 1] = fst.x < snd.x ? (Vector3)fst : (Vector3)snd;
            }

            // Both ends of the line are lifted by 0.15 units in y.
            res[0].y += 0.15f;
            res[res.Length - 1].y += 0.15f;

            return res;
        }

        /// <summary>
        /// Builds an 18-point quarter circle for links that span at least as much in y as in x. The
        /// radius is the x distance, and the centre lies that far below the higher end, directly
        /// under it in x. Example: ends (0,4) and (2,0) are wrongDir with centre (0,2), which gives
        /// an arc from (0,4) to (2,2) followed by the end point (2,0).
        /// </summary>
        public Vector3[] GetQuarterCircle(Vector2 fst, Vector2 snd)
        {
            const int amnt = 18;
            Vector3[] res = new Vector3[amnt];

            // BasicCreation
            bool wrongDir = (fst.y > snd.y && fst.x < snd.x) || (fst.y < snd.y && fst.x > snd.x);
            float dist = Mathf.Abs(fst.x - snd.x);
            Vector2 cen = new Vector2(
                wrongDir ? Mathf.Min(fst.x, snd.x) : Mathf.Max(fst.x, snd.x),
                Mathf.Max(fst.y, snd.y) - dist);

            // In this branch the left end is higher. Angles run from 90 degrees down to 0, then
            // the lower right end closes the line; the first point is nudged right by 0.1 and the
            // last is lifted by 0.15.
            if (wrongDir)
            {
                float pie = 90f / (amnt - 2);
                for (int i = 0; i < amnt - 1; i++)
                {
                    float angle = Mathf.Deg2Rad * (pie * (amnt - 2 - i));
                    float x = Mathf.Cos(angle) * dist;
                    float y = Mathf.Sin(angle) * dist;

                    res[i] = new Vector3(cen.x + x, cen.y + y);
                }
                res[amnt - 1] = fst.x > snd.x ? (Vector3)fst : (Vector3)snd;

                res[0].x += 0.1f;
                res[amnt - 1].y += 0.15f;
            }
            else
            {
                // Otherwise the line starts at the lower left end and follows angles from 180 down
                // to 90 degrees, ending at the top of the arc, which is the higher right end. The
                // last point is pulled left by 0.1 and the first is lifted by 0.15.
                float pie = 90f / (amnt - 2);
                res[0] = fst.x < snd.x ? (Vector3)fst : (Vector3)snd;

                for (int i = 1; i < amnt; i++)
                {
                    float angle = Mathf.Deg2Rad * (180f - pie * (i - 1));
                    float x = Mathf.Cos(angle) * dist;
                    float y = Mathf.Sin(angle) * dist;

                    res[i] = new Vector3(cen.x + x, cen.y + y);
                }
                res[amnt - 1].x -= 0.1f;

                res[0].y += 0.15f;
            }

            return res;
        }

        /// <summary>
        /// Picks the arc shape from the wider axis. Example: ends (0,0) and (4,1) have an x
        /// distance of 4 against a y distance of 1, so a half circle of radius 2 is built. The line
        /// is then reset to zero length until SetFractionalPoints is called with a larger share.
        /// </summary>
        public void RebuildLinePoints(Vector2 fst, Vector2 snd)
        {
            float xdist = Mathf.Abs(fst.x - snd.x);
            float ydist = Mathf.Abs(fst.y - snd.y);

            if (xdist > ydist)
            {
                Points = GetHalfCircle(fst, snd);
            }
            else
            {
                Points = GetQuarterCircle(fst, snd);
            }

            LineRenderer.positionCount = Points.Length;
            LineRenderer.SetPositions(Points);
            CalculateFractions();
            SetFractionalPoints(0f);
        }
    }

    /// <summary>
    /// One entry of the flood stack in ShowWalkablePaths and EnableGridInDist: the cost spent so
    /// far and the waypoint it reached.
    /// </summary>
    public class PathTraceInfo
    {
        public int PathLength;
        public NavigationMesh2D.Waypoint Last;

        public PathTraceInfo(int length, NavigationMesh2D.Waypoint last)
        {
            PathLength = length;
            Last = last;
        }
    }

    /// <summary>
    /// Link filter for EnableGridInDist. NormalOnly follows only enabled Normal links; AnyUseable
    /// also follows other links the player's Motion can use.
    /// </summary>
    public enum EnableType
    {
        NormalOnly,
        AnyUseable
    }
    #endregion

    #region Public Variables
    /// <summary>
    /// World area of the grid. Waypoints and links outside it get no sprite, and manual input
    /// refuses to step out of it.
    /// </summary>
    public Bounds BoundsBox;
    /// <summary>
    /// Waypoints reached by the last flood of ShowWalkablePaths or EnableGridInDist.
    /// </summary>
    public List<NavigationMesh2D.Waypoint> AvailableWays = new List<NavigationMesh2D.Waypoint>();
    public BattleSystemHub Battle;
    [HideInInspector]
    public Transform SpriteParent;
    public GameObject SpritePrefab;

    [HideInInspector]
    public int PathLength;
    #endregion

    #region Private Variables

    private Color RedColor = new Color(0.3725f, 000f, 000f);
    private Color WhiteColor = new Color(1f, 1f, 1f);
    private Color GrayColor = new Color(0.5f, 0.5f, 0.5f);
    /// <summary>
    /// Light blue fill for the editor gizmo drawn by DrawBoundingBox.
    /// </summary>
    private Color BoundingBoxColor = new Color(0.2578f, 0.6523f, 0.9531f, 0.2f);

    // Waypoints and Links
    private List<SpriteNavMesh<NavigationMesh2D.Waypoint>> WaypointSprites;
    private List<SpriteNavMesh<NavigationMesh2D.WaypointLink>> LinkSprites;

    /// <summary>
    /// Route from the active actor's own waypoint to the selected point, in walking order. After
    /// MarkSkillTargets it holds the valid skill targets instead. It is created in Start.
    /// </summary>
    public List<NavigationMesh2D.Waypoint> MarkedPath;
    /// <summary>
    /// Seconds the reveal animation in ContinuesShowGrid takes.
    /// </summary>
    public float GridShowTime = 0.5f;

    /// <summary>
    /// Bouncing marker over the current end of the path, created in CreateIndicators.
    /// </summary>
    private JumpingIndicator MoveIndicator;
    /// <summary>
    /// One marker per reach-target waypoint; it stays null unless the battle ends by reaching
    /// targets.
    /// </summary>
    private List<JumpingIndicator> ReachTargetIndicator;

    #endregion

    #region Properties

    /// <summary>
    /// The last entry of MarkedPath, or null when there is none. Setting null clears the list
    /// without unmarking any sprites. Setting a waypoint runs MarkPathToPoint, which leaves the
    /// list unchanged when the point cannot be reached. PathLength is recomputed either way.
    /// </summary>
    public NavigationMesh2D.Waypoint SelectedGridPoint
    {
        get
        {
            if (MarkedPath == null || MarkedPath.Count == 0) return null;
            return MarkedPath[MarkedPath.Count - 1];
        }
        set
        {
            if (value == null)
            {
                MarkedPath.Clear();
            }
            else
            {
                MarkPathToPoint(value);
            }
            CalculatePathLength();
        }
    }

    #endregion

    #region Unity Events

    /// <summary>
    /// MarkedPath is first created here, so path methods called earlier would find it null.
    /// </summary>
    public override void Start()
    {
        base.Start();
        MarkedPath = new List<NavigationMesh2D.Waypoint>();
    }

    /// <summary>
    /// Editor hook that Unity calls while this object is selected.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        DrawBoundingBox();
    }
    #endregion

    #region Subscriptions
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        Subscribe<BattleEnteredEvent>(OnEnter);
        Subscribe<BattleEndsEvent>(OnEnd);
    }

    /// <summary>
    /// Hides the target markers when the battle ends. The null check covers battles whose end type
    /// is not ReachTarget.
    /// </summary>
    private void OnEnd(EventContextBase context)
    {
        if (ReachTargetIndicator != null)
        {
            for (int i = 0; i < ReachTargetIndicator.Count; i++)
            {
                ReachTargetIndicator[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Shows the target markers once the battle is entered, since CreateIndicators leaves them
    /// inactive.
    /// </summary>
    private void OnEnter(EventContextBase context)
    {
        if (ReachTargetIndicator != null)
        {
            for (int i = 0; i < ReachTargetIndicator.Count; i++)
            {
                ReachTargetIndicator[i].gameObject.SetActive(true);
            }
        }
    }
    #endregion

    #region Custom Methods

    #region Initialization Methods

    // Creates complete Grid
    public void InitializeGrid()
    {
        // CreateGrid must come first, since HideGrid reads the sprite lists and MoveIndicator that
        // it creates.
        CreateGrid();
        HideGrid();
    }

    #endregion

    // Move Specific Methods
    #region Public Move Input

    // Marks a target on the grid
    // Includes marking a path, calculating the amount of AP necessary and marking said points
    public void SetTarget(NavigationMesh2D.Waypoint target)
    {
        // The marker moves only when a route was found and fits the AP; otherwise the old marks
        // and marker stay as they were.
        if (MarkPathToPoint(target))
        {
            SetJumpingIndicator(target);
        }
    }

    // Handles manual input, starting from wherever last
    // if no marked path exists, start from character waypoint
    public bool SolveMoveHorizontalInput(float value)
    {
        // Moves the path end one waypoint left or right along the link stored under RightKey or
        // LeftKey. Stepping back onto the second-to-last waypoint undoes the last step. Any other
        // waypoint already on the path, a waypoint outside BoundsBox, or one held by a non-player
        // actor makes the method return false. A step is added only when StepFits keeps the total
        // within maxDist.
        Actor cur = Battle.ActorManager.CurrentActor;

        List<NavigationMesh2D.Waypoint> takenWaypoints = Battle.GetTakenWaypoints(cur);
        // Cost budget is AP times MoveSpeed; for example, 3 AP at speed 2 allows 6 cost units.
        int maxDist = cur.CurrentAp * cur.MoveSpeed;

        // With nothing marked yet, the path starts at the actor's own waypoint, which is shown
        // red.
        if (SelectedGridPoint == null)
        {
            MarkedPath.Add(cur.CurrentWaypoint);
            SpriteNavMesh<NavigationMesh2D.Waypoint> sp = GetWaypoint(SelectedGridPoint);
            sp.Mark(false);
        }
        NavigationMesh2D.Waypoint waypoint = SelectedGridPoint;

        // Input between -0.5 and 0.5 counts as no direction, and the method returns false.
        if (value > 0.5f)
        {
            // A negative key means there is no link that way. The method then still returns true
            // and refreshes the marker and cost without changing the path.
            if (waypoint.RightKey >= 0)
            {
                NavigationMesh2D.Waypoint next = waypoint.Links[waypoint.RightKey].Other(waypoint);
                if (!BoundsBox.Contains(next.Position)) return false;
                if (MarkedPath.Count > 1 && next == MarkedPath[MarkedPath.Count - 2]) UnmarkLast();
                else
                {
                    if (MarkedPath.Contains(next)) return false;

                    // An occupied waypoint can be entered only when the actor standing there
                    // belongs to the Player faction, and the step is still checked against the
                    // budget.
                    if (takenWaypoints.Contains(next))
                    {
                        for (int i = 0; i < Battle.ActorManager.Actors.Count; i++)
                        {
                            if (Battle.ActorManager[i].CurrentWaypoint == next)
                            {
                                if (Battle.ActorManager[i].Affiliation == Actor.Factions.Player)
                                {
                                    if (StepFits(waypoint.Links[waypoint.RightKey], maxDist)) MarkNext(waypoint.Links[waypoint.RightKey], cur.MoveSpeed);
                                }
                                else return false;
                            }
                        }
                    }
                    else if (StepFits(waypoint.Links[waypoint.RightKey], maxDist))
                    {
                        MarkNext(waypoint.Links[waypoint.RightKey], cur.MoveSpeed);
                    }
                }
            }
        }
        else if (value < -0.5f)
        {
            if (waypoint.LeftKey >= 0)
            {
                NavigationMesh2D.Waypoint next = waypoint.Links[waypoint.LeftKey].Other(waypoint);
                if (!BoundsBox.Contains(next.Position)) return false;
                if (MarkedPath.Count > 1 && next == MarkedPath[MarkedPath.Count - 2]) UnmarkLast();
                else
                {
                    if (MarkedPath.Contains(next)) return false;

                    if (takenWaypoints.Contains(next))
                    {
                        for (int i = 0; i < Battle.ActorManager.Actors.Count; i++)
                        {
                            if (Battle.ActorManager[i].CurrentWaypoint == next)
                            {
                                if (Battle.ActorManager[i].Affiliation == Actor.Factions.Player)
                                {
                                    if (StepFits(waypoint.Links[waypoint.LeftKey], maxDist)) MarkNext(waypoint.Links[waypoint.LeftKey], cur.MoveSpeed);
                                }
                                else return false;
                            }
                        }
                    }
                    else if (StepFits(waypoint.Links[waypoint.LeftKey], maxDist))
                    {
                        MarkNext(waypoint.Links[waypoint.LeftKey], cur.MoveSpeed);
                    }
                }
            }
        }
        else return false;

        // The marker follows the new path end, and listeners get the AP the path costs, rounded
        // up: PathLength 5 at MoveSpeed 2 costs 3 AP.
        SetJumpingIndicator(MarkedPath.Count == 0 ? null : MarkedPath[MarkedPath.Count - 1]);

        int apCost = Mathf.CeilToInt(PathLength / (float)cur.MoveSpeed);
        Notify<UpdateMovementApCostEvent>(new UpdateMovementApCostEventContext(this, apCost));
        return true;
    }
    /// <summary>
    /// Follows the same rules as SolveMoveHorizontalInput, using UpKey and DownKey. Here the
    /// start-of-path case also recomputes PathLength at once, which gives 0 for a single waypoint.
    /// </summary>
    public bool SolveMoveVerticalInput(float value)
    {
        Actor cur = Battle.ActorManager.CurrentActor;
        if (SelectedGridPoint == null)
        {
            MarkedPath.Add(cur.CurrentWaypoint);
            SpriteNavMesh<NavigationMesh2D.Waypoint> sp = GetWaypoint(SelectedGridPoint);
            sp.Mark(false);
            CalculatePathLength();
        }
        NavigationMesh2D.Waypoint waypoint = SelectedGridPoint;

        List<NavigationMesh2D.Waypoint> takenWaypoints = Battle.GetTakenWaypoints(cur);
        int maxDist = cur.CurrentAp * cur.MoveSpeed;

        if (value > 0.5f)
        {
            if (waypoint.UpKey >= 0)
            {
                NavigationMesh2D.Waypoint next = waypoint.Links[waypoint.UpKey].Other(waypoint);
                if (!BoundsBox.Contains(next.Position)) return false;
                if (MarkedPath.Count > 1 && next == MarkedPath[MarkedPath.Count - 2]) UnmarkLast();
                else
                {
                    if (MarkedPath.Contains(next)) return false;

                    if (takenWaypoints.Contains(next))
                    {
                        for (int i = 0; i < Battle.ActorManager.Actors.Count; i++)
                        {
                            if (Battle.ActorManager[i].CurrentWaypoint == next)
                            {
                                if (Battle.ActorManager[i].Affiliation == Actor.Factions.Player)
                                {
                                    if (StepFits(waypoint.Links[waypoint.UpKey], maxDist)) MarkNext(waypoint.Links[waypoint.UpKey], cur.MoveSpeed);
                                }
                                else return false;
                            }
                        }
                    }
                    else if (StepFits(waypoint.Links[waypoint.UpKey], maxDist))
                    {
                        MarkNext(waypoint.Links[waypoint.UpKey], cur.MoveSpeed);
                    }
                }
            }
        }
        else if (value < -0.5f)
        {
            if (waypoint.DownKey >= 0)
            {
                NavigationMesh2D.Waypoint next = waypoint.Links[waypoint.DownKey].Other(waypoint);
                if (!BoundsBox.Contains(next.Position)) return false;
                if (MarkedPath.Count > 1 && next == MarkedPath[MarkedPath.Count - 2]) UnmarkLast();
                else
                {
                    if (MarkedPath.Contains(next)) return false;

                    if (takenWaypoints.Contains(next))
                    {
                        for (int i = 0; i < Battle.ActorManager.Actors.Count; i++)
                        {
                            if (Battle.ActorManager[i].CurrentWaypoint == next)
                            {
                                if (Battle.ActorManager[i].Affiliation == Actor.Factions.Player)
                                {
                                    if (StepFits(waypoint.Links[waypoint.DownKey], maxDist)) MarkNext(waypoint.Links[waypoint.DownKey], cur.MoveSpeed);
                                }
                                else return false;
                            }
                        }
                    }
                    else if (StepFits(waypoint.Links[waypoint.DownKey], maxDist))
                    {
                        MarkNext(waypoint.Links[waypoint.DownKey], cur.MoveSpeed);
                    }
                }
            }
        }
        else return false;

        SetJumpingIndicator(MarkedPath.Count == 0 ? null : MarkedPath[MarkedPath.Count - 1]);

        int apCost = Mathf.CeilToInt(PathLength / (float)cur.MoveSpeed);
        Notify<UpdateMovementApCostEvent>(new UpdateMovementApCostEventContext(this, apCost));
        return true;
    }

    #endregion

    #region Skill Methods

    /// <summary>
    /// Replaces the marks with skill targets unless targets holds exactly the waypoints of
    /// MarkedPath in the same order. A null array leaves everything as it is.
    /// </summary>
    public void MarkSkillTargets(NavigationMesh2D.Waypoint[] targets, SkillBase skill, PlayerActor act)
    {
        if (targets == null) return;

        bool different = targets.Length != MarkedPath.Count;
        for (int i = 0; i < targets.Length && !different; i++)
        {
            different = targets[i] != MarkedPath[i];
        }

        if (different)
        {
            // Unmarks every marked waypoint and every link joining two marked waypoints; links to
            // unmarked neighbours are left alone.
            for (int i = 0; i < MarkedPath.Count; i++)
            {
                SpriteNavMesh<NavigationMesh2D.Waypoint> sp = GetWaypoint(MarkedPath[i]);
                sp.Unmark();
                for (int j = 0; j < MarkedPath[i].Links.Count; j++)
                {
                    NavigationMesh2D.Waypoint next = MarkedPath[i].Links[j].Other(MarkedPath[i]);
                    for (int k = 0; k < MarkedPath.Count; k++)
                    {
                        if (MarkedPath[k] == next)
                        {
                            SpriteNavMesh<NavigationMesh2D.WaypointLink> link = GetLink(MarkedPath[i].Links[j]);
                            link.Unmark();
                            break;
                        }
                    }
                }
            }

            MarkedPath.Clear();
            for (int i = 0; i < targets.Length; i++)
            {
                // Targets the skill rejects for this actor are neither marked nor added. Links
                // from valid targets to them are still marked, because the link check compares
                // against the whole targets array.
                if (!skill.ValidTarget(targets[i], act)) continue;

                SpriteNavMesh<NavigationMesh2D.Waypoint> sp = GetWaypoint(targets[i]);
                // Targets and the links between them use the solid red look.
                sp.Mark(true);

                for (int j = 0; j < targets[i].Links.Count; j++)
                {
                    NavigationMesh2D.Waypoint next = targets[i].Links[j].Other(targets[i]);
                    for (int k = 0; k < targets.Length; k++)
                    {
                        if (targets[k] == next)
                        {
                            SpriteNavMesh<NavigationMesh2D.WaypointLink> link = GetLink(targets[i].Links[j]);
                            link.Mark(true);
                            break;
                        }
                    }
                }

                // Only valid targets are kept, so MarkedPath can end up shorter than targets; the
                // next call with the same array then counts as different and redraws.
                MarkedPath.Add(targets[i]);
            }
        }
    }

    #endregion

    #region Specific Marking

    /// <summary>
    /// Finds a route from the active actor to target with AStar, avoiding taken and blocking
    /// waypoints, and prices it with the active slows. It returns false without touching any marks
    /// when the target is the actor's own or an occupied waypoint, when no route exists, or when
    /// the price exceeds AP times MoveSpeed. On success the reachable grid is redrawn, which drops
    /// the old marks, and the new route is marked.
    /// </summary>
    public bool MarkPathToPoint(NavigationMesh2D.Waypoint target)
    {
        Actor active = Battle.ActorManager.CurrentActor;
        List<NavigationMesh2D.Waypoint> takenWaypoints = Battle.GetTakenWaypoints(active);

        if (active.CurrentWaypoint == target || takenWaypoints.Contains(target)) return false;

        // check if point is reachable

        List<NavigationMesh2D.Waypoint> path = Battle.NavMesh.AStar(active.CurrentWaypoint.Position, target.Position
            , active.Motion, takenWaypoints, Battle.GetBlockingWaypoints(active));

        if (path == null) return false;
        if (path.Count == 0) return false;

        // Example: a price of 5 with 2 AP at MoveSpeed 3 fits the budget of 6 and costs ceil(5/3)
        // = 2 AP.
        int pathNodes = Battle.NavMesh.CalculatePriceForPath(active.CurrentWaypoint, path, Battle.SlowControl.ActiveSlows);

        // check if point is reachable with AP
        if (pathNodes > active.CurrentAp * active.MoveSpeed) return false;
        
        int apCost = Mathf.CeilToInt(pathNodes / (float)active.MoveSpeed);

        Notify<UpdateAPEvent>(new APEventContext(this, Battle.ActorManager.CurrentActor.CurrentAp, apCost));

        ShowWalkablePaths();
        MarkedPath.Clear();
        // The AStar result is used without the start waypoint, so the start is put in front here
        // and in fullPath.
        MarkedPath.Add(active.CurrentWaypoint);
        MarkedPath.AddRange(path);

        List<NavigationMesh2D.Waypoint> fullPath = new List<NavigationMesh2D.Waypoint>();
        fullPath.Add(active.CurrentWaypoint);
        fullPath.AddRange(path);
        // MarkPath sets MarkedPath to fullPath again and recomputes PathLength.
        MarkPath(fullPath, active.MoveSpeed);

        Notify<UpdateMovementApCostEvent>(new UpdateMovementApCostEventContext(this, apCost));
        return true;
    }

    #endregion

    #region Walkable Paths

    /// <summary>
    /// Depth-first flood from the player actor's waypoint that reveals every waypoint and link
    /// reachable within AP times MoveSpeed cost units. ShowGrid rebuilds the link geometry and
    /// starts the reveal, then SetAllUnreachable hides everything, so the flood re-enables only
    /// what it reaches. ContinuesShowGrid checks activeSelf on each step, so it animates just those
    /// lines.
    /// </summary>
    public void ShowWalkablePaths(bool anim = false)
    {
        // The flood starts from PlayerActor, while ShowGrid reads CurrentActor.
        PlayerActor active = Battle.ActorManager.PlayerActor;

        ShowGrid(anim);
        SetAllUnreachable();
        List<NavigationMesh2D.Waypoint> takenWaypoints = Battle.GetTakenWaypoints(active);
        List<NavigationMesh2D.Waypoint> blockPoints = Battle.GetBlockingWaypoints(active);

        Stack<PathTraceInfo> toSolve = new Stack<PathTraceInfo>();
        List<NavigationMesh2D.Waypoint> solved = new List<NavigationMesh2D.Waypoint>();
        // Blocking waypoints count as solved from the start, so links into them are dropped below.
        solved.AddRange(blockPoints);

        toSolve.Push(new PathTraceInfo(0, active.CurrentWaypoint));
        AvailableWays.Clear();

        int full = active.MoveSpeed;

        while (toSolve.Count > 0)
        {
            PathTraceInfo current = toSolve.Pop();
            solved.Add(current.Last);
            SpriteNavMesh<NavigationMesh2D.Waypoint> expl = GetWaypoint(current.Last);
            int maxPath = active.CurrentAp * active.MoveSpeed;

            // An occupied waypoint reached with the budget used up is left out, since the path
            // could not end there. Reached earlier, it is shown and the flood continues through
            // it.
            if (takenWaypoints.Contains(expl.DataBlock) && current.PathLength >= maxPath) continue;

            AvailableWays.Add(current.Last);
            expl.SpriteRenderer.gameObject.SetActive(true);
            expl.SpriteRenderer.sprite = SpriteManager.Instance.WhiteCircle;
            expl.SpriteRenderer.color = WhiteColor;
            // At the budget the waypoint is shown but not expanded further.
            if (current.PathLength >= maxPath ) continue;

            for (int i = 0; i < current.Last.Links.Count; i++)
            {
                NavigationMesh2D.WaypointLink link = current.Last.Links[i];

                // Moving along a link costs 1, or its slow amount when a slow is active on it.
                BattleArenaSlowControl.SlowInfo info;
                int slow;
                if (!Battle.SlowControl.ActiveSlows.TryGetValue(link, out info))
                {
                    slow = 1;
                }
                else
                {
                    slow = info.SlowAmount;
                }

                // Current examination could be hidden
                bool hidden = false;

                SpriteNavMesh<NavigationMesh2D.WaypointLink> spLink = GetLink(link);
                // Links with an end outside BoundsBox have no sprite and are never followed.
                if (spLink == null) continue;

                // Check if endpoint was solved before
                if (solved.Contains(link.Other(current.Last)))
                {
                    if (blockPoints.Contains(link.Other(current.Last))) continue;
                    if (current.PathLength > spLink.ShortestFound)
                    {
                        hidden = true;
                    }
                }

                // IF it allready has a shorter connection
                if (spLink.ShortestFound < current.PathLength) continue;

                // Setting
                if (link.Setting.Type == NavigationMesh2D.LinkType.Normal && link.Setting.Enabled)
                {
                    // Enabled Normal links are always usable. Full makes the line solid while its
                    // start cost is below MoveSpeed, that is, within the first AP. Example: at
                    // MoveSpeed 3, a link left at cost 2 is solid and one left at cost 3 is
                    // dotted.
                    spLink.LineRenderer.gameObject.SetActive(true);
                    spLink.ShortestFound = current.PathLength;
                    spLink.Full = current.PathLength < full;
                    spLink.Unmark();
                }
                else // Motion
               if (active.Motion.CanUseLink(link, link.FirstPoint == current.Last)) // Move can use link
                {
                    // Other links count only when the actor's Motion allows them in this
                    // direction; the second argument tells whether the link is walked from its
                    // FirstPoint.
                    spLink.LineRenderer.gameObject.SetActive(true);
                    spLink.ShortestFound = current.PathLength;
                    spLink.Full = current.PathLength < full;
                    spLink.Unmark();
                }
                else // Hide and dont add
                {
                    // Unusable links are hidden and not followed.
                    spLink.LineRenderer.gameObject.SetActive(false);
                    continue;
                }

                // Follow link
                if (!hidden) toSolve.Push(new PathTraceInfo(current.PathLength + slow
                    , link.Other(current.Last)));
            }
        }
    }

    /// <summary>
    /// Hides all link lines and waypoint circles and sets each link's ShortestFound to 1000. A link
    /// not yet reached by the next flood then holds a high cost, so its first visit at a lower cost
    /// is accepted.
    /// </summary>
    public void SetAllUnreachable()
    {
        for (int i = 0; i < LinkSprites.Count; i++)
        {
            LinkSprites[i].LineRenderer.gameObject.SetActive(false);
            LinkSprites[i].ShortestFound = 1000;
        }

        for (int i = 0; i < WaypointSprites.Count; i++)
        {
            WaypointSprites[i].SpriteRenderer.gameObject.SetActive(false);
        }
    }

    #endregion

    #region Show Grid

    /// <summary>
    /// Shows every link the current actor's Motion can use and every waypoint circle. Aerial links
    /// keep or build their arc with a dotted white line; all other usable links are reset to a
    /// straight dotted white line. With anim the lines grow over GridShowTime; otherwise they
    /// appear at full length at once.
    /// </summary>
    public void ShowGrid(bool anim)
    {
        Actor cur = Battle.ActorManager.CurrentActor;

        // Visible Grid
        for (int i = 0; i < LinkSprites.Count; i++)
        {
            if (!Battle.ActorManager.CurrentActor.Motion.CanUseLink(LinkSprites[i].DataBlock))
            {
                LinkSprites[i].LineRenderer.gameObject.SetActive(false);
            }
            else
            {
                LinkSprites[i].LineRenderer.gameObject.SetActive(true);
                NavigationMesh2D.WaypointLink link = LinkSprites[i].DataBlock;
                if (LinkSprites[i].DataBlock.Setting.Type == NavigationMesh2D.LinkType.Aerial)
                    LinkSprites[i].SetLineProperties(link.FirstPoint.Position, link.SecondPoint.Position, SpriteManager.Instance.DottedMaterialWhite);
                else
                    LinkSprites[i].SetNormal(link.FirstPoint.Position, link.SecondPoint.Position
                        , false);
            }
        }

        if (anim)
            StartCoroutine(ContinuesShowGrid());
        else
        {
            for (int i = 0; i < LinkSprites.Count; i++)
            {
                if (LinkSprites[i].LineRenderer.gameObject.activeSelf)
                    LinkSprites[i].SetFractionalPoints(1f);
            }
        }

        for (int i = 0; i < WaypointSprites.Count; i++)
        {
            WaypointSprites[i].SpriteRenderer.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Runs the same flood as ShowWalkablePaths, with a budget of fullDist + dotDist and a start
    /// cost below which waypoints and Normal links stay hidden, which gives a ring of reachable
    /// points. Example: start 2, fullDist 3 and dotDist 2 show waypoints reached at cost 2 to 5, a
    /// solid line for Normal links left at cost 2 and dotted ones for cost 3 and 4.
    /// </summary>
    public void EnableGridInDist(int start, int fullDist, int dotDist, EnableType linkType, bool useBlocks = true, bool useSlows = true)
    {
        PlayerActor active = Battle.ActorManager.PlayerActor;

        ShowGrid(true);
        SetAllUnreachable();
        List<NavigationMesh2D.Waypoint> takenWaypoints = Battle.GetTakenWaypoints(active);
        List<NavigationMesh2D.Waypoint> blockPoints = Battle.GetBlockingWaypoints(active);

        // Clear block points depending on type
        if (!useBlocks) blockPoints.Clear();

        Stack<PathTraceInfo> toSolve = new Stack<PathTraceInfo>();
        List<NavigationMesh2D.Waypoint> solved = new List<NavigationMesh2D.Waypoint>();
        solved.AddRange(blockPoints);

        toSolve.Push(new PathTraceInfo(0, active.CurrentWaypoint));
        AvailableWays.Clear();

        int full = fullDist;

        while (toSolve.Count > 0)
        {
            PathTraceInfo current = toSolve.Pop();
            solved.Add(current.Last);
            SpriteNavMesh<NavigationMesh2D.Waypoint> expl = GetWaypoint(current.Last);
            int maxPath = fullDist + dotDist;

            if (takenWaypoints.Contains(expl.DataBlock) && current.PathLength >= maxPath) continue;

            if (current.PathLength >= start)
            {
                AvailableWays.Add(current.Last);
                expl.SpriteRenderer.gameObject.SetActive(true);
                expl.SpriteRenderer.sprite = SpriteManager.Instance.WhiteCircle;
                expl.SpriteRenderer.color = WhiteColor;
            }
            if (current.PathLength >= maxPath) continue;

            for (int i = 0; i < current.Last.Links.Count; i++)
            {
                NavigationMesh2D.WaypointLink link = current.Last.Links[i];
                int slow;
                // Without useSlows, every link costs 1.
                if (useSlows)
                {
                    BattleArenaSlowControl.SlowInfo info;
                    if (!Battle.SlowControl.ActiveSlows.TryGetValue(link, out info))
                    {
                        slow = 1;
                    }
                    else
                    {
                        slow = info.SlowAmount;
                    }
                }
                else
                    slow = 1;

                // Current examination could be hidden
                bool hidden = false;

                SpriteNavMesh<NavigationMesh2D.WaypointLink> spLink = GetLink(link);
                if (spLink == null) continue;

                // Check if endpoint was solved before
                if (solved.Contains(link.Other(current.Last)))
                {
                    if (blockPoints.Contains(link.Other(current.Last))) continue;
                    if (current.PathLength > spLink.ShortestFound)
                    {
                        hidden = true;
                    }
                }

                // IF it allready has a shorter connection
                if (spLink.ShortestFound < current.PathLength) continue;

                // Setting
                if (link.Setting.Type == NavigationMesh2D.LinkType.Normal && link.Setting.Enabled)
                {
                    // ShortestFound is recorded even below start, so later visits at a higher cost
                    // are still pruned.
                    spLink.ShortestFound = current.PathLength;
                    if (current.PathLength >= start)
                    {
                        spLink.LineRenderer.gameObject.SetActive(true);
                        spLink.Full = current.PathLength < full;
                        spLink.Unmark();
                    }
                }
                else if (linkType != EnableType.NormalOnly && active.Motion.CanUseLink(link, link.FirstPoint == current.Last)) // Motion
                {
                    // Other links, including disabled Normal ones, are followed only when linkType
                    // is AnyUseable and the Motion allows them in this direction, and they are
                    // then shown whatever their cost.
                    spLink.LineRenderer.gameObject.SetActive(true);
                    spLink.ShortestFound = current.PathLength;
                    spLink.Full = current.PathLength < full;
                    spLink.Unmark();
                }
                else // Hide and dont add
                {
                    spLink.LineRenderer.gameObject.SetActive(false);
                    continue;
                }

                // Follow link
                if (!hidden) toSolve.Push(new PathTraceInfo(current.PathLength + slow, link.Other(current.Last)));
            }
        }
    }

    /// <summary>
    /// Hides every link, every waypoint and the move marker. MoveIndicator must exist, so
    /// CreateGrid has to have run.
    /// </summary>
    public void HideGrid()
    {
        for (int i = 0; i < LinkSprites.Count; i++)
        {
            LinkSprites[i].LineRenderer.gameObject.SetActive(false);
        }

        for (int i = 0; i < WaypointSprites.Count; i++)
        {
            WaypointSprites[i].SpriteRenderer.gameObject.SetActive(false);

        }

        MoveIndicator.gameObject.SetActive(false);
    }

    #endregion

    #region Grid Creation/Maintenance

    // Creates the Grid
    public void CreateGrid()
    {
        // Nodes come before links and indicators; CreateIndicators in turn prepares battle data
        // before reading the target waypoints.
        CreateNodes();
        CreateLinks();
        CreateIndicators();
    }

    private void CreateIndicators()
    {
        // The move marker is created hidden; SetJumpingIndicator shows it.
        Transform indicator = Instantiate(SpriteManager.Instance.MoveIndicator);
        indicator.parent = SpriteParent;
        MoveIndicator = indicator.GetComponent<JumpingIndicator>();
        indicator.gameObject.SetActive(false);

        // If Goal includes reaching certain points, show goal indicators
        if (Battle.EndType == BattleSystemHub.BattleEndEnum.ReachTarget)
        {            
            // Called just before TargetReachWaypoints is read, once the nav mesh nodes and links
            // already have sprites.
            Battle.DeserializeAfterNavMeshReady();

            ReachTargetIndicator = new List<JumpingIndicator>();
            for (int i = 0; i < Battle.TargetReachWaypoints.Length; i++)
            {
                indicator = Instantiate(SpriteManager.Instance.TargetReachIndicator);
                indicator.parent = SpriteParent;
                JumpingIndicator tr = indicator.GetComponent<JumpingIndicator>();
                indicator.gameObject.SetActive(false);
                // Each marker is placed over its target waypoint and stays hidden until
                // BattleEnteredEvent.
                tr.TargetPosition = Battle.TargetReachWaypoints[i].Position;

                ReachTargetIndicator.Add(tr);
            }
        }
    }

    // Creates the Nodes
    public void CreateNodes()
    {
        // If List exists, empty it, create new one otherwise
        if (WaypointSprites == null) WaypointSprites = new List<SpriteNavMesh<NavigationMesh2D.Waypoint>>();
        else WaypointSprites.Clear();

        // Creates one sprite object per nav mesh waypoint inside BoundsBox. The list is cleared
        // first, so calling this again rebuilds the index that GetWaypoint searches.
        for (int i = 0; i < Battle.NavMesh.NavMeshPoints.Count; i++)
        {
            // Skip points outside Bounds
            if (!BoundsBox.Contains(Battle.NavMesh.NavMeshPoints[i].Position)) continue;

            // Create new Sprite Object from prefab, apply name and position
            GameObject go = Instantiate(SpritePrefab, Battle.NavMesh.NavMeshPoints[i].Position, Quaternion.identity, SpriteParent);
            go.layer = 5;
            go.SetActive(true);
            // The CircleCollider2D of radius 1 is handed to MovementNodeControl and starts
            // disabled.
            CircleCollider2D col = go.AddComponent<CircleCollider2D>();
            col.radius = 1f;

            // Create SpriteNavMesh
            SpriteRenderer sprite = go.GetComponent<SpriteRenderer>();
            LineRenderer lnr = go.GetComponent<LineRenderer>();
            NavigationMesh2D.Waypoint waypoint = Battle.NavMesh.NavMeshPoints[i];
            SpriteNavMesh<NavigationMesh2D.Waypoint> spriteMesh =
                new SpriteNavMesh<NavigationMesh2D.Waypoint>(waypoint, sprite, lnr);
            spriteMesh.SpriteRenderer.sprite = SpriteManager.Instance.WhiteCircle;

            // Add MovementNodeControl
            MovementNodeControl con = go.AddComponent<MovementNodeControl>();
            con.Waypoint = spriteMesh.DataBlock;
            con.Parent = Battle;
            con.Collider = col;
            col.enabled = false;
            con.InitControl();

            // Add to Waypoint list
            WaypointSprites.Add(spriteMesh);
        }
    }

    // Creates all links
    public void CreateLinks()
    {
        // If List exists, empty it, create new one otherwise
        if (LinkSprites == null) LinkSprites = new List<SpriteNavMesh<NavigationMesh2D.WaypointLink>>();
        else LinkSprites.Clear();

        // Loop throu all links
        for (int i = 0; i < Battle.NavMesh.NavigationLinks.Count; i++)
        {
            // A link gets a sprite only when both ends are inside BoundsBox, which is why GetLink
            // can return null elsewhere.
            NavigationMesh2D.WaypointLink link = Battle.NavMesh.NavigationLinks[i];

            // Skip points outside Bounds
            if (!BoundsBox.Contains(link.FirstPoint.Position) || !BoundsBox.Contains(link.SecondPoint.Position)) continue;

            // Calculate Direction and midpoint between both points
            Vector2 dir = link.SecondPoint.Position - link.FirstPoint.Position;
            Vector2 mid = (link.FirstPoint.Position + link.SecondPoint.Position) / 2;

            GameObject go = Instantiate(SpritePrefab, mid, Quaternion.identity, SpriteParent);
            SpriteRenderer sprite = go.GetComponent<SpriteRenderer>();
            LineRenderer lnr = go.GetComponent<LineRenderer>();
            NavigationMesh2D.WaypointLink data = Battle.NavMesh.NavigationLinks[i];
            SpriteNavMesh<NavigationMesh2D.WaypointLink> spriteMesh =
                new SpriteNavMesh<NavigationMesh2D.WaypointLink>(data, sprite, lnr);

            // Angle is measured from the right axis after flipping leftward directions, with the
            // sign taken from the original y: a direction of (3,-3) gives -45 degrees. The
            // object's scale is half the link length, for example 2 for a link 4 units long.
            spriteMesh.Angle = Vector2.Angle(Vector2.right, dir.x < 0 ? -dir : dir) * (dir.y < 0 ? -1 : 1);
            float s = dir.magnitude / 2f;
            go.transform.localScale = new Vector3(s, s, s);

            go.SetActive(true);

            LinkSprites.Add(spriteMesh);

            // Generate a a half circle OR a quarter circle
            
            if (link.Setting.Type == NavigationMesh2D.LinkType.Normal)
                spriteMesh.SetNormal(link.FirstPoint.Position, link.SecondPoint.Position, SpriteManager.Instance.SolidMaterialWhite);
            else if (link.Setting.Type == NavigationMesh2D.LinkType.Aerial)
                spriteMesh.SetLineProperties(link.FirstPoint.Position, link.SecondPoint.Position, SpriteManager.Instance.SolidMaterialWhite);
        }
    }

    // Rebuild specific Link
    public void RebuildLink(NavigationMesh2D.WaypointLink data)
    {
        // Rebuilds the arc of one link from its current end positions; links without a sprite are
        // ignored.
        SpriteNavMesh<NavigationMesh2D.WaypointLink> mesh = GetLink(data);
        if (mesh != null)
        {
            mesh.RebuildLinePoints(data.FirstPoint.Position, data.SecondPoint.Position);
        }
    }

    #endregion

    #region Marking

    // Unmarks a waypoint and link of the path
    public void UnmarkLast()
    {
        // Needs at least two entries in MarkedPath. If the last two waypoints share no link,
        // nothing changes. Otherwise the last waypoint and its link go back to white, the entry is
        // removed, and the icon and PathLength follow the new end.
        NavigationMesh2D.Waypoint last = MarkedPath[MarkedPath.Count - 1];
        SpriteNavMesh<NavigationMesh2D.Waypoint> wp = GetWaypoint(last);
        NavigationMesh2D.WaypointLink lastLink = last.GetLink(MarkedPath[MarkedPath.Count - 2]);
        if (lastLink == null) return;
        SpriteNavMesh<NavigationMesh2D.WaypointLink> lk = GetLink(lastLink);

        wp.Unmark();
        lk.Unmark();

        MarkedPath.RemoveAt(MarkedPath.Count - 1);
        Battle.Icons.MarkIcon(MarkedPath[MarkedPath.Count - 1]);
        CalculatePathLength();
    }
    // Sets the next node on 
    public void MarkNext(NavigationMesh2D.WaypointLink link, int standard)
    {
        // Appends the far end of link to the path and marks it red. The link is solid red while
        // the new PathLength is at most standard, the MoveSpeed passed by callers, so the first
        // AP's worth of steps reads solid. Example: at MoveSpeed 2, the third unit-cost step makes
        // PathLength 3 and is drawn dotted.
        NavigationMesh2D.Waypoint current = MarkedPath[MarkedPath.Count - 1];
        NavigationMesh2D.Waypoint next = link.Other(current);
        SpriteNavMesh<NavigationMesh2D.Waypoint> nextMesh = GetWaypoint(next);
        SpriteNavMesh<NavigationMesh2D.WaypointLink> linkMesh = GetLink(link);

        MarkedPath.Add(next);
        CalculatePathLength();
        Battle.Icons.MarkIcon(MarkedPath[MarkedPath.Count - 1]);

        nextMesh.Mark(false);
        linkMesh.Mark(PathLength <= standard);
    }
    // Goes through a given path and marks it on the grid
    public void MarkPath(List<NavigationMesh2D.Waypoint> path, int standard)
    {
        // Marks each waypoint of path and each link to the next one, summing link costs as it
        // goes; a link is solid while the running cost is at most standard.
        int pathLength = 0;
        Dictionary<NavigationMesh2D.WaypointLink, BattleArenaSlowControl.SlowInfo> slowInfo = Battle.SlowControl.ActiveSlows;

        // Loop through all waypoints in path
        for (int i = 0; i < path.Count; i++)
        {
            // Mark current node
            SpriteNavMesh<NavigationMesh2D.Waypoint> currentMesh = GetWaypoint(path[i]);
            currentMesh.Mark(false);

            // If not last, mark link to next node
            if (i < path.Count - 1)
            {
                NavigationMesh2D.Waypoint current = path[i];
                NavigationMesh2D.WaypointLink link = current.GetLink(path[i + 1]);
                // A gap in the path logs a message and returns, with the earlier marks already set
                // and MarkedPath unchanged.
                if (link == null)
                {
                    Debug.Log("Link in path is missing during Marking.");
                    return;
                }
                BattleArenaSlowControl.SlowInfo info;
                if (!slowInfo.TryGetValue(current.GetLink(path[i + 1]), out info))
                {
                    pathLength += 1;
                }
                else
                {
                    pathLength += info.SlowAmount;
                }
                SpriteNavMesh<NavigationMesh2D.WaypointLink> nextMesh = GetLink(link);
                nextMesh.Mark(pathLength <= standard);

            }
        }

        // Set new marked Path
        MarkedPath.Clear();
        MarkedPath.AddRange(path);
        // path must not be empty, since the icon goes to its last entry.
        Battle.Icons.MarkIcon(MarkedPath[MarkedPath.Count - 1]);
        CalculatePathLength();
    }

    // Calculates the length of the current path
    public void CalculatePathLength()
    {
        // Sums costs over consecutive pairs: unslowed links add 1 and slowed ones add their
        // SlowAmount. Example: three waypoints joined by an unslowed link and a link slowed by 3
        // give 4; zero or one waypoint gives 0.
        Dictionary<NavigationMesh2D.WaypointLink, BattleArenaSlowControl.SlowInfo> slowInfo = Battle.SlowControl.ActiveSlows;
        PathLength = 0;
        for (int i = 0; i < MarkedPath.Count - 1; i++)
        {
            NavigationMesh2D.WaypointLink link = MarkedPath[i].GetLink(MarkedPath[i + 1]);
            BattleArenaSlowControl.SlowInfo info;
            if (!slowInfo.TryGetValue(link, out info))
            {
                PathLength += 1;
            }
            else
            {
                PathLength += info.SlowAmount;
            }
        }
    }

    // True when taking link after the current path stays within maxDist, counting active slows.
    private bool StepFits(NavigationMesh2D.WaypointLink link, int maxDist)
    {
        BattleArenaSlowControl.SlowInfo info;
        // Example: PathLength 4, a link slowed by 2 and a maxDist of 6 fit exactly, since 4 + 2 =
        // 6.
        int cost = Battle.SlowControl.ActiveSlows.TryGetValue(link, out info) ? info.SlowAmount : 1;
        return PathLength + cost <= maxDist;
    }

    public void SetJumpingIndicator(NavigationMesh2D.Waypoint way)
    {
        // A null waypoint hides the marker.
        if (way == null) MoveIndicator.gameObject.SetActive(false);
        else
        {
            MoveIndicator.gameObject.SetActive(true);
            MoveIndicator.TargetPosition = way.Position;
        }
    }

    #endregion

    #region Get and Set

    /// <summary>
    /// Linear search by DataBlock; it returns null for waypoints outside BoundsBox, which have no
    /// sprite.
    /// </summary>
    public SpriteNavMesh<NavigationMesh2D.Waypoint> GetWaypoint(NavigationMesh2D.Waypoint w)
    {
        for (int i = 0; i < WaypointSprites.Count; i++)
        {
            if (WaypointSprites[i].DataBlock == w) return WaypointSprites[i];
        }

        return null;
    }

    /// <summary>
    /// Linear search by DataBlock; it returns null for links with an end outside BoundsBox.
    /// </summary>
    public SpriteNavMesh<NavigationMesh2D.WaypointLink> GetLink(NavigationMesh2D.WaypointLink l)
    {
        for (int i = 0; i < LinkSprites.Count; i++)
        {
            if (LinkSprites[i].DataBlock == l) return LinkSprites[i];
        }

        return null;
    }
    #endregion

    #region Drawing

    public void DrawBoundingBox()
    {
        // The alpha is reset to 0.2 on each draw and the previous gizmo color is restored
        // afterwards. The cube covers the full size of BoundsBox, since the extents are doubled.
        BoundingBoxColor.a = 0.2f;
        Color tmp = Gizmos.color;
        Gizmos.color = BoundingBoxColor;
        Gizmos.DrawCube(BoundsBox.center, 2 * BoundsBox.extents);
        Gizmos.color = tmp;
    }

    #endregion

    #region Enumerators

    /// <summary>
    /// Grows each active link line from its start over GridShowTime, one step per fixed update,
    /// drawing the share time / GridShowTime. Activity is checked on every step, so lines that a
    /// flood enables after the coroutine starts are animated too. Example: with GridShowTime 0.5
    /// and a Timeline.fixedDeltaTime of 0.02, 25 partial steps are drawn. The final loop then draws
    /// every active line whole, because the last partial step stops short of the full share.
    /// </summary>
    public IEnumerator ContinuesShowGrid()
    {
        float time = 0;

        while (time < GridShowTime)
        {
            for (int i = 0; i < LinkSprites.Count; i++)
            {
                if (LinkSprites[i].LineRenderer.gameObject.activeSelf)
                    LinkSprites[i].SetFractionalPoints(time / GridShowTime);
            }
            yield return new WaitForFixedUpdate();
            time += Timeline.fixedDeltaTime;
        }

        for (int i = 0; i < LinkSprites.Count; i++)
        {
            if (LinkSprites[i].LineRenderer.gameObject.activeSelf)
                LinkSprites[i].SetFractionalPoints(1f);
        }

    }
    #endregion
    #endregion
}
