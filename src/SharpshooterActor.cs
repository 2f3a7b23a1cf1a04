/*
 * Sniper enemy that spends one turn aiming and fires on a later instruction. OnSpecialAction
 * computes a signed aim angle, enters the graded "aim" state, takes back the angle the state
 * settled on and rebuilds the aim vector from it. A coroutine then casts a ray along that vector,
 * shows a targeting line and ends the turn. ShootInstruction fires along the stored LastAngle and
 * clears Aiming, which stops the line updater. While Aiming is set, SetArenaFacing does not turn
 * the sniper.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SharpshooterActor : EnemyActor {

    public LineRenderer TargetingLine;
    public float TargetLineDelay;

    /// <summary>
    /// Set by the special action and cleared by the shot or by ClearCurrentAction; it drives both
    /// the line loop and facing.
    /// </summary>
    bool Aiming = true;
    /// <summary>
    /// Signed aim angle in degrees, kept for the shot.
    /// </summary>
    float LastAngle = 0;

    public override void Start()
    {
        base.Start();
        // Draws the line above renderers in the same sorting layer that have lower orders.
        TargetingLine.sortingOrder = 300;
    }

    public override void OnHealthChange(EventContextBase context)
    {
        base.OnHealthChange(context);
        if (!Alive)
        {
            TargetingLine.gameObject.SetActive(false);
        }
    }

    public override void BattleArenaRestart()
    {
        TargetingLine.enabled = false;
        base.BattleArenaRestart();
    }

    public override void OnSpecialAction(AIInstruction instruction)
    {
        base.OnSpecialAction(instruction);
        PerformingAction = true;
        Aiming = true;
        // Offset from the actor's position to the aim origin (HipBone x, StraightAimBone y).
        Vector2 target = new Vector2(WeaponController.HipBone.position.x, WeaponController.StraightAimBone.position.y);
        target -= (Vector2)transform.position;

        if (instruction.WaypointName != null && instruction.WaypointName != string.Empty)
        {
            NavigationMesh2D.Waypoint wayp = BattleArena.NavMesh.GetWaypointByName(instruction.WaypointName);
            Log("Target :" + wayp.Position.ToString());
            // The offset appears on both sides and cancels, so this vector runs from the actor's
            // position to the waypoint.
            WeaponController.LastAimVector = (wayp.Position + target) - ((Vector2)transform.position + target);
        }
        else
        {
            // Without a waypoint name, the vector runs from the aim origin to the instruction's
            // target point.
            WeaponController.LastAimVector = instruction.Target - ((Vector2)transform.position + target);
            Log("Target :" + instruction.Target.ToString());
        }
        Log("Aim Vector :" + WeaponController.LastAimVector.ToString());

        float angle = WeaponController.LastAimVector.x > 0 ? Vector2.Angle(Vector2.right, WeaponController.LastAimVector.normalized) : Vector2.Angle(Vector2.left, WeaponController.LastAimVector.normalized);
        if ((WeaponController.LastAimVector.x > 0 && !MovementController.FacingRight) || (WeaponController.LastAimVector.x <= 0 && MovementController.FacingRight))
        {
            MovementController.Flip();
        }
        angle = Mathf.Clamp(angle, WeaponController.MinAimAngle, WeaponController.MaxAimAngle);

        // Example: a vector 30 degrees below the horizontal gives angle 30 and LastAngle -30, if
        // that is within the weapon limits.
        LastAngle = Mathf.Sign(WeaponController.LastAimVector.y) * angle;
        EnemyEnterGradedStateContext context = new EnemyEnterGradedStateContext(this, LastAngle, "aim");
        Notify<EnemyEnterGradedStateEvent>(context);
        // The state may change the angle in the context, so the adjusted value is read back.
        LastAngle = context.AimingAngle;

        float radAngle = LastAngle * Mathf.Deg2Rad;
        // Rebuilds a unit vector from the final angle, mirrored by facing: 30 degrees while facing
        // left gives about (-0.87, 0.5).
        WeaponController.LastAimVector = new Vector2(Mathf.Cos(radAngle) * (MovementController.FacingRight ? 1 : -1), Mathf.Sin(radAngle));

        StartCoroutine(WaitForAimAnimationEnd(instruction));
    }

    public override void ShootInstruction(AIInstruction instruct)
    {
        Notify<AIActorShootsEvent>(new ToggleEventContext(this, true));
        Notify<EnemyEnterGradedStateEvent>(new EnemyEnterGradedStateContext(this, LastAngle, "shoot"));
        Aiming = false;
        TargetingLine.enabled = false;
    }

    public override string GetActionName()
    {
        for (int i = 0; i < Instructions.Count; i++)
        {
            if (Instructions[i].Type == ActionTypes.Special)
            {
                return "Take Aim";
            }
        }
        return base.GetActionName();
    }

    public override void SetArenaFacing()
    {
        if(Aiming)
        {
            return;
        }
        base.SetArenaFacing();
    }

    public override void ClearCurrentAction()
    {
        base.ClearCurrentAction();
        Memory["IsAiming"].Bool = false;
        Aiming = false;
        TargetingLine.enabled = false;
    }

    public override void OnShotHit(Ammo ammo)
    {
        if (ammo != null && ammo.HitPlayer)
        {
            Notify<EnemyHitPlayerEvent>(new EventContextBase(this));
        }
        Notify<AIActorShootsEvent>(new ToggleEventContext(this, false));
        // One shot per instruction. With instructions left the arena refocuses to continue;
        // otherwise the turn ends with no AP.
        if(CurrentInstruction < Instructions.Count)
        {
            BattleArena.RefocusActor(ContinueActionOnRefocusInIdle);
            Log("Actor Refocus.");
        }
        else
        {
            PerformingAction = false;
            CurrentAp = 0;
        }
    }

    public IEnumerator WaitForAimAnimationEnd(AIInstruction instruction)
    {
        yield return new WaitForSeconds(TargetLineDelay);
        Vector2 vec = Vector2.zero;
        // Casts a ray from the gun tip along the aim, up to twice ShootRange, stopped by arena
        // vision blockers. With no hit, the line ends at that full length.
        RaycastHit2D info = Physics2D.Raycast(WeaponController.GunTipFront.position, WeaponController.LastAimVector, 2 * ShootRange, (int)MasksHolder.Instance.ArenaVisionBlockingMask);
        if (info)
        {
            vec = info.point;
        }
        else
        {
            vec = (Vector2)WeaponController.GunTipFront.position + (WeaponController.LastAimVector.normalized * ShootRange * 2);
        }
        StartCoroutine(UpdateTargetingLine(vec));
        TargetingLine.enabled = true;
        // Aiming ends the turn with AP spent, while the line keeps drawing for as long as Aiming
        // stays true.
        PerformingAction = false;
        CurrentAp = 0;
    }

    public IEnumerator UpdateTargetingLine(Vector2 target)
    {
        Vector3[] points = new Vector3[2];
        // The offset is fixed once, so the line keeps its length and direction while its start
        // follows the gun tip each fixed update.
        Vector2 targetPoint = target - (Vector2)WeaponController.GunTipFront.position;
        while (Aiming)
        {
            points[0] = WeaponController.GunTipFront.position;
            points[0].z = -5;
            points[1] = (Vector2)WeaponController.GunTipFront.position + targetPoint;
            points[1].z = -5;
            TargetingLine.SetPositions(points);
            yield return new WaitForFixedUpdate();
        }
    }
}
