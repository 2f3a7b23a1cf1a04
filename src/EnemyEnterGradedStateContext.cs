/*
 * Event context naming a state by string, plus either an integer grade or an aiming angle and an
 * optional facing flag.
 */
using UnityEngine;

public class EnemyEnterGradedStateContext : EventContextBase
{
    public int Grade;
    public float AimingAngle;
    public string State;
    public bool Facing;
    /// <summary>
    /// An int argument such as 2 binds here rather than to the float overload; AimingAngle stays 0
    /// and Facing false.
    /// </summary>
    public EnemyEnterGradedStateContext(MyBehaviour source, int grade, string state) : base(source)
    {
        Grade = grade;
        State = state;
    }

    public EnemyEnterGradedStateContext(MyBehaviour source, float angle, string state) : base(source)
    {
        AimingAngle = angle;
        State = state;
    }

    public EnemyEnterGradedStateContext(MyBehaviour source, float angle, string state, bool facing) : base(source)
    {
        AimingAngle = angle;
        State = state;
        Facing = facing;
    }
}
