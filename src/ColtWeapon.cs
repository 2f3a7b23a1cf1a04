/*
 * Defines a configurable firearm asset that fires one physics-driven bullet per shot and reports
 * capped rating values for display. Firing runs the base hook and spawns ShotPrefab at the origin
 * with the aim rotation. It then sets damage, push and faction on the bullet's Ammo component,
 * parents it under the shared dynamic-objects holder and can shake the camera. Subclasses reuse
 * ShotPrefab, ShotForce, DamageDealt and CameraShakePreset for their own firing patterns.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

[CreateAssetMenu(fileName = "Six_Shooter", menuName = "Weapons/Colt Weapon")]
public class ColtWeapon : WeaponBase
{
    public int DamageDealt;

    [Header("Prefabs and effects")]
    public GameObject ShotPrefab;
    public GameObject MuzzleFlashPrefab;
    public string MuzzleFlashAnimation;
    public GameObject SmokePrefab;
    public Sprite GunShopSpriteUnlocked;
    public Sprite GunShopSpriteLocked;
    public float ShotForce;
    public string SmokeAnimationName;
    public string CameraShakePreset;

    [Header("Reload Sprites")]
    public Sprite ReloadEnabledSprite;
    public Sprite ReloadDisabledSprite;

    [Header("Sounds")]
    public SoundMasterControl.AudioClipSet ShotSounds;
    public SoundMasterControl.AudioClipSet DryFireSounds;
    public SoundMasterControl.AudioClipSet ReloadSounds;

    [Header("Trajectory calculations")]
    public bool CalculateBulletTrajectory;


    [Header("Targeting line")]
    public int Stability = 2;
    public int Accuracy = 2;

    [Header("Recoil properties")]
    public float RecoilSpread = 15f;
    public float AccuracySpeed = 1f;
    public float TrajectoryLength = 20f;

    public override int PowerAttribute
    {
        // Caps the reported value at 3 with no lower bound: DamageDealt 5 reports 3, while 2
        // reports 2.
        get { return DamageDealt > 3 ? 3 : DamageDealt; }
    }
    public override int AccurancyAttribute
    {
        get { return Accuracy > 3 ? 3 : Accuracy; }
    }
    public override int StabilityAttribute
    {
        get { return Stability > 3 ? 3 : Stability; }
    }
    /// <summary>
    /// Works as the inverse of stability on the same scale: Stability 0 gives 3, Stability 2 gives
    /// 1, and anything above 3 gives 0.
    /// </summary>
    public int Weight
    {
        get
        {
            if (Stability <= 3)
                return 3 - Stability;
            else
                return 0;
        }
    }

    public override Transform OnWeaponFire(Vector3 originPoint, Actor.Factions faction, Quaternion rotation, bool shake = false)
    {
        base.OnWeaponFire(originPoint, faction, rotation, shake);

        GameObject go = Instantiate(ShotPrefab, originPoint, rotation);

        Ammo projectile = go.GetComponent<Ammo>();
        projectile.Damage = DamageDealt;
        // The spawned bullet's right axis already follows the passed rotation, so it travels along
        // the aim direction with magnitude ShotForce.
        projectile.MovementForce = go.transform.right * ShotForce;
        // ForceMode2D.Force applies the push through the physics step rather than as an instant
        // velocity change.
        projectile.Timeline.rigidbody2D.AddForce(projectile.MovementForce, ForceMode2D.Force);
        projectile.Faction = faction;
        // Parenting under the shared holder keeps spawned shots grouped with other runtime
        // objects.
        go.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;

        // Shakes only when the caller asks for it and the preset name is not the empty string.
        if (shake && CameraShakePreset != string.Empty)
        {
            ProCamera2DShake.Instance.ShakeUsingPreset(CameraShakePreset);
        }
        // Returning the bullet's transform lets the caller follow the shot.
        return go.transform;
    }
}
