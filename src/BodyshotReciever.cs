/*
 * Turns a shot on a Spine bounding box into body damage through the event system. OnShotHit raises
 * BodyshotHitEvent, which Health answers by dealing the damage and writing the amount removed into
 * the context's Change, and that value is returned. Colliders whose attachment name matches
 * BoundingBoxName are switched off when a HealthChangesEvent reports zero or less health, and back
 * on at respawn.
 */
using Spine;
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;

public class BodyshotReciever : HitReciever
{
    public string BoundingBoxName = "headshot";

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
            // Case-insensitive name match; every attachment with this name is toggled, not just
            // the first.
            if (string.Compare(keyValue.Value, BoundingBoxName, true) == 0)
            {
                PolygonCollider2D collider = BoundingBoxControl.colliderTable[keyValue.Key];
                collider.enabled = true;
            }
        }
    }

    void OnHealthChanges(EventContextBase context)
    {
        HealthChangesContext newContext = context as HealthChangesContext;

        foreach (KeyValuePair<BoundingBoxAttachment, string> keyValue in BoundingBoxControl.nameTable)
        {
            if (string.Compare(keyValue.Value, BoundingBoxName, true) == 0)
            {
                PolygonCollider2D collider = BoundingBoxControl.colliderTable[keyValue.Key];

                // Health above zero leaves the collider as it is; only OnRespawn turns it back on.
                if (newContext.CurrentHealth <= 0)
                {
                    collider.enabled = false;
                }
            }
        }
    }

    public override int OnShotHit(int damage, Vector2 position, Ammo.DamageType type)
    {
        base.OnShotHit(damage, position, type);

        HeadshotHitEventContext newContext = new HeadshotHitEventContext(this, damage, position, type);

        Notify<BodyshotHitEvent>(newContext);

        return newContext.Change;
    }
}
