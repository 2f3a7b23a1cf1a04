/*
 * Base for arena objects that a player actor uses by standing on a named waypoint. The trigger
 * stays off until a battle is entered and the waypoint is found by name, and it is turned off
 * again when the battle ends. Entering the trigger while standing on that waypoint links the
 * player actor and the object to each other, and leaving releases that link. Subclasses supply the
 * behaviour through the virtual methods; by default these do nothing, report the object as
 * unusable and report use as finished.
 */
using UnityEngine;

public class BattleArenaInteractableObject : SystemHubBase
{
    public enum StateOfInteractible
    {
        IdleAlone,
        Transition,
        IdleUsed,
        Action,
        IdleGatlingOverHeated,
    }


    [Header("Arena Interactable Properties")]
    public PlayerActor CurrentlyInteracting;
    public string WaypointName;
    public NavigationMesh2D.Waypoint Way;
    public BattleSystemHub BattleArena;
    public Sprite RadialMenuSprite;
    public Sprite ArenaGridIcon;
    public AreaEnterExitTrigger Trigger;
    public int InteractType;
    public string LocalizationTag;
    public string TemporaryName;

    public override void Start()
    {
        base.Start();

        Trigger = GetComponentInChildren<AreaEnterExitTrigger>();
        // Kept off from the start so that no enter or exit events arrive before the waypoint is
        // known.
        Trigger.gameObject.SetActive(false);

        BattleArena = ParentSystemHub as BattleSystemHub;
        ResetObject();
        BattleArena.RegisterInteractableObject(this);
    }

    #region Event subscribing
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<BattleEnteredEvent>(OnBattleEntered);
        Subscribe<BattleEndsEvent>(OnBattleEnd);
        Subscribe<RespawnStartsEvent>(OnRespawn);
        SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnObjectEnterExit, this);
    }

    private void OnRespawn(EventContextBase context)
    {
        ResetObject();
    }

    private void OnBattleEnd(EventContextBase context)
    {
        Trigger.gameObject.SetActive(false);
    }

    private void OnBattleEntered(EventContextBase context)
    {
        // Attempt to find waypoint with this object's name
        NavigationMesh2D BattleNav = BattleArena.NavMesh;
        for (int i = 0; i < BattleNav.NavMeshPoints.Count; i++)
        {
            // The match ignores case, and the first waypoint with a matching name is used.
            if (string.Compare(BattleNav.NavMeshPoints[i].Name, WaypointName, true) == 0)
            {
                Way = BattleNav.NavMeshPoints[i];
                break;
            }
        }
        
        // If no waypoint has ever matched, the trigger stays off and no actor can reach the
        // object.
        if (Way == null)
        { 
            return; 
        }

        Trigger.gameObject.SetActive(true);
    }

    private void OnObjectEnterExit(EventContextBase context)
    {
        AreaEventContext eventContext = context as AreaEventContext;

        if (eventContext.IsEntering)
        {
            PlayerActor Actor = eventContext.ObjectSystemHub.GetComponent<PlayerActor>();
            if (Actor == null)
            { 
                return; 
            }

            // The player actor must also be a targetable member of the arena's actor list and
            // stand on this object's waypoint; otherwise entering sets nothing.
            for (int i = 0; i < BattleArena.ActorManager.Actors.Count; i++)
            {
                if (BattleArena.ActorManager[i].NotTargetable) continue;
                if (BattleArena.ActorManager[i] == Actor && Way == Actor.CurrentWaypoint)
                {
                    // If we enter area while standing on this way
                    Actor.ArenaInteractableObject = this;
                    CurrentlyInteracting = Actor;
                    break;
                }
            }
        }
        else
        {
            // An exit event releases the current user only when that user is the one exiting.
            PlayerActor Actor = eventContext.ObjectSystemHub.GetComponent<PlayerActor>();
            if (CurrentlyInteracting != null && CurrentlyInteracting == Actor)
            {
                CurrentlyInteracting.ArenaInteractableObject = null;
                CurrentlyInteracting = null;
            }
        }
    }
    #endregion

    /// <summary>
    /// Called on start and on every respawn; a subclass restores its initial state here.
    /// </summary>
    public virtual void ResetObject()
    { 
    }

    /// <summary>
    /// With no override, no actor can use the object.
    /// </summary>
    public virtual bool CanUse(PlayerActor act)
    { 
        return false; 
    }

    public virtual void Use(PlayerActor act)
    { 
    }

    public virtual void EnteringUseState()
    {
    }

    public virtual void ExitingUseState() { }

    /// <summary>
    /// Returns true unless a subclass overrides it.
    /// </summary>
    public virtual bool Finished()
    {
        return true;
    }
}
