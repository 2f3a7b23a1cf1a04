/*
 * Turns the area effect into smoke that calls SetStun(1) on each targetable actor outside
 * ThrowerFaction whose centre lies within Radius, and poisons it with Damage over TurnCount.
 */
using UnityEngine;

public class BattleArenaAreaSmoker : BattleArenaAreaDamager
{
    public Actor.Factions ThrowerFaction;
    public int TurnCount;

    public override void DealDamage()
    {
        // Poison enemies
        for (int i = 0; i < BattleArena.ActorManager.Actors.Count; i++)
        {
            Actor objectToDealDmg = BattleArena.ActorManager[i];
            if (objectToDealDmg.NotTargetable) continue;

            // Range is measured to the actor's transform position, not to its collider bounds as
            // in the base class.
            if (objectToDealDmg.Affiliation != ThrowerFaction && IsInCircle(objectToDealDmg.transform.position))
            {
                objectToDealDmg.SetStun(1);
                objectToDealDmg.AddPoison(Damage, TurnCount);
            }
        }
    }

    public bool IsInCircle(Vector2 vec)
    {
        return (((Vector2)this.transform.position - vec).magnitude <= Radius);
    }
}
