using UnityEngine;

/// <summary>
/// Status effect that lasts some turns (0 or less ends it).
/// </summary>
public class TimedStatusEffectEventContext : EventContextBase
{
    public TimedStatusEffectEventContext(MyBehaviour source, int turnsOfEffect) : base(source)
    {
        TurnsOfEffect = turnsOfEffect;
    }

    public int TurnsOfEffect;
}
