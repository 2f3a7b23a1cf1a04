using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class PlayerInteractHandler : MyBehaviour
{
    //List of registered objects
    //When the list is empty,there is nothing to interact with
    //When there are things to interact with, the priority list will adjust
    //to always be the first one
    //object that the player is interacting with
    [ReadOnly]
    public InteractObjectControl InteractedObject;
    /// <summary>
    /// Kept sorted through InteractObjectControl's own ordering, with element 0 being the object
    /// whose prompt is shown.
    /// </summary>
    public List<InteractObjectControl> PriorityList = new List<InteractObjectControl>();
    bool RealTimeInputs = false;
    /// <summary>
    /// Set while moving on a ladder; cleared by the ladder-stop, unregister, force-out and
    /// interact-end paths.
    /// </summary>
    bool BlockInteract = false;
    /// <summary>
    /// A short lockout right after leaving combat states.
    /// </summary>
    bool StateBlock = false;
    //Get interacted bool expression
    bool CurrentlyInteracting => InteractedObject != null;
    //Player State
    PlayerStateSystemHub.StateNames[] CurrentState;
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<PlayerStateChangesEvent>(OnPlayerStateChange);
        Subscribe<RegisterInteractableEvent>(OnObjectRegister);
        Subscribe<InteractInfoQueryEvent>(OnInteractInfoQuery);
        Subscribe<UnregisterInteractableEvent>(OnObjectUnregister);
        Subscribe<ForceOutOfInteractibleEvent>(OnForceOutOfInteractible);
        Subscribe<RefreshInteractibleDisplayEvent>(OnRefresh);
        Subscribe<DialogueEndsEvent>(OnDialogueEnd);
        Subscribe<SwitchFlippedEvent>(OnSwitchFlip);
        Subscribe<UnregisterAllEvent>(OnUnregisterAll);
        Subscribe<BattleEnteredEvent>(OnBattleEntered);
        Subscribe<BattleEndsEvent>(OnBattleEnd);
        Subscribe<LadderMovementUpdateEvent>(OnLadderUpdate);
        Subscribe<PlayerInteractsWithLadderEvent>(PlayerInteractsWithLadder);

        // The flag is cleared first so the call below actually subscribes the input handler.
        RealTimeInputs = false;
        SubscribeRealTimeInputs(false);
    }
    //Give outside classes information on the interact object in player interact handler
    void OnInteractInfoQuery(EventContextBase context)
    {
        InteractInfoEventContext interactInfoContext = context as InteractInfoEventContext;
        interactInfoContext.InteractedObject = InteractedObject;
    }
    void PlayerInteractsWithLadder(EventContextBase context)
    {
        LadderEventContext ladderContext = context as LadderEventContext;
        // A null ladder means the player left the ladder, so the ladder block is lifted.
        if(ladderContext.LadderUsed == null)
        {
            BlockInteract = false;
            Debug.Log("Unblock Forcefully.");
        }
    }
    void OnPlayerStateChange(EventContextBase context)
    {
        PlayerStateChangesContext stateContext = context as PlayerStateChangesContext;
        PlayerStateSystemHub.StateNames[] prevState = CurrentState;
        CurrentState = stateContext.CurrentState;
        //if current state is in/out or if its out of combat entirely
        if(prevState != null && prevState.Length > 0)
        {
            //We changed from some combat state into Idle
            if(CurrentState[1] == PlayerStateSystemHub.StateNames.Idle
                && prevState[1] != PlayerStateSystemHub.StateNames.Idle)
            {
                StopAllCoroutines();
                StartCoroutine(BlockForStateRefresh());
            }
        }
    }
    void OnLadderUpdate(EventContextBase context)
    {
        LadderMovementEventContext ladderContext = context as LadderMovementEventContext;
        //Up and down lol
        if(Mathf.Abs(ladderContext.LadderMovementState) > 1 && ladderContext.LadderMovementState > -1)
        {
            BlockInteract = true;
            Log("Blocking Interact for ladder update.");
        }
        else
        {
            BlockInteract = false;
            Log("Unblocking Interact for ladder update.");
        }
    }
    void OnBattleEnd(EventContextBase context)
    {
        SubscribeRealTimeInputs(true);
    }
    void OnBattleEntered(EventContextBase context)
    {
        SubscribeTurnBasedInputs(true);
    }
    /// <summary>
    /// The parameter is unused; the flag only prevents a double subscription.
    /// </summary>
    void SubscribeRealTimeInputs(bool unsubscribe = true)
    {
        if(!RealTimeInputs)
        {
            RealTimeInputs = true;
            Subscribe<InputInteractEvent>(OnInputInteract);
        }
    }
    void SubscribeTurnBasedInputs(bool unsubscribe = true)
    {
        if(RealTimeInputs)
        {
            RealTimeInputs = false;
            if(unsubscribe)
            {
                Unsubscribe<InputInteractEvent>(OnInputInteract);
            }
        }
    }
    void OnUnregisterAll(EventContextBase context)
    {
        InteractedObject = null;
        Log("Interacted disabled due to unregistry.");
        for (int i = 0; i < PriorityList.Count; i++)
        {
            PriorityList[i].Hide();
        }
        PriorityList.Clear();
    }
    void OnSwitchFlip(EventContextBase context)
    {
        InteractedObject = null;
        Log("Interacted disabled due to switch flip.");
        ReactivateVisuals();
    }
    /// <summary>
    /// Ending dialogue closes whatever is being interacted with; the context is not read.
    /// </summary>
    void OnDialogueEnd(EventContextBase context)
    {
        DialogueEndsEventContext dialogueEnds = context as DialogueEndsEventContext;
        if (InteractedObject != null)
        {
            ExitInteract();
        }
    }

    void OnRefresh(EventContextBase context)
    {
        if (InteractedObject != null)
        {
            // Interact is called again to toggle the object out of its interaction after the
            // reference is cleared, so an object that answers with a refresh is not toggled again.
            InteractObjectControl interacted = InteractedObject;
            InteractedObject = null;
            interacted.Interact();
        }
        Log("Interacted disabled due to refresh.");
        ReactivateVisuals();
    }

    void OnForceOutOfInteractible(EventContextBase context)
    {
        RegisterEventContext registerContext = context as RegisterEventContext;
        if (PriorityList.Count == 0 || !CurrentlyInteracting)
            return;
        // Only the object currently in use can be forced out; other requests are ignored.
        if (registerContext.InteractableScript == InteractedObject)
        {
            BlockInteract = false;
            Log("Unblocking Interact for forcing out of " + InteractedObject.ParentSystemHub.gameObject.name);
            InteractedObject.Interact();
            InteractedObject = null;
            Log("Interacted disabled due to force out.");
            ReactivateVisuals();
        }
    }
    //Input Event when player want to interact
    void OnInputInteract(EventContextBase context)
    {
        // Starting a new interaction needs Idle, Walk or Webbed; an existing interaction can be
        // exited from any state.
        if (CurrentState[0] != PlayerStateSystemHub.StateNames.Idle
            && CurrentState[0] != PlayerStateSystemHub.StateNames.Walk
            && CurrentState[0] != PlayerStateSystemHub.StateNames.Webbed
            && InteractedObject == null)
        {
            return;
        }
        // Both starting and exiting are refused while out of the Idle combat state or during the
        // post-combat lockout.
        if (CurrentState[1] != PlayerStateSystemHub.StateNames.Idle || StateBlock)
            return;
        if (BlockInteract)
            return;
        if (PriorityList.Count > 0)
        {
            if (InteractedObject != null)
            {
                ExitInteract();
            }
            else
            {
                //this notification right here is for passing out the right interact type
                //for animation stuff
                InteractObjectControl objectControl = PriorityList[0];
                //Right after, the player interact handler is now being used to determine
                //what the player is interacting with
                InteractedObject = PriorityList[0];
                Log("Interacted set to " + InteractedObject.name);
                PriorityList[0].Hide();
                PriorityList[0].Interact();
                // Sends the type of the object that was at the front when it was picked.
                Notify<EnterInteractStateEvent>(new IntEventContext(this, objectControl.InteractType));
            }
        }
    }
    void OnObjectRegister(EventContextBase context)
    {
        RegisterEventContext registerContext = context as RegisterEventContext;
        // Duplicates are ignored so an object cannot appear twice in the list.
        if (PriorityList.Contains(registerContext.InteractableScript))
            return;
        InteractObjectControl prevPriority = PriorityList.Count > 0 ? PriorityList[0] : null;
        PriorityList.Add(registerContext.InteractableScript);
        PriorityList.Sort();
        // During an interaction, prompts stay hidden until the interaction ends.
        if (!CurrentlyInteracting)
        {
            //Make sure previously interacted objects gets their visuals fixed
            if (prevPriority != null && prevPriority != PriorityList[0])
            {
                prevPriority.Hide();
            }
            PriorityList[0].Show();
        }
    }
    void OnObjectUnregister(EventContextBase context)
    {
        RegisterEventContext registerContext = context as RegisterEventContext;
        // For objects flagged to stop on unregister, the ladder block is cleared before anything
        // else.
        if(registerContext.InteractableScript.StopInteractingOnUnregister)
        {
            BlockInteract = false;
            Log("Unblocking Interact for unregistry of Ladder.");
        }
        if (InteractedObject == registerContext.InteractableScript)
        {
            ExitInteract();
        }
        // Hidden before removal so a departing object never keeps its prompt.
        registerContext.InteractableScript.Hide();
        PriorityList.Remove(registerContext.InteractableScript);
        if (PriorityList.Count > 0)
        {
            PriorityList.Sort();
            PriorityList[0].Show();
        }
    }
    bool InteractingWithLadder()
    {
        for (int i = 0; i < PriorityList.Count; i++)
        {
            if (PriorityList[i].InteractableScript is LadderSystemHub)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Requires InteractedObject to be non-null.
    /// </summary>
    void ExitInteract()
    {
        InteractedObject.Interact();

        BlockInteract = false;
        Log("Unblocking Interact for interact end.");
        InteractedObject = null;
        //Show next priority
        Log("Interacted disabled due to interact end.");
        ReactivateVisuals();
    }
    /// <summary>
    /// Hides every prompt, resorts, then shows only the front one; an empty list shows nothing.
    /// </summary>
    public void ReactivateVisuals()
    {
        for (int i = 0; i < PriorityList.Count; i++)
        {
            PriorityList[i].Hide();
        }
        PriorityList.Sort();
        if (PriorityList.Count > 0)
        {
            PriorityList[0].Show();
        }
    }
    //Wait a short time after state out until we can use interact again
    public IEnumerator BlockForStateRefresh()
    {
        StateBlock = true;
        yield return Timeline.WaitForSeconds(0.4f);
        StateBlock = false;
    }
}
