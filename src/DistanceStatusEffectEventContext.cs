using UnityEngine;

/// <summary>
/// Taunt-like status effect: turns of effect (0 or less ends it) and its reach.
/// </summary>
public class DistanceStatusEffectEventContext : EventContextBase
{
    public DistanceStatusEffectEventContext(MyBehaviour source, int turnsOfEffect, float distance) : base(source)
    {
        TurnsOfEffect = turnsOfEffect;
        Distance = distance;
    }

    public int TurnsOfEffect;
    public float Distance;
}
