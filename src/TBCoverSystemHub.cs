/*
 * Makes a cover object that actors take shelter behind on its left or right side. Start finds the
 * nearest waypoint and the named side waypoints, collects child trigger colliders, finds the main
 * collider and the ammo penetration component, and registers with the BattleSystemHub. An actor
 * entering a trigger is seated on the side it came from, and the penetration mask then blocks each
 * faction other than the seated actors'. When an actor leaves, the mask is rebuilt from whoever
 * remains. At zero health the cover evicts both occupants and disables its colliders. Its saved
 * state is only its health, with -1 meaning there is no Health component.
 */
using UnityEngine;
using System.Collections.Generic;

public class TBCoverSystemHub : SystemHubBase, ISerializeLevelObject 
{
    public bool FullCover = true;

    public NavigationMesh2D NavMesh;
    public BattleSystemHub BattleArena;

    public string Left;
    public NavigationMesh2D.Waypoint LeftWaypoint;
    public string Right;
    public NavigationMesh2D.Waypoint RightWaypoint;
    public string Center;
    public NavigationMesh2D.Waypoint CenterWaypoint;

    [HideInInspector]
    public List<BoxCollider2D> Triggers;

    public Collider2D Collider;
    public Actor LeftInhabitant;
    public Actor RightInhabitant;

    [HideInInspector]
    public ColliderPenetrableByAmmo PenetrationScript;

    public NavigationMesh2D.Waypoint Waypoint;

    /// <summary>
    /// Returned by SerializationTag and passed to CoverData, so the loader can match a saved record
    /// to this object.
    /// </summary>
    public string serializationTag;

    [HideInInspector]
    public bool Alive = true;
    [HideInInspector]
    public bool Enabled = true;

    public override void Start()
    {
        base.Start();

        // Waypoint is the closest regular nav point; Left, Right and Center are matched by name
        // ignoring case, and a name with no match leaves that waypoint unset.
        Waypoint = NavMesh.GetClosestWaypoint(transform.position, NavigationMesh2D.WaypointType.Regular);

        if (Left != string.Empty)
        {
            for (int i = 0; i < NavMesh.NavMeshPoints.Count; i++)
            {
                if (string.Compare(NavMesh.NavMeshPoints[i].Name, Left, true) == 0)
                {
                    LeftWaypoint = NavMesh.NavMeshPoints[i];
                    break;
                }
            }
        }

        if (Right != string.Empty)
        {
            for (int i = 0; i < NavMesh.NavMeshPoints.Count; i++)
            {
                if (string.Compare(NavMesh.NavMeshPoints[i].Name, Right, true) == 0)
                {
                    RightWaypoint = NavMesh.NavMeshPoints[i];
                    break;
                }
            }
        }

        if (Center != string.Empty)
        {
            for (int i = 0; i < NavMesh.NavMeshPoints.Count; i++)
            {
                if (string.Compare(NavMesh.NavMeshPoints[i].Name, Center, true) == 0)
                {
                    CenterWaypoint = NavMesh.NavMeshPoints[i];
                    break;
                }
            }
        }

        // Only trigger colliders are kept; they are appended to Triggers, which must already
        // exist.
        BoxCollider2D[] tempTriggers = GetComponentsInChildren<BoxCollider2D>();
        if (tempTriggers != null && tempTriggers.Length > 0)
        {
            for (int i = 0; i < tempTriggers.Length; i++)
            {
                if (tempTriggers[i].isTrigger)
                    Triggers.Add(tempTriggers[i]);
            }
        }

        // Falls back to a collider on this object, then to the first one found on it or its
        // children.
        if(Collider == null)
        {
            Collider = GetComponent<Collider2D>();
            if(Collider == null)
            {
                Collider = GetComponentInChildren<Collider2D>();
            }
        }
        PenetrationScript = GetComponentInChildren<ColliderPenetrableByAmmo>();
        BattleArena.RegisterCoverObject(this);
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        this.SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(this.OnObjectEnters);
        this.SubscribeAsChild<HealthChangesEvent>(this.OnHealthChange);
        this.Subscribe<RespawnStartsEvent>(this.OnRespawn, false);
    }

    private void OnRespawn(EventContextBase context)
    {
        // Respawn re-enables the main collider and every child collider that death disabled; Alive
        // and PenetrationScript.Blocks are not restored here.
        NotifyChildren<RespawnStartsEvent>(context, false);
        Collider.enabled = true;

        Collider2D[] allColliders = GetComponentsInChildren<Collider2D>();
        for (int i = 0; i < allColliders.Length; i++)
        {
            allColliders[i].enabled = true;
        }
    }

    private void OnHealthChange(EventContextBase context)
    {
        HealthChangesContext c = context as HealthChangesContext;
        if (c.CurrentHealth <= 0)
        {
            Alive = false;
            if (LeftInhabitant != null)
            {
                LeftInhabitant.OnExitCover();
                LeftInhabitant = null;
            }
            if (RightInhabitant != null)
            {
                RightInhabitant.OnExitCover();
                RightInhabitant = null;
            }

            Collider.enabled = false;
            Collider2D[] allColliders = GetComponentsInChildren<Collider2D>();
            for (int i = 0; i < allColliders.Length; i++)
            {
                allColliders[i].enabled = false;
            }

            // A destroyed cover blocks no faction.
            PenetrationScript.Blocks = Actor.Factions.None;
        }
    }

    private void OnObjectEnters(EventContextBase context)
    {
        AreaEventContext c = context as AreaEventContext;
        Actor act = c.ObjectCollider.GetComponent<Actor>();

        // Outside an active battle only enemy and ace actors can take cover, and every actor must
        // also have CanUseCover.
        if (act == null || (!BattleArena.Active && !(act is EnemyActor) && !(act is AceActor)))
            return;

        if (!act.CanUseCover)
            return;

        // The side is chosen by x offset: an actor to the right (dir.x > 0) takes the right slot,
        // otherwise the left, and only if that slot is free and has a waypoint.
        Vector3 dir = act.transform.position - transform.position;


        if (act == null)
        {
            return;
        }
        if (c.IsEntering)
        {
            if (dir.x > 0 && RightInhabitant == null && RightWaypoint != null)
            {
                RightInhabitant = act;
                act.OnEnterCover(this);
                // Subtracting Affiliation from 15 clears that actor's bit when it is a single bit
                // within 15: an Affiliation of 1 gives 14, adding bits 2, 4 and 8 to Blocks.
                Actor.Factions f = (Actor.Factions)15;
                f -= (int)act.Affiliation;
                PenetrationScript.Blocks |= f;
            }
            else if (dir.x <= 0 && LeftInhabitant == null && LeftWaypoint != null)
            {
                LeftInhabitant = act;
                act.OnEnterCover(this);
                Actor.Factions f = (Actor.Factions)15;
                f -= (int)act.Affiliation;
                PenetrationScript.Blocks |= f;
            }
        }
        else
        {
            LeaveCover(act);
        }
    }

    /// <summary>
    /// False when the cover is destroyed or the actor is sheltering behind it; otherwise true when
    /// the actor's faction bits overlap Blocks.
    /// </summary>
    public bool BlocksActor(Actor act)
    {
        if(!Alive || act.ActiveCover == this)
        { 
            return false;
        }
        Actor.Factions a = act.Affiliation & PenetrationScript.Blocks;
        return ((int)a > 0);
    }

    public void LeaveCover(Actor act)
    {
        if(act == LeftInhabitant)
        {
            LeftInhabitant = null;
            act.OnExitCover();
        }
        else if(act == RightInhabitant)
        {
            RightInhabitant = null;
            act.OnExitCover();
        }

        // The mask is rebuilt from the remaining occupants rather than by removing the leaver's
        // bits, since both occupants can add the same bits.
        Actor.Factions blockTemp = Actor.Factions.None;

        if (RightInhabitant != null)
        {
            blockTemp |= (Actor.Factions)15;
            blockTemp -= (int)RightInhabitant.Affiliation;
        }
        if (LeftInhabitant != null)
        {
            Actor.Factions t = (Actor.Factions)15;
            t -= (int)LeftInhabitant.Affiliation;
            blockTemp |= t;
        }
        PenetrationScript.Blocks = blockTemp;
    }

    public void ShowHealthBar(bool show)
    {
        NotifyChildren<ShowHealthBarsEvent>(new ToggleEventContext(this, show));
    }

    public void DealDamage(int damage, Vector2 origin, Ammo.DamageType type)
    {
        // Damage goes to a Health on this object, or else the first one in its children; with
        // none, the call does nothing.
        Health h = GetComponent<Health>();
        if (h == null)
        {
            h = GetComponentInChildren<Health>();
        }
        if (h == null)
        {
            return;
        }
        h.Damage(damage, origin, type, false);
    }

    public SerializationDataBase GetSerializationData()
    {
        CoverData result = new CoverData(serializationTag);
        Health h = GetComponent<Health>();
        if (h == null)
        {
            h = GetComponentInChildren<Health>();
        }
        if (h != null)
        {
            result.Health = h.currentHealth;
        }
        else
        {
            // -1 marks a cover with no Health component; both loaders ignore values below zero.
            result.Health = -1;
        }
        return result;
    }

    public void SetSerializedData(SerializationDataBase data)
    {
        CoverData temp = data as CoverData;
        if (temp.Health >= 0)
        {
            NotifyChildren<SetHealthEvent>(new HealthChangesContext(this, temp.Health));
        }
    }

    public void LoadSerializedData(ES2Reader reader)
    {
        // Reads a single int as the record body; the manager has already read the tag and type
        // code in front of it.
        int health = reader.Read<int>();
        if(health >= 0)
        {
            NotifyChildren<SetHealthEvent>(new HealthChangesContext(this, health));
        }
    }

    public void OnLevelLoaded() { }

    public string SerializationTag
    {
        get
        {
            return serializationTag;
        }
    }
}
