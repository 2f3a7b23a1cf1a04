/*
 * A bullet that can go through PiercesLeft solid targets before it stops. Each contact runs the
 * same filters and damage steps as the single-hit bullet. While pierces remain, the bullet
 * survives, loses one pierce and one point of damage, and queues an Exit effect. The contact made
 * with PiercesLeft at zero sets TargetHit, ends the trail, runs the camera callback and destroys
 * the bullet.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PiercingBullet : Ammo
{
    public bool TargetHit;
    public float TimeToLiveSeconds = 1f;
    public int PiercesLeft = 1;
    private Health OtherColliderHealth;
    public List<PenetrationEffectEventContext> PenetrationEffectsPending;
    /// <summary>
    /// Every IActionEndDelay found on a contacted collider is appended here.
    /// </summary>
    public List<IActionEndDelay> DelayScripts;

    public override void Start() {
        base.Start();
        PenetrationEffectsPending = new List<PenetrationEffectEventContext>();
        DelayScripts = new List<IActionEndDelay>();
        // The lifetime timer ends the bullet even if pierces remain.
        Timeline.Schedule(TimeToLiveSeconds, TimeToLiveExpired);
    }

    public void OnTriggerExit2D(Collider2D other) {
        // Sends and removes the first pending exit effect for the collider being left, placed at
        // the current position.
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

        // The one-bit mask of the contacted layer, for example 512 for layer 9.
        int hitColliderLayer = 1 << otherCollider.gameObject.layer;

        // In an arena, platforms and any character collider not tagged BodyHead are skipped.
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
        // Plays before the ignore and faction filters run.
        if (playSoundOnHit != null)
            playSoundOnHit.OnHit();

        if (IgnoreColliders.Contains(otherCollider))
            return;

        if (!InteractsWithTarget(otherCollider)) {
            return;
        }

        var bloodEffect = otherCollider.GetComponent<ColliderPenetrableByAmmo>();
        // A collider that lets this faction through only queues an Exit effect and uses up no
        // pierce.
        if (bloodEffect && bloodEffect.CanPenetrate(Faction)) {
            PenetrationEffectsPending.Add(new PenetrationEffectEventContext(this, otherCollider, transform.position, transform.rotation, PenetrationEffectEventContext.EffectType.Exit));
            return;
        }

        if (!bloodEffect && otherCollider.isTrigger) {
            return;
        }

        // TargetHit is true only on the contact that finds no pierces left. With PiercesLeft 1,
        // the first hit sets it false; the second sets it true, and every later contact is
        // ignored.
        TargetHit = PiercesLeft <= 0;
        
        // The trail and the camera callback act only on that final hit.
        if(SmokeTrail != null && TargetHit)
        SmokeTrail.ShotDestruction();

        if (CameraCallback != null && TargetHit) {
            CameraCallback(transform, otherCollider.transform, OnHit, this);
            OnHit = null;
        }

        IActionEndDelay delayScript = otherCollider.GetComponent<IActionEndDelay>();
        if (delayScript != null) {
            DelayScripts.Add(delayScript);
        }

        var dynamite = otherCollider.GetComponent<ThrowableExplosiveAmmo>();
        if (dynamite != null)
            dynamite.Explode(null);

        var hitReciever = otherCollider.GetComponent<HitReciever>();
        if (hitReciever != null) {
            int healthResult = hitReciever.OnShotHit(Damage, transform.position, ammoType);
            // Damage counts toward achievements only for player-sourced shots.
            if(SourceDamager == BattleSystemHub.CurrentDamager.Player)
                AchievementTracker.Instance.RegisterOverallDamage(healthResult);
            
            this.Notify<SpawnPenetrationEffectEvent>(
                        new PenetrationEffectEventContext(this, otherCollider, transform.position, transform.rotation, PenetrationEffectEventContext.EffectType.Entry));
        } else {
            // Looks for a Health on the parents first, then on the children.
            OtherColliderHealth = otherCollider.GetComponentInParent<Health>();
            if (OtherColliderHealth == null)
                OtherColliderHealth = otherCollider.GetComponentInChildren<Health>();

            if (OtherColliderHealth) {
                if (OtherColliderHealth.ParentSystemHub is PlayerSystemHub) {
                    HitPlayer = true;
                }
                OtherColliderHealth.Damage(Damage, transform.position, CalculateDirectionFromObjectToShot(), ammoType);
            }

            this.Notify<SpawnPenetrationEffectEvent>(
                        new PenetrationEffectEventContext(this, otherCollider, transform.position, transform.rotation, PenetrationEffectEventContext.EffectType.Entry));


            if (OtherColliderHealth) {
                AmmoDestructionDeley delay = OtherColliderHealth.GetDestructionDelay();

                // A parked bullet returns here, before the pierce bookkeeping below.
                if (delay) {
                    delay.ItemsToDestroy.Add(gameObject);
                    this.Timeline.rigidbody2D.velocity = Vector2.zero;
                    this.gameObject.SetActive(false);
                    return;
                }
            }
        }

        // For example, with Damage 3 and PiercesLeft 2, the hits deal 3, then 2, then 1, and the
        // third hit destroys the bullet. With the defaults, Damage 1 and PiercesLeft 1, the second
        // hit deals 0.
        if (PiercesLeft > 0) {
            PiercesLeft--;
            Damage--;
            // Queues an exit effect so one appears where the bullet leaves the pierced collider.
            PenetrationEffectsPending.Add(new PenetrationEffectEventContext(this, otherCollider, transform.position, transform.rotation, PenetrationEffectEventContext.EffectType.Exit));
        } else {
            Destroy(gameObject);
        }
    }

    public override void OnDestroy()
    {
        // OnHit is null here if the final hit's camera callback already took it.
        if (OnHit != null) {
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
        Damage = damage;
        MovementForce = force;
        Timeline.rigidbody2D.AddForce(force);
        Faction = faction;
    }
}
