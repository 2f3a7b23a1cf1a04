using UnityEngine;

/// <summary>
/// Request for the current aim of Skill; the aiming control fills in the other fields.
/// </summary>
public class AimingInfoEventContext : EventContextBase
{
    public AimingInfoEventContext(MyBehaviour source, SkillBase skill) : base(source)
    {
        Skill = skill;
    }

    public SkillBase Skill;
    public Vector2 OriginPoint;
    public Vector2 AimingDirection;
    public float AimingAngle;
    public float PathValue;
}
