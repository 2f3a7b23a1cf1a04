/*
 * Drives a two-state gate. Each trip-wire event swaps it between open and closed, activating the
 * matching collider and playing a one-shot Spine opening or closing clip, and OpenMessage opens it
 * directly. A Complete listener then replaces the finished clip with the looping idle for the
 * current state. The listener is attached in Start if Spine's animation state exists, otherwise by
 * a coroutine started from OnEnable; SpineEventsHooked records which. The Open flag is saved as
 * TrapBasicData.Triggered.
 */
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class GateControlSystemHub : SystemHubBase, ISerializeLevelObject
{
    // ISerializeLevelObject implementation
    public string serializationTag;
    public string SerializationTag { get { return serializationTag; } }

    public SkeletonAnimation Animation;
    public string ClosedIdleAnimationName;
    public string OpeningAnimationName;
    public string ClosingAnimationName;
    public string OpenedIdleAnimationName;

    public Collider2D ClosedCollider;
    public Collider2D OpenedCollider;

    public bool Open;
    /// <summary>
    /// Set by SetAnimation for non-looping clips, so the Complete handler acts only after an
    /// opening or closing clip and not on each pass of an idle loop.
    /// </summary>
    private bool CheckAnimationEnd;

    private bool SpineEventsHooked;

    public override void Start()
    {
        base.Start();

        CheckAnimationEnd = false;
      
        if (Animation != null && Animation.AnimationState != null)
        {
            Animation.AnimationState.Complete += AnimationState_Complete;
            SetAnimation(Open ? OpenedIdleAnimationName : ClosedIdleAnimationName, true);
            SpineEventsHooked = true;
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();

        // This also cancels a pending WaitForSpineSetup; because SpineEventsHooked stays false,
        // the next OnEnable starts it again.
        StopAllCoroutines();
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // After applying serialization post-level-load;
        if (!SpineEventsHooked && Animation != null)
        {
            StartCoroutine(WaitForSpineSetup());
        }
    }

   private void AnimationState_Complete(Spine.TrackEntry trackEntry)
    {
        if (!CheckAnimationEnd)
            return;

        if (Open)
        {
            SetAnimation(OpenedIdleAnimationName, true);
        }
        else
        {
            SetAnimation(ClosedIdleAnimationName, true);
        }

        CheckAnimationEnd = false;

    }

    public void OpenMessage()
    {
        // An empty opening animation name makes the call a no-op, leaving the colliders and Open
        // unchanged.
        if (string.Compare(OpeningAnimationName, string.Empty, true) == 0)
        {
            return;
        }

        SetAnimation(OpeningAnimationName, false);

        ClosedCollider.gameObject.SetActive(false);
        OpenedCollider.gameObject.SetActive(true);

        Open = true;
    }

    #region EventProcessing

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        this.SubscribeAsChild<TripWireActivatedEvent>(OnTrip, this, false);
        this.ForwardEvent<RegisterInteractableEvent>(this);
        this.ForwardEvent<InteractInfoQueryEvent>(this);
        this.ForwardEvent<UnregisterInteractableEvent>(this);
        this.ForwardEvent<SwitchFlippedEvent>(this);
    }

    /// <summary>
    /// Toggles the gate; if the needed animation name is empty, the state and colliders stay as
    /// they are.
    /// </summary>
    private void OnTrip(EventContextBase context)
    {
        if (Open)
        {
            if (string.Compare(ClosingAnimationName, string.Empty, true) == 0)
            {
                return;
            }

            SetAnimation(ClosingAnimationName, false);

            ClosedCollider.gameObject.SetActive(true);
            OpenedCollider.gameObject.SetActive(false);

            Open = false;
        }
        else
        {
            if (string.Compare(OpeningAnimationName, string.Empty, true) == 0)
            {
                return;
            }

            SetAnimation(OpeningAnimationName, false);

            ClosedCollider.gameObject.SetActive(false);
            OpenedCollider.gameObject.SetActive(true);

            Open = true;
        }
    }

    #endregion

    public void SetAnimation(string name, bool loop)
    {
        if (Animation != null)
        {
            Animation.AnimationState.SetAnimation(0, name, loop);
            if (!loop)
            {
                CheckAnimationEnd = true;
            }
        }
    }

    public IEnumerator WaitForSpineSetup()
    {
        // Wait for spine head to be properly set:
        while (Animation.AnimationState == null)
        {
            yield return null;
        }

        Animation.AnimationState.Complete += AnimationState_Complete;
        SpineEventsHooked = true;
        
        SetAnimation(Open ? OpenedIdleAnimationName : ClosedIdleAnimationName, true);
    }

    #region Serialization

    public SerializationDataBase GetSerializationData()
    {
        return new TrapBasicData(SerializationTag)
        {
            Triggered = Open,
        };
    }

    /// <summary>
    /// Restores the flag and colliders; the idle animation is applied now if Spine is ready, otherwise
    /// when Spine setup runs on enable.
    /// </summary>
    public void SetSerializedData(SerializationDataBase data)
    {
        var dat = data as TrapBasicData;
        Open = dat.Triggered;

        // Cleared so the Complete handler does not swap idles when a clip that was playing before
        // the restore completes.
        CheckAnimationEnd = false;
        ClosedCollider.gameObject.SetActive(!Open);
        OpenedCollider.gameObject.SetActive(Open);

        if (SpineEventsHooked)
        {
            SetAnimation(Open ? OpenedIdleAnimationName : ClosedIdleAnimationName, true);
        }
    }

    public void LoadSerializedData(ES2Reader reader)
    {
        Open = reader.Read<bool>();

        CheckAnimationEnd = false;

        if (Animation != null && Animation.AnimationState != null)
        {
            Animation.AnimationState.Complete += AnimationState_Complete;
            SetAnimation(Open ? OpenedIdleAnimationName : ClosedIdleAnimationName, true);
            SpineEventsHooked = true;
        }

        // Only the collider for the loaded state is left active.
        if (Open)
        {
            OpenedCollider.gameObject.SetActive(true);
            ClosedCollider.gameObject.SetActive(false);
        }
        else
        {
            OpenedCollider.gameObject.SetActive(false);
            ClosedCollider.gameObject.SetActive(true);
        }
    }

    public void OnLevelLoaded()
    {

    }

    #endregion
}
