/*
 * Handles a shot on the explosive sack bounding box by disabling the sack's colliders and killing
 * the object that owns this hub. OnShotHit raises DynamiteBagHitEvent, then ExplosiveBagHitEvent
 * with a killer context tied to ParentSystemHub. Health's OnExplosiveBagHit fills HealthChange
 * with the health it removes, and OnShotHit returns that value. OnRespawn re-enables the
 * colliders.
 */
using Spine;
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;

public class ExplosionBagReciever : HitReciever
{
    public string BagBoundingBoxName = "explosive_sack";

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        Subscribe<HealthChangesEvent>(OnHealthChanges);
        Subscribe<RespawnStartsEvent>(OnRespawn);
    }

    void OnRespawn(EventContextBase context)
    {
        foreach (KeyValuePair<BoundingBoxAttachment, string> keyValue in BoundingBoxControl.nameTable)
        {
            if (string.Compare(keyValue.Value, BagBoundingBoxName, true) == 0)
            {
                PolygonCollider2D collider = BoundingBoxControl.colliderTable[keyValue.Key];
                collider.enabled = true;
            }
        }
    }

    void OnHealthChanges(EventContextBase context)
    {
        HealthChangesContext newContext = context as HealthChangesContext;
    }

    public override int OnShotHit(int damage, Vector2 position, Ammo.DamageType type)
    {
        base.OnShotHit(damage, position, type);

        Notify<DynamiteBagHitEvent>(new EventContextBase(this));

        // Disabled here and re-enabled only in OnRespawn.
        foreach (KeyValuePair<BoundingBoxAttachment, string> keyValue in BoundingBoxControl.nameTable)
        {
            if (string.Compare(keyValue.Value, BagBoundingBoxName, true) == 0)
            {
                PolygonCollider2D collider = BoundingBoxControl.colliderTable[keyValue.Key];
                collider.enabled = false;
            }
        }

        ObjectTouchesKillerContext newContext = new ObjectTouchesKillerContext(this, ParentSystemHub as SystemHub, false);
        
        newContext.DmgType = type;

        Notify<ExplosiveBagHitEvent>(newContext);

        // Health writes its remaining HP here before killing; if the hub is already at zero
        // health, no handler shown writes it.
        return newContext.HealthChange;
    }
}
