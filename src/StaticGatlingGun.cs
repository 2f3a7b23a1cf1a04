/*
 * Lets a player actor fire a fixed gatling gun in a battle arena, with an animator state machine
 * driving arming, firing and overheating. Use starts an overheat lock that lasts two iterations of
 * the actor who used the gun. Each GatlingShotEvent from the gun's children spawns one bullet at
 * the gun tip, and actor iteration events count the lock down.
 */
using UnityEngine;
using Spine.Unity;

public class StaticGatlingGun : BattleArenaInteractableObject
{
    [Header("Gatling properties")]
    public InteractibleStateMachine StateMachine;
    public SkeletonUtilityBone Guntip;
    public GameObject ShotPrefab;
	public int Damage;
    public float ShotForce;
    /// <summary>
    /// Iterations of the last user that must still pass before the gun can be used again; CanUse
    /// requires zero or less.
    /// </summary>
    public int Overheated;
    [ReadOnly]
    public PlayerActor LastActor;
    public float ShootSpread = 5;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<ActorIteratedEvent>(OnActorIteration);
        SubscribeAsChild<GatlingShotEvent>(OnGatlingShot, this);
    }

    private void OnActorIteration(EventContextBase context)
    {
        ActorEventContext parsedContext = context as ActorEventContext;
        // Only iterations of the actor who fired count down; with Overheated at 2, the gun unlocks
        // after that actor's second iteration.
        if(LastActor == parsedContext.CurrentActor)
        {
            Overheated--;
        }
        if(Overheated <= 0)
        {
            LastActor = null;
            StateMachine.SetBool("Overheated", false);
        }
    }

    private void OnGatlingShot(EventContextBase context)
    {
        // Example: a tip rotation of 30 with ShootSpread 5 gives an angle between 25 and 35
        // degrees.
        float angle = Guntip.transform.rotation.eulerAngles.z + Random.Range(-ShootSpread, ShootSpread);
        Quaternion newRot = Quaternion.Euler(0, 0, angle);

        var newShot = Instantiate(ShotPrefab, Guntip.transform.position, newRot);
        var ammoComp = newShot.GetComponent<Ammo>();
        ammoComp.SourceDamager = BattleSystemHub.CurrentDamager.Player;
        ammoComp.Damage = Damage;

        ammoComp.MovementForce = newShot.transform.right * ShotForce;
        ammoComp.Timeline.rigidbody2D.AddForce(ammoComp.MovementForce, ForceMode2D.Force);
        ammoComp.Faction = Actor.Factions.Player;
        newShot.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;

        // Depends on LastActor having been set by Use before any shot event arrives.
        ammoComp.PredictTarget(LastActor.BattleArena);
    }

    public override bool CanUse(PlayerActor act)
    {
        return Overheated <= 0 && act.ParentSystemHub is PlayerSystemHub;
    }

	public override void EnteringUseState () 
    {
        base.EnteringUseState();
        StateMachine.SetBool("Armed", true);
	}

	public override void ExitingUseState () 
    {
        base.ExitingUseState();
        StateMachine.SetBool("Armed", false);
    }
	
    public override void Use(PlayerActor act)
    {
        base.Use(act);
        StateMachine.SetTrigger("ActionConfirmed");
        StateMachine.SetBool("Overheated", true);
        Overheated = 2;
        LastActor = act;
    }

    /// <summary>
    /// The action ends once the state machine reaches the overheated idle state.
    /// </summary>
    public override bool Finished()
    {
        return StateMachine.CurrentState == StateOfInteractible.IdleGatlingOverHeated; 
    }

    /// <summary>
    /// Clears the triggers and flags before firing Reset, so no leftover trigger replays after the
    /// reset.
    /// </summary>
    public override void ResetObject()
    {
        base.ResetObject();
        StateMachine.Animator.ResetTrigger("AnimationEnd");
        StateMachine.Animator.ResetTrigger("ActionConfirmed");
        StateMachine.SetBool("Armed", false);
        StateMachine.SetBool("Overheated", false);
        Overheated = 0;
        LastActor = null;
        StateMachine.SetTrigger("Reset");
        
    }
}
