/*
 * Shows or hides a platform collider, with a matching Spine animation, in answer to one configured
 * kind of event: an object in an area, health reaching zero, or a button trigger. Start applies
 * DefaultState. Each activating event sets the opposite of DefaultState rather than toggling, so
 * repeated events leave it there, and a respawn restores DefaultState.
 */
using Spine.Unity;
using System;
using UnityEngine;

public class EventControlledPlatformSystemHub : SystemHubBase
{
    public enum EventTypeActivation
    {
        ObjectEnters,
        ShotHit,
        LeverPulled,
    }

    public EventTypeActivation EventType;
    public Collider2D PlatformCollider;
    public SkeletonAnimation Graphics;
    public string OnAnimationName;
    public string OffAnimationName;
    public string TriggerMessage;

    public bool DefaultState = false;

    public override void Start()
    {
        base.Start();
        if (DefaultState)
        {
            SetPlatformState(true);
        }
        else
        {
            SetPlatformState(false);
        }
    }

    #region EventProcessing
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        // Only the event matching EventType is subscribed; the interactable events and respawn are
        // handled whatever the type.
        switch (EventType)
        {
            case EventTypeActivation.LeverPulled:
                this.SubscribeAsChild<ButtonTriggerFiresEvent>(OnButtonFire, this, false);
                break;
            case EventTypeActivation.ObjectEnters:
                this.SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnAreaEnter, this, false);
                break;
            case EventTypeActivation.ShotHit:
                this.SubscribeAsChild<HealthChangesEvent>(OnHealthChange, this, false);
                break;
        }

        this.ForwardEvent<RegisterInteractableEvent>(this, false);
        this.ForwardEvent<InteractInfoQueryEvent>(this, false);
        this.ForwardEvent<UnregisterInteractableEvent>(this, false);
        this.Subscribe<RespawnStartsEvent>(OnRespawn, false);
    }

    private void OnHealthChange(EventContextBase context)
    {
        var hit = context as HealthChangesContext;
        // Any health change that leaves health at or below zero triggers the switch, so later hits
        // repeat the same call.
        if (hit.CurrentHealth <= 0)
        {
            SetPlatformState(!DefaultState);
        }
    }

    private void OnRespawn(EventContextBase context)
    {
        SetPlatformState(DefaultState);
    }

    private void OnAreaEnter(EventContextBase context)
    {
        var col = context as AreaEventContext;
        // Both entering and exiting area events are handled; the switch happens only when the
        // collider carries a TriggerObject whose message equals TriggerMessage exactly.
        var trg = col.ObjectCollider.GetComponent<TriggerObject>();
        if (trg != null)
        {
            if (trg.TriggerMessage == TriggerMessage)
            {
                SetPlatformState(!DefaultState);
            }
        }
    }

    private void OnButtonFire(EventContextBase context)
    {
        SetPlatformState(!DefaultState);
    }

    #endregion

    /// <summary>
    /// On plays OnAnimationName once on track 0 and activates the collider's GameObject, and off
    /// plays OffAnimationName and deactivates it. PlatformCollider must be assigned, while Graphics
    /// may be left empty.
    /// </summary>
    public void SetPlatformState(bool on)
    {
        if (on)
        {
            if (Graphics != null)
            {
                Graphics.AnimationState.SetAnimation(0, OnAnimationName, false);
            }

            PlatformCollider.gameObject.SetActive(true);
        }
        else
        {
            if (Graphics != null)
            {
                Graphics.AnimationState.SetAnimation(0, OffAnimationName, false);
            }

            PlatformCollider.gameObject.SetActive(false);
        }
    }
}
