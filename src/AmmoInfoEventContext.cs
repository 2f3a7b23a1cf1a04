using UnityEngine;

/// <summary>
/// Request for the ammo state; the weapon controller fills in the fields (DynamiteCount -1 means no explosive).
/// </summary>
public class AmmoInfoEventContext : EventContextBase
{
    public AmmoInfoEventContext(MyBehaviour source) : base(source)
    {
    }

    public WeaponBase PrimaryWeapon;
    public int PrimaryShotCount;
    public int MaxPrimaryShot;
    public int SecondaryAmmoCount;
    public int MaxSecondaryAmmo;
    public int DynamiteCount;
}
