using UnityEngine;

/// <summary>
/// Poison status effect: turns left and damage per turn.
/// </summary>
public class PoisonStatusEffectEventContext : EventContextBase
{
    public PoisonStatusEffectEventContext(MyBehaviour source, int turnsLeft, int damage) : base(source)
    {
        TurnsLeft = turnsLeft;
        Damage = damage;
    }

    public int TurnsLeft;
    public int Damage;
}
