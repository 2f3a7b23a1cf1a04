using UnityEngine;

/// <summary>
/// Bounty status effect; carries the faction to restore when the bounty ends.
/// </summary>
public class BountyStatusEffectEventContext : EventContextBase
{
    public BountyStatusEffectEventContext(MyBehaviour source, Actor.Factions originalFaction) : base(source)
    {
        OriginalFaction = originalFaction;
    }

    public Actor.Factions OriginalFaction;
}
