using UnityEngine;

/// <summary>
/// Carries the gun confirmed on the pre-level gun select screen.
/// </summary>
public class OnGunConfirmedEventContext : EventContextBase
{
    public OnGunConfirmedEventContext(MyBehaviour source, WeaponBase selectedWeapon) : base(source)
    {
        SelectedWeapon = selectedWeapon;
    }

    public WeaponBase SelectedWeapon;
}
