/*
 * Defines a knife projectile that flies under physics, sticks into what it hits and then
 * disappears. ThrowKnife launches it and pre-casts its collider along the throw to record surface
 * normals. The trigger handler filters colliders and hands camera follow-up to CameraCallback. It
 * then applies damage, poison and stun, freezes the body and turns it by the recorded normal. The
 * knife is removed when the hit animation ends, when the fade finishes or when the lifetime timer
 * expires, and OnDestroy then runs any pending OnHit or hands it to a delay script.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using Spine.Unity;
using System;
using System.Collections;
using UnityEngine;

public class ThrowableKnife : Ammo
{
    [Tooltip("Wait before destroying this object")]
    public float TimeToLiveSeconds = 5.0f;

    #region Privates
    public SpriteRenderer Renderer;
    public SkeletonAnimation Animation;
    public string HitAnimationName;
    public string FlyingAnimationName;
    public Quaternion TargetRotation;
    public BoxCollider2D KnifeCollider;
    public RaycastHit2D[] Hits;
    public int HitCount;
    public int PoisonDamage;
    public int PoisonDuration;
    public int Stun;
    public bool DamageRecieved;
    public BattleSystemHub Battle;
    #endregion
    public override void Start()
    {
        base.Start();

        if (Animation != null)
        {
            Animation.AnimationState.Complete += AnimationState_Complete;
        }
        // Schedules removal on Timeline as a fallback for when nothing is hit.
        Timeline.Schedule(TimeToLiveSeconds, TimeToLiveExpired);
    }
    void AnimationState_Complete(Spine.TrackEntry trackEntry)
    {
        // Spine raises Complete at the end of each loop of the looping flying animation, so the
        // name check keeps those loops from removing the knife.
        if (HitAnimationName == trackEntry.Animation.Name)
        {
            if (Battle != null)
                Battle.DynamiteExploded = true;
            Destroy(gameObject);
        }
    }
    public void OnTriggerEnter2D(Collider2D collision)
    {
        // Once damage has been dealt, later contacts are ignored.
        if (DamageRecieved) return;

        int colliderLayer = 1 << collision.gameObject.layer;
        if (BattleArenaInputController.Instance.CurrentBattleArena != null)
        {
            // During an active battle, platforms are passed through, and character colliders are
            // ignored unless tagged BodyHead, compared case-insensitively.
            if ((colliderLayer & (int)MasksHolder.Instance.PlatformMask) > 0 || ((colliderLayer & (int)MasksHolder.Instance.CharactersMask) > 0 && string.Compare(collision.tag, "BodyHead", true) != 0))
                return;
        }

        PlaySoundOnHit s = collision.GetComponent<PlaySoundOnHit>();
        if (s != null)
            s.OnHit();

        // if colliding with hitbox, stopping
        if (((int)MasksHolder.Instance.HitBoxes & colliderLayer) > 0)
        {
            // The camera callback receives OnHit once, and OnHit is cleared so OnDestroy does not
            // invoke it again.
            if (CameraCallback != null)
            {
                CameraCallback(transform, collision.transform, OnHit, this);
                OnHit = null;
            }

            // Making the body kinematic and zeroing its velocity pins the knife where it struck.
            Timeline.rigidbody2D.isKinematic = true;
            Timeline.rigidbody2D.velocity = Vector2.zero;

            transform.rotation = GetTargetRotation(collision);

            if (Animation != null)
            {
                Animation.AnimationState.SetAnimation(0, HitAnimationName, false);
            }
            else if (Renderer != null)
            {
                StartCoroutine(DisapearKnife());
            }
            // This hitbox path returns without dealing damage and without setting DamageRecieved.
            return;
        }

        if (IgnoreColliders.Contains(collision))
            return;
        // Check if agent should be interacting with this collider
        if (!InteractsWithTarget(collision)) return;


        //Check if we will interact via trigger, or should ignore colliders not tagged with trigger heed field
        //1. penetrable colliders override plain triggers
        var penetrableCollider = collision.GetComponent<ColliderPenetrableByAmmo>();
        // A penetrable collider that lets this faction through is passed; one that does not is
        // treated as solid, even if it is a trigger.
        if (penetrableCollider && penetrableCollider.CanPenetrate(Faction))
        {
            return;
        }

        //2. if is not penetrable, need to check if it's a trigger or solid collider
        if (!penetrableCollider && collision.isTrigger)
        {
            // A plain trigger without the penetrable component is ignored.
            return;
        }

        if (CameraCallback != null)
        {
            CameraCallback.Invoke(transform, collision.transform, OnHit, this);
            OnHit = null;
        }
        var delay = collision.GetComponent<IActionEndDelay>();
        // Stored so OnDestroy can hand OnHit to this delay script instead of calling it at once.
        if (delay != null) DelayScript = delay;
        // if colliding character
        HitReciever h = collision.GetComponent<HitReciever>();
        if (h != null)
        {
            // OnShotHit returns the damage actually applied, and that amount is what the
            // achievement tracker records for player shots.
            int totalDamage = h.OnShotHit(Damage, transform.position, ammoType);
            Debug.Log("Giving Damage");

            if (SourceDamager == BattleSystemHub.CurrentDamager.Player)
                AchievementTracker.Instance.RegisterOverallDamage(totalDamage);

            // Poison needs both a positive amount and a positive duration; a zero in either skips
            // it.
            if (PoisonDamage > 0 && PoisonDuration > 0)
                h.AddPoison(PoisonDamage, PoisonDuration);

            if (Stun>0)
                h.SetStunned(Stun);

            this.Notify<SpawnPenetrationEffectEvent>(new PenetrationEffectEventContext(this, collision, transform.position, transform.rotation, PenetrationEffectEventContext.EffectType.Entry), false);
        }
        else
        {
            // For targets without a HitReciever, a Health is searched up the parent chain first,
            // then among the children.
            Health health = collision.GetComponentInParent<Health>();
            if (health == null)
            {
                health = collision.GetComponentInChildren<Health>();
            }
            if (health != null)
            {
                // The direction passed is the reversed throw force.
                health.Damage(Damage, transform.position, CalculateDirectionFromObjectToShot(), Ammo.DamageType.SkillMelee, false, false);
            }
            this.Notify<SpawnPenetrationEffectEvent>(new PenetrationEffectEventContext(this, collision, transform.position, transform.rotation, PenetrationEffectEventContext.EffectType.Entry), false);
        }

        // Set only after damage is applied, so the knife deals damage at most once.
        DamageRecieved = true;
        Timeline.rigidbody2D.isKinematic = true;
        Timeline.rigidbody2D.velocity = Vector2.zero;

        transform.rotation = GetTargetRotation(collision);

        if (Animation != null)
        {
            Animation.AnimationState.SetAnimation(0, HitAnimationName, false);
        }
        else if (Renderer != null)
        {
            StartCoroutine(DisapearKnife());
        }
    }
    private void TimeToLiveExpired()
    {
        Destroy(gameObject);
    }
    public override void OnDestroy()
    {
        // OnHit is still set only if no camera callback took it. It is then deferred to the delay
        // script's action end or invoked immediately.
        if (OnHit != null)
        {
            if (DelayScript != null)
            {
                DelayScript.OnActionEnd = OnHit;
            }
            else
            {
                OnHit(this);
            }
        }
        if (OnShotDestroy != null)
        {
            OnShotDestroy(this);
        }
        base.OnDestroy();
    }
    public void ThrowKnife(int damageDone, Vector2 force, Actor.Factions faction)
    {
        Damage = damageDone;
        MovementForce = force;
        Timeline.rigidbody2D.AddForce(MovementForce, ForceMode2D.Force);
        Faction = faction;

        if (Animation != null)
        {
            Animation.AnimationState.SetAnimation(0, FlyingAnimationName, true);
        }
        // Room for ten cast results; any further hits are dropped.
        Hits = new RaycastHit2D[10];
        ContactFilter2D filter = new ContactFilter2D();

        filter.SetLayerMask((int)MasksHolder.Instance.HitBoxes | (int)MasksHolder.Instance.CharactersMask);
        // Casts the knife collider along the force direction at the default unlimited distance,
        // recording which colliders lie ahead and their surface normals for GetTargetRotation.
        HitCount = KnifeCollider.Cast(MovementForce, filter, Hits);
    }
    public Quaternion GetTargetRotation(Collider2D col)
    {
        // Only colliders recorded by the cast in ThrowKnife can match; any other collider yields
        // the identity rotation.
        for (int i = 0; i < HitCount; i++)
        {
            if (Hits[i].collider == col)
            {
                float degreeAngle = Utilities.GetRotationFromDirectionVec(Hits[i].normal);
                // Subtracting 180 degrees turns the knife to face opposite the surface normal,
                // into the surface.
                return Quaternion.Euler(0, 0, degreeAngle - 180.0f);
            }
        }
        return Quaternion.identity;
    }
    Vector2 CalculateDirectionFromObjectToShot()
    {
        return -MovementForce;
    }
    public IEnumerator DisapearKnife()
    {
        float time = 0.0f;
        // Starts from opaque white, which overrides any earlier tint.
        Color col = Color.white;
        // Alpha falls linearly from 1 to 0 over about one second of Timeline fixed time; with a
        // 0.02 step that takes 50 iterations.
        while (time < 1.0f)
        {
            yield return new WaitForFixedUpdate();
            time += Timeline.fixedDeltaTime;

            col.a = 1.0f - time;
            Renderer.color = col;
        }
        if (Battle != null)
            Battle.DynamiteExploded = true;
        Destroy(gameObject);
    }
}
