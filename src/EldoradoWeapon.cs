/*
 * Extends the revolver with a ricochet primary shot and a fanned secondary volley. The primary
 * spawns ShotPrefab and passes ricochet count, damage, launch force and faction to its
 * RicochetBullet. If the prefab lacks that component, it falls back to the plain revolver shot.
 * The secondary attack spreads SecondaryShotCount bullets from SecondaryShotPrefab evenly across
 * ConeSpread degrees centred on the aim angle. Each of those bullets carries SecondaryShotDamage.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

[CreateAssetMenu(fileName = "Eldorado", menuName = "Weapons/Golden Gun")]
public class EldoradoWeapon : ColtWeapon
{
    public GameObject SecondaryShotPrefab;
    public int RicochetCount;
    public override bool HasSecondaryAttack { get { return true; } }

    [Header("Eldorado properties")]
    public float ConeSpread = 30f;

    public override Transform OnWeaponFire(Vector3 originPoint, Actor.Factions faction, Quaternion rotation, bool shake = false)
    {
        // The check runs on the prefab before anything is spawned, so the fallback path creates
        // its bullet only through the base method.
        RicochetBullet bullet = ShotPrefab.GetComponent<RicochetBullet>();
        if(bullet == null)
        {
            return base.OnWeaponFire(originPoint, faction, rotation, shake);
        }
        // This path does its own setup and does not call WeaponBase.OnWeaponFire.
        GameObject go = Instantiate(ShotPrefab, originPoint, rotation);

        var ricochet = go.GetComponent<RicochetBullet>();
        ricochet.SetupBullet(RicochetCount, DamageDealt, go.transform.right * ShotForce, faction);
        go.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;

        if (shake && CameraShakePreset != string.Empty)
        {
            ProCamera2DShake.Instance.ShakeUsingPreset(CameraShakePreset);
        }
        return go.transform;
    }

    public override Transform[] OnSecondaryFire(Vector3 originPoint, Actor.Factions faction, Quaternion rotation, bool shake = false)
    {
        base.OnSecondaryFire(originPoint, faction, rotation, shake);
        // Sets the first angle of the fan to half the cone below the aim: an aim of 0° with
        // ConeSpread 30 starts at -15°.
        float reverseRotation = rotation.eulerAngles.z - (ConeSpread / 2.0f);
        // Spaces shots evenly so the first and last sit on the cone edges: 30° with 4 shots gives
        // 10° spacing and angles -15, -5, 5 and 15.
        float angleBetweenShots = ConeSpread / (SecondaryShotCount - 1);

        Transform[] targets = new Transform[SecondaryShotCount];
        for (int i = 0; i < SecondaryShotCount; i++)
        {
            Quaternion shotRotation = Quaternion.Euler(0, 0, reverseRotation + (i * angleBetweenShots));
            GameObject go = Instantiate(SecondaryShotPrefab, originPoint, shotRotation);

            Ammo projectile = go.GetComponent<Ammo>();
            projectile.Damage = SecondaryShotDamage;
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
        // Holds one transform per secondary shot, ordered from the lowest angle to the highest.
        return targets;
    }
}
