/*
 * Keeps a barrel's broken state in step with its health inside a battle arena. The barrel
 * registers with its parent BattleSystemHub, breaks when its health reaches zero, is mended on
 * respawn, and moves onto a named navigation waypoint when it starts.
 */
using UnityEngine;

public class BarrelSystemHub : SystemHubBase 
{
    public BattleSystemHub Battle;

    bool Broken;
    public Health HealthScript;
    public string WaypointName;
    public Collider2D Collider;

    public NavigationMesh2D.Waypoint Waypoint;

    /// <summary>
    /// Reading returns the broken flag; writing also turns the collider off while the barrel is
    /// broken and back on when it is mended.
    /// </summary>
    public bool SetBroken
    {
        get
        {
            return Broken;
        }
        set 
        { 
            Broken = value;

            Collider.enabled = !Broken;
        }
    }

    public override void Start()
    {
        base.Start();

        Battle = ParentSystemHub as BattleSystemHub;
        if (Battle != null)
        {
            Battle.RegisterBarrel(this);
        }

        // To prevent breaking the usage of "instances" in Unity, we first try to find Health in this gameobject
        HealthScript = GetComponent<Health>();
        if (HealthScript == null)
        {
            // If there isn't any in this gameobject, try to find it in children
            HealthScript = GetComponentInChildren<Health>();
        }

        Collider = GetComponent<Collider2D>();
        if (Collider == null)
        {
            Collider = GetComponentInChildren<Collider2D>();
        }

        NotifyChildren<ParentInitializedEvent>(new EventContextBase(this), false);

        // Setup waypoint
        this.Waypoint = Battle.NavMesh.GetWaypointByName(this.WaypointName);
        // The lookup goes through Battle.NavMesh, so a barrel needs a BattleSystemHub parent to
        // place itself; its scene position is replaced by the waypoint's position.
        transform.position = Waypoint.Position;
    }

    #region Event subscribing
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        SubscribeAsChild<HealthChangesEvent>(OnHealthChanges, this);
        Subscribe<RespawnStartsEvent>(OnRespawn);
    }

    /// <summary>
    /// Mends the barrel first, then passes the respawn on to child hubs.
    /// </summary>
    private void OnRespawn(EventContextBase context)
    {
        SetBroken = false;

        NotifyChildren<RespawnStartsEvent>(context, false);
    }

    private void OnHealthChanges(EventContextBase context)
    {
        HealthChangesContext ctx = context as HealthChangesContext;

        // Any health at or below zero breaks the barrel; setting broken again on a barrel that is
        // already broken changes nothing.
        if (ctx.CurrentHealth <= 0)
        {
            SetBroken = true;
        }
    }
    #endregion

    public void DealDamage(int dmg, Vector2 pos, Ammo.DamageType dmgType)
    {
        HealthScript.Damage(dmg, pos, dmgType, false);
    }
}
