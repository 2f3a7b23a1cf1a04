/*
 * Damages and pushes objects that enter this hazard's area, either once on entry or repeatedly
 * while they stay inside. Area events reach OnObjectEnter, which reads the collider's Health and
 * ForceSolver. In single-instance mode it passes them straight to SingleInstanceDamage. In
 * damage-per-second mode it wraps them in an AreaResidentInfo, starts a DealDamagePerSecond
 * coroutine for it and keeps it in Residents until the matching exit event stops that coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DamageHazzardSystemHub : SystemHub
{
    /// <summary>
    /// Per-object record for damage-per-second mode: the collider is the key matched on exit, and
    /// the coroutine handle is what gets stopped.
    /// </summary>
    public class AreaResidentInfo
    {
        public Health Health;
        public ForceSolver FSolver;
        public Collider2D Collider;
        public Coroutine DamageCoroutine;
    }

    public enum DamageType
    {
        SingleInstance, DamagePerSecond
    }

    public DamageType Type;
    public float PushForceSize = 10;
    public int Damage = 2;
    public float DamageInterval = 0.5f;

    /// <summary>
    /// When set, entries are ignored while this hazard's own Rigidbody2D moves slower than
    /// VelocityToDamage; with no Rigidbody2D the check is skipped.
    /// </summary>
    public bool DamageByVelocity;
    public float VelocityToDamage;

    private List<AreaResidentInfo> Residents;
    private Rigidbody2D Rigid;

    public override void Start()
    {
        base.Start();

        Residents = new List<AreaResidentInfo>();

        Rigid = GetComponent<Rigidbody2D>();
    }

    public void SingleInstanceDamage(Health health,
        ForceSolver force, Vector2 impactPoint)
    {
        if (health)
        {
            health.Damage(Damage, transform.position,
                Ammo.DamageType.Enviromental, true);
        }

        if (force)
        {
            // The push is horizontal and points away from the hazard: a hazard at x=0 and an
            // impact point at x=3 give dir.x=-3, so the object is pushed right; equal x values
            // push left.
            Vector2 dir = (Vector2)transform.position - impactPoint;
            dir = (dir.x < 0) ? Vector2.right : Vector2.left;
            dir *= PushForceSize;

            // Dividing by the fixed step scales the push: PushForceSize 10 with a 0.02 step passes
            // an acceleration of 500.
            force.AddAcceleration(dir / Timeline.fixedDeltaTime,
                ForceSolver.ForceTypes.Continuous, 0.0f, false);
        }
    }

    #region EventProcessing

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        this.SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnObjectEnter, this, false);
    }

    private void OnObjectEnter(EventContextBase context)
    {
        AreaEventContext areaEvent = context as AreaEventContext;

        if (areaEvent.IsEntering)
        {
            if (DamageByVelocity && Rigid != null)
            {
                if (Rigid.velocity.magnitude < VelocityToDamage)
                {
                    Debug.Log("Rigidbody velocity " + Rigid.velocity.magnitude);
                    return;
                }
            }

            var health = areaEvent.ObjectCollider.GetComponent<Health>();
            var force = areaEvent.ObjectCollider.GetComponent<ForceSolver>();
            // World position plus the collider offset gives the collider center, used as the
            // impact point for the push direction.
            var colliderCenter = (Vector2)areaEvent.ObjectCollider.transform.position +
                areaEvent.ObjectCollider.offset;

            switch (Type)
            {
                case DamageType.SingleInstance:
                    // Deal damage
                    SingleInstanceDamage(health, force, colliderCenter);
                    break;
                case DamageType.DamagePerSecond:
                    // Create new resident
                    var r = new AreaResidentInfo()
                    {
                        Health = health,
                        Collider = areaEvent.ObjectCollider,
                        FSolver = force
                    };

                    r.DamageCoroutine = StartCoroutine(DealDamagePerSecond(r));

                    Residents.Add(r);
                    break;
            }
        }
        else if (Type == DamageType.DamagePerSecond)
        {
            // Look for resident
            for (int i = 0; i < Residents.Count; i++)
            {
                if (Residents[i].Collider == areaEvent.ObjectCollider)
                {
                    StopCoroutine(Residents[i].DamageCoroutine);
                    Residents.RemoveAt(i);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Damages at once on entry and then once per DamageInterval until an exit stops it: with
    /// Damage 2 and DamageInterval 0.5, that is 2 on entry, then 4 per second. Each round
    /// recomputes the push direction from the collider's current center.
    /// </summary>
    public IEnumerator DealDamagePerSecond(AreaResidentInfo info)
    {
        while (true)
        {
            if (info.Health)
            {
                info.Health.Damage(Damage, transform.position,
                    Ammo.DamageType.Enviromental, true);
            }

            if (info.FSolver)
            {
                Vector2 dir = (Vector2)transform.position -
                    ((Vector2)info.Collider.transform.position + info.Collider.offset);

                dir = (dir.x < 0) ? Vector2.right : Vector2.left;
                dir *= PushForceSize;

                info.FSolver.AddAcceleration(dir / Timeline.fixedDeltaTime,
                    ForceSolver.ForceTypes.Continuous, 0.0f, false);
            }

            yield return Timeline.WaitForSeconds(DamageInterval);
        }
    }

    #endregion
}
