/*
 * One-shot switch that, on its first interaction, announces a stage advancement, disables its
 * interact control and changes the flag's Spine skin 1.5 seconds later. It receives
 * ButtonTriggerFiresEvent as a child subscriber and passes interactable registration and info
 * queries on through ForwardEvent.
 */
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FlagSwitchSystemHub : SystemHub
{
    public SkeletonAnimation Flag;
    public string TargetSkin;
    public bool Taken;
    public int StageAdvancement;
    public InteractObjectControl InteractControl;

    public float TimeBeforeChange = 2f;

    // Use this for initialization
    public override void Start()
    {
        base.Start();

        // Falls back to the first InteractObjectControl among the children; OnInteract needs one
        // to be found.
        if (InteractControl == null)
            InteractControl = GetComponentInChildren<InteractObjectControl>();
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        SubscribeAsChild<ButtonTriggerFiresEvent>(OnInteract, this);
        ForwardEvent<RegisterInteractableEvent>(this);
        ForwardEvent<InteractInfoQueryEvent>(this);
        ForwardEvent<UnregisterInteractableEvent>(this);
    }

    private void OnInteract(EventContextBase context)
    {
        // Taken is never cleared in this class, so every later interaction does nothing.
        if (Taken)
            return;

        Notify<FlagChangedEvent>(new StageAdvancementEventContext(this, StageAdvancement));
        Notify<SwitchFlippedEvent>(new EventContextBase(this));

        InteractControl.DisableInteract();
        Taken = true;

        StartCoroutine(DelayChange(1.5f));
    }

    public IEnumerator DelayChange(float time)
    {
        yield return new WaitForSeconds(time);

        Flag.skeleton.SetSkin(TargetSkin);
    }
}
