using UnityEngine;

/// <summary>
/// Stun status effect: number of turns stunned.
/// </summary>
public class StunStatusEffectEventContext : EventContextBase
{
    public StunStatusEffectEventContext(MyBehaviour source, int turnsStunned) : base(source)
    {
        TurnsStunned = turnsStunned;
    }

    public int TurnsStunned;
}
