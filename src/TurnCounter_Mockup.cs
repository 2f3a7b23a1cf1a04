using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TurnCounter_Mockup: MonoBehaviour
{
    public enum ActionTypes { None, Aim, Heal, Move, Reload }
    public enum ControlDirection { Null, Up, Right, Down, Left }
    public NavigationMesh2D             NavMesh;
    public GameObject                   SpritePrefab;
    public Transform                    SpriteParent;
    public Sprite                       WhiteCircle, RedCircle;
    public Sprite                       DottedLine, SolidWhiteLine, SolidRedLine;

    [Header("Controls")]
    public GameObject                   ControlMenu;
    public Transform                    Handle;
    public Image                        AimButton, MoveButton,
                                        HealButton, ReloadButton;

    public class SpriteNavMesh<T>
    {
        public SpriteRenderer           Renderer;
        public T                        DataBlock;
    }

    public class PathTracer
    {
        public int                      Length;
        public NavigationMesh2D.Waypoint Current;
        public ControlDirection         PreviousDirection;
        public PathTracer(NavigationMesh2D.Waypoint way, int len)
        {
            this.Length = len;
            this.Current = way;
        }
        public PathTracer(NavigationMesh2D.Waypoint way, ControlDirection prev)
        {
            this.Current = way;
            this.PreviousDirection = prev;
        }
    }

    public struct Controls
    {
        public int Left;
        public int Right;
        public int Top;
        public int Bot;
    }

    [Header("UI")]
    public Text                         AmmoCount;
    public Slider                       HealthBar;

    private bool                        ActionFinished  = true;
    private ActionTypes                 CurrentAction   = ActionTypes.None;
    private float                       SelectionAngle;
    private Vector3                     Center          = Vector3.zero;
    private bool                        MenuOpen;

    // To modify the sprites color at runtime, we need to keep track of what
    //  node/link they belong to.
    private List<SpriteNavMesh<NavigationMesh2D.Waypoint>>      NodeSprites;
    private List<SpriteNavMesh<NavigationMesh2D.WaypointLink>>  LinkSprites;

    // Player/Enemy character containers
    [Header("World objects")]
    public List<Actor_Mockup>           Actors      = new List<Actor_Mockup>();
    public List<Cover_Mockup>           Covers      = new List<Cover_Mockup>();
    private int                         CurrentActor;

    // Current selected path
    private List<SpriteNavMesh<NavigationMesh2D.WaypointLink>>  SelectedPath;
    private Controls                    MovementControls;

    /// <summary>
    ///     Start is called before the first frame update.
    /// </summary>
    public void Start()
    {
        NodeSprites     = new List<SpriteNavMesh<NavigationMesh2D.Waypoint>>();
        LinkSprites     = new List<SpriteNavMesh<NavigationMesh2D.WaypointLink>>();
        SelectedPath    = new List<SpriteNavMesh<NavigationMesh2D.WaypointLink>>();

        ConstructNodes();
        ConstructLinks();
        InitActors();

        // Starting at the last index makes NextActor's scan begin at index 0, so the first living
        // actor in list order takes the first turn.
        CurrentActor = Actors.Count - 1;
        NextActor();
    }

    /// <summary>
    ///     Update is called once per frame
    /// </summary>
    public void Update()
    {
        if (ActionFinished)
        {
            if (Actors[CurrentActor].CurrentAPCount > 0)
            {
                HandleMenu();
                HandleActionUsage();
                HandleActionConfirmation();
            }
            else
            {
                NextActor();
            }
        }
    }

    /// <summary>
    ///     Handles the Controls Menu for actions
    /// </summary>
    public void HandleMenu()
    {
        bool disableAction = false;

        // On Mouse Down, store mouse position
        if (Input.GetMouseButtonDown(1) && CurrentAction == ActionTypes.None)
        {
            Center = Input.mousePosition;
        }

        // On Mouse Hold, while in usage none, open menu and show information
        if (Input.GetMouseButton(1) && CurrentAction == ActionTypes.None)
        {
            ControlMenu.SetActive(true);
            MenuOpen = true;

            Vector2 selectionVector     = Input.mousePosition - Center;
            // Vector2.Angle returns 0 to 180 degrees, and the sign of x makes it signed. Straight
            // up is 0, a drag to the left gives -90, a drag to the right gives 90, and straight
            // down gives 180.
            SelectionAngle              = Vector2.Angle(selectionVector, Vector2.up)
                                          * (selectionVector.x < 0 ? -1 : 1);
            Handle.localRotation        = Quaternion.Euler(0,180, SelectionAngle);

            // Change Color of buttons(?)
            if (SelectionAngle < 0 && SelectionAngle > -90)
            {
                // Aim Button highlighted
                MoveButton.color        = Color.white;
                AimButton.color         = Actors[CurrentActor].CurrentAmmo > 0 ? Color.green : Color.gray;
                HealButton.color        = Color.white;
                ReloadButton.color      = Color.white;
            }
            else if (SelectionAngle < -90)
            {
                // Move Button highlighted
                MoveButton.color        = Color.green;
                AimButton.color         = Color.white;
                HealButton.color        = Color.white;
                ReloadButton.color      = Color.white;
            }
            else if (SelectionAngle > 0 && SelectionAngle < 90)
            {
                // Reload Button highlighted
                MoveButton.color        = Color.white;
                AimButton.color         = Color.white;
                HealButton.color        = Color.white;
                ReloadButton.color      = Color.green;
            }
            else
            {
                // Heal Button highlighted
                MoveButton.color        = Color.white;
                AimButton.color         = Color.white;
                HealButton.color        = Color.green;
                ReloadButton.color      = Color.white;
            }
        }

        // On Mouse Release, if Menu was open, close menu and normalize color for buttons
        else if (MenuOpen)
        {
            ControlMenu.SetActive(false);
            MenuOpen            = false;
            if (SelectionAngle < 0 && SelectionAngle > -90)
            {
                // Aim Button highlighted
                EnableAction(ActionTypes.Aim, true);
            }
            else if (SelectionAngle < -90)
            {
                // Move Button highlighted
                EnableAction(CurrentAction = ActionTypes.Move, true);
            }
            else if (SelectionAngle > 0 && SelectionAngle < 90)
            {
                // Reload Button highlighted
                EnableAction(CurrentAction = ActionTypes.Reload, true);
            }
            else
            {
                // Heal Button highlighted
                EnableAction(CurrentAction = ActionTypes.Heal, true);
            }
            // This stops the cancel check below from undoing the action that was picked on this
            // same right-button release.
            disableAction = true;
        }

        // On RightMouse Release, if an action was started, cancel it
        if (CurrentAction != ActionTypes.None && Input.GetMouseButtonUp(1) && !disableAction)
        {
            EnableAction(CurrentAction, false);
        }

    }

    /// <summary>
    ///     On Left mouse button release, confirm action.
    ///     If action is confirmed, outside menu can be handled.
    /// </summary>
    public void HandleActionConfirmation()
    {
        // Allow shooting when firing
        // Heal not implemented but handled same way
        if (Input.GetMouseButtonDown(0))
        {
            // Each confirmed action costs one AP. Update moves to the next actor once AP reaches
            // 0.
            switch (CurrentAction)
            {
                case ActionTypes.Aim:
                    TrainingShot t      = Actors[CurrentActor].Shoot();
                    // Input stays blocked until the shot reports back through HitConfirm.
                    ActionFinished      = false;
                    t.ConfirmHit        = HitConfirm;
                    Actors[CurrentActor].CurrentAPCount--;
                    EnableAction(CurrentAction, false);
                    AmmoCount.text      = Actors[CurrentActor].CurrentAmmo.ToString();
                    break;
                case ActionTypes.Heal:
                    Actors[CurrentActor].CurrentAPCount -= 1;
                    EnableAction(CurrentAction, false);
                    break;
                case ActionTypes.Move:
                    if (SelectedPath.Count == 0)
                    {
                        break;
                    }
                    // Input stays blocked until the MoveActor coroutine finishes and sets
                    // ActionFinished back to true.
                    ActionFinished      = false;
                    StartCoroutine(MoveActor());
                    Actors[CurrentActor].CurrentAPCount -= 1;
                    break;
                case ActionTypes.Reload:
                    Actor_Mockup a      = Actors[CurrentActor];
                    a.CurrentAmmo       += 3;
                    // The reload adds 3 and clamps to MaxAmmo. For example, 4 ammo with MaxAmmo 6
                    // becomes 6, not 7.
                    a.CurrentAmmo       = a.CurrentAmmo > a.MaxAmmo ? a.MaxAmmo : a.CurrentAmmo;
                    EnableAction(CurrentAction, false);
                    AmmoCount.text      = a.CurrentAmmo.ToString();
                    Actors[CurrentActor].CurrentAPCount -= 1;
                    break;
            }
        }
    }

    /// <summary>
    ///     Handles what action is being used for the current actor
    /// </summary>
    public void HandleActionUsage()
    {
        switch (CurrentAction)
        {
            case ActionTypes.Aim:
                // This assumes the current actor is a PlayerActor_Mockup. Any other type makes p
                // null here.
                PlayerActor_Mockup p = Actors[CurrentActor] as PlayerActor_Mockup;
                p.AimUpdate();
                break;
            case ActionTypes.Heal:
                break;
            case ActionTypes.Move:
                if (Input.GetKeyDown(KeyCode.W))
                {
                    UpPressed();
                }
                if (Input.GetKeyDown(KeyCode.S))
                {
                    DownPressed();
                }
                if (Input.GetKeyDown(KeyCode.A))
                {
                    LeftPressed();
                }
                if (Input.GetKeyDown(KeyCode.D))
                {
                    RightPressed();
                }
                break;
            case ActionTypes.Reload:
                break;
        }
    }

    /// <summary>
    ///     Ends current turn and selects the next living actor to control.
    ///     If the next actor is a PlayerActor, its sprites, action points and
    ///     movement controls are reset. If it is an EnemyActor, it acts on its own.
    /// </summary>
    public void NextActor()
    {
        // Select Next Non-dead Actor and make it the current actor
        for (int i = CurrentActor + 1; i < Actors.Count + CurrentActor; i++)
        {
            int ind = i % Actors.Count;
            if (Actors[ind].Alive)
            {
                CurrentActor = ind;
                break;
            }
        }

        if (Actors[CurrentActor] is PlayerActor_Mockup)
        {
            // On Player turn, activate movement
            SetPlayerSprites();
            Actors[CurrentActor].CurrentAPCount = Actors[CurrentActor].MaxAPCount;
            SelectedPath.Clear();
            // The new turn's path is seeded with the sprite of the start waypoint's first link.
            // Links[0] must exist, and this entry counts toward Speed and is walked by MoveActor.
            SpriteNavMesh<NavigationMesh2D.WaypointLink> sprite = GetSprite(Actors[CurrentActor].CurrentWaypoint.Links[0]);
            SelectedPath.Add(sprite);
            SetupMovementControls();
        }
        else if (Actors[CurrentActor] is EnemyActor_Mockup)
        {
            // On enemy turn, disable movement
            EnemyActor_Mockup e = Actors[CurrentActor] as EnemyActor_Mockup;
            // Player input is blocked while the enemy acts. EnemyTurnEnd turns it back on and
            // moves to the next turn.
            ActionFinished      = false;
            e.EndTurn           = EnemyTurnEnd;
            e.Act();
        }

        HealthBar.maxValue      = Actors[CurrentActor].MaxHealth;
        HealthBar.value         = Actors[CurrentActor].CurrentHealth;
        AmmoCount.text          = Actors[CurrentActor].CurrentAmmo.ToString();
    }

    // Controls Handling
    public void UpPressed()
    {
        // Up is valid movement
        if (MovementControls.Top >= 0)
        {
            NavigationMesh2D.Waypoint curr  = GetPathEndPoint();

            // If pressed direction was previous selected direction,
            //  remove movement instead of adding new one
            SpriteNavMesh<NavigationMesh2D.WaypointLink> pevrDir = SelectedPath.Count == 0 ? null : SelectedPath[SelectedPath.Count - 1];
            // If the link in this direction is the last link already on the path, it is removed,
            // so pressing back toward the previous step undoes that step.
            if (pevrDir != null && curr.Links[MovementControls.Top] == pevrDir.DataBlock)
            {
                SelectedPath.Remove(pevrDir);
            }

            // Else if actor still has movement points left
            else if (SelectedPath.Count < Actors[CurrentActor].Speed)
            {
                SpriteNavMesh<NavigationMesh2D.WaypointLink> sprite = GetSprite(curr.Links[MovementControls.Top]);
                SelectedPath.Add(sprite);
            }
            // The direction map is rebuilt from the new path end before the path is drawn.
            SetupMovementControls();
            DrawSelectedPath();
        }
    }
    public void DownPressed()
    {
        // Down is valid movement
        if (MovementControls.Bot >= 0)
        {
            NavigationMesh2D.Waypoint curr = GetPathEndPoint();

            // If pressed direction was previous selected direction,
            //  remove movement instead of adding new one
            SpriteNavMesh<NavigationMesh2D.WaypointLink> pevrDir = SelectedPath.Count == 0 ? null : SelectedPath[SelectedPath.Count - 1];
            if (pevrDir != null && curr.Links[MovementControls.Bot] == pevrDir.DataBlock)
            {
                SelectedPath.Remove(pevrDir);
            }

            // Else if actor still has movement points left
            else if (SelectedPath.Count < Actors[CurrentActor].Speed)
            {
                SpriteNavMesh<NavigationMesh2D.WaypointLink> sprite = GetSprite(curr.Links[MovementControls.Bot]);
                SelectedPath.Add(sprite);
            }

            SetupMovementControls();
            DrawSelectedPath();
        }
    }
    public void LeftPressed()
    {
        // Left is valid movement
        if (MovementControls.Left >= 0)
        {
            NavigationMesh2D.Waypoint curr = GetPathEndPoint();

            // If pressed direction was previous selected direction,
            //  remove movement instead of adding new one
            SpriteNavMesh<NavigationMesh2D.WaypointLink> pevrDir = SelectedPath.Count == 0 ? null : SelectedPath[SelectedPath.Count - 1];
            if (pevrDir != null && curr.Links[MovementControls.Left] == pevrDir.DataBlock)
            {
                SelectedPath.Remove(pevrDir);
            }

            // Else if actor still has movement points left
            else if (SelectedPath.Count < Actors[CurrentActor].Speed)
            {
                SpriteNavMesh<NavigationMesh2D.WaypointLink> sprite = GetSprite(curr.Links[MovementControls.Left]);
                SelectedPath.Add(sprite);
            }

            SetupMovementControls();
            DrawSelectedPath();
        }
    }
    public void RightPressed()
    {
        // Right is valid movement
        if (MovementControls.Right >= 0)
        {
            NavigationMesh2D.Waypoint curr = GetPathEndPoint();

            // If pressed direction was previous selected direction,
            //  remove movement instead of adding new one
            SpriteNavMesh<NavigationMesh2D.WaypointLink> pevrDir = SelectedPath.Count == 0 ? null : SelectedPath[SelectedPath.Count - 1];
            if (pevrDir != null && curr.Links[MovementControls.Right] == pevrDir.DataBlock)
            {
                SelectedPath.Remove(pevrDir);
            }

            // Else if actor still has movement points left
            else if (SelectedPath.Count < Actors[CurrentActor].Speed)
            {
                SpriteNavMesh<NavigationMesh2D.WaypointLink> sprite = GetSprite(curr.Links[MovementControls.Right]);
                SelectedPath.Add(sprite);
            }

            SetupMovementControls();
            DrawSelectedPath();
        }
    }
    public void Aiming()
    {
    }

    // SetUpFunctions
    public void SetPlayerSprites()
    {
        Actor_Mockup curr = Actors[CurrentActor];

        // Set all waypoints to colour white
        for (int i = 0; i < NodeSprites.Count; i++)
        {
            NodeSprites[i].Renderer.sprite = WhiteCircle;
        }
        for (int i = 0; i < LinkSprites.Count; i++)
        {
            if (LinkSprites[i].Renderer != null)
            {
                LinkSprites[i].Renderer.sprite = DottedLine;
            }
        }

        // DFS Depth navigation to highlight all waypoints that it can reach
        Stack<PathTracer> stack = new Stack<PathTracer>();
        stack.Push(new PathTracer(curr.CurrentWaypoint, 0));

        while (stack.Count > 0)
        {
            PathTracer pt = stack.Pop();

            // If we reached the last waypoint, skip
            if (pt.Length >= (curr.Speed))
            {
                continue;
            }

            // Search all links of current waypoint 
            for (int i = 0; i < pt.Current.Links.Count; i++)
            {
                // If its a ground link, highlight waypoint and push on top of stack
                if (pt.Current.Links[i].Setting.Type == NavigationMesh2D.LinkType.Normal)
                {
                    SpriteNavMesh<NavigationMesh2D.WaypointLink> sprite = GetSprite(pt.Current.Links[i]);
                    if (sprite != null && sprite.Renderer != null)
                    {
                        sprite.Renderer.sprite = SolidWhiteLine;
                    }
                    stack.Push(new PathTracer(pt.Current.Links[i].Other(pt.Current), pt.Length + 1));
                }
            }
        }
    }
    public void InitActors()
    {
        for (int i = 0; i < Actors.Count; i++)
        {
            Actors[i].InitActor(NavMesh, this);
        }
    }
    public void ConstructNodes()
    {
        // Add Node sprites to every navigation point on the navmesh
        for (int i = 0; i < NavMesh.NavMeshPoints.Count; i++)
        {
            GameObject node                 = Instantiate(SpritePrefab, NavMesh.NavMeshPoints[i].Position, Quaternion.identity, SpriteParent);
            node.SetActive(true);

            SpriteNavMesh<NavigationMesh2D.Waypoint> snv   = new SpriteNavMesh<NavigationMesh2D.Waypoint>();
            snv.Renderer                    = node.GetComponent<SpriteRenderer>();
            snv.DataBlock                   = NavMesh.NavMeshPoints[i];

            snv.Renderer.sprite             = WhiteCircle;

            NodeSprites.Add(snv);
        }
    }
    public void ConstructLinks()
    {
        for (int i = 0; i < NavMesh.NavigationLinks.Count; i++)
        {
            if(NavMesh.NavigationLinks[i].Setting.Type == NavigationMesh2D.LinkType.Aerial)
            {
                // Aerial links get an entry with no Renderer, so GetSprite can still find them.
                // Code that draws sprites checks Renderer for null because of this.
                LinkSprites.Add(new SpriteNavMesh<NavigationMesh2D.WaypointLink>() { DataBlock = NavMesh.NavigationLinks[i] });
            }
            if(NavMesh.NavigationLinks[i].Setting.Type != NavigationMesh2D.LinkType.Normal)
            {
                continue;
            }

            // Get Rotation angle
            Vector2 pos  = NavMesh.NavigationLinks[i].SecondPoint.Position - NavMesh.NavigationLinks[i].FirstPoint.Position;
            // Flipping the vector to point right keeps the angle within -90 to 90, so a link gets
            // the same rotation whichever endpoint comes first.
            pos         = pos.x < 0 ? -pos : pos;
            float angle  = Vector2.Angle(Vector2.right, pos) * (pos.y < 0 ? -1 : 1);

            // Get scale factor
            Vector2 midPoint         = (NavMesh.NavigationLinks[i].FirstPoint.Position + NavMesh.NavigationLinks[i].SecondPoint.Position) / 2;
            GameObject link                 = Instantiate(SpritePrefab, midPoint, Quaternion.Euler(0,0, angle), SpriteParent);
            // The scale is half the link length. For example, points 4 units apart give a scale of
            // 2, which assumes the prefab sprite spans 2 units at scale 1.
            float scaleFactor               = pos.magnitude / 2;
            link.transform.localScale       = new Vector3(scaleFactor, scaleFactor, scaleFactor);
            link.SetActive(true);

            SpriteNavMesh<NavigationMesh2D.WaypointLink> snvLink   = new SpriteNavMesh<NavigationMesh2D.WaypointLink>();
            snvLink.Renderer               = link.GetComponent<SpriteRenderer>();
            snvLink.DataBlock              = NavMesh.NavigationLinks[i];

            snvLink.Renderer.sprite        = SolidWhiteLine;

            LinkSprites.Add(snvLink);
        }
    }

    /// <summary>
    ///     Function for Enabling or disabling sprites meshes.
    /// </summary>
    /// <param name="enable">bool to enable or disable sprites</param>
    public void SetEnabledSprites(bool enable)
    {
        for (int i = 0; i < NodeSprites.Count; i++)
        {
            NodeSprites[i].Renderer.gameObject.SetActive(enable);
        }

        for (int i = 0; i < LinkSprites.Count; i++)
        {
            LinkSprites[i].Renderer.gameObject.SetActive(enable);
        }
    }

    /// <summary>
    ///     Gets cover object of provided waypoint
    /// </summary>
    /// <param name="way">Looked up waypoint</param>
    /// <returns>Cover with matching way is in stored in left or right value and is not used. Returns null otherwise</returns>
    public Cover_Mockup GetCoverWithWaypoint(NavigationMesh2D.Waypoint way, Vector2 target)
    {
        for (int i = 0; i < Covers.Count; i++)
        {
            if (Covers[i].Used != null || Covers[i].CurrentHealth <= 0)
            {
                continue;
            }
            // If the target is left of the cover, the actor must stand on the cover's
            // RightWaypoint, and otherwise on its LeftWaypoint. The first free, undamaged match is
            // returned.
            if ((target - (Vector2)Covers[i].transform.position).x < 0)
            {
                if (Covers[i].RightWaypoint == way)
                {
                    return Covers[i];
                }
            }
            else if (Covers[i].LeftWaypoint == way)
            {
                return Covers[i];
            }
        }

        return null;
    }

    /// <summary>
    ///     Event confirmation of enemy actor ending his turn
    /// </summary>
    public void EnemyTurnEnd()
    {
        ActionFinished          = true;
        NextActor();
    }

    /// <summary>
    ///     Event confirmation for when shot has finished
    /// </summary>
    public void HitConfirm()
    {
        ActionFinished          = true;
    }

    /// <summary>
    ///     Draws all sprites in the current selected path
    /// </summary>
    public void DrawSelectedPath()
    {
        SetPlayerSprites();
        // Drawing starts at the actor's waypoint and walks each link to its other end. The path
        // must therefore be a connected chain that starts at the actor.
        NavigationMesh2D.Waypoint curr = Actors[CurrentActor].CurrentWaypoint;
        SpriteNavMesh<NavigationMesh2D.Waypoint> sprite = GetSprite(curr);
        sprite.Renderer.sprite = RedCircle;

        for (int i = 0; i < SelectedPath.Count; i++)
        {
            if (SelectedPath[i].Renderer != null)
            {
                SelectedPath[i].Renderer.sprite = SolidRedLine;
            }

            curr = SelectedPath[i].DataBlock.Other(curr);
            sprite = GetSprite(curr);
            sprite.Renderer.sprite = RedCircle;
        }
    }
    /// <summary>
    ///     Enables of disables action
    /// </summary>
    /// <param name="type">Type of action</param>
    /// <param name="enable">Action enable or disabled</param>
    public void EnableAction(ActionTypes type, bool enable)
    {
        switch (type)
        {
            case ActionTypes.Aim:
                // Aim only turns on while the actor has ammo. Otherwise it is turned off and the
                // action resets to None.
                if (enable && Actors[CurrentActor].CurrentAmmo > 0)
                {
                    CurrentAction   = ActionTypes.Aim;
                    SetupAim(true);
                }
                else
                {
                    SetupAim(false);
                    CurrentAction   = ActionTypes.None;
                }

                break;
            case ActionTypes.Move:
                if (enable)
                {
                    CurrentAction   = ActionTypes.Move;
                    SetupMove(true);
                }
                else
                {
                    SetupMove(false);
                    CurrentAction   = ActionTypes.None;
                }

                break;
            case ActionTypes.Heal:
                if (enable)
                {
                    CurrentAction = ActionTypes.Heal;
                    SetupHeal(true);
                }
                else
                {
                    SetupHeal(false);
                    CurrentAction = ActionTypes.None;
                }

                break;
            case ActionTypes.Reload:
                if ( enable )
                {
                    CurrentAction = ActionTypes.Reload;
                }
                else
                {
                    CurrentAction = ActionTypes.None;
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    ///     Starts or ends aiming for the current player actor.
    /// </summary>
    /// <param name="enable">bool to start or end aiming</param>
    public void SetupAim(bool enable)
    {
        PlayerActor_Mockup p = Actors[CurrentActor] as PlayerActor_Mockup;
        if (enable)
        {
            p.StartAim();
        }
        else
        {
            p.EndAim();
        }
    }

    /// <summary>
    ///     Draws the selected path when movement is activated, otherwise
    ///     resets the sprites to the reachable area of the actor.
    /// </summary>
    /// <param name="enable">bool to activate or disable movement</param>
    public void SetupMove(bool enable)
    {
        if (enable)
        {
            DrawSelectedPath();
        }
        else
        {
            SetPlayerSprites();
        }
    }
    public void SetupHeal(bool enable)
    {

    }

    /// <summary>
    ///     Maps each movement direction to the link closest to it from the
    ///     end point of the selected path.
    /// </summary>
    public void SetupMovementControls()
    {
        NavigationMesh2D.Waypoint currPoint = GetPathEndPoint();
        MovementControls.Top = MovementControls.Bot = MovementControls.Left = MovementControls.Right = -1;

        int RAngInd = -1;
        int LAngInd = -1;
        int UAngInd = -1;
        int DAngInd = -1;

        // Each direction starts at a 90-degree limit, so a link is only mapped to a direction if
        // it lies within 90 degrees of it.
        float RAng  = 90;
        float LAng  = 90;
        float UAng  = 90;
        float DAng  = 90;

        // Get Angle options, ignore links with non-ground link types
        for (int i = 0; i < currPoint.Links.Count; i++)
        {
            // Aerial links are skipped here, so keys only steer along the other link types.
            if (currPoint.Links[i].Setting.Type == NavigationMesh2D.LinkType.Aerial)
            {
                continue;
            }

            Vector2 dir = (currPoint.Links[i].Other(currPoint).Position - currPoint.Position).normalized;
            float dirAngle  = Vector2.Angle(dir, Vector2.right);
            float revAngle  = (180 - dirAngle);
            if (dirAngle < RAng)
            {
                RAng    = dirAngle;
                RAngInd = i;
            }
            if (revAngle < LAng)
            {
                LAng    = revAngle;
                LAngInd = i;
            }

            dirAngle        = Vector2.Angle(dir, Vector2.up);
            revAngle        = (180 - dirAngle);
            if (dirAngle < UAng)
            {
                UAng    = dirAngle;
                UAngInd = i;
            }
            if (revAngle < DAng)
            {
                DAng    = revAngle;
                DAngInd = i;
            }
        }

        // Check for possible overlaps between a horizontal and vertical angle, updating one if exists.
        bool hDir;
        // One link can be the best match for both a horizontal and a vertical direction. In that
        // case it goes to the direction it is angularly closer to, and a tie goes to the direction
        // checked first.
        bool sameV  = (RAngInd == UAngInd);
        bool sameR  = (RAngInd == DAngInd);
        if (sameV || sameR)
        {
            hDir    = sameV;
            if (!hDir || RAng <= UAng)
            {
                if (!sameR || RAng <= DAng)
                {
                    // When the check fails, Right keeps -1 and its key does nothing.
                    MovementControls.Right  = RAngInd;
                }
            }
        }
        else
        {
            MovementControls.Right          = RAngInd;
        }

        sameV       = (LAngInd == UAngInd);
        sameR       = (LAngInd == DAngInd);
        if (sameV || sameR)
        {
            hDir    = sameV;
            if (!hDir || LAng <= UAng)
            {
                if (!sameR || LAng <= DAng)
                {
                    MovementControls.Left   = LAngInd;
                }
            }
        }
        else
        {
            MovementControls.Left           = LAngInd;
        }

        sameV       = (UAngInd == LAngInd);
        sameR       = (UAngInd == RAngInd);
        if (sameV || sameR)
        {
            hDir    = sameV;
            if (!hDir || UAng <= LAng)
            {
                if (!sameR || UAng <= RAng)
                {
                    MovementControls.Top    = UAngInd;
                }
            }
        }
        else
        {
            MovementControls.Top            = UAngInd;
        }

        sameV       = (DAngInd == LAngInd);
        sameR       = (DAngInd == RAngInd);
        if (sameV || sameR)
        {
            hDir    = sameV;
            if (!hDir || DAng <= LAng)
            {
                if (!sameR || DAng <= RAng)
                {
                    MovementControls.Bot = DAngInd;
                }
            }
        }
        else
        {
            MovementControls.Bot            = DAngInd;
        }
    }

    /// <summary>
    ///     Gets Link sprite containing the inputted link.
    /// </summary>
    /// <param name="link">Link whose sprite is needed</param>
    public SpriteNavMesh<NavigationMesh2D.WaypointLink> GetSprite(NavigationMesh2D.WaypointLink link)
    {
        for (int i = 0; i < LinkSprites.Count; i++)
        {
            if (LinkSprites[i].DataBlock == link)
            {
                return LinkSprites[i];
            }
        }

        return null;
    }

    /// <summary>
    ///     Gets Waypoint sprite containing the inputted Waypoint.
    /// </summary>
    /// <param name="way">Waypoint whose sprite is needed</param>
    public SpriteNavMesh<NavigationMesh2D.Waypoint> GetSprite(NavigationMesh2D.Waypoint way)
    {
        for (int i = 0; i < NodeSprites.Count; i++)
        {
            if (NodeSprites[i].DataBlock == way)
            {
                return NodeSprites[i];
            }
        }

        return null;
    }

    /// <summary>
    ///     Function to get end point of the currently selected path by the 
    ///     active actor.
    /// </summary>
    /// <returns>The Selected path endpoint. If path is empty, return current
    ///          waypoint location of the active actor</returns>
    public NavigationMesh2D.Waypoint GetPathEndPoint()
    {
        if (SelectedPath.Count == 0)
        {
            return Actors[CurrentActor].CurrentWaypoint;
        }
        else if (SelectedPath.Count < 2)
        {
            // With a single link, the end is the far side of that link from the actor's waypoint.
            return (SelectedPath[0].DataBlock.Other(Actors[CurrentActor].CurrentWaypoint));
        }

        NavigationMesh2D.WaypointLink l1 = SelectedPath[SelectedPath.Count - 2].DataBlock;
        NavigationMesh2D.WaypointLink l2 = SelectedPath[SelectedPath.Count - 1].DataBlock;
        // With two or more links, the endpoint of the last link that is shared with the link
        // before it is the joint. The end is the last link's other endpoint.
        if (l1.FirstPoint == l2.FirstPoint || l1.SecondPoint == l2.FirstPoint)
        {
            return l2.SecondPoint;
        }
        
        return l2.FirstPoint;
    }

    /// <summary>
    ///     Function to check whether the last waypoint in the path has a cover
    ///     available for usage and uses it.
    /// </summary>
    public void CheckForCovers()
    {
        Actor_Mockup actor = Actors[CurrentActor];

        // Check for entered Cover
        for (int i = 0; i < Covers.Count; i++)
        {
            if (Covers[i].Used != null || Covers[i].CurrentHealth <= 0)
            {
                continue;
            }
            // The actor enters the first free, undamaged cover that has either side on its current
            // waypoint.
            if(Covers[i].LeftWaypoint == actor.CurrentWaypoint)
            {
                actor.EnterCover(Covers[i]);
                Covers[i].Entered(actor);
                break;
            }
            if (Covers[i].RightWaypoint == actor.CurrentWaypoint)
            {
                actor.EnterCover(Covers[i]);
                Covers[i].Entered(actor);
                break;
            }
        }
    }
    
    /// <summary>
    ///     If current actor is in cover, leave it
    ///     Else if opponent is in same waypoint and cover
    ///          Gain access to cover
    /// </summary>
    public void LeaveCover()
    {
        Actor_Mockup actor = Actors[CurrentActor];

        // Check if leaving cover
        if (actor.ActiveCover == null)
        {
            return;
        }

        // The cover is exited before the other actors are checked, so the cover it freed can be
        // claimed by an actor standing on the same waypoint.
        actor.ActiveCover.Exited();
        actor.ExitCover();

        // Check for entered Cover
        for (int i = 0; i < Actors.Count; i++)
        {
            // The current actor is skipped because it is about to move. An actor that is already
            // in cover can still be matched to a different free cover here.
            if (i == CurrentActor)
            {
                continue;
            }

            actor = Actors[i];
            for (int j = 0; j < Covers.Count; j++)
            {
                if (Covers[j].Used != null || Covers[j].CurrentHealth <= 0)
                {
                    continue;
                }
                if (Covers[j].LeftWaypoint == actor.CurrentWaypoint)
                {
                    actor.EnterCover(Covers[j]);
                    Covers[j].Entered(actor);
                    break;
                }
                if (Covers[j].RightWaypoint == actor.CurrentWaypoint)
                {
                    actor.EnterCover(Covers[j]);
                    Covers[j].Entered(actor);
                    break;
                }
            }
        }
    }

    /// <summary>
    ///     IEnumerator for move action.
    /// </summary>
    public IEnumerator MoveActor()
    {
        int ind                         = 0;
        Actor_Mockup act                = Actors[CurrentActor];
        // Cover is left before the move starts, so other actors can take it while this actor walks
        // away.
        LeaveCover();
        NavigationMesh2D.Waypoint startWay  = act.CurrentWaypoint;
        Vector2 direction               = SelectedPath[ind].DataBlock.Direction(startWay);
        NavigationMesh2D.Waypoint other     = SelectedPath[ind].DataBlock.Other(startWay);
        while (ind < SelectedPath.Count)
        {
            Vector2 distVec = other.Position - (Vector2)act.transform.position;
            float dist = distVec.magnitude;
            float angle     = Vector2.Angle(distVec, direction);
            // The actor steps toward the waypoint until it is within 0.1 units or has passed it,
            // where the angle to the target reaches 90 degrees or more. Then it snaps to the
            // waypoint and moves on to the next link.
            if (angle < 90 && dist > 0.1f)
            {
                // The step uses fixedDeltaTime because the loop yields WaitForFixedUpdate. The
                // speed is therefore in units per second of physics time.
                act.transform.position  = (Vector2)act.transform.position
                                          + act.TransitionSpeed * Time.fixedDeltaTime * direction.normalized;
            }
            else
            {
                act.transform.position  = other.Position;
                ind++;
                if(ind >= SelectedPath.Count)
                {
                    break;
                }

                startWay = other;
                other           = SelectedPath[ind].DataBlock.Other(startWay);
                direction = SelectedPath[ind].DataBlock.Direction(startWay);
            }
            yield return new WaitForFixedUpdate();
        }

        EnableAction(CurrentAction, false);
        // The actor's waypoint is only updated after the walk ends, so GetPathEndPoint reads the
        // old start waypoint during the move.
        act.CurrentWaypoint     = other;

        // Reset Selected Path
        SelectedPath.Clear();
        // The path is re-seeded from the new waypoint's first link, in the same way as at turn
        // start.
        SpriteNavMesh<NavigationMesh2D.WaypointLink> sprite = GetSprite(Actors[CurrentActor].CurrentWaypoint.Links[0]);
        SelectedPath.Add(sprite);
        SetPlayerSprites();
        SetupMovementControls();

        // Cover is checked only at the final waypoint, not at waypoints passed along the way.
        CheckForCovers();
        ActionFinished          = true;
    }
}
