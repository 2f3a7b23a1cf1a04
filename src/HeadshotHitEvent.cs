using UnityEngine;

/// <summary>
/// Event raised to indicate that the player has landed a headshot to an object.
/// </summary>
public class HeadshotHitEvent : EventBase
{

}

public class HeadshotHitEventContext : EventContextBase
{
    public HeadshotHitEventContext(MyBehaviour source, int damage, Vector2 position, Ammo.DamageType type) : base(source)
    {
        Damage = damage;

        PositionOfDamager = position;

        DmgType = type;
    }

    public int Damage;
    public Vector2 PositionOfDamager;
    /// <summary>
    /// Not set by the constructor; starts at 0.
    /// </summary>
    public int Change;
    public Ammo.DamageType DmgType;

}
