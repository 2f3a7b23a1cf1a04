/*
 * Interaction endpoint for an object: it registers itself when something enters its area and
 * unregisters on leaving, on death, on destroy or when disabled, and shows or hides its menu and
 * highlight. Interact raises InteractEvent and ButtonTriggerFiresEvent, which the ladder, flag and
 * shop hubs subscribe to as children. IsActive gates registration, Show and Interact, while
 * ObjectInside remembers presence so EnableInteract can register again later.
 */
using Spine.Unity;
using System;
using UnityEngine;
using UnityEngine.UI;

public class InteractObjectControl : MyBehaviour, IComparable<InteractObjectControl>
{
    public bool StopInteractingOnUnregister
    {
        get
        {
            // True for ladders, because LadderSystemHub.Start assigns itself as
            // InteractableScript.
            return (UnregisterOnLeave || 
                (InteractableScript != null && (InteractableScript is LadderSystemHub)));
        }
    }

    public bool IsActive = true;
    public int Priority;
    public int InteractType;
    public ContextMenu ContextMenuComponent;
    public Highlight HighlightScript;
    public MyBehaviour InteractableScript;
    public SoundMasterControl.AudioClipSet SoundsOnInteract;
    public AudioSource InteractSoundSource;
    public bool UnregisterOnLeave;

    public bool ObjectInside;

    /// <summary>
    /// Sorts higher Priority first: comparing 5 with 2 returns -1, so the 5 comes first; other must
    /// not be null.
    /// </summary>
    public int CompareTo(InteractObjectControl other)
    {
        if (Priority > other.Priority)
            return -1;
        if (Priority < other.Priority)
            return 1;
        return 0;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Unregisters only while something is inside, since that is the only time it was
        // registered.
        if (ObjectInside)
            Notify<UnregisterInteractableEvent>(new RegisterEventContext(this, this));
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<ObjectEntersOrExitsAreaEvent>(OnObjectEnterExit);
        Subscribe<HealthChangesEvent>(OnHealthChange);
        Subscribe<ChangeActiveInteractStateEvent>(OnActiveInteractChange);
    }

    private void OnActiveInteractChange(EventContextBase context)
    {
        ToggleEventContext toggle = context as ToggleEventContext;
        if (!toggle.Toggle)
            DisableInteract();
        else
            EnableInteract();
    }

    private void OnHealthChange(EventContextBase context)
    {
        HealthChangesContext healthContext = context as HealthChangesContext;
        // Only health of exactly zero triggers this; the object is forced out, then unregistered,
        // then left inactive.
        if(healthContext.CurrentHealth == 0)
        {
            Notify<ForceOutOfInteractibleEvent>(new RegisterEventContext(this, this));
            Notify<UnregisterInteractableEvent>(new RegisterEventContext(this, this));
            IsActive = false;
        }
    }

    private void OnObjectEnterExit(EventContextBase context)
    {
        AreaEventContext areaContext = context as AreaEventContext;
        // Area events from other objects are ignored.
        if (areaContext.Source.gameObject != gameObject)
            return;

        // Presence is recorded even while inactive, so a later EnableInteract can still register.
        ObjectInside = areaContext.IsEntering;

        if (!IsActive)
        {
            ObjectInside = areaContext.IsEntering;
            return;
        }

        if (areaContext.IsEntering)
        {
            Notify<RegisterInteractableEvent>(new RegisterEventContext(this, this));
        }
        else
        {
            Notify<UnregisterInteractableEvent>(new RegisterEventContext(this, this));
        }
    }

    public void Show()
    {
        if (!IsActive)
            return;

        // Each part is optional; Hide does not check IsActive, so hiding still works after
        // deactivation.
        if (ContextMenuComponent != null)
            ContextMenuComponent.Show();
        if (HighlightScript != null)
            HighlightScript.Show();
    }

    public void Hide()
    {
        if (ContextMenuComponent != null)
            ContextMenuComponent.Hide();
        if (HighlightScript != null)
            HighlightScript.Hide();
    }

    public void EnableInteract(bool register = true)
    {
        IsActive = true;

        if (!register)
            return;

        // Registers only if something is already inside; otherwise the next enter event does it.
        if (ObjectInside)
        {
            Notify<RegisterInteractableEvent>(new RegisterEventContext(this, this));
        }
    }

    public void DisableInteract(bool unregister = true)
    {
        // Unregisters whether or not anything is inside.
        if (unregister)
            Notify<UnregisterInteractableEvent>(new RegisterEventContext(this, this));
        IsActive = false;
    }

    public void Interact()
    {
        if (IsActive)
        {
            Notify<InteractEvent>(new EventContextBase(this));
            Notify<ButtonTriggerFiresEvent>(new EventContextBase(this));

            // Sound plays only with a source and a non-empty clip set.
            if (InteractSoundSource != null && SoundsOnInteract.AudioSet != null && SoundsOnInteract.AudioSet.Length > 0)
                SoundsOnInteract.PlaySound(InteractSoundSource);
        }
    }
}
