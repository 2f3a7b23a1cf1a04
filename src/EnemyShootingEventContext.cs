using UnityEngine;

/// <summary>
/// Enemy shot: either front or back gun, or a gun index (0 front bottom, 1 back bottom, 2 front top, 3 back top; Marshall uses -1..1 as grade offset).
/// </summary>
public class EnemyShootingEventContext : EventContextBase
{
    public EnemyShootingEventContext(MyBehaviour source, bool frontGun) : base(source)
    {
        FrontGun = frontGun;
    }

    public EnemyShootingEventContext(MyBehaviour source, int gunIndex) : base(source)
    {
        GunIndex = gunIndex;
    }

    public bool FrontGun;
    public int GunIndex;
}
