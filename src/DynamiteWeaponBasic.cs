/*
 * Defines a throwable explosive weapon asset. Firing spawns ProjectilePrefab and configures its
 * ThrowableExplosiveAmmo with damage, an instant launch impulse with spin, blast radius, owning
 * faction and a turn-based fuse, then parents it under the shared dynamic-objects holder.
 */
using Component = UnityEngine.Component;
using GameObject = UnityEngine.GameObject;
using UnityEngine;


[CreateAssetMenu(fileName = "Dynamite", menuName = "Weapons/Explosive Weapon")]
public class DynamiteWeaponBasic : WeaponBase
{
    public int ExplosionDamage;
    public int TurnsToDetonation;
    public float ThrowForce;
    public GameObject ProjectilePrefab;
    public float AngularVelocity = 240.0f;
    public float BlastDiameter = 3.0f;
    /// <summary>
    /// Reads the component from the prefab asset itself, not from a spawned instance, so it shows
    /// the prefab's default values.
    /// </summary>
    public ThrowableExplosiveAmmo AmmoScript
    {
        get
        {
            GameObject go = ProjectilePrefab;
            ThrowableExplosiveAmmo bomb = go.GetComponent<ThrowableExplosiveAmmo>();
            return bomb;
        }
    }

    public override Transform OnWeaponFire(Vector3 originPoint, Actor.Factions faction, Quaternion rotation, bool shake = false)
    {
        base.OnWeaponFire(originPoint, faction, rotation, shake);

        GameObject go = Instantiate(ProjectilePrefab, originPoint, rotation);
        ThrowableExplosiveAmmo bomb = go.GetComponent<ThrowableExplosiveAmmo>();
        bomb.Damage = ExplosionDamage;
        // Normalizing the direction makes ThrowForce the exact launch magnitude.
        bomb.MovementForce = go.transform.right.normalized * ThrowForce;
        // The launch goes through the projectile's ForceSolver as an instant acceleration, unlike
        // bullets, which push a Rigidbody2D.
        bomb.Force.AddAcceleration(bomb.MovementForce, ForceSolver.ForceTypes.Instant, 0, false);
        bomb.Force.AngularVelocity = AngularVelocity;
        bomb.Damager = bomb.GetComponent<BattleArenaAreaDamager>();
        // BlastDiameter is written unchanged into the damager's Radius field.
        bomb.Damager.Radius = BlastDiameter;
        bomb.Faction = faction;
        // The fuse is counted in turns and copied straight from TurnsToDetonation.
        bomb.ExplosionDelay = TurnsToDetonation;
        go.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;
        return go.transform;
    }
}
