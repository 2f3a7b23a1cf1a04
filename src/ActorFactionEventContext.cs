/*
 * Event context whose public Faction field starts at Actor.Factions.None.
 */
using UnityEngine;

public class ActorFactionEventContext : EventContextBase
{
    public Actor.Factions Faction;
    public ActorFactionEventContext(MyBehaviour source) : base(source)
    {
        Faction = Actor.Factions.None;
    }
}
