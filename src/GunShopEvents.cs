using UnityEngine;

/// <summary>
/// Event raised when the player enters the gun shop HUD.
/// </summary>
public class GunShopEnterEvent : EventBase
{
}

/// <summary>
/// Event raised when the player leaves the gun shop HUD.
/// </summary>
public class GunShopLeaveEvent : EventBase
{
}

/// <summary>
/// Event context for the gun shop events.
/// </summary>
public class GunShopEventContext : EventContextBase
{
    /// <summary>
    /// The array overload leaves SelectedWeapon null; the single-weapon overload leaves
    /// AvailableWeapons null.
    /// </summary>
    public GunShopEventContext(MyBehaviour source, ColtWeapon[] weapons) : base(source)
    {
        AvailableWeapons = weapons;
    }

    /// <summary>
    /// Constructor used when the player buys a new gun.
    /// </summary>
    /// <param name="weapon">The purchased weapon.</param>
    public GunShopEventContext(MyBehaviour source, ColtWeapon weapon) : base(source)
    {
        SelectedWeapon = weapon;
    }

    public ColtWeapon[] AvailableWeapons;
    public ColtWeapon SelectedWeapon;
}
