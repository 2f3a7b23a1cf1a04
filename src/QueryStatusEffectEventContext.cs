using UnityEngine;

/// <summary>
/// Request for an actor's status effects; StatusEffectControl fills it in. Taunt is the taunt reach, -1 when none.
/// </summary>
public class QueryStatusEffectEventContext : EventContextBase
{
    public QueryStatusEffectEventContext(MyBehaviour source) : base(source)
    {
    }

    public bool Stunned;
    public bool Poisoned;
    public bool Bounty;
    public bool Invulnerability;
    public bool Covered;
    public float Taunt = -1;
}
