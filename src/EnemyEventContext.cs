/*
 * Event context naming an enemy actor and the damage type of its last health change, defaulting to
 * Ammo.DamageType.None.
 */
using UnityEngine;

public class EnemyEventContext : EventContextBase
{
    public EnemyActor Actor;
    public EnemyEventContext(MyBehaviour eventSource, EnemyActor enemy, Ammo.DamageType lastHealthChange = Ammo.DamageType.None) : base(eventSource)
    {
        Actor = enemy;
        sourceOfLastHealthChange = lastHealthChange;
    }
    public Ammo.DamageType sourceOfLastHealthChange { get; set; }
}
