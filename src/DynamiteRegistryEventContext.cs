using UnityEngine;

/// <summary>
/// Carries a thrown dynamite so the battle arena can track it.
/// </summary>
public class DynamiteRegistryEventContext : EventContextBase
{
    public DynamiteRegistryEventContext(MyBehaviour source, ThrowableExplosiveAmmo dyna) : base(source)
    {
        Dyna = dyna;
    }

    public ThrowableExplosiveAmmo Dyna;
}
