/*
 * Boss enemy that aims at an instruction's target and fires either a straight volley or an arc
 * volley. Both shooting methods build the same signed aim angle and set the arc and shoot toggles.
 * They then ask for a grade through GradeRequestEvent before entering the graded "shoot" state.
 * The arc path also clamps that grade and hands it to the weapon. OnShotHit counts each resolved
 * shot and, after the weapon's ShotCount, ends the volley and spends AP.
 */
using UnityEngine;

public class RamirezActor : EnemyActor {

    [Header("Ramirez properties")]
    public int MaxArcGrade = 5;
    public int MinArcGrade = -6;
    /// <summary>
    /// Null when the weapon controller is not a RamirezWeaponController.
    /// </summary>
    public RamirezWeaponController RamirezWeapon {    get {
            return WeaponController as RamirezWeaponController;
        }
    }

    public override bool CanBeBloodsucked
    {
        get
        {
            return false;
        }
    }

    public override bool CanUseCover
    {
        get
        {
            return true;
        }
    }

    public override void ShootInstruction(AIInstruction instruct)
    {
        // The aim origin takes its height from StraightAimBone and its x from HipBone.
        Vector2 target = WeaponController.StraightAimBone.position;
        Debug.Log("Target :" + instruct.Target.ToString());

        target.x = WeaponController.HipBone.position.x;

        WeaponController.LastAimVector = instruct.Target - target;
        Debug.Log("Aim Vector :" + WeaponController.LastAimVector.ToString());

        // The angle is measured against the horizontal on the side the vector points to, so it
        // lies between 0 and 90. After clamping, the sign of y makes downward aims negative, e.g.
        // vector (3,-3) gives -45 if that is within the limits.
        float angle = WeaponController.LastAimVector.x > 0 ? Vector2.Angle(Vector2.right, WeaponController.LastAimVector.normalized) : Vector2.Angle(Vector2.left, WeaponController.LastAimVector.normalized);
        if ((WeaponController.LastAimVector.x > 0 && !MovementController.FacingRight) || (WeaponController.LastAimVector.x <= 0 && MovementController.FacingRight))
        {
            MovementController.Flip();
        }
        angle = Mathf.Clamp(angle, WeaponController.MinAimAngle, WeaponController.MaxAimAngle) * Mathf.Sign(WeaponController.LastAimVector.y);

        // Arc mode is switched off so that a straight volley follows, and the shot count restarts
        // at zero.
        Notify<AIActorArcShootsEvent>(new ToggleEventContext(this, false));
        Notify<AIActorShootsEvent>(new ToggleEventContext(this, true));
        ShotsFired = 0;

        EnemyEnterGradedStateContext context = new EnemyEnterGradedStateContext(this, angle, "shoot");
        // Listeners may fill in the grade on the shared context before the state is entered with
        // it.
        Notify<GradeRequestEvent>(context);
        Notify<EnemyEnterGradedStateEvent>(context);
    }

    public override void OnBossSpecialAction(AIInstruction instruction)
    {
        // Only BossSpecial1 adds behaviour here, starting an arc volley; other types get only the
        // base handling.
        base.OnBossSpecialAction(instruction);
        switch (instruction.Type)
        {
            case ActionTypes.BossSpecial1:
                {
                    PerformingAction = true;
                    ArcShootInstruction(instruction);
                }
                break;
        }
    }

    public void ArcShootInstruction(AIInstruction instruct)
    {
        Vector2 target = WeaponController.StraightAimBone.position;
        Debug.Log("Target :" + instruct.Target.ToString());

        target.x = WeaponController.HipBone.position.x;

        WeaponController.LastAimVector = instruct.Target - target;
        Debug.Log("Aim Vector :" + WeaponController.LastAimVector.ToString());


        float angle = WeaponController.LastAimVector.x > 0 ? Vector2.Angle(Vector2.right, WeaponController.LastAimVector.normalized) : Vector2.Angle(Vector2.left, WeaponController.LastAimVector.normalized);

        if ((WeaponController.LastAimVector.x > 0 && !MovementController.FacingRight) || (WeaponController.LastAimVector.x <= 0 && MovementController.FacingRight))
        {
            MovementController.Flip();
        }
        angle = Mathf.Clamp(angle, WeaponController.MinAimAngle, WeaponController.MaxAimAngle) * Mathf.Sign(WeaponController.LastAimVector.y);

        Notify<AIActorArcShootsEvent>(new ToggleEventContext(this, true));
        Notify<AIActorShootsEvent>(new ToggleEventContext(this, true));
        ShotsFired = 0;

        EnemyEnterGradedStateContext context = new EnemyEnterGradedStateContext(this, angle, "shoot");
        Notify<GradeRequestEvent>(context);
        // The requested grade is clamped to MinArcGrade..MaxArcGrade, e.g. 8 becomes 5 with the
        // defaults. It is stored on the weapon before the state event so that both use the same
        // value.
        context.Grade = Mathf.Clamp(context.Grade, MinArcGrade,MaxArcGrade);
        RamirezWeapon.ArcShootGrade = context.Grade;
        Notify<EnemyEnterGradedStateEvent>(context);
    }

    public override void OnShotHit(Ammo ammo)
    {
        // Called once per shot; null ammo still counts toward the volley.
        if (ammo != null && ammo.HitPlayer)
        {
            Notify<EnemyHitPlayerEvent>(new EventContextBase(this));
        }
        ShotsFired++;
        if (WeaponController.ShotCount <= ShotsFired)
        {
            Notify<AIActorShootsEvent>(new ToggleEventContext(this, false));
            PerformingAction = false;
            SetArenaFacing();
            // One AP is spent while instructions remain, otherwise AP drops to zero. With AP left,
            // refocusing resumes the next instruction.
            if (Instructions.Count > CurrentInstruction)
            {
                CurrentAp--;
            }
            else
            {
                CurrentAp = 0;
            }
            if (CurrentAp > 0)
            {
                BattleArena.RefocusActor(ContinueActionOnRefocusInIdle);
            }
            ShotsFired = 0;
        }
    }
}
