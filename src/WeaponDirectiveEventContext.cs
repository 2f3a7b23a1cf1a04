using UnityEngine;

/// <summary>
/// Orders a weapon to be drawn, holstered or fired; a shooter fills in ShotBullet.
/// </summary>
public class WeaponDirectiveEventContext : EventContextBase
{
    public enum WeaponTypes
    {
        PrimaryWeapon,
        MeleeWeapon,
        ExplosiveWeapon
    }

    public WeaponDirectiveEventContext(MyBehaviour source, WeaponTypes weapon = WeaponTypes.PrimaryWeapon) : base(source)
    {
        Weapon = weapon;
    }

    public WeaponTypes Weapon;
    public Ammo ShotBullet;
}
