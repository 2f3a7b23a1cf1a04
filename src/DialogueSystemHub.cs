/*
 * Starts a dialogue either when something enters a child area trigger or when a child button
 * trigger fires, with the mode chosen by TriggerOnEnter when subscriptions are made. Area mode
 * fires once and re-arms on respawn, while interact mode alternates between starting the dialogue
 * and handing interact input back to children. Start and the Enable/Disable methods switch the
 * point-of-interest indicator and the interact control together with DialogueEnabled.
 */
using UnityEngine;

public class DialogueSystemHub : SystemHub
{
    public DialogueObject Dialogue;
    public bool TriggerOnEnter;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        // The mode is fixed at subscription time; changing TriggerOnEnter later only affects the
        // re-arm check in OnRespawn.
        if (TriggerOnEnter == true) //Trigger on Enter
        {
            SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnObjectEnter, this);
        }
        else //Trigger on Interact
        {
            SubscribeAsChild<ButtonTriggerFiresEvent>(OnInteractButtonPressed, this);
                   
            ForwardEvent<RegisterInteractableEvent>(this);
            ForwardEvent<InteractInfoQueryEvent>(this);
            ForwardEvent<UnregisterInteractableEvent>(this);           
            ForwardEventToChildren<InputInteractEvent>();
        }
        ForwardEventToChildren<DialogueEndsEvent>();
        Subscribe<RespawnStartsEvent>(OnRespawn);
        ForwardEvent<PlayerEntersCutsceneTriggerEvent>(this);
    }

    /// <summary>
    /// Resets the child trigger's collision count and, in area mode, re-subscribes the one-shot
    /// entry handler if it was removed, so the dialogue can fire again after a respawn.
    /// </summary>
    private void OnRespawn(EventContextBase context)
    {
        AreaEnterExitTrigger trigger = gameObject.GetComponentInChildren<AreaEnterExitTrigger>();
        if (trigger != null)
        {
            trigger.ResetColisionCounter();
        }
        if (TriggerOnEnter == true && IsSubscribedToEvent<ObjectEntersOrExitsAreaEvent>(this) == false)
        {            
            SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnObjectEnter, this);
        }        
    }

    private void OnObjectEnter(EventContextBase context)
    {
        AreaEventContext areaEventContext = context as AreaEventContext;
        if (areaEventContext.IsEntering == true)
        {
            // Unsubscribing before notifying makes area-triggered dialogue one-shot until the next
            // respawn.
            UnsubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnObjectEnter, this);
            Notify<DialogueStartEvent>(new DialogueEventContext(this, Dialogue));
        }
    }

    bool Interacting;
    /// <summary>
    /// Each press flips Interacting: the first stops forwarding InputInteractEvent to children and
    /// starts the dialogue, and the next restores forwarding, so children get no interact input
    /// while the dialogue runs.
    /// </summary>
    public void OnInteractButtonPressed(EventContextBase context)
    {
        if (!Interacting)
        {
            StopForwardingEventToChildren<InputInteractEvent>();
            Notify<DialogueStartEvent>(new DialogueEventContext(this, Dialogue));
            Interacting = true;
        }
        else
        {
            ForwardEventToChildren<InputInteractEvent>();
            Interacting = false;
        }
    }

    public void StartDialogue()
    {
        Notify<DialogueStartEvent>(new EventContextBase(this));
    }

    public bool DialogueEnabled = true;
    public PointOfInterestIndicator POIIndicator;
    public InteractObjectControl InteractControl;

    AreaEnterExitTrigger Trigger;
    public override void Start()
    {
        base.Start();

        // Passing true also finds a trigger on an inactive child; without one, Start returns
        // before the indicator and the interact control are set up.
        Trigger = GetComponentInChildren<AreaEnterExitTrigger>(true);
        if (Trigger == null)
        {
            return;
        }

        // Falls back to the child InteractControl when none is assigned.
        if (InteractControl == null)
            InteractControl = GetComponentInChildren<InteractObjectControl>();

        if (DialogueEnabled)
        {
            Trigger.gameObject.SetActive(true);
            if (POIIndicator != null)
                POIIndicator.Activate();
            if (InteractControl != null)
                InteractControl.EnableInteract();
        }
        else
        {
            Trigger.gameObject.SetActive(false);
        }
    }

    public void DisableDialogue()
    {
        if(POIIndicator != null)
            POIIndicator.Deactivate();
        DialogueEnabled = false;
        if (InteractControl != null)
            InteractControl.DisableInteract();
    }

    public void EnableDialogue()
    {
        DialogueEnabled = true;
        if (POIIndicator != null)
            POIIndicator.Activate();
        if (InteractControl != null)
            InteractControl.EnableInteract();
    }

}
