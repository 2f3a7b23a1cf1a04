/*
 * Boss enemy that either throws one dynamite on an arc or drops a bundle around a target.
 * BossSpecial1 and BossSpecial2 store the throw values, turn Sullivan toward the target and raise
 * throw events. The release and bundle-split events handled here then spawn projectiles from those
 * stored values, so the fields must be set before those events arrive. Each spawned dynamite goes
 * into the arena's ThrownDynamites list. A coroutine waits for the dynamite to settle or fade in,
 * then ends the turn or refocuses for the next instruction.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using Spine;

public class SullivanActor : EnemyActor {

    [Header("Sullivan properties")]
    public DynamiteWeaponBasic Dynamite;
    public Spine.Unity.SkeletonUtilityBone ThrowOriginBone;
    public int DynamitesInBundle;
    /// <summary>
    /// Set by the throw methods and read later by the event handlers.
    /// </summary>
    float ThrowForce;
    float ThrowAngle;
    Vector2 ThrowTarget;

    public override DynamiteWeaponBasic ExplosiveWeapon
    {
        get
        {
            return Dynamite;
        }
    }

    public override bool CanBeBloodsucked
    {
        get
        {
            return false;
        }
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<SullivanDynamiteReleaseEvent>(OnDynamiteRelease);
        Subscribe<SullivanBundleSplitEvent>(OnBundleSplit);
    }

    private void OnBundleSplit(EventContextBase context)
    {
        // Bundle targets come from the boss table entry for the waypoint Sullivan stands on;
        // without an entry, the action stops with AP unchanged.
        BattleArenaBossTable.WaypointMapping action = BattleArena.BossActionsTable.GetMapping(CurrentWaypoint.Name);
        if (action == null)
        {
            Debug.Log("Mapping doesn't exist for " + CurrentWaypoint.Name);
            PerformingAction = false;
            return;
        }
        List<NavigationMesh2D.Waypoint> targets = new List<NavigationMesh2D.Waypoint>();
        List<NavigationMesh2D.Waypoint> chosenTargets = new List<NavigationMesh2D.Waypoint>();
        targets.AddRange(action.TargetWaypoints);
        // Greedy choice of up to DynamitesInBundle targets. Each round takes the remaining
        // waypoint nearest ThrowTarget (under 1000 units), then drops its Normal-link neighbours.
        // Example with a bundle of 2, where A is 1 unit away, B is 2 and C is 5, and A links to B:
        // A is taken, B is dropped, then C is taken.
        for (int i = 0; i < DynamitesInBundle; i++)
        {
            if (targets.Count == 0)
            {
                break;
            }
            int index = -1;
            float minDist = 1000f;
            for (int j = 0; j < targets.Count; j++)
            {
                float currDist = (ThrowTarget - targets[j].Position).magnitude;
                if (currDist < minDist)
                {
                    minDist = currDist;
                    index = j;
                }
            }
            if (index >= 0)
            {
                var currentTarget = targets[index]; //grab current target for future use
                targets.RemoveAt(index); //remove from list to not take it again
                chosenTargets.Add(currentTarget); //add to chosen collection
                //exclude targets linked with currentTarget;
                for (int j = 0; j < currentTarget.Links.Count; j++)
                {
                    if (currentTarget.Links[j].Setting.Type == NavigationMesh2D.LinkType.Normal)
                    {
                        targets.Remove(currentTarget.Links[j].Other(currentTarget));
                    }
                }
            }
        }
        SkeletonAnimation[] skeletons = new SkeletonAnimation[chosenTargets.Count];
        for (int i = 0; i < chosenTargets.Count; i++)
        {
            // Each dynamite appears 3 units above its waypoint.
            GameObject dynam = GameObject.Instantiate(Dynamite.ProjectilePrefab, chosenTargets[i].Position + (3 * Vector2.up), Quaternion.identity);
            dynam.layer = LayerMask.NameToLayer("ArenaDynamicObject");
            ThrowableExplosiveAmmo tnt = dynam.GetComponent<ThrowableExplosiveAmmo>();
            tnt.Damage = Dynamite.ExplosionDamage;
            tnt.Force.AngularVelocity = 60;
            tnt.Damager = tnt.GetComponent<BattleArenaAreaDamager>();
            tnt.SourceDamager = BattleSystemHub.CurrentDamager.Enemy;
            tnt.Damager.Radius = Dynamite.BlastDiameter;
            tnt.Faction = Affiliation;
            tnt.ExplosionDelay = 1;
            tnt.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;
            tnt.Damager.BattleArena = BattleArena;
            BattleArena.ThrownDynamites.Add(new BattleSystemHub.DynamiteInfo() { Owner = this, TurnsLeft = 1, DynamiteObject = tnt });
            tnt.Arena = BattleArena;
            SkeletonAnimation anim = tnt.GetComponentInChildren<SkeletonAnimation>();
            // Starts fully transparent; FadeInDynamites raises the alpha.
            anim.Skeleton.A = 0;
            skeletons[i] = anim;
        }
        // With no chosen targets the camera is left alone, but the fade coroutine still runs and
        // finishes the turn.
        if (skeletons.Length > 0)
        {
            Notify<CameraFocusTargetEvent>(new CameraTargetEventContext(this, skeletons[0].transform, ProCamera2DController.CameraMode.FocusFixed, 1, true));
        }
        StartCoroutine(FadeInDynamites(skeletons));
    }

    private void OnDynamiteRelease(EventContextBase context)
    {
        // ThrowAngle is in degrees about z, and the push follows the projectile's rotated x axis.
        // So angle 45 with force 10 gives about (7.07, 7.07).
        Quaternion rotation = Quaternion.Euler(0, 0, ThrowAngle) ;
        GameObject dynam = GameObject.Instantiate(Dynamite.ProjectilePrefab, ThrowOriginBone.transform.position, rotation);
        ThrowableExplosiveAmmo tnt = dynam.GetComponent<ThrowableExplosiveAmmo>(); 
        tnt.Damage = Dynamite.ExplosionDamage;
        tnt.MovementForce = tnt.transform.right.normalized * ThrowForce;
        tnt.Force.AddAcceleration(tnt.MovementForce, ForceSolver.ForceTypes.Instant);
        tnt.Force.AngularVelocity = Dynamite.AngularVelocity;
        tnt.Damager = tnt.GetComponent<BattleArenaAreaDamager>();
        tnt.Damager.Radius = Dynamite.BlastDiameter;
        tnt.SourceDamager = BattleSystemHub.CurrentDamager.Enemy;
        tnt.Faction = Affiliation;
        tnt.ExplosionDelay = 1;
        tnt.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;
        tnt.Damager.BattleArena = BattleArena;
        // The camera follows the thrown projectile in fixed-focus mode.
        Notify<CameraFocusTargetEvent>(new CameraTargetEventContext(this, tnt.transform, ProCamera2DController.CameraMode.FocusFixed, 1, true));
        BattleArena.ThrownDynamites.Add(new BattleSystemHub.DynamiteInfo() { Owner = this, TurnsLeft = 1, DynamiteObject = tnt });
        tnt.Arena = BattleArena;
        StartCoroutine(WaitWhileDynamiteIsMoving(tnt));
    }

    public override void OnBossSpecialAction(AIInstruction instruction)
    {
        switch (instruction.Type)
        {
            case ActionTypes.BossSpecial1:
                {
                    PerformingAction = true;
                    ThrowSingleDynamite(instruction);
                }
                break;
            case ActionTypes.BossSpecial2:
                {
                    PerformingAction = true;
                    ThrowDynamiteBundle(instruction);
                }
                break;
            // Any other type is only logged and leaves PerformingAction unchanged.
            default:
                {
                    Debug.Log("Something went wrong for strange action " + instruction.Type.ToString() + " apeared in Boss action Sullivan.");
                }
                break;
        }
    }

    public void ThrowSingleDynamite(AIInstruction instruct)
    {
        ThrowForce = instruct.Force;
        ThrowAngle = instruct.Angle;
        ThrowTarget = instruct.Target;
        // A target x equal to Sullivan's own counts as facing left.
        bool facingRight = instruct.Target.x - transform.position.x > 0;
        if ((!facingRight && MovementController.FacingRight) || (facingRight && !MovementController.FacingRight))
        {
            MovementController.Flip();
        }
        Notify<SullivanDynamiteThrowEvent>(new EventContextBase(this));
    }

    public void ThrowDynamiteBundle(AIInstruction instruct)
    {
        bool facingRight = instruct.Target.x - transform.position.x > 0;
        if ((!facingRight && MovementController.FacingRight) || (facingRight && !MovementController.FacingRight))
        {
            MovementController.Flip();
        }
        ThrowTarget = instruct.Target;
        Notify<SullivanBundleThrowEvent>(new EventContextBase(this));
    }

    /// <summary>
    /// Turns Sullivan toward its cover: the left inhabitant faces right and the right inhabitant
    /// faces left. With no cover, nothing changes.
    /// </summary>
    public void SolveCoverFacing()
    {
        if (ActiveCover != null)
        {
            if ((ActiveCover.LeftInhabitant == this && !MovementController.FacingRight) || (ActiveCover.RightInhabitant == this && MovementController.FacingRight))
            {
                MovementController.Flip();
            }
        }
    }

    public IEnumerator FadeInDynamites(SkeletonAnimation[] skeletons)
    {
        float time = 0;
        // Alpha rises linearly over 0.5 seconds of Timeline fixed time, e.g. about 25 steps at a
        // 0.02 step. It is then set to exactly 1, because the last step stops short.
        while (time < 0.5f)
        {
            float val = time / 0.5f;
            for (int i = 0; i < skeletons.Length; i++)
            {
                skeletons[i].Skeleton.A = val;
            }
            yield return new WaitForFixedUpdate();
            time += Timeline.fixedDeltaTime;
        }
        for (int i = 0; i < skeletons.Length; i++)
        {
            skeletons[i].Skeleton.A = 1;
        }

        // Waits one more second before the turn ends or, if instructions remain, the arena
        // refocuses and continues.
        yield return Timeline.WaitForSeconds(1f);
        SetArenaFacing();
        if (CurrentInstruction >= Instructions.Count)
        {
            PerformingAction = false;
            CurrentAp = 0;
        }
        else
        {
            BattleArena.RefocusActor(ContinueActionOnRefocus);
        }
    }

    public IEnumerator WaitWhileDynamiteIsMoving(ThrowableExplosiveAmmo tnt)
    {
        // Waits while the projectile moves faster than 0.5 or still has pending accelerations. A
        // projectile that leaves the arena bounds is removed, and the wait stops.
        while (tnt.Force.Velocity.magnitude > 0.5f || tnt.Force.Accelerations.Count > 0)
        {
            yield return new WaitForFixedUpdate();
            if (!BattleArena.CheckDynamiteBounds(tnt))
            {
                BattleArena.RemoveDynamite(tnt);
                break;
            }
        }
        // Same ending as the bundle path, but it continues through the idle refocus callback.
        SetArenaFacing();
        if (CurrentInstruction >= Instructions.Count)
        {
            PerformingAction = false;
            CurrentAp = 0;
        }
        else
        {
            BattleArena.RefocusActor(ContinueActionOnRefocusInIdle);
        }
    }
}
