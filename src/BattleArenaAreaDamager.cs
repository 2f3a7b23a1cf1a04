/*
 * Deals one burst of area damage at this object's position to everything in the battle arena whose
 * bounds come within Radius. It walks the arena's actors, covers, shootable objects, barrels and
 * breakable items in turn. Subclasses override DealDamage and reuse the same position, Radius and
 * Damage fields for other effects.
 */
using UnityEngine;

public class BattleArenaAreaDamager : MyBehaviour
{
    public BattleSystemHub BattleArena;

    public int Damage;
    public float Radius;
    public Ammo.DamageType DamageType;
    /// <summary>
    /// Passed on to each actor that is hit. When it is the player, the damage each actor reports is
    /// also added to the explosive damage tally in AchievementTracker.
    /// </summary>
    public BattleSystemHub.CurrentDamager SourceDamager;

    /// <summary>
    /// Editor gizmo that shows the damage radius while the object is selected.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        if (Radius > 0) Gizmos.DrawWireSphere(transform.position, Radius);
    }

    public virtual void DealDamage()
    {
        Debug.Log("Area damager deals damage.");

        // Deal damage to other actors
        for (int i = 0; i < BattleArena.ActorManager.Actors.Count; i++)
        {
            Actor objectToDealDmg = BattleArena.ActorManager[i];
            // A null slot in the actor manager is treated as the player's actor.
            if (objectToDealDmg == null)
            {
                objectToDealDmg = GameControl.Instance.Player.Actor;
            }

            if (!objectToDealDmg.Alive || objectToDealDmg.NotTargetable) { continue; }

            bool inRange = MyMathf.IsBoxInRange(objectToDealDmg.ActorCollider, transform.position, Radius);

            if (inRange)
            {
                // The amount returned by the actor, not Damage itself, is what goes into the
                // achievement tally.
                int dmg = objectToDealDmg.DealDamage(Damage, transform.position, DamageType, SourceDamager);
                if (SourceDamager == BattleSystemHub.CurrentDamager.Player) AchievementTracker.Instance.CurrentAPExplosiveDamage += dmg;
            }
        }

        // Deal damage to covers
        for (int i = 0; i < BattleArena.Covers.Count; i++)
        {
            if (!BattleArena.Covers[i].Alive || !BattleArena.Covers[i].Enabled) { continue; }

            bool inRange = MyMathf.IsBoxInRange(BattleArena.Covers[i].Collider.bounds, transform.position, Radius);
            if (inRange)
            {
                BattleArena.Covers[i].DealDamage(Damage, transform.position, DamageType);
            }
        }

        // Deal damage to shootable objects
        for (int i = 0; i < BattleArena.ShootableObjects.Count; i++)
        {
            // An object with several chain colliders is damaged only once, because the loop stops
            // at the first collider that is in range.
            for (int j = 0; j < BattleArena.ShootableObjects[i].ChainCollider.Length; j++)
            {
                bool inRange = MyMathf.IsBoxInRange(BattleArena.ShootableObjects[i].ChainCollider[j].bounds, transform.position, Radius);
                if (inRange)
                {
                    BattleArena.ShootableObjects[i].DealDamage(Damage, transform.position, DamageType);
                    break;
                }
            }
        }

        // Deal damage to barrels
        for (int i = 0; i < BattleArena.Barrels.Count; i++)
        {
            // Reading SetBroken returns the broken flag, so barrels that are already broken are
            // skipped.
            if (BattleArena.Barrels[i].SetBroken) continue;
            bool inRange = MyMathf.IsBoxInRange(BattleArena.Barrels[i].Collider.bounds, transform.position, Radius);
            if (inRange)
            {
                BattleArena.Barrels[i].DealDamage(Damage, transform.position, DamageType);
            }
        }

        // Deal damage to breakable items
        for (int i = 0; i < BattleArena.BreakableItems.Count; i++)
        {
            var item = BattleArena.BreakableItems[i];
            // Items that are no longer alive are skipped.
            if (!item.Alive) continue;
            bool inRange = MyMathf.IsBoxInRange(item.Collider.bounds, transform.position, Radius);
            if (inRange)
            {
                BattleArena.BreakableItems[i].DealDamge(Damage, transform.position, DamageType);
            }
        }
    }
}
