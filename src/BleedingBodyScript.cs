/*
 * Keeps a body's blood pool that a battle can register and drain turn by turn.
 * RegisterOnArenaStart picks one of two event paths: on battle entry the waypoint is looked up by
 * name and the body joins Battle, or else, when health drops to zero or below, it joins the dying
 * actor's arena at a waypoint under the actor. Take hides the body and stops later
 * re-registration, Tick drains blood, and a respawn restores the initial state.
 */
using UnityEngine;

public class BleedingBodyScript : MyBehaviour
{
    public int                      InitialBlood = 2;
    public int                      BloodDropRate = 1;
    public int                      BloodDropInterval = 1;
    public BattleSystemHub          Battle;
    [ReadOnly]
    public bool                       Taken;
    [ReadOnly]
    public int                        BloodAmount;
    public string                   WaypointName;
    public NavigationMesh2D.Waypoint Waypoint;
    [ReadOnly]
    public int                        TurnCounter;
    public int                      HealthAmount;
    public bool                     RegisterOnArenaStart;
    public SpriteRenderer           Graphics;
    public bool                     JackExclusive = true;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        if (!RegisterOnArenaStart)
        {
            Subscribe<HealthChangesEvent>(OnHealthChange);
        }
        else
        {
            Subscribe<BattleEnteredEvent>(OnEntered);
        }
        Subscribe<RespawnStartsEvent>(OnRespawn);
    }

    private void OnEntered(EventContextBase context)
    {

        if (RegisterOnArenaStart)
        {
            // Battle must already be assigned for this path, since only the health-change path
            // fills it in.
            Waypoint = Battle.NavMesh.GetWaypointByName(WaypointName);
            if (Waypoint != null)
            {
                Taken = false;
                BloodAmount = InitialBlood;
                Battle.RegisterBleedingBody(this);
            }
            else
            {
                Debug.Log(WaypointName + " was not found in navmesh.");
            }

        }
    }

    private void OnRespawn(EventContextBase context)
    {
        Taken = false;
        BloodAmount = InitialBlood;
        TurnCounter = 0;
        if (Graphics != null)
        {
            Graphics.gameObject.SetActive(true);
        }
    }

    private void OnHealthChange(EventContextBase context)
    {
        // A taken body is not registered again by later health changes.
        if (Taken)
            return;

        HealthChangesContext ctx = context as HealthChangesContext;
        if (ctx.CurrentHealth <= 0)
        {
            TBEnemySystemHub hub = ParentSystemHub as TBEnemySystemHub;
            if (hub.Actor.Sucked)
                return;
            if (Battle == null)
            {
                Battle = hub.Actor.BattleArena;
            }

            if (hub.Actor.MovementController.PureFlying)
            {
                // For a flying actor the waypoint comes from casting 200 units down onto platforms
                // and accepting the closest regular waypoint only if it lies within 3 units of the
                // hit; a miss or a farther waypoint leaves the body unregistered.
                RaycastHit2D ray = Physics2D.Raycast(transform.position, Vector2.down, 200, MasksHolder.Instance.PlatformMask);
                if (ray)
                {
                    NavigationMesh2D.Waypoint way = Battle.NavMesh.GetClosestWaypoint(ray.point, NavigationMesh2D.WaypointType.Regular);
                    if ((way.Position - ray.point).magnitude < 3f)
                    {
                        Waypoint = way;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
            else
            {
                Waypoint = hub.Actor.CurrentWaypoint;
            }
            hub.Actor.BattleArena.RegisterBleedingBody(this);
            Taken = false;
            // The body starts with one less blood than the actor had, so an actor with 1 gives 0.
            BloodAmount = hub.Actor.BloodAmount - 1;
        }      
    }

    public void Take()
    {
        Taken = true;
        if (Graphics != null)
        {
            Graphics.gameObject.SetActive(false);
        }
    }

    public bool Tick()
    {
        // Blood drops by BloodDropRate once every BloodDropInterval calls; with 2 blood, rate 1
        // and interval 1, the second call drains it to 0 and returns true if HealthAmount is also
        // 0 or below.
        TurnCounter++;
        if (TurnCounter >= BloodDropInterval)
        {
            BloodAmount -=  BloodDropRate;
            TurnCounter = 0;
            if (BloodAmount <= 0 && HealthAmount <= 0)
            {
                return true;
            }
        }
        return false;
    }
}
