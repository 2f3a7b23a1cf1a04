/*
 * Throws a grenade prefab whose flight is driven by its ForceSolver. While aiming, TargetingLine
 * previews the path using the prefab's own gravity, mass, bounciness and friction values.
 * Activation only ends aiming, and the animation callback spawns the grenade. Both callback
 * overloads share the same steps and end by handing the grenade to the control, which waits for
 * its explosion.
 */
using System.Collections.Generic;
using UnityEngine;
[CreateAssetMenu(fileName = "Grenade", menuName = "Skills/Grenade Throw")]
public class HoneyBombSkill : SkillBase
{
    [Header("Throw settings")]
    public float ThrowForce;
    public float AngularVelocity;
    public float EffectRadius;
    public ThrowableExplosiveAmmo GrenadePrefab;
    [Tooltip("For Smokebombs only.")]
    public int TurnCount;

    public override float GetRadius => EffectRadius;

    public override int GetDamage(PlayerActor act)
    {
        return 0;
    }

    public override Vector3[] TargetingLine(Vector2 startPos, Vector2 direction, float rotationAngle, Actor act)
    {
        // The preview starts from the same velocity the real throw applies, ThrowForce along the
        // aim, and passes the fixed arguments 80 and 0.1f to the solver.
        Vector2 throwForce = ThrowForce * direction.normalized;
        ForceSolver force = GrenadePrefab.Force;
        List<Vector3> points = ForceSolver.GetTrajectory(throwForce, startPos, force.Gravity, force.Mass, force.Bounciness, force.StaticFriction, force.DynamicFriction, 80, 0.1f);
        return points.ToArray();
    }
    public override void OnActivation(Vector2 pos, Vector2 direction, SkillControl control)
    {
        base.OnActivation(pos, direction, control);
        control.SkillAimingEnd();
    }
    public override void AnimationCallbackActivation(Vector2 pos, Vector2 direction, SecondarySkillControl control)
    {
        base.AnimationCallbackActivation(pos, direction, control);
        // Vector2.Angle is unsigned, so the sign comes from y. A direction of (1, -1) gives 45,
        // which is flipped to -45, and the spawned transform's right axis then points along the
        // aim.
        float num = Vector2.Angle(Vector2.right, direction);
        if (direction.y < 0)
        {
            num = -num;
        }
        Quaternion rotation = Quaternion.Euler(0f, 0f, num);
        ThrowableExplosiveAmmo myComponent = Instantiate(GrenadePrefab, pos, rotation);
        // The instant force is applied along the rotated right axis, so the real throw follows the
        // previewed direction.
        myComponent.MovementForce = myComponent.transform.right.normalized * ThrowForce;
        myComponent.Force.AddAcceleration(myComponent.MovementForce, ForceSolver.ForceTypes.Instant, 0f, false);
        myComponent.Force.AngularVelocity = AngularVelocity;
        myComponent.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;
        // Links the grenade to this skill and its thrower before the control starts waiting on it.
        myComponent.SetupSkillProperties(this, control.GetActor());
        control.WaitForExplosion(myComponent);
    }
    public override void AnimationCallbackActivation(Vector2 pos, Vector2 direction, SkillControl control)
    {
        base.AnimationCallbackActivation(pos, direction, control);
        float num = Vector2.Angle(Vector2.right, direction);
        if (direction.y < 0)
        {
            num = -num;
        }
        Quaternion rotation = Quaternion.Euler(0f, 0f, num);
        ThrowableExplosiveAmmo myComponent = Instantiate(GrenadePrefab, pos, rotation);
        myComponent.MovementForce = myComponent.transform.right.normalized * ThrowForce;
        myComponent.Force.AddAcceleration(myComponent.MovementForce, ForceSolver.ForceTypes.Instant, 0f, false);
        myComponent.Force.AngularVelocity = AngularVelocity;
        myComponent.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;
        myComponent.SetupSkillProperties(this, control.GetActor());
        control.WaitForExplosion(myComponent);
    }
}
