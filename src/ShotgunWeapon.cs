/*
 * Fires a spread of identical pellets from the revolver's ShotPrefab, fanned evenly across
 * ConeSpread degrees around the aim angle. The multi-shot primary uses PelletCount pellets, and
 * the secondary attack uses the same fan with SecondaryShotCount pellets. Each pellet gets
 * DamageDealt, a push of ShotForce along its own rotated right axis and the shooter's faction, and
 * is parented under the shared dynamic-objects holder. The camera shakes once per volley, not once
 * per pellet.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

[CreateAssetMenu(fileName = "Shreder", menuName = "Weapons/Shotgun Weapon")]
public class ShotgunWeapon : ColtWeapon
{
    [Header("Shotgun properties")]
    public int PelletCount = 5;
    public float ConeSpread = 30f;
    public override bool HasSecondaryAttack { get { return true; } }

    public override Transform[] OnWeaponFireMultiple(Vector3 originPoint, Actor.Factions faction, Quaternion rotation, bool shake = false)
    {
        base.OnWeaponFireMultiple(originPoint, faction, rotation, shake);
        // Starts the fan half the cone below the aim: an aim of 90° with ConeSpread 30 starts at
        // 75°.
        float reverseRotation = rotation.eulerAngles.z - (ConeSpread / 2.0f);
        // With 30° and 5 pellets the spacing is 7.5°, so the pellets fly at 75, 82.5, 90, 97.5 and
        // 105 degrees.
        float angleBetweenShots = ConeSpread / (PelletCount - 1);

        Transform[] targets = new Transform[PelletCount];
        for (int i = 0; i < PelletCount; i++)
        {
            // Only the z angle is rebuilt from the incoming rotation, so any x or y tilt in it is
            // dropped.
            Quaternion shotRotation = Quaternion.Euler(0, 0, reverseRotation + (i * angleBetweenShots));
            GameObject go = Instantiate(ShotPrefab, originPoint, shotRotation);

            Ammo projectile = go.GetComponent<Ammo>();
            // Each pellet deals the full DamageDealt, so total volley damage grows with the number
            // of pellets that hit.
            projectile.Damage = DamageDealt;
            projectile.MovementForce = go.transform.right * ShotForce;
            projectile.Timeline.rigidbody2D.AddForce(projectile.MovementForce, ForceMode2D.Force);
            projectile.Faction = faction;
            go.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;
            targets[i] = go.transform;
        }

        if (shake && CameraShakePreset != string.Empty)
        {
            ProCamera2DShake.Instance.ShakeUsingPreset(CameraShakePreset);
        }
        // Transforms are returned in fan order.
        return targets;
    }

    public override Transform[] OnSecondaryFire(Vector3 originPoint, Actor.Factions faction, Quaternion rotation, bool shake = false)
    {
        base.OnSecondaryFire(originPoint, faction, rotation, shake);
        // Uses the same fan as the primary, sized by SecondaryShotCount; pellets here also use
        // ShotPrefab and DamageDealt.
        float reverseRotation = rotation.eulerAngles.z - (ConeSpread / 2.0f);
        float angleBetweenShots = ConeSpread / (SecondaryShotCount - 1);

        Transform[] targets = new Transform[SecondaryShotCount];
        for (int i = 0; i < SecondaryShotCount; i++)
        {
            Quaternion shotRotation = Quaternion.Euler(0, 0, reverseRotation + (i * angleBetweenShots));
            GameObject go = Instantiate(ShotPrefab, originPoint, shotRotation);

            Ammo projectile = go.GetComponent<Ammo>();
            projectile.Damage = DamageDealt;
            projectile.MovementForce = go.transform.right * ShotForce;
            projectile.Timeline.rigidbody2D.AddForce(projectile.MovementForce, ForceMode2D.Force);
            projectile.Faction = faction;
            go.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;
            targets[i] = go.transform;
        }

        if (shake && CameraShakePreset != string.Empty)
        {
            ProCamera2DShake.Instance.ShakeUsingPreset(CameraShakePreset);
        }
        return targets;
    }
}
