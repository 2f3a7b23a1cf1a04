/*
 * Resolves shots on the headshot bounding box into head damage. OnShotHit first asks through
 * HeadshotRequestEvent whether headshots are allowed, then raises HeadshotHitEvent.
 * Health.OnHeadshot answers by dealing the damage plus one and writing the removed amount into
 * Change. The HeadshotKill flag is raised only around that notification, so OnHealthChanges can
 * credit a headshot kill achievement. Matching colliders are turned off on death and on again at
 * respawn.
 */
using Spine;
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;

public class HeadshotReciever : HitReciever
{
    public DestroyOnAnimationComplete NotificationPrefab;
    public Vector2 NotificationOffset;

    /// <summary>
    /// Set to true only while a headshot's HeadshotHitEvent is being sent; OnHealthChanges reads it
    /// to decide whether a death counts as a headshot kill.
    /// </summary>
    public bool HeadshotKill;

    public string HeadshotBoundingBoxName = "headshot";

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
            if (string.Compare(keyValue.Value, HeadshotBoundingBoxName, true) == 0)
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
            if (string.Compare(keyValue.Value, HeadshotBoundingBoxName, true) == 0)
            {
                PolygonCollider2D collider = BoundingBoxControl.colliderTable[keyValue.Key];

                if (newContext.CurrentHealth <= 0)
                {
                    collider.enabled = false;
                }
            }
        }

        // Achievement Headshot kill
        if (newContext.CurrentHealth <= 0 && HeadshotKill)
        {
            AchievementTracker.Instance.RegisterHeadShotKill();
        }
    }

    public override int OnShotHit(int damage, Vector2 position, Ammo.DamageType type)
    {
        base.OnShotHit(damage, position, type);

        HeadshotRequestEventContext checkingHeadshot = new HeadshotRequestEventContext(this);
        Notify<HeadshotRequestEvent>(checkingHeadshot);

        int change = 0;

        // Zero or negative damage returns 0 before any hit event is sent, although the headshot
        // request has already gone out.
        if (damage <= 0)
            return 0;

        if (checkingHeadshot.HeadshotEnabled)
        {
            HeadshotKill = true;

            HeadshotHitEventContext newContext = new HeadshotHitEventContext(this, damage, position, type);

            Notify<HeadshotHitEvent>(newContext);

            change = newContext.Change;

            // Reset straight after the notification so that later deaths from other sources are
            // not counted as headshot kills.
            HeadshotKill = false;

            if (NotificationPrefab != null)
            {
                // Spawned at the receiver position plus NotificationOffset and parented under the
                // shared dynamic objects holder.
                DestroyOnAnimationComplete obj = Instantiate(NotificationPrefab, transform.position + (Vector3)NotificationOffset, Quaternion.identity, MasksHolder.Instance.DynamicObjectsParent.transform);
                obj.Play();
            }
        }
        else
        {
            // A non-headshot still raises HeadshotHitEvent, but with damage 0. Health.OnHeadshot
            // adds one, so a 10-damage hit that lands here removes 1 HP.
            HeadshotHitEventContext newContext = new HeadshotHitEventContext(this, 0, position, type);

            Notify<HeadshotHitEvent>(newContext);

            change = newContext.Change;
        }

        return change;
    }
}
