/*
 * Integrates a 2D body's velocity by hand each fixed tick and resolves its contacts, without
 * moving the transform itself. Callers queue entries in three lists: forces (divided by Mass),
 * accelerations and set velocities. PausableFixedUpdate folds them into DeltaVelocity through
 * CalculateForceVelocity, clamps the fall speed, and then corrects the velocity against platforms
 * in one of three ways: an impulse solver, a fractioned rebound, or a normal-force projection. The
 * contact passes read GravityInducedVelocity, which the integration keeps, and some feed results
 * back as one-tick forces. Static helpers predict trajectories and solve single contacts apart
 * from any instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Velocity state has two parts: DeltaVelocity, which carries over between ticks, and ZeroVelocity,
/// which is rebuilt every tick from SetVelocities. Gravity is one Constant entry in Forces whose
/// Direction is rewritten at the end of each integration.
/// </summary>
public class ForceSolver : MyBehaviour
{
    /// <summary>
    /// In degrees per second; the contact code converts it with Deg2Rad before crossing it with a
    /// lever arm.
    /// </summary>
    public float AngularVelocity;
    [ReadOnly]
    public float Torque;
    [ReadOnly]
    public Vector2 DeltaVelocity;
    [ReadOnly]
    public Vector2 ZeroVelocity;

    /// <summary>
    /// Only the DeltaVelocity part is integrated and clamped; ZeroVelocity is added here as is. For
    /// example, DeltaVelocity (1,-2) plus a set velocity (3,0) reads as (4,-2).
    /// </summary>
    public Vector2 Velocity { get { return DeltaVelocity + ZeroVelocity; } }
    /// <summary>
    /// A player controller takes precedence over an enemy controller, and the solver's own x
    /// velocity is the fallback when neither component was found in Start.
    /// </summary>
    public float HorizontalMovement
    {
        get
        {
            if(PlayerController != null)
            {
                return PlayerController.LastMovement.x;
            }

            if (EnemyController != null)
            {
                return EnemyController.Velocity.x;
            }

            return Velocity.x;
        }
    }

    public Vector2 NextTickPos
    {
        get
        {
            // Linear prediction from the current velocity only. Velocity (2,0) with a fixed step
            // of 0.02 gives a point 0.04 units to the right of the transform.
            return Velocity * Timeline.fixedDeltaTime + (Vector2)transform.position;
        }
    }

    /// <summary>
    /// Summed and divided by Mass each tick. Constant entries stay until removed; Continuous
    /// entries lose the step time each tick and go once Duration reaches zero or less.
    /// </summary>
    public List<Force> Forces = new List<Force>();
    /// <summary>
    /// Applied without dividing by Mass. Instant entries are consumed on the tick they are read.
    /// </summary>
    public List<Force> Accelerations = new List<Force>();
    /// <summary>
    /// Summed straight into ZeroVelocity each tick, so they shift velocity without accumulating
    /// into DeltaVelocity.
    /// </summary>
    public List<Force> SetVelocities = new List<Force>();
    public Vector2 ImmidiateAcceleration;

    /// <summary>
    /// One entry of the three lists. Direction means force, acceleration or velocity depending on
    /// which list holds it, and the Gravity flag routes it into the gravity-induced totals.
    /// </summary>
    public class Force
    {
        public ForceTypes ForceType;
        public Vector2 Direction;
        public float Duration;
        public GameObject Source;
        public bool Gravity;

        /// <summary>
        /// Source stays null here, so the source-matched update and removal methods never find
        /// entries built this way.
        /// </summary>
        public Force(Vector2 dir, ForceTypes type, float duration = 0f)
        {
            ForceType = type;
            Direction = dir;
            Duration = duration;
        }

        /// <summary>
        /// Duration stays 0, so a Continuous entry built this way expires after the first tick that
        /// reads it (0 - step &lt;= 0) unless UpdateAcceleration gives it a duration.
        /// </summary>
        public Force(Vector2 dir, ForceTypes type, GameObject source)
        {
            ForceType = type;
            Direction = dir;
            Source = source;
        }
    }

    public enum ForceTypes
    {
        //Exist only in Forces lists
        Constant, //Constant in force list, exists forever

        //Exists in both
        Continuous, //Exists for Duration time

        //Exists only in Accelerations
        Instant //Exists for a single step
    }

    public bool UseDualGravity;
    public bool UseFractionedRebound;
    public bool UseRealCollider;
    public bool UseArenaHitboxMasks;

    [HideInInspector]
    public bool IgnoreOneWayPlatform;
    [HideInInspector]
    public bool Impact;

    private PlayerControllerMovement PlayerController;
    private EnemyMovementController EnemyController;

    public float Mass = 1f;
    public float Inertia = 1f;
    public Vector2 Gravity = new Vector2(0f, -9.86f);
    public Vector2 SecondaryGravity = new Vector2(0f, -9.86f);
    /// <summary>
    /// Only its magnitude is used: the downward speed of both DeltaVelocity.y and
    /// GravityInducedVelocity.y is capped at it.
    /// </summary>
    public float MaximumYVelocity = -40f;
    public float DynamicFriction = 0.4f;
    public float StaticFriction = 0.6f;
    /// <summary>
    /// Contact angle in degrees, where 0 is flat ground and 90 is a vertical wall. Surfaces below
    /// it count as ground that cancels gravity-induced velocity.
    /// </summary>
    public float Slope = 70f;
    public float ReboundFraction = 0.5f;
    public float Bounciness = 0.5f;

    public BoxCollider2D ObjCollider;

    [HideInInspector]
    public RaycastHit2D[] Contacts;
    [HideInInspector]
    public int HitCount;
    [HideInInspector]
    public float penetrationDepth;

    [SerializeField]
    private Vector2 GravityInducedAcceleration;
    [ReadOnly]
    public Vector2 GravityInducedVelocity;

    [Header("Custom Contacts")]
    public bool UseCustomContacts;
    public bool UseSpecificPlatformMask;
    public LayerMask SpecificPlatformMask;

    [Header("Rotatation")]
    public bool CanRotate;
    [HideInInspector]
    public Vector2 ImpactDeltaVec = Vector2.zero;

    /// <summary>
    /// Layer mask is fixed in Start from either the specific mask or the shared platform mask;
    /// later changes to the flags do not rebuild it.
    /// </summary>
    ContactFilter2D Filter;
    Force GravityForce;

    public override void Start()
    {
        base.Start();

        if (ObjCollider == null)
        {
            ObjCollider = GetComponent<BoxCollider2D>();
        }

        // Stored as a force (Mass times Gravity) because the Forces sum is divided by Mass. With
        // Mass 2 the force is (0,-19.72), which becomes an acceleration of (0,-9.86).
        GravityForce = new Force(Mass * Gravity, ForceTypes.Constant, 0f)
        {
            Gravity = true
        };
        Forces.Add(GravityForce);

        DeltaVelocity = Vector2.zero;
        GravityInducedAcceleration = Vector2.zero;
        GravityInducedVelocity = Vector2.zero;

        PlayerController = GetComponent<PlayerControllerMovement>();
        EnemyController = GetComponent<EnemyMovementController>();

        // Buffer reused by every collider cast, so no array is allocated per tick.
        Contacts = new RaycastHit2D[4];
        Filter = new ContactFilter2D();

        if (UseSpecificPlatformMask)
        {
            Filter.SetLayerMask(SpecificPlatformMask);
        }
        else
        {
            Filter.SetLayerMask(MasksHolder.Instance.PlatformMask);
        }
    }

    public override void PausableFixedUpdate()
    {
        // When the timeline step is under 0.01 the tick returns before anything, Impact included,
        // is touched, so velocities and lists stay frozen.
        if(Timeline.fixedDeltaTime < 0.01f)
        {
            return;
        }

        Impact = false;
        base.PausableFixedUpdate();
        // Integration runs before any contact pass, so the passes see this tick's velocity. Forces
        // they add are summed on the next tick.
        CalculateForceVelocity();

        // With the default -40 this gives 40, and any downward speed faster than -40 is set to
        // -40.
        var maxUp = Mathf.Abs(MaximumYVelocity);
        if (DeltaVelocity.y < -maxUp)
        {
            DeltaVelocity.y = -maxUp;
        }
        if(GravityInducedVelocity.y < -maxUp)
        {
            GravityInducedVelocity.y = -maxUp;
        }

        // The impulse solver path returns early, skipping the rebound and normal-force passes and
        // the near-zero snapping below.
        if (UseCustomContacts)
        {
            CalculateContacts();
            IgnoreOneWayPlatform = false;
            return;
        }

        if (UseFractionedRebound)
        {
            CalculateFractionedRebound();

            // Rebounds that leave less than 0.5 units per second of speed stop the body outright,
            // which ends repeated small bounces.
            if(DeltaVelocity.magnitude < 0.5f)
            {
                DeltaVelocity = Vector2.zero;
            }
        }
        else
        {
            CalculateNormalForces();
        }

        // Components under 0.01 in size are snapped to zero, so tiny leftovers from the contact
        // passes do not drift the body.
        if(Mathf.Abs(DeltaVelocity.x) < 0.01f)
        {
            DeltaVelocity.x = 0f;
        }
        if (Mathf.Abs(GravityInducedVelocity.y) < 0.01f)
        {
            GravityInducedVelocity.y = 0f;
        }
        if (Mathf.Abs(DeltaVelocity.y) < 0.01f)
        {
            DeltaVelocity.y = 0f;
        }

        IgnoreOneWayPlatform = false;
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        this.Subscribe<CeilingHitEvent>(OnCeilingHit, false);
        this.Subscribe<ObstacleHitEvent>(OnObstacleHit, false);
    }

    private void OnObstacleHit(EventContextBase context)
    {
        // Only the horizontal component is cleared; falling speed and gravity-induced velocity
        // carry on.
        DeltaVelocity.x = 0f;
    }

    private void OnCeilingHit(EventContextBase context)
    {
        // Both the total and the gravity-tracked vertical speed are cleared so they stay
        // consistent with each other.
        DeltaVelocity.y = 0f;
        GravityInducedVelocity.y = 0f;
    }

    /// <summary>
    /// Direction is a force, so its effect on velocity is direction / Mass * step each tick while
    /// it lives.
    /// </summary>
    public void AddForce(Vector2 direction, ForceTypes type = ForceTypes.Continuous, float duration = 0f)
    {
        Forces.Add(new Force(direction, type, duration));
    }

    /// <summary>
    /// Direction is an acceleration, not divided by Mass. Setting gravity adds it to the
    /// gravity-induced totals that landing code cancels.
    /// </summary>
    public void AddAcceleration(Vector2 direction, ForceTypes type = ForceTypes.Continuous, float duration = 0f, bool gravity = false)
    {
        Accelerations.Add(new Force(direction, type, duration)
        {
            Gravity = gravity
        });
    }

    /// <summary>
    /// The default Continuous type with Duration 0 means this lasts one tick unless
    /// UpdateAcceleration refreshes it.
    /// </summary>
    public void AddAcceleration(Vector2 direction, GameObject source, ForceTypes type = ForceTypes.Continuous)
    {
        Accelerations.Add(new Force(direction, type, source));
    }

    /// <summary>
    /// Every entry with this source is updated, not only the first. A negative duration keeps each
    /// entry's current Duration while the type and direction are still replaced.
    /// </summary>
    public void UpdateAcceleration(Vector2 direction, GameObject source, ForceTypes type = ForceTypes.Constant, float duration = 0f)
    {
        for (int i = 0; i < Accelerations.Count; i++)
        {
            if(Accelerations[i].Source == source)
            {
                if(duration >= 0f)
                {
                    Accelerations[i].Duration = duration;
                }
                Accelerations[i].ForceType = type;
                Accelerations[i].Direction = direction;
            }
        }
    }

    public void RemoveAcceleration(GameObject source)
    {
        for (int i = 0; i < Accelerations.Count; i++)
        {
            if (Accelerations[i].Source == source)
            {
                // The index steps back after a removal so the entry that shifted into slot i is
                // checked too; every match is removed.
                Accelerations.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Direction is a velocity added to Velocity as is for each tick the entry lives, without being
    /// integrated.
    /// </summary>
    public void AddVelocity(Vector2 direction, ForceTypes type = ForceTypes.Continuous, float duration = 0f)
    {
        SetVelocities.Add(new Force(direction, type, duration));
    }

    public void AddVelocity(Vector2 direction, GameObject source, ForceTypes type = ForceTypes.Continuous)
    {
        SetVelocities.Add(new Force(direction, type, source));
    }

    public void RemoveVelocity(GameObject source)
    {
        for (int i = 0; i < SetVelocities.Count; i++)
        {
            if (SetVelocities[i].Source == source)
            {
                SetVelocities.RemoveAt(i);
                i--;
            }
        }
    }

    public void CalculateContacts()
    {
        // The cast runs along the velocity over the distance it covers this tick, so only surfaces
        // reachable in one step are reported.
        HitCount = ObjCollider.Cast(DeltaVelocity, Filter, Contacts, DeltaVelocity.magnitude * Timeline.fixedDeltaTime);
        for (int i = 0; i < HitCount; i++)
        {
            // Lever arm from the cast centroid to the contact point, used for both the rotational
            // terms and the point velocity.
            var localContact = Contacts[i].point - Contacts[i].centroid;

            Log("Contact vector " + localContact.ToString("0.000") + "\n Contact point " + Contacts[i].point.ToString("0.000") + "\n Centroid of Collider " + Contacts[i].centroid.ToString("0.000"));

            // Point velocity is linear velocity plus angular velocity crossed with the lever arm.
            var relativeVelocity = DeltaVelocity + FakeCross(AngularVelocity * Mathf.Deg2Rad, localContact);
            var velocityOnNorm = Vector2.Dot(relativeVelocity, Contacts[i].normal);

            // A positive normal component means the point is already separating, and the method
            // returns.
            if (velocityOnNorm > 0f)
            {
                return;
            }

            var rotationImpact = FakeCross(localContact, Contacts[i].normal);
            // Effective inverse mass along the normal: 1/Mass plus (r x n)^2 / Inertia.
            var invMassSum = (1 / Mass) + (Mathf.Pow(rotationImpact, 2) / Inertia);

            // Impulse magnitude is j = -(1 + e) * vn / invMassSum, shared across all hits. With
            // Mass 1, Inertia 1, r x n = 0, e = 0.5 and vn = -4, j = 6; with two hits each takes
            // 3.
            var jImpulse = -(1 + Bounciness) * velocityOnNorm;
            jImpulse /= invMassSum;
            jImpulse /= HitCount;

            var Impulse = Contacts[i].normal * jImpulse;
            // Dividing by the step turns the impulse into a force. Stored as a Continuous force
            // with Duration 0, it is summed once on the next tick as force / Mass * step, which
            // equals impulse / Mass, and then removed.
            Impulse /= Timeline.fixedDeltaTime;

            Forces.Add(new Force(Impulse, ForceTypes.Continuous, 0f));

            if (CanRotate)
            {
                var rotationChange = FakeCross(localContact, Impulse) / Inertia;

                Log("Impulse angular change " + rotationChange.ToString("0.00"));
                AngularVelocity += rotationChange;
            }

            var deltaV = DeltaVelocity + (Impulse / Mass);
            relativeVelocity = deltaV + FakeCross(AngularVelocity * Mathf.Deg2Rad, localContact);

            // Tangent is the relative velocity after the normal impulse with its normal part
            // removed. When that is zero, Normalize leaves a zero vector and fImpulse below comes
            // out zero.
            var tangentialVelocity = relativeVelocity - Contacts[i].normal * Vector2.Dot(relativeVelocity, Contacts[i].normal);
            tangentialVelocity.Normalize();

            var fImpulse = -Vector2.Dot(relativeVelocity, tangentialVelocity);
            fImpulse /= invMassSum;
            fImpulse /= HitCount;

            if (Mathf.Approximately(fImpulse, 0f))
            {
                return;
            }

            Vector2 FrictionImpulse;
            // Coulomb model: if the impulse needed to stop sliding is within StaticFriction times
            // j, friction cancels the tangential motion fully. Otherwise a kinetic impulse of
            // DynamicFriction times j opposes it.
            if (Mathf.Abs(fImpulse) < jImpulse * StaticFriction)
            {
                FrictionImpulse = fImpulse * tangentialVelocity;
            }
            else
            {
                FrictionImpulse = -jImpulse * tangentialVelocity * DynamicFriction;
            }

            // Turned into a one-tick force the same way as the normal impulse.
            FrictionImpulse /= Timeline.fixedDeltaTime;

            Forces.Add(new Force(FrictionImpulse, ForceTypes.Continuous, 0f));

            if (CanRotate)
            {
                var rotationChange = FakeCross(localContact, FrictionImpulse) / Inertia;

                Log("Friction angular change " + rotationChange.ToString("0.00"));
                AngularVelocity += rotationChange;
            }
        }
    }

    public void CalculateForceVelocity()
    {
        // Accumulators for this tick: the sum of all forces and the sum of gravity-flagged forces
        // only.
        var immidiateFrameForce = Vector2.zero;
        var gravityImmidiateForce = Vector2.zero;

        for (int i = 0; i < Forces.Count; i++)
        {
            immidiateFrameForce += Forces[i].Direction;
            if (Forces[i].Gravity)
            {
                gravityImmidiateForce += Forces[i].Direction;
            }
            if (Forces[i].ForceType == ForceTypes.Continuous)
            {
                // Continuous forces are counted this tick and then aged. A Duration of 0 means
                // exactly one tick of effect.
                Forces[i].Duration -= Timeline.fixedDeltaTime;
                if(Forces[i].Duration <= 0)
                {
                    Forces.RemoveAt(i);
                    i--;
                }
            }
        }

        // Forces become accelerations here; entries in Accelerations are added next without being
        // divided by Mass.
        ImmidiateAcceleration = immidiateFrameForce / Mass;
        GravityInducedAcceleration = gravityImmidiateForce / Mass;

        for (int i = 0; i < Accelerations.Count; i++)
        {
            var acc = Vector2.zero;
            switch (Accelerations[i].ForceType)
            {
                case ForceTypes.Instant:
                    // This assignment replaces the accumulated value instead of adding to it.
                    // Dividing by the step makes the later multiply by the step give exactly
                    // Direction as a velocity change: (0,5) with step 0.02 becomes 250, and 250 *
                    // 0.02 = 5.
                    ImmidiateAcceleration = Accelerations[i].Direction/Timeline.fixedDeltaTime; //To counteract the addition and effect of Timedelta later on
                    if (Accelerations[i].Gravity)
                    {
                        GravityInducedAcceleration = ImmidiateAcceleration;
                    }
                    Accelerations.RemoveAt(i);
                    i--;
                    break;

                case ForceTypes.Constant: //Same as continuous, but with no lifespan
                    acc = Accelerations[i].Direction;
                    ImmidiateAcceleration += acc;
                    if (Accelerations[i].Gravity)
                    {
                       GravityInducedAcceleration += acc;
                    }
                    break;

                case ForceTypes.Continuous:
                    acc = Accelerations[i].Direction;
                    ImmidiateAcceleration += acc;
                    if (Accelerations[i].Gravity)
                    {
                        GravityInducedAcceleration += acc;
                    }

                    if (Accelerations[i].ForceType == ForceTypes.Continuous)
                    {
                        Accelerations[i].Duration -= Timeline.fixedDeltaTime;
                        if (Accelerations[i].Duration <= 0)
                        {
                            Accelerations.RemoveAt(i);
                            i--;
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        // Gravity-induced velocity is integrated separately so landing logic can later subtract
        // exactly that share from DeltaVelocity.
        GravityInducedVelocity += GravityInducedAcceleration * Timeline.fixedDeltaTime;

        ZeroVelocity = Vector2.zero;
        // Rebuilt from zero each tick, so a set velocity stops affecting Velocity the tick after
        // its entry is removed.
        for (int i = 0; i < SetVelocities.Count; i++)
        {
            ZeroVelocity += SetVelocities[i].Direction;
            if(SetVelocities[i].ForceType == ForceTypes.Continuous)
            {
                SetVelocities[i].Duration -= Timeline.fixedDeltaTime;
                if(SetVelocities[i].Duration <= 0)
                {
                    SetVelocities.RemoveAt(i);
                    i--;
                }
            }
        }

        // Semi-implicit step: velocity changes by acceleration times step. Position is not
        // advanced here.
        DeltaVelocity += ImmidiateAcceleration * Timeline.fixedDeltaTime; // Forces.Multiply(DeltaT^2)/m + Acc.Mutiply(DeltaT)

        //Dual gravity
        if (UseDualGravity)
        {
            // Rising bodies use Gravity and falling ones use SecondaryGravity. The new direction
            // is written after this tick's sum, so it takes effect on the next tick.
            if (Velocity.y > 0f) // Using actual velocity. Concepts resembles terminal velocity of rigidbodies
            {
                GravityForce.Direction = Mass * Gravity;
            }
            else
            {
                GravityForce.Direction = Mass * SecondaryGravity;
            }
        }
        else
        {
            GravityForce.Direction = Mass * Gravity;
        }
    }

    public void CalculateFractionedRebound()
    {
        // Only downward or level motion is handled; upward motion and near-zero speed pass
        // unchanged.
        if (DeltaVelocity.magnitude < 0.00001f || DeltaVelocity.y > 0)
        {
            return;
        }

        // Three corner rays on the leading side of the box. UseRealCollider picks corners that
        // follow the transform's rotation.
        var usePos = UseRealCollider ? GetRealRayOrigins() : GetConvexRayOrigins();

        // Each ray covers only this tick's travel distance. The nearest hit among the rays wins,
        // and hitIndex records which origin produced it so the impact offset is measured from that
        // corner.
        var hit = Physics2D.Raycast(usePos[0], DeltaVelocity.normalized, DeltaVelocity.magnitude * Timeline.fixedDeltaTime, MasksHolder.Instance.GetPlatformMask(IgnoreOneWayPlatform, UseArenaHitboxMasks));
        int hitIndex = 0;
        for (int i = 1; i < usePos.Length; i++)
        {
            var tempHit = Physics2D.Raycast(usePos[i], DeltaVelocity.normalized, DeltaVelocity.magnitude * Timeline.fixedDeltaTime, MasksHolder.Instance.GetPlatformMask(IgnoreOneWayPlatform, UseArenaHitboxMasks));
            if (tempHit)
            {
                if (!hit || tempHit.distance < hit.distance)
                {
                    hitIndex = i;
                    hit = tempHit;
                }
            }
        }
        if (hit)
        {
            var normal = hit.normal.normalized;

            // Mirror reflection r = v - 2(v.n)n, kept at the same direction and scaled by
            // ReboundFraction. For v (3,-4) on floor normal (0,1): r = (3,4); with |v| = 5 and
            // fraction 0.5 the result is (1.5,2).
            var Reflection = DeltaVelocity - 2 * (Vector2.Dot(DeltaVelocity, normal) * normal);
            DeltaVelocity = Reflection.normalized * (DeltaVelocity.magnitude * ReboundFraction); //Rebound ratio

            ImpactDeltaVec = (hit.point - usePos[hitIndex]);
            var dis = ImpactDeltaVec.magnitude;
            // Shortened by 0.1 so that applying the offset leaves the corner just above the
            // surface rather than on it. A hit closer than 0.1 gives a negative length, which
            // flips the offset's direction.
            ImpactDeltaVec = ImpactDeltaVec.normalized * (dis-0.1f);

            Impact = true;
        }
    }

    public void CalculateNormalForces()
    {
        // Upward or near-zero motion is skipped, as in the rebound pass.
        if (DeltaVelocity.magnitude < 0.00001f || DeltaVelocity.y > 0)
        {
            return;
        }

        var usePos = GetConvexRayOrigins();

        // Rays are at least 1 unit long, so slow bodies still detect ground close beneath them.
        float distToUse = (DeltaVelocity.magnitude < 1 ? 1 : DeltaVelocity.magnitude);

        var hit = Physics2D.Raycast(usePos[0], DeltaVelocity.normalized, distToUse, MasksHolder.Instance.GetPlatformMask(IgnoreOneWayPlatform, UseArenaHitboxMasks));
        for (int i = 1; i < usePos.Length; i++)
        {
            var tempHit = Physics2D.Raycast(usePos[i], DeltaVelocity.normalized, distToUse, MasksHolder.Instance.GetPlatformMask(IgnoreOneWayPlatform, UseArenaHitboxMasks));
            if (tempHit)
            {
                if (!hit || tempHit.distance < hit.distance)
                {
                    hit = tempHit;
                }
            }
        }

        // Acts only when the nearest surface is within 0.2 units of a ray origin.
        if (hit && hit.distance < 0.2f)
        {
            //Get angled contact angle reconstruct the velocity up and left/right by that angle
            var contactAngle = 180 - Vector2.Angle(hit.normal, Vector2.down);
            if (DeltaVelocity.y < 0 && contactAngle < Slope)
            {
                // Landing removes only the gravity-built velocity. If almost nothing is left, no
                // projection is done this tick.
                DeltaVelocity -= GravityInducedVelocity;
                GravityInducedVelocity = Vector2.zero;
                if (DeltaVelocity.magnitude < 0.1f)
                {
                    return;
                }
            }

            // Angle between the velocity and the reversed normal, 0 when moving straight into the
            // surface.
            var angleBetween = 180 - Vector2.Angle(hit.normal, DeltaVelocity);

            var normal = hit.normal.normalized;
            // Normal rotated -90 degrees, flipped when moving right. For a floor this points
            // opposite the horizontal motion.
            var tangentDir = new Vector2(hit.normal.y, -hit.normal.x).normalized;
            if (DeltaVelocity.x > 0)
            {
                tangentDir *= -1;
            }

            var ratio = angleBetween * Mathf.Deg2Rad;

            // The normal part cancels the speed into the surface, and the tangential part opposes
            // the slide. For v (4,-3) on a floor: angleBetween is 53.13; normalForce is (0,3);
            // tangentForce is (-4,0), which is over 2 and becomes (-1.6,0) with friction 0.4; the
            // result is (2.4,0).
            var normalForce = Mathf.Cos(ratio) * DeltaVelocity.magnitude * normal;
            var tangentForce = Mathf.Sin(ratio) * DeltaVelocity.magnitude * tangentDir;

            // Tangential corrections of 2 or less are applied in full, which stops slow sliding
            // completely.
            if (tangentForce.magnitude > 2)
            {
                tangentForce *= DynamicFriction;
            }

            DeltaVelocity = DeltaVelocity + normalForce + tangentForce;
        }
    }

    public void GravityDecomposition()
    {
        // Origins are the two bottom corners, inset 0.1 units, and each ray looks 2 units straight
        // down.
        var usePos = ObjCollider.offset + (Vector2)(transform.position) + new Vector2(ObjCollider.size.x/2 - 0.1f, -ObjCollider.size.y/2 + 0.1f);
        var usePos2 = ObjCollider.offset + (Vector2)(transform.position) + new Vector2(-ObjCollider.size.x / 2 + 0.1f, -ObjCollider.size.y / 2 + 0.1f);
        var hit = Physics2D.Raycast(usePos, Vector2.down, 2f, MasksHolder.Instance.GetPlatformMask(IgnoreOneWayPlatform, UseArenaHitboxMasks));
        var hit2 = Physics2D.Raycast(usePos2, Vector2.down, 2f, MasksHolder.Instance.GetPlatformMask(IgnoreOneWayPlatform, UseArenaHitboxMasks));
        // The second ray is used when the first missed or when it hit closer.
        if (!hit && hit2 || (hit2 &&  hit2.distance < hit.distance))
        {
            hit = hit2;
        }

        if (hit && hit.distance < 0.2f)
        {
            var contactAngle = 180 - Vector2.Angle(hit.normal, Vector2.down);
            var ratio = contactAngle * Mathf.Deg2Rad;

            var normal = hit.normal.normalized;
            // Tangent chosen to point downhill: normal (0.6,0.8) gives (0.8,-0.6), and normal
            // (-0.6,0.8) gives (-0.8,-0.6).
            var tangentDir = hit.normal.x > 0 ? new Vector2(hit.normal.y, -hit.normal.x).normalized : new Vector2(-hit.normal.y, hit.normal.x).normalized;

            var tangentForce = Mathf.Sin(ratio) * GravityInducedAcceleration.magnitude * tangentDir;
            var normalForce = Mathf.Cos(ratio) * GravityInducedAcceleration.magnitude * -normal;

            // On walkable ground, or when the downhill push is tiny, gravity is replaced by a
            // 2-unit pull straight into the surface. On steep slopes the downhill part is reduced
            // by DynamicFriction times its size.
            if(contactAngle < Slope || Mathf.Abs(tangentForce.x) < 0.2f)
            {
                GravityInducedAcceleration = normalForce.normalized * 2;
            }
            else
            {
                GravityInducedAcceleration -= tangentForce * DynamicFriction;
            }
        }
    }

    /// <summary>
    /// Predicts a path as offsets from startPos, with at most softCap points. Each step adds
    /// gravity to velocity, moves by velocity times timeStep, and on a hit stops at the hit point
    /// and adds the contact's impulse and friction to the velocity.
    /// </summary>
    public static List<Vector3> GetTrajectory(Vector2 initVelocity, Vector2 startPos, Vector2 gravity, float mass, float bounciness, float staticFric, float dynamicFric, int softCap = 80, float timeStep = 0.1f)
    {
        Vector2 Step = gravity * timeStep; //Assuming that time Step = time passed between each hit
        List<Vector3> finalPath = new List<Vector3>();

        Vector2 auxPos = startPos;
        Vector2 auxVel = initVelocity;

        while (finalPath.Count < softCap)
        {
            finalPath.Add(auxPos - startPos);
            auxVel += Step;
            var delta = auxVel * timeStep;

            var result = CalculateContact(auxPos, delta, MasksHolder.Instance.HitBoxes, mass, bounciness, staticFric, dynamicFric);

            if (result.Rayhit)
            {
                delta = result.Rayhit.point - auxPos; //reference to to safe-return point

                auxPos = result.Rayhit.point;
                auxVel += result.ImpulseForce;
                auxVel += result.FrictionForce;
            }
            else
            {
                auxPos += delta;
            }

            // The prediction ends when a step moves less than 0.01 units, which is how a resting
            // body ends the list early.
            if (delta.magnitude < 0.01f)
            {
                break;
            }
        }

        return finalPath;
    }

    /// <summary>
    /// Predicts an absolute-position path with simple reflection. Here the per-step velocity change
    /// includes mass, unlike the other overload.
    /// </summary>
    public static List<Vector3> GetTrajectory(Vector2 initialVelocity, Vector2 startPos, Vector2 gravity, float mass, float reboundFrac = 0.5f, int softCap = 80, float timeStep = 0.1f)
    {
        Vector2 Step = gravity * mass * timeStep; //Assuming that time Step = time passed between each hit
        List<Vector3> finalPath = new List<Vector3>();

        Vector2 auxPos = startPos;
        Vector2 auxVel = initialVelocity;

        while (finalPath.Count < softCap)
        {
            finalPath.Add(auxPos);
            auxVel += Step;
            var delta = auxVel * timeStep;

            //Calculate contact
            var hit = Physics2D.Raycast(auxPos, delta, delta.magnitude, MasksHolder.Instance.HitBoxes);
            if (hit)
            {
                //Change Velocity to rebound
                auxPos = hit.point + (auxVel.y > 0 ? Vector2.down * 0.1f : Vector2.up * 0.1f);
                var normal = hit.normal.normalized;
                // Reflected velocity keeps reboundFrac of its speed. If the step that hit was
                // shorter than 0.2 units, the contact point is added and the path ends.
                auxVel = (auxVel - 2 * (Vector2.Dot(auxVel, normal) * normal)).normalized * (auxVel.magnitude * reboundFrac);
                if (delta.magnitude < 0.2f)
                {
                    finalPath.Add(auxPos);
                    break;
                }
            }
            else
            {
                auxPos += delta;
            }
        }
        return finalPath;
    }

    /// <summary>
    /// Removes every entry without the Gravity flag from all three lists. GravityForce survives,
    /// and DeltaVelocity and GravityInducedVelocity keep their values.
    /// </summary>
    public void ClearForces()
    {
        for (int i = 0; i < Forces.Count; i++)
        {
            if (Forces[i].Gravity) { continue; } //Omit gravity force. However, gravity induced velocity is not cleared
            Forces.RemoveAt(i);
            i--;
        }

        for (int i = 0; i < Accelerations.Count; i++)
        {
            if (Accelerations[i].Gravity) { continue; }
            Accelerations.RemoveAt(i);
            i--;
        }

        for (int i = 0; i < SetVelocities.Count; i++)
        {
            if (SetVelocities[i].Gravity) { continue; }
            SetVelocities.RemoveAt(i);
            i--;
        }
    }

    /// <summary>
    /// Per-contact result of the static solvers. Rayhit is the cast result, false when nothing was
    /// hit, and the forces stay zero when the contact is separating.
    /// </summary>
    public struct ContactSolution
    {
        public Vector2 ImpulseForce;
        public Vector2 FrictionForce;
        public float AngularChange;
        public RaycastHit2D Rayhit;
    }

    /// <summary>
    /// Box-cast form of the instance impulse solver. It returns the raw impulses instead of queuing
    /// forces, does not divide by a hit count or by the step, and always reports the angular
    /// change.
    /// </summary>
    public static ContactSolution CalculateContactBox(Vector2 point, Vector2 direction, LayerMask mask, float mass, float bounciness, float staticFric, float dynaFric, Vector2 size, float angle, float inertia, float angularVel)
    {
        ContactSolution result = new ContactSolution()
        {
            FrictionForce = Vector2.zero,
            ImpulseForce = Vector2.zero,
            AngularChange = 0f
        };

        // The cast distance equals the direction vector's length, so direction acts as a per-step
        // displacement.
        var hit = Physics2D.BoxCast(point, size, angle, direction, direction.magnitude, mask);
        result.Rayhit = hit;

        if (hit)
        {
            var localContact = hit.point - hit.centroid;

            var relativeVelocity = direction + FakeCross(angularVel * Mathf.Deg2Rad, localContact);
            var velocityOnNorm = Vector2.Dot(relativeVelocity, hit.normal);

            if (velocityOnNorm > 0f)
            {
                return result;
            }

            var rotationImpact = FakeCross(localContact, hit.normal);
            var invMassSum = (1 / mass) + (Mathf.Pow(rotationImpact, 2) / inertia);

            var jImpulse = -(1 + bounciness) * velocityOnNorm;
            jImpulse /= invMassSum;

            var Impulse = hit.normal * jImpulse;
            result.ImpulseForce = Impulse;

            var rotationChange = FakeCross(localContact, Impulse) / inertia;
            // Impulse and friction contributions to rotation are summed in AngularChange.
            result.AngularChange += rotationChange;

            var deltaV = direction + (Impulse / mass);
            relativeVelocity = deltaV + FakeCross(angularVel * Mathf.Deg2Rad, localContact);

            var tangentialVelocity = relativeVelocity - hit.normal * Vector2.Dot(relativeVelocity, hit.normal);
            tangentialVelocity.Normalize();

            var fImpulse = -Vector2.Dot(relativeVelocity, tangentialVelocity);
            fImpulse /= invMassSum;

            if (Mathf.Approximately(fImpulse, 0f))
            {
                return result;
            }

            Vector2 FrictionImpulse;
            if (Mathf.Abs(fImpulse) < jImpulse * staticFric)
            {
                FrictionImpulse = fImpulse * tangentialVelocity;
            }
            else
            {
                FrictionImpulse = -jImpulse * tangentialVelocity * dynaFric;
            }

            result.FrictionForce = FrictionImpulse;

            rotationChange = FakeCross(localContact, FrictionImpulse) / inertia;
            result.AngularChange += rotationChange;
        }

        return result;
    }

    /// <summary>
    /// Point-contact version without rotation, so the effective inverse mass is just 1/mass. With
    /// mass 2, e 0.5 and vn -4, j = 1.5 * 4 * 2 = 12.
    /// </summary>
    public static ContactSolution CalculateContact(Vector2 point, Vector2 direction, LayerMask mask, float mass, float bounciness, float staticFric, float dynaFric)
    {
        ContactSolution result = new ContactSolution() {
            FrictionForce = Vector2.zero,
            ImpulseForce = Vector2.zero
        };

        var hit = Physics2D.Raycast(point, direction, direction.magnitude, mask);
        result.Rayhit = hit;

        if (hit)
        {
            var relativeVelocity = direction;
            var velocityOnNorm = Vector2.Dot(relativeVelocity, hit.normal);

            if (velocityOnNorm > 0f)
            {
                return result;
            }

            var invMassSum = (1 / mass);
            var jImpulse = -(1 + bounciness) * velocityOnNorm;
                jImpulse /= invMassSum;

            var Impulse = hit.normal * jImpulse;
            result.ImpulseForce = Impulse;


            var deltaV = direction + (Impulse / mass);

            var tangentialVelocity = deltaV - hit.normal * Vector2.Dot(deltaV, hit.normal);
            tangentialVelocity.Normalize();

            // Taken from the pre-impulse direction. Since the impulse lies along the normal, the
            // tangential part is the same as after the impulse.
            var fImpulse = -Vector2.Dot(relativeVelocity, tangentialVelocity);
            fImpulse /= invMassSum;

            if (Mathf.Approximately(fImpulse, 0f))
            {
                return result;
            }

            Vector2 FrictionImpulse;
            if (Mathf.Abs(fImpulse) < jImpulse * staticFric)
            {
                FrictionImpulse = fImpulse * tangentialVelocity;
            }
            else
            {
                FrictionImpulse = -jImpulse * tangentialVelocity * dynaFric;
            }

            result.FrictionForce = FrictionImpulse;
        }

        return result;
    }

    /// <summary>
    /// Z component of the 3D cross product of two planar vectors: (1,0) and (0,1) give 1, and
    /// reversed they give -1.
    /// </summary>
    public static float FakeCross(Vector2 fst, Vector2 snd)
    {
        return fst.x * snd.y - fst.y * snd.x;
    }

    /// <summary>
    /// Scalar-times-vector cross (w x r): rotates vec 90 degrees counterclockwise and scales it by
    /// s. s = 2 with (1,0) gives (0,2).
    /// </summary>
    public static Vector2 FakeCross(float s, Vector2 vec)
    {
        return new Vector2(-s * vec.y, s * vec.x);
    }

    /// <summary>
    /// Counterclockwise rotation by degrees: (1,0) rotated by 90 gives (0,1).
    /// </summary>
    public Vector2 RotateVector2(Vector2 vec, float angle)
    {
        float ratio = Mathf.Deg2Rad * angle;
        float cos = Mathf.Cos(ratio);
        float sin = Mathf.Sin(ratio);

        return new Vector2((vec.x * cos) - (vec.y * sin), (vec.x * sin) + (vec.y * cos));
    }

    public Vector2 GetDistVec(Vector2 norm, Vector2 impactP, Vector2 originP)
    {
        var slopeDir = new Vector2(norm.y, -norm.x);
        var b2 = norm.x * impactP.y - (norm.y - impactP.x) + norm.y * originP.x - norm.x * originP.y;
        // div equals norm.x^2 + norm.y^2, so it is 1 for a unit normal. The result moves impactP
        // along slopeDir by b2/div and is returned relative to originP.
        var div = norm.y * slopeDir.x - norm.x * slopeDir.y;
        var minDist = b2 / div;

        var newImpact = impactP + minDist * slopeDir;

        return newImpact - originP;
    }

    public Vector2[] GetConvexRayOrigins()
    {
        // Corners inset 0.01 units horizontally and 0.1 units vertically from the box edges,
        // ignoring the transform's rotation.
        var UR = ObjCollider.offset + (Vector2)(transform.position) + new Vector2(ObjCollider.size.x / 2 - 0.01f, ObjCollider.size.y/2 - 0.1f);
        var UL = ObjCollider.offset + (Vector2)(transform.position) + new Vector2(-ObjCollider.size.x / 2 + 0.01f, ObjCollider.size.y/2 - 0.1f);
        var DR = ObjCollider.offset + (Vector2)(transform.position) + new Vector2(ObjCollider.size.x / 2 - 0.01f, -ObjCollider.size.y/2 + 0.1f);
        var DL = ObjCollider.offset + (Vector2)(transform.position) + new Vector2(-ObjCollider.size.x / 2 + 0.01f, -ObjCollider.size.y/2 + 0.1f);

        // The three corners facing the motion are returned, with the lead corner in the middle.
        // Zero x counts as moving left, and zero y counts as moving down.
        if (DeltaVelocity.x > 0)
        {
            if(DeltaVelocity.y > 0)
            {
                return new Vector2[] { UL, UR, DR };
            }
            else
            {
                return new Vector2[] { UR, DR, DL };
            }
        }
        else
        {
            if(DeltaVelocity.y > 0)
            {
                return new Vector2[] { DL, UL, UR };
            }
            else
            {
                return new Vector2[] { UL, DL, DR };
            }
        }
    }

    public Vector2[] GetRealRayOrigins()
    {
        //Reconstruct based on rad
        var ratio = transform.rotation.eulerAngles.z * Mathf.Deg2Rad;
        var cosRatio = Mathf.Cos(ratio);
        var sinRatio = Mathf.Sin(ratio);

        // Half-extent axes rotated by the transform's z angle and inset 0.1 units, so the corners
        // follow a rotated box.
        var xVar = new Vector2(cosRatio, sinRatio) * (ObjCollider.size.x / 2 - 0.1f);
        var yVar = new Vector2(-sinRatio, cosRatio) * (ObjCollider.size.y / 2 - 0.1f);

        var center = ObjCollider.offset + (Vector2)(transform.position);
        var UR = center + xVar + yVar;
        var UL = center - xVar + yVar;
        var DR = center + xVar - yVar;
        var DL = center - xVar - yVar;

        // Velocity angle from 0 to 360 measured in the box's own frame. For velocity (0,-1) with
        // no rotation: 90 becomes 270, which falls to the last branch.
        var deltaVAngle = Vector2.Angle(DeltaVelocity, Vector2.right);
        deltaVAngle = DeltaVelocity.y < 0 ? 360 - deltaVAngle : deltaVAngle;
        deltaVAngle -= transform.rotation.eulerAngles.z;
        deltaVAngle += deltaVAngle < 0 ? 360 : 0;

        // Each quadrant of the local travel angle picks the three corners facing that way.
        if (deltaVAngle < 90)
        {
            return new Vector2[] { UL, UR, DR };
        }
        else if (deltaVAngle < 180)
        {
            return new Vector2[] { DL, UL, UR };
        }
        else if (deltaVAngle < 270)
        {
            return new Vector2[] { UL, DL, DR };
        }
        else
        {
            return new Vector2[] { UR, DR, DL };
        }
    }

    /// <summary>
    /// Single leading corner for the current velocity, inset 0.1 units on both axes. Zero
    /// components count as moving left or down.
    /// </summary>
    public Vector2 GetRayOrigin()
    {
        if (DeltaVelocity.x > 0)
        {
            if (DeltaVelocity.y > 0)
            {
                return ObjCollider.offset + (Vector2)(transform.position) + new Vector2(ObjCollider.size.x/2 - 0.1f, ObjCollider.size.y/2 - 0.1f);
            }
            else
            {
                return ObjCollider.offset + (Vector2)(transform.position) + new Vector2(ObjCollider.size.x/2 - 0.1f, -ObjCollider.size.y/2 + 0.1f);
            }
        }
        else
        {
            if (DeltaVelocity.y > 0)
            {
                return ObjCollider.offset + (Vector2)(transform.position) + new Vector2(-ObjCollider.size.x/2 + 0.1f, ObjCollider.size.y/2 - 0.1f);
            }
            else
            {
                return ObjCollider.offset + (Vector2)(transform.position) + new Vector2(-ObjCollider.size.x/2 + 0.1f, -ObjCollider.size.y/2 + 0.1f);
            }
        }
    }
}
