/*
 * A single-hit bullet. It lives for TimeToLiveSeconds unless its first valid trigger contact comes
 * sooner. It deals Damage through a HitReciever, or else through a Health found on the collider's
 * parents or children. A penetrable collider that lets its faction through is not hit; an Exit
 * effect is queued instead and sent from OnTriggerExit2D with the exit position. After a hit the
 * bullet is destroyed, or hidden and handed to an AmmoDestructionDeley. OnDestroy then runs OnHit,
 * directly or through a delay script, and then OnShotDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Bullet : Ammo
{
    public float TimeToLiveSeconds = 1f;
    private Health OtherColliderHealth;
    /// <summary>
    /// Notified from OnDestroy whenever it is set.
    /// </summary>
    public ShotgunShot.GroupExistanceQuery ExistenceQuery;
    /// <summary>
    /// Set on the first real hit. Every later trigger entry returns at once, so one bullet damages
    /// once.
    /// </summary>
    public bool TargetHit;
    public List<PenetrationEffectEventContext> PenetrationEffectsPending;

    public override void Start()
    {
        base.Start();
        PenetrationEffectsPending = new List<PenetrationEffectEventContext>();
        // Timed destruction. A hit before the timer runs out destroys the bullet earlier.
        Timeline.Schedule(TimeToLiveSeconds, TimeToLiveExpired);
    }

    public void OnTriggerExit2D(Collider2D other) {
        // Only the first pending entry for the collider being left is sent and removed. Its point
        // is replaced with the bullet's position at exit.
        for (int i = 0; i < PenetrationEffectsPending.Count; i++) {
            if (PenetrationEffectsPending[i].Collider == other) {
                PenetrationEffectsPending[i].PenetrationPoint = transform.position;
                this.Notify<SpawnPenetrationEffectEvent>(PenetrationEffectsPending[i]);
                PenetrationEffectsPending.RemoveAt(i);
                return;
            }
        }
    }

    void OnTriggerEnter2D(Collider2D otherCollider) {
        if (TargetHit)
            return;

        // Turns the layer index into a one-bit mask for testing against layer masks. For example,
        // layer 9 gives 512.
        int hitColliderLayer = 1 << otherCollider.gameObject.layer;

        // Inside a battle arena, platforms are passed through, and on character layers only
        // colliders tagged BodyHead (case-insensitive) count.
        if (BattleArenaInputController.Instance.CurrentBattleArena != null) {
            if ((hitColliderLayer & MasksHolder.Instance.PlatformMask) > 0) {
                return;
            }

            if ((hitColliderLayer & MasksHolder.Instance.CharactersMask) > 0
                    && string.Compare(otherCollider.tag, "BodyHead", true) != 0) {
                return;
            }
        }

        var playSoundOnHit = otherCollider.GetComponent<PlaySoundOnHit>();
        // The sound plays before the ignore and faction checks, so ignored and friendly colliders
        // still make it.
        if (playSoundOnHit != null)
            playSoundOnHit.OnHit();

        if (IgnoreColliders.Contains(otherCollider))
            return;

        if (!InteractsWithTarget(otherCollider)) {
            return;
        }

        var bloodEffect = otherCollider.GetComponent<ColliderPenetrableByAmmo>();
        // A penetrable collider that lets this faction through is not hit. An Exit effect is
        // queued and sent when the bullet leaves it.
        if (bloodEffect && bloodEffect.CanPenetrate(Faction)) {
            PenetrationEffectsPending.Add(new PenetrationEffectEventContext(this, otherCollider, transform.position, transform.rotation, PenetrationEffectEventContext.EffectType.Exit));
            return;
        }

        // Other triggers without ColliderPenetrableByAmmo are passed through. A penetrable
        // collider that refuses this faction falls through and is hit.
        if (!bloodEffect && otherCollider.isTrigger) {
            return;
        }

        if (SmokeTrail != null)
            SmokeTrail.ShotDestruction();

        if(CameraCallback != null) {
            // OnHit is handed to the camera callback and then cleared, so OnDestroy does not run
            // it a second time.
            CameraCallback(transform, otherCollider.transform, OnHit, this);
            OnHit = null;
        }

        TargetHit = true;

        var dynamite = otherCollider.GetComponent<ThrowableExplosiveAmmo>();
        if (dynamite != null)
            dynamite.Explode(null);

        IActionEndDelay delayScript = otherCollider.GetComponent<IActionEndDelay>();
        // Remembered so that OnDestroy assigns OnHit to it instead of running it at once.
        if (delayScript != null) {
            DelayScript = delayScript;
        }

        var hitReciever = otherCollider.GetComponent<HitReciever>();
        if (hitReciever != null) {
            int healthResult = hitReciever.OnShotHit(Damage, transform.position, ammoType);
            // Only player-sourced shots are recorded, using the value that OnShotHit returns.
            if (SourceDamager == BattleSystemHub.CurrentDamager.Player)
                AchievementTracker.Instance.RegisterOverallDamage(healthResult);

            this.Notify<SpawnPenetrationEffectEvent>(
                        new PenetrationEffectEventContext(this, otherCollider, transform.position, transform.rotation, PenetrationEffectEventContext.EffectType.Entry));
        } else {
            // Searches the parents first, which includes the collider's own object, and then the
            // children.
            OtherColliderHealth = otherCollider.GetComponentInParent<Health>();
            if (OtherColliderHealth == null)
                OtherColliderHealth = otherCollider.GetComponentInChildren<Health>();

            if (OtherColliderHealth) {
                if (OtherColliderHealth.ParentSystemHub is PlayerSystemHub) {
                    HitPlayer = true;
                }
                // The hit direction passed is the shot's force reversed.
                OtherColliderHealth.Damage(Damage, transform.position, CalculateDirectionFromObjectToShot(), ammoType);
            }
            
            this.Notify<SpawnPenetrationEffectEvent>(
                        new PenetrationEffectEventContext(this, otherCollider, transform.position, transform.rotation, PenetrationEffectEventContext.EffectType.Entry));


            if (OtherColliderHealth) {
                AmmoDestructionDeley delay = OtherColliderHealth.GetDestructionDelay();

                if (delay) {
                    // The bullet is stopped and deactivated, not destroyed. The delay object
                    // destroys it when its item breaks, and only then do the OnDestroy callbacks
                    // run.
                    delay.ItemsToDestroy.Add(gameObject);
                    this.Timeline.rigidbody2D.velocity = Vector2.zero;
                    this.gameObject.SetActive(false);
                    return;
                }
            }
        }

        // Reached after a HitReciever hit, after a contact with no Health, and after a Health that
        // has no delay object.
        Destroy(this.gameObject);
    }

    public override void OnDestroy()
    {
        if (ExistenceQuery != null) {
            ExistenceQuery.OnItemDestroy();
        }
        if (OnHit != null) {
            // With a delay script, OnHit becomes its OnActionEnd and runs when that action ends.
            // Without one, OnHit runs now.
            if (DelayScript != null) {
                DelayScript.OnActionEnd = OnHit;
            } else {
                OnHit(this);
            }
        }
        if (OnShotDestroy != null) {
            OnShotDestroy(this);
        }
        base.OnDestroy();
    }

    private void TimeToLiveExpired()
    {
        if (SmokeTrail != null)
            SmokeTrail.ShotDestruction();
        Destroy(gameObject);
    }

    private Vector2 CalculateDirectionFromObjectToShot()
    {
        return -(MovementForce);
    }

    public void SetupBullet(int damage, Vector2 force, Actor.Factions faction)
    {
        // Call before the first collision. The force goes to AddForce once and is also kept in
        // MovementForce to give the reverse hit direction.
        Damage = damage;
        MovementForce = force;
        Timeline.rigidbody2D.AddForce(force);
        Faction = faction;
    }
}
