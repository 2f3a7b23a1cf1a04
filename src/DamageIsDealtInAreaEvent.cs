using System.Collections.Generic;
using UnityEngine;
using GALDEVIO;
/// <summary>
/// Event raised to deal damage instantly, exploit is excluded and the damage is dealt once. It is used by the TB components to apply damage.
/// </summary>
public class DamageIsDealtToAreaEvent : EventBase
{
}


public class DamageIsDealtToAreaContext : EventContextBase
{
    /// <summary>
    /// The list is stored, not copied, so later changes by the sender show through to receivers.
    /// </summary>
    public DamageIsDealtToAreaContext(MyBehaviour eventSource, GameObject damageSource, List<SystemHubBase> systemHubsInArea, int damageAmount, float explosionRadius, float explosionForce, bool dealtByDynamite) : base(eventSource)
    {
        SystemHubsInArea = systemHubsInArea;
        DamageSource = damageSource;
        DamageAmount = damageAmount;
        ExplosionRadius = explosionRadius;
        ExplosionForce = explosionForce;
        // Marks damage that came from dynamite, apart from other area damage.
        DealtByDynamite = dealtByDynamite;
    }

    public List<SystemHubBase> SystemHubsInArea { get; set; }
    public GameObject DamageSource;
    public int DamageAmount { get; set; }
    public float ExplosionRadius { get; set; }
    public float ExplosionForce { get; set; }
    public bool DealtByDynamite { get; set; }
}
