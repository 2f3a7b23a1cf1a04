using UnityEngine;

/// <summary>
/// Carries a health change to record for the score, and the damage type that caused it.
/// </summary>
public class ScoreRecordEventContext : EventContextBase
{
    public ScoreRecordEventContext(MyBehaviour source, int scoreAmount, Ammo.DamageType type = Ammo.DamageType.None) : base(source)
    {
        ScoreAmount = scoreAmount;
        Type = type;
    }

    public int ScoreAmount;
    public Ammo.DamageType Type;
}
