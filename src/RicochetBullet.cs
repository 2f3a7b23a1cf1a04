/*
 * A bullet that bounces off surfaces that take no damage, up to RicochetsLeft times. A contact
 * with a HitReciever or Health deals damage and destroys the bullet at once. Any other solid
 * contact reflects it if ricochets remain. Otherwise it ends the trail, runs the camera callback
 * with no target, and is destroyed. It lives for TimeToLiveSeconds. Penetrable colliders that let
 * its faction through are passed without effects.
 */
using UnityEngine;

public class RicochetBullet : Ammo
{
    public int RicochetsLeft;
    [Header("Ricochet Properties")]
    public float TimeToLiveSeconds = 5f;
    private Health OtherColliderHealth;
    public int ShotForce;
    public DestroyOnAnimationComplete RicochetEffectPrefab;

    public override void Start()
    {
        base.Start();
        Timeline.Schedule(TimeToLiveSeconds, TimeToLiveExpired);
    }
    

    /// <summary>
    /// There is no TargetHit guard, so every trigger entry is handled, and there is no hit sound.
    /// </summary>
    void OnTriggerEnter2D(Collider2D otherCollider) {
        // Layer index as a one-bit mask, for example layer 9 gives 512.
        int hitColliderLayer = 1 << otherCollider.gameObject.layer;

        if (BattleArenaInputController.Instance.CurrentBattleArena != null) {
            if ((hitColliderLayer & MasksHolder.Instance.PlatformMask) > 0) {
                return;
            }

            if ((hitColliderLayer & MasksHolder.Instance.CharactersMask) > 0
                    && string.Compare(otherCollider.tag, "BodyHead", true) != 0) {
                return;
            }
        }

        if (IgnoreColliders.Contains(otherCollider))
            return;

        if (!InteractsWithTarget(otherCollider)) {
            return;
        }

        var bloodEffect = otherCollider.GetComponent<ColliderPenetrableByAmmo>();
        // Unlike the other bullets, a penetrable collider queues no exit effect here; it is simply
        // skipped.
        if (bloodEffect != null && bloodEffect.CanPenetrate(Faction))
            return;

        if (!bloodEffect && otherCollider.isTrigger) {
            return;
        }
        
        IActionEndDelay delayScript = otherCollider.GetComponent<IActionEndDelay>();
        if (delayScript != null) {
            // Kept so that OnDestroy can defer OnHit to it.
            DelayScript = delayScript;
        }

        var dynamite = otherCollider.GetComponent<ThrowableExplosiveAmmo>();
        if (dynamite != null)
            dynamite.Explode(null);
        var hitReciever = otherCollider.GetComponent<HitReciever>();
        if (hitReciever != null) {
            int healthResult = hitReciever.OnShotHit(Damage, transform.position, ammoType);
            if (SourceDamager == BattleSystemHub.CurrentDamager.Player)
                AchievementTracker.Instance.RegisterOverallDamage(healthResult);
            this.Notify<SpawnPenetrationEffectEvent>(
                        new PenetrationEffectEventContext(this, otherCollider, transform.position, transform.rotation, PenetrationEffectEventContext.EffectType.Entry));
            // Destroyed after any HitReciever hit, even with ricochets left.
            Destroy(gameObject);
        } else {
            OtherColliderHealth = otherCollider.GetComponentInParent<Health>();
            if (OtherColliderHealth == null)
                OtherColliderHealth = otherCollider.GetComponentInChildren<Health>();

            if (OtherColliderHealth) {
                // The camera callback runs only when a Health is found, and it targets the hit
                // collider.
                if (CameraCallback != null) {
                    CameraCallback(transform, otherCollider.transform, OnHit, this);
                    OnHit = null;
                }
                OtherColliderHealth.Damage(Damage, transform.position, CalculateDirectionFromObjectToShot(), ammoType);
                this.Notify<SpawnPenetrationEffectEvent>(
                            new PenetrationEffectEventContext(this, otherCollider, transform.position, transform.rotation, PenetrationEffectEventContext.EffectType.Entry));
                Destroy(gameObject);
                return;
            }
        }
        // Reached for solid colliders that have neither a HitReciever nor a Health.
        if (RicochetsLeft > 0) {
            Ricochet();

            // For example, with RicochetsLeft 2 the bullet bounces twice and the third such
            // contact destroys it.
            RicochetsLeft--;
        } else {
            if(SmokeTrail != null)
                SmokeTrail.ShotDestruction();
            if(CameraCallback != null) {
                // A null target is passed because the bullet ends without hitting anything.
                CameraCallback(transform, null, OnHit, this);
                OnHit = null;
            }
            Destroy(gameObject);
        }
    }

    public override void OnDestroy()
    {
        if(OnHit != null) {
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

    public void Ricochet()
    {
        // transform.right has length 1, so the ray starts one unit behind the bullet and can hit
        // the surface just entered within 10 units.
        Vector2 normalPosition = transform.position - transform.right;

        RaycastHit2D reflexHit = Physics2D.Raycast(normalPosition, transform.right, 10, MasksHolder.Instance.HitBoxes);
        // When the ray hits nothing, no bounce happens, but the caller still decrements
        // RicochetsLeft.
        if (reflexHit) {

            float  magnitude = MovementForce.magnitude;

            // Reflects the current direction of travel about the surface normal.
            Vector2 reflectionToBounce = Vector2.Reflect(Timeline.rigidbody2D.velocity.normalized, reflexHit.normal.normalized).normalized;
            // Acos gives only 0 to 180 degrees, so the sign of y picks the half-turn. For (0,-1):
            // the angle is 90 and the sign is -1, and x is not positive, so the result is 180 +
            // (90 - 180) × -1 = 270. For (1,1)/√2 the result is 45.
            float rotationAngle = Mathf.Acos(reflectionToBounce.normalized.x) * Mathf.Rad2Deg;


            float SolvedRotation = (reflectionToBounce.y > 0) ? 1 : -1;
            Quaternion newRotation = Quaternion.Euler(0, 0,
                (reflectionToBounce.x > 0) ? SolvedRotation * rotationAngle : 180 + (rotationAngle - 180) * SolvedRotation);
            transform.rotation = newRotation;

            // Velocity is cleared and the stored force magnitude is reapplied along the new
            // facing, so a bounce changes only the direction of the force.
            Timeline.rigidbody2D.velocity = Vector2.zero;
            MovementForce = transform.right * magnitude;
            Timeline.rigidbody2D.AddForce(MovementForce);
            // Snaps the bullet onto the surface point the ray found.
            transform.position = reflexHit.point;

            DestroyOnAnimationComplete newRicochetEffect =
                Instantiate<DestroyOnAnimationComplete>(
                RicochetEffectPrefab, transform.position, Quaternion.Euler(0,0, Utilities.GetRotationFromDirectionVec(reflexHit.normal)), MasksHolder.Instance.DynamicObjectsParent.transform);
            // Random.Range with ints excludes the upper bound, so the name is spark1, spark2 or
            // spark3.
            newRicochetEffect.AnimationName = "spark" + Random.Range(1, 4);
            newRicochetEffect.Play();
        }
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

    public void SetupBullet(int ricochetCount, int damage, Vector2 force, Actor.Factions faction)
    {
        // Also sets how many bounces the bullet gets before a wall contact destroys it.
        RicochetsLeft = ricochetCount;
        Damage = damage;
        MovementForce = force;
        Timeline.rigidbody2D.AddForce(force);
        Faction = faction;
    }
}
