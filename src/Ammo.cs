/*
 * Base class for projectiles. It holds the damage, the damage category, the owning faction and the
 * callbacks that subclasses run on a hit and on destruction. When a RespawnStartsEvent arrives, it
 * destroys the projectile. It decides by faction whether a collider counts as a target. It can
 * also add cover colliders to IgnoreColliders when a raycast along the shot's force finds an actor
 * standing at that cover's waypoint.
 */
using System.Collections.Generic;
using UnityEngine;

public class Ammo : MyBehaviour {
    [Header("Inherited from Ammo")]
    public int Damage = 1;
    [Tooltip("Is it a bullet from a gun or projectile from ability?")]
    public DamageType ammoType;
    public bool isGeneratedByEnemy = true;
    public Actor.Factions Faction;

    protected Transform DynamicObjectsParent;
    public ShotTrail SmokeTrail;
    [HideInInspector]
    public bool HitPlayer;
    /// <summary>
    /// The subclasses' trigger handlers skip any collider in this list. PredictTarget appends cover
    /// colliders to it.
    /// </summary>
    public List<Collider2D> IgnoreColliders = new List<Collider2D>();
    protected IActionEndDelay DelayScript;
    public BulletAction OnHit;
    public BulletAction OnShotDestroy;

    [HideInInspector]
    public Vector2 MovementForce;

    public CameraSetupCallback CameraCallback;
    /// <summary>
    /// Subclasses compare this with Player to decide whether damage dealt is reported to the
    /// achievement tracker.
    /// </summary>
    public BattleSystemHub.CurrentDamager SourceDamager;

    public enum DamageType {
        PrimaryWeapon,
        MeleeWeapon,
        None,
        Bloodsuck,
        Explosion,
        SkillWeapon,
        Enviromental,
        SkillMelee
    }

    public delegate void BulletAction(Ammo ammo);
    public delegate void CameraSetupCallback(Transform oldTarget, Transform newTarget, BulletAction action = null, Ammo shot = null);

    public override void Start() {
        base.Start();
        DynamicObjectsParent = GameObject.FindGameObjectWithTag("DynamicObjectsParent").transform;
    }

    protected override void SubscribeForEvents() {
        base.SubscribeForEvents();

        this.Subscribe<RespawnStartsEvent>(OnRespawnStarts, false);
    }

    void OnRespawnStarts(EventContextBase context) {
        Debug.Log("Removing ammo due to respawn: " + this.name + " " + this.GetInstanceID());
        Destroy(this.gameObject);
    }

    public bool InteractsWithTarget(Collider2D other) {
        var behaviorOfTarget = other.GetComponent<MyBehaviour>();

        // A collider with no MyBehaviour has no faction, so it is always treated as a target.
        if (behaviorOfTarget == null)
            return true;
        
        Actor.Factions FactionOftarget = behaviorOfTarget.GetBehavioursFaction();

        // A collider of the projectile's own faction is passed over.
        if (FactionOftarget == Faction)
            return false;

        return true;
    }

    public void PredictTarget(BattleSystemHub arena) {
        // Casts up to 500 units in the direction of MovementForce, against both hit boxes and
        // characters.
        RaycastHit2D TargetPrediciton = Physics2D.Raycast(transform.position, this.MovementForce, 500,
            MasksHolder.Instance.HitBoxes | MasksHolder.Instance.CharactersMask);
        if (TargetPrediciton) {

            var Target = TargetPrediciton.collider.GetComponentInParent<Actor>();
            if (Target != null) {
                // If the first actor hit stands on a cover's center waypoint, that cover's
                // collider is ignored so the shot can reach the actor behind it.
                for (int i = 0; i < arena.Covers.Count; i++) {
                    if (Target.CurrentWaypoint == arena.Covers[i].CenterWaypoint) {
                        IgnoreColliders.Add(arena.Covers[i].Collider);
                    }
                }
            }
        }
    }
}
