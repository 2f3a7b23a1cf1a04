/*
 * Holds a 2D navigation graph of ground and aerial waypoints joined by links, searches it for
 * routes, and turns a route into per-link movement instructions. Waypoints and links live in two
 * pairs of lists, ground and aerial. Each link registers itself in the Links list of both its
 * endpoints, and a waypoint can point at some of those links through its direction keys. FindPath
 * drops points to the ground and calls AStar, which uses InitAStarData to place the start and
 * destination on links and then runs a best-first search over NavigationNode entries;
 * TranslateWaypointsToInstructions converts the resulting waypoint list into NavigationInstruction
 * entries with running prices. Because waypoints and links reference each other as objects,
 * OnBeforeSerialize flattens them into index-based structs and OnAfterDeserialize rebuilds the
 * objects and every waypoint's link list from them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NavigationMesh2D : MyBehaviour, ISerializationCallbackReceiver
{
    public enum WaypointType { Regular, Aerial }
    public enum LinkType { Normal, Aerial }
    /// <summary>
    /// A graph node. Links holds every link touching it. The four direction keys are positions in
    /// that list, with -1 meaning none, so any code that removes or reorders Links has to move the
    /// keys with it, as RemoveLinkFromWaypoint does.
    /// </summary>
    public class Waypoint : IPositionable, IEquatable<string>
    {
        public string Name;
        public WaypointType Type;
        [SerializeField]
        Vector2 position;
        /// <summary>
        /// Moving a waypoint through this setter does not clear the cached line equation or curve
        /// length of its links. Those caches are recomputed only when a link's endpoints or control
        /// point are assigned.
        /// </summary>
        public Vector2 Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }
        public List<WaypointLink> Links;
        public int HandleId;
        /// <summary>
        /// Position of this waypoint in its own list, NavMeshPoints or AerialPoints.
        /// OnBeforeSerialize rewrites it, and saved links refer to their endpoints by it.
        /// </summary>
        public int Index;

        /// <summary>
        /// Index into Links of the link taken when going up, or -1. Example: with Links [a, b, c]
        /// and UpKey 2, UpLink is c.
        /// </summary>
        public int UpKey = -1;
        public int DownKey = -1;
        public int LeftKey = -1;
        public int RightKey = -1;

        /// <summary>
        /// A negative key gives null. A key at or past Links.Count makes the list indexer throw.
        /// </summary>
        public WaypointLink UpLink
        {
            get
            {
                if (UpKey >= 0)
                    return Links[UpKey];
                else
                    return null;
            }
        }

        public WaypointLink DownLink
        {
            get
            {
                if (DownKey >= 0)
                    return Links[DownKey];
                else
                    return null;
            }
        }

        public WaypointLink LeftLink
        {
            get
            {
                if (LeftKey >= 0)
                    return Links[LeftKey];
                else
                    return null;
            }
        }

        public WaypointLink RightLink
        {
            get
            {
                if (RightKey >= 0)
                    return Links[RightKey];
                else
                    return null;
            }
        }

        public bool KeyConflict;

        /// <summary>
        /// Used by OnAfterDeserialize, whose object initializer fills the fields and replaces Links
        /// anyway.
        /// </summary>
        public Waypoint()
        {
            Links = new List<WaypointLink>();
        }

        public Waypoint(string name, WaypointType type, Vector2 pos, int index)
        {
            Name = name;
            Links = new List<WaypointLink>();
            Type = type;
            Position = pos;
            Index = index;
        }

        /// <summary>
        /// Linear scan returning the first link whose far end is way, or null. When two parallel
        /// links reach the same waypoint, only the earlier one is returned.
        /// </summary>
        public WaypointLink GetLink(Waypoint way)
        {
            for (int i = 0; i < Links.Count; i++)
            {
                if (Links[i].Other(this) == way)
                    return Links[i];
            }

            return null;
        }

        /// <summary>
        /// Detaches every link from the waypoint at its other end and from this waypoint, and
        /// returns the detached links so the caller can also drop them from the mesh's link lists.
        /// The other waypoint loses the link through List.Remove, so its direction keys are left
        /// unchanged.
        /// </summary>
        public List<WaypointLink> ClearAllLinks()
        {
            List<WaypointLink> lks = new List<WaypointLink>();
            for (int i = 0; i < Links.Count; i++)
            {
                Waypoint other = Links[i].Other(this);
                other.Links.Remove(Links[i]);

                lks.Add(Links[i]);
            }

            Links.Clear();
            return lks;
        }

        /// <summary>
        /// Compares Name with case-sensitive string equality, unlike the case-insensitive lookup in
        /// GetWaypointByName.
        /// </summary>
        public bool Equals(string other)
        {
            return this.Name == other;
        }

        /// <summary>
        /// Same scan as GetLink, answering only whether some link reaches other.
        /// </summary>
        public bool HasLink(Waypoint other)
        {
            for (int i = 0; i < Links.Count; i++)
            {
                if (this.Links[i].Other(this) == other)
                    return true;
            }

            return false;
        }
    }
    /// <summary>
    /// Serializable flag set that LinkSetting keeps twice, as PositiveDirectionData and
    /// NegativeDirectionData. The parameterless constructor leaves every flag false.
    /// </summary>
    [Serializable]
    public class LinkDirectionData
    {
        public bool Jump;
        public bool LedgeGrab;
        public bool LadderClimb;
        public bool MiteJump;

        public LinkDirectionData()
        {

        }

        public LinkDirectionData(bool jump, bool ledge, bool ladder, bool mite = false)
        {
            Jump = jump; LedgeGrab = ledge; LadderClimb = ladder; MiteJump = mite;
        }
    }
    /// <summary>
    /// Flat form of a WaypointLink. FirstPoint and SecondPoint hold the Index of the endpoints in
    /// the point list that matches the link list this entry is stored in, and SelectedSetting
    /// restores CurrentSetting.
    /// </summary>
    [Serializable]
    public struct Link_Serialized
    {
        public int FirstPoint;
        public int SecondPoint;
        public LinkSetting[] Settings;
        public Vector2 ControlPoint;
        public int SelectedSetting;
        public float Overstep;
        public int Index;
    }
    /// <summary>
    /// Flat form of a Waypoint. Up, Down, Left and Right store the raw direction keys, which point
    /// at the right links only while the waypoint's Links list is rebuilt in the same order.
    /// </summary>
    [Serializable]
    public struct Waypoint_Serialized
    {
        public string Name;
        public WaypointType Type;
        public Vector2 Position;
        public int Index;
        public int Up, Down, Left, Right;
    }
    /// <summary>
    /// One named configuration of a link. A link keeps a list of these and CurrentSetting picks the
    /// active one, which decides the link's type, whether it is enabled and whether it is one way.
    /// ParentLink points back at the owning link and is reset to the rebuilt link after loading.
    /// </summary>
    [Serializable]
    public class LinkSetting
    {
        public string SettingName;
        public LinkType Type;
        public bool Enabled = true;
        public bool OneWayLink;
        public LinkDirectionData PositiveDirectionData;
        public LinkDirectionData NegativeDirectionData;
        public WaypointLink ParentLink;
        public bool Default;

        public LinkSetting(string name, LinkType type, bool oneWay,
            LinkDirectionData pos, LinkDirectionData neg, WaypointLink link, bool def)
        {
            SettingName = name;
            Type = type;
            OneWayLink = oneWay;
            PositiveDirectionData = pos;
            NegativeDirectionData = neg;
            ParentLink = link;
            Default = def;
        }

        /// <summary>
        /// Overwrites every field except Enabled, which keeps its current value.
        /// </summary>
        public void Set(string name, LinkType type, bool oneWay,
            LinkDirectionData pos, LinkDirectionData neg, WaypointLink link, bool def)
        {
            SettingName = name;
            Type = type;
            OneWayLink = oneWay;

            PositiveDirectionData = pos;
            NegativeDirectionData = neg;
            ParentLink = link;
            Default = def;
        }


        /// <summary>
        /// A one-way link can be entered only from its FirstPoint; a two-way link can be entered
        /// from either end. The comparison is by reference, so ParentLink must be the link that
        /// owns this setting.
        /// </summary>
        public bool TravesableDirection(Waypoint start)
        {
            return (!OneWayLink || start == ParentLink.FirstPoint);
        }
    }
    /// <summary>
    /// An edge between two waypoints. It caches a line equation for the straight segment, used by
    /// HasPoint and GetDistanceFromPoint, and a curve length for aerial settings. The equation is
    /// cleared only when FirstPoint or SecondPoint is assigned; the length is also cleared when
    /// ControlPoint is assigned.
    /// </summary>
    public class WaypointLink
    {
        public List<LinkSetting> LinkSettings;
        public int CurrentSetting;

        public int Index;
        public int HandleId;

        /// <summary>
        /// Cached segment data. length is the vector from FirstPoint to SecondPoint, direction is
        /// its unit vector, normal is its unit perpendicular, and c is the offset that makes
        /// normal·p + c zero on the line.
        /// </summary>
        bool EquationCreated = false;
        Vector2 direction, normal, length;
        Vector2 ctrl;
        Waypoint fst, snd;
        float c;

        /// <summary>
        /// Saved and restored with the link. On load, a value below 0.01 becomes 1.5.
        /// </summary>
        public float Overstep = 1.5f;

        /// <summary>
        /// Parameterless form used when rebuilding links after deserialization. It adds an unnamed
        /// default setting so Setting works even if no settings were saved; OnAfterDeserialize
        /// replaces that setting when saved ones exist. It does not register the link with any
        /// waypoint.
        /// </summary>
        public WaypointLink()
        {
            LinkDirectionData pos = new LinkDirectionData();
            LinkDirectionData neg = new LinkDirectionData();
            LinkSettings = new List<LinkSetting>();
            LinkSettings.Add(new LinkSetting(string.Empty, LinkType.Normal, false, pos, neg, this, true));
        }

        /// <summary>
        /// Registers the new link in both waypoints' Links lists but does not add it to
        /// NavigationLinks or AerialLinks, which the caller has to do. The control point starts at
        /// the midpoint, so ends (0,0) and (4,2) give (2,1). The only setting is named Setting 0
        /// and marked default.
        /// </summary>
        public WaypointLink(Waypoint w1, Waypoint w2, LinkType type = LinkType.Normal, bool oneWayLink = false)
        {
            FirstPoint = w1;
            SecondPoint = w2;
            w1.Links.Add(this);
            w2.Links.Add(this);
            CurrentSetting = 0;
            ControlPoint = (FirstPoint.Position + SecondPoint.Position) / 2f;

            LinkDirectionData pos = new LinkDirectionData();
            LinkDirectionData neg = new LinkDirectionData();
            LinkSettings = new List<LinkSetting>();
            LinkSettings.Add(new LinkSetting("Setting 0", type, oneWayLink, pos, neg, this, true));
        }

        public Waypoint FirstPoint
        {
            get
            {
                return fst;
            }
            set
            {
                fst = value;
                EquationCreated = false;
                DistCalculated = false;
            }
        }
        public Waypoint SecondPoint
        {
            get
            {
                return snd;
            }
            set
            {
                snd = value;
                EquationCreated = false;
                DistCalculated = false;
            }
        }
        
        public Vector2 ControlPoint
        {
            get
            {
                return ctrl;
            }
            set
            {
                ctrl = value;
                DistCalculated = false;
            }
        }
        /// <summary>
        /// The active setting. This throws if CurrentSetting is outside LinkSettings, for example
        /// when a saved SelectedSetting is larger than the saved list.
        /// </summary>
        public LinkSetting Setting
        {
            get
            {
                return LinkSettings[CurrentSetting];
            }
        }
        /// <summary>
        /// Horizontal part of the unnormalized FirstPoint-to-SecondPoint vector. Its sign says
        /// whether SecondPoint lies to the right (positive) or left (negative), and its size grows
        /// with the link's width.
        /// </summary>
        public float Orientation
        {
            get
            {
                return Direction(FirstPoint).x;
            }
        }

        /// <summary>
        /// When both ends share an x, LeftWay returns SecondPoint and RightWay returns FirstPoint,
        /// so the two are always different waypoints.
        /// </summary>
        public Waypoint LeftWay
        {
            get
            {
                if (FirstPoint.Position.x < SecondPoint.Position.x)
                    return FirstPoint;
                else
                    return SecondPoint;
            }
        }

        public Waypoint RightWay
        {
            get
            {
                if (FirstPoint.Position.x >= SecondPoint.Position.x)
                    return FirstPoint;
                else
                    return SecondPoint;
            }
        }

        float Dist;
        bool DistCalculated = false;
        
        /// <summary>
        /// Ties go to SecondPoint because the comparison is strict.
        /// </summary>
        public Waypoint GetWaypointClosest(Vector2 vec)
        {
            Vector2 dirFst = vec - FirstPoint.Position;
            Vector2 dirSnd = vec - SecondPoint.Position;

            if (dirFst.magnitude < dirSnd.magnitude)
                return FirstPoint;
            else
                return SecondPoint;
        }

        /// <summary>
        /// Accepts a point within 0.5 units of the infinite line through the endpoints whose
        /// projection also lies in the widened segment. Example: with ends (0,0) and (4,0), point
        /// (2,0.3) is 0.3 from the line and its parameter is (2·4)/16 = 0.5, so it passes.
        /// </summary>
        public bool HasPoint(Vector2 point)
        {
            if (!EquationCreated)
                CreateEquation();

            float res = normal.x * point.x + normal.y * point.y + c;
            if (Mathf.Abs(res) > 0.5f)
                return false;

            // The parameter is the projection onto the link, so vertical links are measured too.
            // The 0.05 margin accepts points slightly past either end.
            float param = Vector2.Dot(point - FirstPoint.Position, length) / length.sqrMagnitude;
            float overstep = 0.05f;
            if (param < 0 - overstep || param > 1 + overstep)
                return false;

            return true;
        }

        /// <summary>
        /// With ends (0,0) and (4,0) this gives direction (1,0), normal (0,1) and c = 0, so n·p + c
        /// for any point is its signed height above the line.
        /// </summary>
        private void CreateEquation()
        {
            length = SecondPoint.Position - FirstPoint.Position;
            direction = length.normalized;
            normal = new Vector2(-direction.y, direction.x);
            normal = normal.normalized;

            c = -normal.x * FirstPoint.Position.x - normal.y * FirstPoint.Position.y;
            EquationCreated = true;
        }

        /// <summary>
        /// Any waypoint other than FirstPoint yields FirstPoint, including one that is not on this
        /// link.
        /// </summary>
        public Waypoint Other(Waypoint w)
        {
            if (w == FirstPoint)
                return SecondPoint;
            else
                return FirstPoint;
        }

        /// <summary>
        /// The arrow follows the active setting's one-way flag.
        /// </summary>
        public override string ToString()
        {
            if (LinkSettings[CurrentSetting].OneWayLink)
                return $"{FirstPoint.Name} -> {SecondPoint.Name}";
            else
                return $"{FirstPoint.Name} <=> {SecondPoint.Name}";
        }

        /// <summary>
        /// t is clamped to 0..1, so the result never leaves the segment.
        /// </summary>
        public Vector2 GetPointOnParameter(float t)
        {
            if (!EquationCreated)
                CreateEquation();

            float param = t > 1 ? 1 : (t < 0 ? 0 : t);

            // t runs across the whole link, from FirstPoint at 0 to SecondPoint at 1.
            return FirstPoint.Position + param * length;
        }

        /// <summary>
        /// The vector is unnormalized. Any start other than FirstPoint is treated as SecondPoint.
        /// </summary>
        public Vector2 Direction(Waypoint startPoint)
        {
            if (startPoint == FirstPoint)
                return SecondPoint.Position - FirstPoint.Position;
            else
                return FirstPoint.Position - SecondPoint.Position;
        }   

        /// <summary>
        /// Non-aerial settings give the straight distance. Aerial settings approximate the
        /// quadratic curve through ControlPoint by summing steps chords. Example: ends (0,0) and
        /// (2,0) with control (1,2) and steps 2 sample the point (1,1) and give 2·√2 ≈ 2.83. Only
        /// the default 20-step result is read back from the cache.
        /// </summary>
        public float GetDistance(int steps = 20)
        {
            if (LinkSettings[CurrentSetting].Type != LinkType.Aerial)
            {
                return (FirstPoint.Position - SecondPoint.Position).magnitude;
            }
            else
            {
                if (DistCalculated && steps == 20)
                    return Dist;
               
                Dist = 0;
                float t = 1.0f / steps;
                Vector2 prevPos, tmp;
                prevPos = FirstPoint.Position;
                for (int i = 1; i <= steps; i++)
                {
                    tmp = QuadraticBezier(i * t, FirstPoint.Position, ControlPoint, SecondPoint.Position);
                    Dist += (tmp - prevPos).magnitude;
                    prevPos = tmp;
                }

                DistCalculated = true;
                return Dist;
            }
        }

        /// <summary>
        /// Measures against the infinite line, not the segment, so a far point in line with a short
        /// link scores zero.
        /// </summary>
        public float GetDistanceFromPoint(Vector2 point)
        {
            if (!EquationCreated)
                CreateEquation();

            // The result is signed; the closest-link search compares its absolute value.
            return normal.x * point.x + normal.y * point.y + c;
        }

        /// <summary>
        /// One name per setting in list order, so an index into the result is also a valid
        /// CurrentSetting value.
        /// </summary>
        public string[] GetSettingNames()
        {
            string[] settingNames = new string[LinkSettings.Count];
            for (int i = 0; i < LinkSettings.Count; i++)
                settingNames[i] = LinkSettings[i].SettingName;
            return settingNames;
        }
    }
    /// <summary>
    /// Search state for AStar: the waypoint reached, the waypoints passed on the way there (Road)
    /// and the distance walked. Ordering by SuccessRate lets AStar keep its serve list sorted
    /// ascending and take the best node from the end.
    /// </summary>
    public class NavigationNode : IComparable
    {
        public Vector2 TargetDestination;
        public Vector2 StartLocation;
        public bool OnGrid;

        public Waypoint CurrentWaypoint;
        public List<Waypoint> Road;
        public float DistanceTravelled;

        public NavigationNode()
        {

        }

        /// <summary>
        /// Starts a search branch; road must be non-empty. With onGrid, the last waypoint of road
        /// becomes CurrentWaypoint and is dropped from Road, so a start standing on a waypoint does
        /// not list it in the returned route. Otherwise it stays in Road.
        /// </summary>
        public NavigationNode(Vector2 origin, Vector2 current, Vector2 target, float distTravelled, Waypoint[] road, bool onGrid = false)
        {
            Road = new List<Waypoint>();
            DistanceTravelled = distTravelled;
            StartLocation = origin;
            TargetDestination = target;
            OnGrid = onGrid;
            
            if(onGrid)
            {
                Road.AddRange(road);
                CurrentWaypoint = Road[Road.Count - 1];
                Road.RemoveAt(Road.Count - 1);
            }
            else
            {
                Road.AddRange(road);
                CurrentWaypoint = Road[Road.Count - 1];
            }
        }

        /// <summary>
        /// Extends last by one waypoint, copying its Road so branches never share a list, and adds
        /// the straight distance between the two waypoints. Example: last at (0,0) with 3 travelled
        /// and current at (3,4) gives DistanceTravelled 8.
        /// </summary>
        public NavigationNode(NavigationNode last, Waypoint current, bool onGrid = false)
        {
            TargetDestination = last.TargetDestination;
            StartLocation = last.StartLocation;
            Road = new List<Waypoint>();
            Road.AddRange(last.Road);
            CurrentWaypoint = current;
            if (!onGrid)
                Road.Add(current);

            DistanceTravelled = last.DistanceTravelled + (CurrentLocation - last.CurrentLocation).magnitude;
            OnGrid = onGrid;
        }

        public Vector2 CurrentLocation
        {
            get
            {
                return CurrentWaypoint.Position;
            }
        }

        /// <summary>
        /// Rewards progress toward the target and penalizes distance walked quadratically. Example:
        /// start (0,0), target (10,0), current (4,0) and 4 travelled give (100 + 10 − 6) / 16 =
        /// 6.5. A node with zero distance travelled and a positive numerator yields positive
        /// infinity under float division.
        /// </summary>
        public float SuccessRate
        {
            get
            {
                return ((100 + (TargetDestination - StartLocation).magnitude) - (TargetDestination - CurrentLocation).magnitude)
                    / Mathf.Pow(DistanceTravelled, 2);
            }
        }              

        /// <summary>
        /// Orders ascending by SuccessRate. An argument that is not a NavigationNode makes this
        /// node compare as the smaller one.
        /// </summary>
        public int CompareTo(object obj)
        {
            NavigationNode other = obj as NavigationNode;
            if (other == null)
                return -1;

            if (this.SuccessRate > other.SuccessRate)
                return 1;
            else if (this.SuccessRate < other.SuccessRate)
                return -1;
            else
                return 0;
        }
    }
    /// <summary>
    /// One step of a route: follow TargetLink toward Destination. Direction 1 means toward the
    /// link's SecondPoint and -1 toward its FirstPoint. PathPrice is the running price of the route
    /// up to and including this step.
    /// </summary>
    public class NavigationInstruction
    {
        public WaypointLink TargetLink;
        public float Direction;
        public Vector2 Destination;

        public bool Processed;
        public int PathPrice;
    }
    /// <summary>
    /// Orders waypoints by the angle at ReferencePoint between the waypoint and origin, smallest
    /// first. Example: with origin (1,0) and reference (0,0), a waypoint at (2,0) has angle 0 and
    /// sorts before one at (0,1) with angle π/2.
    /// </summary>
    public class WaypointFacingComparer : IComparer<Waypoint>
    {
        public Vector2 DirectionVector;
        public Vector2 ReferencePoint;

        public WaypointFacingComparer(Vector2 origin, Vector2 referencePoint)
        {
            DirectionVector = origin - referencePoint;
            DirectionVector.Normalize();
            ReferencePoint = referencePoint;
        }

        public int Compare(Waypoint x, Waypoint y)
        {
            Vector2 dir1 = (x.Position - ReferencePoint).normalized;
            Vector2 dir2 = (y.Position - ReferencePoint).normalized;

            // The angle is taken against DirectionVector; Acos returns NaN when the dot product
            // falls outside -1..1.
            float angle1 = Vector2.Dot(dir1, DirectionVector);
            float angle2 = Vector2.Dot(dir2, DirectionVector);
            
            float radians1 = Mathf.Acos(angle1);
            float radians2 = Mathf.Acos(angle2);

            // Near-equal angles count as equal through Mathf.Approximately, so their relative
            // order after sorting is not fixed.
            if (radians1 > radians2)
                return 1;
            else if (Mathf.Approximately(radians1, radians2))
                return 0;
            else
                return -1;
        }
    }
    /// <summary>
    /// Tests whether a point is strictly closer than Range to Point; a point exactly Range away
    /// fails.
    /// </summary>
    public class DistancePredicate
    {
        public Vector2 Point;
        public float Range;

        public DistancePredicate(float range, Vector2 point)
        {
            this.Point = point;
            this.Range = range;
        }

        public bool Eval(Vector2 other)
        {
            return (Point - other).magnitude < Range;
        }
    }

    public interface IPositionable {
        Vector2 Position { get; set; }
    }
    
    /// <summary>
    /// Drawn as a translucent gizmo cube by DrawBoundingBox.
    /// </summary>
    public Bounds BoundingBox;
    /// <summary>
    /// Ground graph together with NavigationLinks. Ground links must join ground points, because
    /// saved link ends are looked up in NavMeshPoints on load.
    /// </summary>
    public List<Waypoint> NavMeshPoints = new List<Waypoint>();
    public List<Waypoint> AerialPoints = new List<Waypoint>();
    public List<WaypointLink> NavigationLinks = new List<WaypointLink>();

    /// <summary>
    /// Aerial graph together with AerialPoints. Saved aerial link ends are looked up in
    /// AerialPoints on load.
    /// </summary>
    public List<WaypointLink> AerialLinks = new List<WaypointLink>();

    /// <summary>
    /// DrawBoundingBox draws the box only while this is true.
    /// </summary>
    [HideInInspector]
    public bool AutomatedFoldout;
    /// <summary>
    /// Its alpha is forced to 0.2 each time the box is drawn.
    /// </summary>
    [HideInInspector]
    public Color BoundingBoxColor = new Color(.0f, .8f, .2f, 0.1f);

    public bool DisplayFoldout;
    public bool DrawXs;
    public bool DataFoldout;
    public bool AerialFoldout;
    public bool GroundFoldout;
    public bool GroundPointsFoldout;
    public bool GroundLinkFoldout;
    public bool AerialPointsFoldout;
    public bool AerialLinksFoldout;
    public bool LinkSplittingFoldout;
    public bool UtilityFoldout;

    /// <summary>
    /// Unity-serialized mirror of the object graph, refilled by OnBeforeSerialize and read by
    /// OnAfterDeserialize. Edits made directly to these lists are overwritten on the next save.
    /// </summary>
    public List<Waypoint_Serialized> SerializedNodes = new List<Waypoint_Serialized>();

    public List<Waypoint_Serialized> SerializedAerialNodes = new List<Waypoint_Serialized>();
    public List<Link_Serialized> SerializedLinks = new List<Link_Serialized>();
    public List<Link_Serialized> SerializedAerialLinks = new List<Link_Serialized>();

    /// <summary>
    /// Unity calls this while the object is selected in the editor.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        DrawBoundingBox();
    }

    /// <summary>
    /// Linear scan of the chosen grid. Only waypoints nearer than 1000 units count, so an empty
    /// grid, or one whose points are all that far away, returns null. Ties keep the earlier
    /// waypoint.
    /// </summary>
    public Waypoint GetClosestWaypoint(Vector2 pos, WaypointType grid = WaypointType.Regular)
    {
        var list =
            grid == WaypointType.Regular ?
            NavMeshPoints : AerialPoints;

        Waypoint closest = null;
        float minDist = 1000;
        for (int i = 0; i < list.Count; i++)
        {
            Vector2 dir = pos - list[i].Position;
            if (dir.magnitude < minDist)
            {
                closest = list[i];
                minDist = dir.magnitude;
            }
        }

        return closest;
    }
    
    /// <summary>
    /// Searches ground links only, by distance to each link's infinite line, and ignores whether
    /// the active setting is enabled. The minimum starts at 1000000, so a link farther than that is
    /// never chosen.
    /// </summary>
    public WaypointLink GetClosestLinkLinear(Vector2 input)
    {
        WaypointLink minLink = null;
        float minDist = 1000000;
        for (int i = 0; i < NavigationLinks.Count; i++)
        {
            float dist = Mathf.Abs(NavigationLinks[i].GetDistanceFromPoint(input));
            if (dist < minDist)
            {
                minDist = dist;
                minLink = NavigationLinks[i];
            }
        }

        return minLink;
    }
    
    /// <summary>
    /// Returns the first link in list order whose band contains the point, skipping disabled
    /// settings and, unless allowFlight is set, aerial-type settings. With dropToGround, the point
    /// is first moved onto the platform below it by a raycast.
    /// </summary>
    public WaypointLink GetLinkContainingLinear(Vector2 input, bool dropToGround = true, bool allowFlight = false, WaypointType gridType = WaypointType.Regular)
    {
        Vector2 point = dropToGround ? DropToGround(input) : input;

        List<WaypointLink> links =
            gridType == WaypointType.Regular ? NavigationLinks : AerialLinks;

        for (int i = 0; i < links.Count; i++)
        {
            if (!links[i].Setting.Enabled)
                continue;

            if (!allowFlight && links[i].Setting.Type == LinkType.Aerial)
                continue;

            if (links[i].HasPoint(point))
                return links[i];
        }

        return null;
    }

    /// <summary>
    /// Case-insensitive and ground waypoints first, so a name present in both grids resolves to the
    /// ground one. Returns null when the name is absent.
    /// </summary>
    public Waypoint GetWaypointByName(string name)
    {
        for (int i = 0; i < NavMeshPoints.Count; i++)
        {
            if (String.Compare(NavMeshPoints[i].Name, name, true) == 0)
                return NavMeshPoints[i];
        }

        for (int i = 0; i < AerialPoints.Count; i++)
        {
            if (String.Compare(AerialPoints[i].Name, name, true) == 0)
                return AerialPoints[i];
        }

        return null;
    }

    /// <summary>
    /// Same case-insensitive scan, limited to one grid.
    /// </summary>
    public Waypoint GetWaypointByName(string name, WaypointType type)
    {
        List<Waypoint> points = type == WaypointType.Regular ? NavMeshPoints : AerialPoints;
        for (int i = 0; i < points.Count; i++)
        {
            if (String.Compare(points[i].Name, name, true) == 0)
                return points[i];
        }

        return null;
    }

    /// <summary>
    /// Returns the link end within closeDist of pos, checking FirstPoint first, or null when pos
    /// lies in the link's interior.
    /// </summary>
    public Waypoint CloseWaypointOnLink(WaypointLink link, Vector2 pos, float closeDist = .5f)
    {
        if (Vector2.Distance(link.FirstPoint.Position, pos) < closeDist)
            return link.FirstPoint;

        if (Vector2.Distance(link.SecondPoint.Position, pos) < closeDist)
            return link.SecondPoint;

        return null;
    }

    /// <summary>
    /// Detaches the link from both ends, shifting their direction keys, then removes it from
    /// whichever global list holds it. The waypoints stay in the mesh even if left with no links.
    /// </summary>
    public void RemoveLink(WaypointLink link)
    {
        RemoveLinkFromWaypoint(link.FirstPoint, link);
        RemoveLinkFromWaypoint(link.SecondPoint, link);
        if (NavigationLinks.Contains(link))
            NavigationLinks.Remove(link);
        else if (AerialLinks.Contains(link))
            AerialLinks.Remove(link);
    }

    /// <summary>
    /// Keeps direction keys pointing at the same links after a removal: a key equal to the removed
    /// position becomes -1, and a larger one drops by one. Example: Links [a, b, c] with UpKey 2
    /// and LeftKey 1; removing b gives LeftKey -1 and UpKey 1, which still names c.
    /// </summary>
    private static void RemoveLinkFromWaypoint(Waypoint way, WaypointLink link)
    {
        int idx = way.Links.IndexOf(link);
        if (idx < 0)
            return;

        way.Links.RemoveAt(idx);
        way.UpKey = way.UpKey == idx ? -1 : (way.UpKey > idx ? way.UpKey - 1 : way.UpKey);
        way.DownKey = way.DownKey == idx ? -1 : (way.DownKey > idx ? way.DownKey - 1 : way.DownKey);
        way.LeftKey = way.LeftKey == idx ? -1 : (way.LeftKey > idx ? way.LeftKey - 1 : way.LeftKey);
        way.RightKey = way.RightKey == idx ? -1 : (way.RightKey > idx ? way.RightKey - 1 : way.RightKey);
    }

    /// <summary>
    /// Each link is detached from the waypoint at its other end and removed from the global lists.
    /// This waypoint's own list is cleared in one step afterwards, so the loop index stays valid
    /// while iterating.
    /// </summary>
    public void RemoveWaypoint(Waypoint way)
    {
        for (int i = 0; i < way.Links.Count; i++)
        {
            RemoveLinkFromWaypoint(way.Links[i].Other(way), way.Links[i]);
            if (NavigationLinks.Contains(way.Links[i]))
                NavigationLinks.Remove(way.Links[i]);
            else if (AerialLinks.Contains(way.Links[i]))
                AerialLinks.Remove(way.Links[i]);
        }

        way.Links.Clear();

        if (NavMeshPoints.Contains(way))
            NavMeshPoints.Remove(way);
        else if (AerialPoints.Contains(way))
            AerialPoints.Remove(way);
    }

    /// <summary>
    /// Best-first search from start to destination over one grid. It returns the waypoints to visit
    /// in order, or null when the start is off the mesh or no route is found. A waypoint is marked
    /// visited when first queued, so the first branch to reach it keeps it; waypoints in blocks are
    /// marked in advance and never entered. Positions are used as given.
    /// </summary>
    public List<Waypoint> AStar(Vector2 start, Vector2 destination, Actor.MotionCapabilities motionCap,
        List<Waypoint> occupied = null, List<Waypoint> blocks = null, WaypointType grid = WaypointType.Regular)
    {
        WaypointLink startLink = null, destLink = null;
        Waypoint startWay = null, destWay = null;

        InitAStarData(start, destination, ref startLink, ref destLink, ref startWay, ref destWay, grid);

        if (startLink == null)
        {
            Debug.LogWarning("Object not on NavMesh.");
            LogPath(null);
            return null;
        }

        // Start and destination on the same link: the route is just the destination waypoint when
        // the destination is at a link end, or empty when it lies mid-link.
        if (startLink == destLink)
        {
            List<Waypoint> roundTrip = new List<Waypoint>();
            if (destWay != null)
                roundTrip.Add(destWay);

            LogPath(roundTrip);
            return roundTrip;
        }

        List<Waypoint> visited = new List<Waypoint>();

        if(blocks != null)
            visited.AddRange(blocks);

        //Get the initial links of startWay and add them to the service list
        var serveList = GetAStarServeList(startLink, startWay, ref visited, start, destination);

        bool blocked = false; //A flag to mark if we've reached the destWay, but the space is already occupied by an Actor
        while (serveList.Count != 0)
        {
            //Remove the NavNode with the best success and record current Waypoint as visited
            NavigationNode node = serveList[serveList.Count - 1];
            serveList.Remove(node);

            Waypoint current = node.CurrentWaypoint;
            // Once the destination has proved occupied, the next dequeued node whose waypoint is
            // free ends the search with its full road.
            if (blocked)
            {
                if (occupied == null || !occupied.Contains(current))
                {
                    LogPath(node.Road);
                    return node.Road;
                }
            }

            // The goal is destWay when the destination sits on a waypoint. When it lies inside a
            // link, reaching either end of that link ends the search.
            if (current == destWay || (destWay == null && destLink != null &&
                (current == destLink.FirstPoint || current == destLink.SecondPoint)))
            {
                // Occupied goal: walk the road back to the latest free waypoint and return the
                // road up to it. Example: road [A, B, C] with only C occupied returns [A, B].
                // Index 0 is never tested, so if every later waypoint is occupied the search
                // continues in blocked mode.
                if (occupied != null && occupied.Contains(current))
                {
                    for (int i = node.Road.Count - 1; i > 0; i--)
                    {
                        if (!occupied.Contains(node.Road[i]))
                        {
                            LogPath(node.Road);
                            return node.Road.GetRange(0, i + 1);
                        }
                    }

                    blocked = true;
                }
                else
                {
                    LogPath(node.Road);
                    return node.Road;
                }
            }

            //Foreach link in CurrentWaypoint, create a new NavNode and add it to the serve list if the link hasn't been explored yet
            for (int i = 0; i < current.Links.Count; i++)
            {
                // The actor's motion capabilities may reject a link. The flag tells them whether
                // travel goes from the link's FirstPoint toward its SecondPoint.
                if (!motionCap.CanUseLink(current.Links[i], current == current.Links[i].FirstPoint))
                    continue;

                Waypoint other = current.Links[i].Other(current);
                if (visited.Contains(other))
                    continue;

                // Marking on enqueue rather than on dequeue keeps a waypoint from being queued
                // twice by different branches.
                visited.Add(other);

                NavigationNode nw = new NavigationNode(node, other);
                serveList.Add(nw);
            }

            // An ascending sort by SuccessRate keeps the best node at the end, where the next
            // iteration takes it.
            serveList.Sort();
        }

        LogPath(null);
        return null;
    }

    /// <summary>
    /// Ground searches drop both points onto the platform beneath, while aerial searches use them
    /// as given. The original points go to TranslateWaypointsToInstructions, which repeats the drop
    /// only for the ground grid. Returns null when AStar finds no route.
    /// </summary>
    public List<NavigationInstruction> FindPath(Vector2 start, Vector2 destination, Actor.MotionCapabilities motionCap,
        Dictionary<WaypointLink, BattleArenaSlowControl.SlowInfo> linkPrice, bool dropToGround = true,
        List<Waypoint> occupied = null, List<Waypoint> blocks = null, WaypointType gridType = WaypointType.Regular)
    {
        Vector2 actualStart = start;
        Vector2 actualDest = destination;
        if(dropToGround && gridType != WaypointType.Aerial)
        {
            actualStart = DropToGround(start);
            actualDest = DropToGround(destination);
        }

        var road = AStar(actualStart, actualDest, motionCap, occupied, blocks, gridType);
        if (road == null)
        {
            Log("Road doesn't exist.");
            return null;
        }

        return TranslateWaypointsToInstructions(road, start, destination, linkPrice, dropToGround && gridType == WaypointType.Regular);
    }

    /// <summary>
    /// Uses strict distance below range, in list order.
    /// </summary>
    public List<Waypoint> GetWaypointsInRange(Vector2 origin, float range, WaypointType grid = WaypointType.Regular)
    {
        List<Waypoint> list = new List<Waypoint>();

        var points = grid == WaypointType.Regular ? NavMeshPoints : AerialPoints;
        for (int i = 0; i < points.Count; i++)
        {
            if ((points[i].Position - origin).magnitude < range)
                list.Add(points[i]);
        }

        return list;
    }

    /// <summary>
    /// Seeds the search and fills visited in place. A start inside a link gives one node per link
    /// end, each charged the distance from the start to that end, and marks both ends visited. A
    /// start on a waypoint gives a single on-grid node with zero distance and an empty Road.
    /// </summary>
    public List<NavigationNode> GetAStarServeList(WaypointLink startLink, Waypoint startWay, ref List<Waypoint> visited,
        Vector2 start, Vector2 destination)
    {
        List<NavigationNode> serveList = new List<NavigationNode>();
        if (startWay == null)
        {
            NavigationNode nw = new NavigationNode(start, startLink.FirstPoint.Position, destination, (start - startLink.FirstPoint.Position).magnitude, new Waypoint[] { startLink.FirstPoint });
            NavigationNode nw2 = new NavigationNode(start, startLink.SecondPoint.Position, destination, (start - startLink.SecondPoint.Position).magnitude, new Waypoint[] { startLink.SecondPoint });
            serveList.Add(nw);
            serveList.Add(nw2);
            visited.Add(startLink.FirstPoint);
            visited.Add(startLink.SecondPoint);
        }
        else
        {
            NavigationNode nw = new NavigationNode(start, startWay.Position, destination, 0, new Waypoint[] { startWay }, true);
            serveList.Add(nw);
            visited.Add(startWay);
        }

        serveList.Sort();

        return serveList;
    }

    /// <summary>
    /// Places both positions on the grid. startWay and destWay are the ends of their links within
    /// 0.5 units, or null mid-link, and a destination off every link snaps to the nearest waypoint.
    /// Neither lookup drops to the ground or accepts aerial-type links, so callers pass points that
    /// are already dropped.
    /// </summary>
    public void InitAStarData(Vector2 startPos, Vector2 destPos, ref WaypointLink startLink, ref WaypointLink destLink, ref Waypoint startWay, ref Waypoint destWay, WaypointType gridType)
    {
        startLink = GetLinkContainingLinear(startPos, false, false, gridType);

        if (startLink == null)
        {
            if (gridType == WaypointType.Regular)
            {
                destLink = null;
                startWay = null;
                destWay = null;
                return;
            }

            // Only the aerial grid falls back to the nearest point of that grid. Its first link
            // stands in as the start link; with no such point or link the start is off the mesh.
            startWay = GetClosestWaypoint(startPos, gridType);
            if (startWay == null || startWay.Links.Count == 0)
            {
                startLink = null;
                destLink = null;
                startWay = null;
                destWay = null;
                return;
            }
            startLink = startWay.Links[0];
        }
        else
        {
            // Uses the default 0.5-unit radius, so a start near an end counts as standing on that
            // waypoint.
            startWay = CloseWaypointOnLink(startLink, startPos);
        }

        destLink = GetLinkContainingLinear(destPos, false, false, gridType);
        // A destination off every link snaps to the nearest point of the grid within 1000 units,
        // or to null if none is that close.
        if (destLink == null)
            destWay = GetClosestWaypoint(destPos, gridType);
        else
        {
            // Same 0.5-unit end test as CloseWaypointOnLink, checking FirstPoint first.
            if (Vector2.Distance(destPos, destLink.FirstPoint.Position) < .5f)
                destWay = destLink.FirstPoint;
            else if (Vector2.Distance(destPos, destLink.SecondPoint.Position) < .5f)
                destWay = destLink.SecondPoint;
            else
                destWay = null;
        }
    }

    /// <summary>
    /// Ground names first, then aerial names. The optional entry goes last, so the positions of
    /// real waypoint names do not change.
    /// </summary>
    public List<string> GetWaypointNames(bool addEmpty = false)
    {
        List<string> names = new List<string>();

        for (int i = 0; i < NavMeshPoints.Count; i++)
            names.Add(NavMeshPoints[i].Name);

        for (int i = 0; i < AerialPoints.Count; i++)
            names.Add(AerialPoints[i].Name);

        if (addEmpty)
            names.Add("<none>");

        return names;
    }

    /// <summary>
    /// Sums link prices along a route: a link listed in linkPrice costs its SlowAmount, any other
    /// costs 1. The step from start to path[0] is charged only if they are linked, and every link
    /// joining two consecutive waypoints is charged. Example: A to [B, C] with A–B at SlowAmount 3
    /// and B–C unlisted gives 4. path must be non-empty and linkPrice non-null.
    /// </summary>
    public int CalculatePriceForPath(Waypoint start, List<Waypoint> path, Dictionary<WaypointLink, BattleArenaSlowControl.SlowInfo> linkPrice)
    {
        WaypointLink firstLink = start.GetLink(path[0]);
        int price = 0;
        if (firstLink != null)
        {
            BattleArenaSlowControl.SlowInfo info;
            if (linkPrice.TryGetValue(firstLink, out info))
                price += info.SlowAmount;
            else
                price++;
        }

        for (int i = 0; i < path.Count - 1; i++)
        {
            Waypoint current = path[i];
            for (int j = 0; j < current.Links.Count; j++)
            {
                if (current.Links[j].Other(current) != path[i + 1])
                    continue;

                BattleArenaSlowControl.SlowInfo info;
                if (!linkPrice.TryGetValue(path[i].Links[j], out info))
                    price++;
                else
                    price += info.SlowAmount;
            }
        }

        return price;
    }

    /// <summary>
    /// DrawCube takes a full size, hence twice the extents. The previous gizmo color is restored so
    /// later gizmo drawing is unaffected.
    /// </summary>
    public void DrawBoundingBox()
    {
        if (AutomatedFoldout)
        {
            BoundingBoxColor.a = 0.2f;
            Color old = Gizmos.color;
            Gizmos.color = BoundingBoxColor;
            Gizmos.DrawCube(BoundingBox.center, 2 * BoundingBox.extents);
            Gizmos.color = old;
        }
    }

    /// <summary>
    /// Builds one instruction per link walked: an optional first step from the start onto road[0],
    /// one step per consecutive waypoint pair, and an optional last step along the link holding the
    /// destination. Each price is the link's SlowAmount from linkPrice, or 1, and PathPrice
    /// accumulates; prices 1, 3, 1 give PathPrice 1, 4, 5.
    /// </summary>
    public List<NavigationInstruction> TranslateWaypointsToInstructions(List<Waypoint> road,
        Vector2 start, Vector2 destination, Dictionary<WaypointLink, BattleArenaSlowControl.SlowInfo> linkPrice, bool dropToGround = true)
    {
        int priceAll = 0;

        Vector2 actualStart = start;
        Vector2 actualDest = destination;
        if(dropToGround)
        {
            actualStart = DropToGround(start);
            actualDest = DropToGround(destination);
        }

        List<NavigationInstruction> instructions = new List<NavigationInstruction>();

        // An empty road means start and destination share a link, looked up on the ground first
        // and then among aerial links. Direction multiplies the link's horizontal sense by the
        // move's: a link from x 0 to x 5 with a destination to the left gives 1 × −1 = −1.
        // Math.Sign gives 0 for a purely vertical move. Nothing is added within 0.2 units.
        if(road.Count < 1)
        {
            var link = GetLinkContainingLinear(start, true, false) ?? GetLinkContainingLinear(start, false, true, WaypointType.Aerial);
            Vector2 dir = link.SecondPoint.Position - link.FirstPoint.Position;
            Vector2 dest = destination - start;
            if(dest.magnitude > 0.2f)
            {
                instructions.Add(new NavigationInstruction()
                {
                    TargetLink = link,
                    Direction = Mathf.Sign(dir.x) * Math.Sign(dest.x),
                    Destination = destination
                });
            }

            return instructions;
        }

        //First point
        for (int i = 0; i < road[0].Links.Count; i++)
        {
            // Finds the link the start is on. A non-aerial link must hold the start in its band,
            // while an aerial link qualifies when the start is within 0.5 units of its far end.
            // Only the first match is used; with none, no lead-in step is added.
            float dist = (actualStart - road[0].Links[i].Other(road[0]).Position).magnitude;
            if ((road[0].Links[i].Setting.Type != LinkType.Aerial && road[0].Links[i].HasPoint(actualStart)) ||
                (road[0].Links[i].Setting.Type == LinkType.Aerial && dist < 0.5f))
            {
                int pathPrice;
                BattleArenaSlowControl.SlowInfo info;
                if (linkPrice == null || !linkPrice.TryGetValue(road[0].Links[i], out info))
                    pathPrice = 1;
                else
                    pathPrice = info.SlowAmount;

                // Here road[0] is the target, so Direction is 1 when road[0] is the link's
                // SecondPoint.
                instructions.Add(new NavigationInstruction()
                {
                    TargetLink = road[0].Links[i],
                    Direction = road[0] == road[0].Links[i].SecondPoint ? 1 : -1,
                    Destination = road[0].Position,
                    PathPrice = pathPrice
                });

                priceAll += pathPrice;
                break;
            }
        }

        //Walkthrough path waypoints
        for (int i = 0; i < road.Count - 1; i++)
        {
            // Uses the first link joining the pair, even when several exist.
            for (int j = 0; j < road[i].Links.Count; j++)
            {
                if (road[i].Links[j].Other(road[i]) != road[i + 1])
                    continue;

                int pathPrice;
                BattleArenaSlowControl.SlowInfo info;
                if (linkPrice == null || !linkPrice.TryGetValue(road[i].Links[j], out info))
                    pathPrice = 1;
                else
                    pathPrice = info.SlowAmount;
                priceAll += pathPrice;

                instructions.Add(new NavigationInstruction()
                {
                    TargetLink = road[i].Links[j],
                    Direction = road[i + 1] == road[i].Links[j].SecondPoint ? 1 : -1,
                    Destination = road[i + 1].Position,
                    PathPrice = priceAll
                });

                break;
            }
        }

        //Last point
        if ((actualDest - road[road.Count-1].Position).magnitude > 0.1f)
        {
            // Runs only when the destination is more than 0.1 units from the last waypoint. It
            // picks the first link of that waypoint whose band holds the destination, and adds no
            // final step if none does. Direction is 1 when the last waypoint is FirstPoint,
            // because travel then heads toward SecondPoint.
            for (int j = 0; j < road[road.Count - 1].Links.Count; j++)
            {
                if (!road[road.Count - 1].Links[j].HasPoint(actualDest))
                    continue;

                int pathPrice;
                BattleArenaSlowControl.SlowInfo info;
                if (linkPrice == null || !linkPrice.TryGetValue(road[road.Count - 1].Links[j], out info))
                    pathPrice = 1;
                else
                    pathPrice = info.SlowAmount;
                priceAll += pathPrice;

                instructions.Add(new NavigationInstruction()
                {
                    TargetLink = road[road.Count - 1].Links[j],
                    Direction = road[road.Count - 1] == road[road.Count - 1].Links[j].FirstPoint ? 1 : -1,
                    Destination = actualDest,
                    PathPrice = priceAll
                });

                break;
            }
        }

        return instructions;
    }
	
	/// <summary>
	/// Casts 50 units straight down against the platform mask and returns the hit point. With no
	/// platform in range, the input comes back unchanged.
	/// </summary>
	public Vector2 DropToGround(Vector2 input)
	{
		Vector2 rayed = input;
        RaycastHit2D hit = Physics2D.Raycast(input, Vector2.down, 50, MasksHolder.Instance.PlatformMask);
        if (hit)
            rayed = hit.point;
		return rayed;
	}

    /// <summary>
    /// Writes the route as names joined by arrows, or "No path." for a null or empty list.
    /// </summary>
    public void LogPath(List<Waypoint> list)
    {
        if (list == null || list.Count == 0)
        {
            Log("No path.");
            return;
        }

        string str = list[0].Name + " => ";
        for (int i = 1; i < list.Count; i++)
        {
            str += list[i].Name;
            if (i + 1 < list.Count)
                str += " => ";
        }

        Log(str);
    }

    /// <summary>
    /// Evaluates (1−s)²·v0 + 2(1−s)s·v1 + s²·v2. Example: s 0.5 with v0 (0,0), v1 (1,2) and v2
    /// (2,0) gives (1,1).
    /// </summary>
    public static Vector2 QuadraticBezier(float s, Vector2 v0, Vector2 v1, Vector2 v2)
    {
        float uc = 1 - s;

        Vector2 ret = new Vector2();
        ret.x = (uc * uc) * v0.x + 2 * uc * s * v1.x + (s * s) * v2.x;
        ret.y = (uc * uc) * v0.y + 2 * uc * s * v1.y + (s * s) * v2.y;
        return ret;
    }

    /// <summary>
    /// Refreshes every Index to the object's position in its list before writing, so the endpoint
    /// indices saved for links match the point lists saved alongside them; points are therefore
    /// processed before links. LinkSetting objects are stored as they are.
    /// </summary>
    public void OnBeforeSerialize()
    {
        SerializedNodes.Clear();
        SerializedAerialNodes.Clear();

        for (int i = 0; i < NavMeshPoints.Count; i++)
        {
            Waypoint wp = NavMeshPoints[i];
            wp.Index = i;

            Waypoint_Serialized wps = new Waypoint_Serialized()
            {
                Type = wp.Type,
                Index = wp.Index,
                Position = wp.Position,
                Name = wp.Name,
                Up = wp.UpKey,
                Down = wp.DownKey,
                Left = wp.LeftKey,
                Right = wp.RightKey
            };

            SerializedNodes.Add(wps);
        }

        for (int i = 0; i < AerialPoints.Count; i++)
        {
            Waypoint wp = AerialPoints[i];
            wp.Index = i;

            Waypoint_Serialized wps = new Waypoint_Serialized()
            {
                Type = wp.Type,
                Index = wp.Index,
                Position = wp.Position,
                Name = wp.Name,
                Up = wp.UpKey,
                Down = wp.DownKey,
                Left = wp.LeftKey,
                Right = wp.RightKey
            };

            SerializedAerialNodes.Add(wps);
        }

        SerializedLinks.Clear();
        SerializedAerialLinks.Clear();

        for (int i = 0; i < NavigationLinks.Count; i++)
        {
            WaypointLink link = NavigationLinks[i];
            // Settings are saved by reference; the loader points their ParentLink at the rebuilt
            // link.
            link.Index = i;

            Link_Serialized ls = new Link_Serialized()
            {
                ControlPoint = link.ControlPoint,
                FirstPoint = link.FirstPoint.Index,
                SecondPoint = link.SecondPoint.Index,
                Overstep = link.Overstep,
                Index = link.Index,
                SelectedSetting = link.CurrentSetting
            };
            ls.Settings = new LinkSetting[NavigationLinks[i].LinkSettings.Count];
            for (int j = 0; j < NavigationLinks[i].LinkSettings.Count; j++)
            {
                ls.Settings[j] = NavigationLinks[i].LinkSettings[j];
            }

            SerializedLinks.Add(ls);
        }

        for (int i = 0; i < AerialLinks.Count; i++)
        {
            WaypointLink link = AerialLinks[i];
            link.Index = i;

            Link_Serialized ls = new Link_Serialized()
            {
                ControlPoint = link.ControlPoint,
                FirstPoint = link.FirstPoint.Index,
                SecondPoint = link.SecondPoint.Index,
                Overstep = link.Overstep,
                Index = link.Index,
                SelectedSetting = link.CurrentSetting
            };
            ls.Settings = new LinkSetting[AerialLinks[i].LinkSettings.Count];
            for (int j = 0; j < AerialLinks[i].LinkSettings.Count; j++)
            {
                ls.Settings[j] = AerialLinks[i].LinkSettings[j];
            }

            SerializedAerialLinks.Add(ls);
        }
    }

    /// <summary>
    /// Rebuilds points first, then links, because links find their ends by index in NavMeshPoints
    /// or AerialPoints. Each rebuilt link is appended to both ends' Links in load order, ground
    /// links before aerial ones. The saved direction keys are applied as raw positions in those
    /// rebuilt lists.
    /// </summary>
    public void OnAfterDeserialize()
    {
        NavMeshPoints = new List<Waypoint>();
        for (int i = 0; i < SerializedNodes.Count; i++)
        {
            Waypoint nvmp = new Waypoint
            {
                Name = SerializedNodes[i].Name,
                Index = SerializedNodes[i].Index,
                Position = SerializedNodes[i].Position,
                Type = SerializedNodes[i].Type,
                Links = new List<WaypointLink>(),
                UpKey = SerializedNodes[i].Up,
                DownKey = SerializedNodes[i].Down,
                LeftKey = SerializedNodes[i].Left,
                RightKey = SerializedNodes[i].Right
            };

            NavMeshPoints.Add(nvmp);
        }

        AerialPoints = new List<Waypoint>();
        for (int i = 0; i < SerializedAerialNodes.Count; i++)
        {
            Waypoint nvmp = new Waypoint()
            {
                Name = SerializedAerialNodes[i].Name,
                Index = SerializedAerialNodes[i].Index,
                Position = SerializedAerialNodes[i].Position,
                Type = SerializedAerialNodes[i].Type,
                Links = new List<WaypointLink>(),
                UpKey = SerializedAerialNodes[i].Up,
                DownKey = SerializedAerialNodes[i].Down,
                LeftKey = SerializedAerialNodes[i].Left,
                RightKey = SerializedAerialNodes[i].Right
            };

            AerialPoints.Add(nvmp);
        }

        NavigationLinks = new List<WaypointLink>();
        for (int i = 0; i < SerializedLinks.Count; i++)
        {
            // The initializer runs after the parameterless constructor, so the default setting
            // exists and is replaced only when saved settings are present. Assigning the ends
            // clears the cached equation and length.
            WaypointLink nvml = new WaypointLink
            {
                FirstPoint = NavMeshPoints[SerializedLinks[i].FirstPoint],
                SecondPoint = NavMeshPoints[SerializedLinks[i].SecondPoint],
                ControlPoint = SerializedLinks[i].ControlPoint,
                Overstep = SerializedLinks[i].Overstep < 0.01f ? 1.5f : SerializedLinks[i].Overstep,
                Index = SerializedLinks[i].Index,
                CurrentSetting = SerializedLinks[i].SelectedSetting
            };

            if (SerializedLinks[i].Settings != null && SerializedLinks[i].Settings.Length > 0)
            {
                nvml.LinkSettings.Clear();
                for (int j = 0; j < SerializedLinks[i].Settings.Length; j++)
                {
                    // Each saved setting gets the new link as its ParentLink, so
                    // TravesableDirection compares against the rebuilt FirstPoint.
                    SerializedLinks[i].Settings[j].ParentLink = nvml;
                    nvml.LinkSettings.Add(SerializedLinks[i].Settings[j]);
                }
            }

            // Links are registered on their ends here because the parameterless constructor does
            // not do it.
            nvml.FirstPoint.Links.Add(nvml);
            nvml.SecondPoint.Links.Add(nvml);

            NavigationLinks.Add(nvml);
        }

        AerialLinks = new List<WaypointLink>();
        for (int i = 0; i < SerializedAerialLinks.Count; i++)
        {
            // Same rebuild as for ground links, with ends resolved against AerialPoints.
            WaypointLink nvml = new WaypointLink
            {
                FirstPoint = AerialPoints[SerializedAerialLinks[i].FirstPoint],
                SecondPoint = AerialPoints[SerializedAerialLinks[i].SecondPoint],
                ControlPoint = SerializedAerialLinks[i].ControlPoint,
                Overstep = SerializedAerialLinks[i].Overstep < 0.01f ? 1.5f : SerializedAerialLinks[i].Overstep,
                Index = SerializedAerialLinks[i].Index,
                CurrentSetting = SerializedAerialLinks[i].SelectedSetting
            };

            if (SerializedAerialLinks[i].Settings != null && SerializedAerialLinks[i].Settings.Length > 0)
            {
                nvml.LinkSettings.Clear();
                for (int j = 0; j < SerializedAerialLinks[i].Settings.Length; j++)
                {
                    SerializedAerialLinks[i].Settings[j].ParentLink = nvml;
                    nvml.LinkSettings.Add(SerializedAerialLinks[i].Settings[j]);
                }
            }

            nvml.FirstPoint.Links.Add(nvml);
            nvml.SecondPoint.Links.Add(nvml);

            AerialLinks.Add(nvml);
        }
    }
}
