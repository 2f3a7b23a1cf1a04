/*
 * Switches an Actor to sequencer control the first time an object enters the child area, starting
 * the named sequence and optionally sending a first signal. When a chaser is assigned and
 * WaitWhileMoving is set, the switch waits until the chaser stops and raises MoveEnd first. The
 * triggered flag is saved and restored with the level, so a loaded level does not fire it again.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Use this component to set an Actor to Sequence based on an animation.
/// </summary>
public class SetActorToSequencer : SystemHubBase, ISerializeLevelObject
{
    // Parameters
    public Actor Act;
    public string StartingSequence;
    public int InitialSignal;
    [Header("Chaser Properties")]
    public ChaseActor Actor;
    public bool WaitWhileMoving = true;
    public System.Action MoveEnd;

    // State
    public bool IsTriggered = false;

    // Serialized
    public string serializationTag;
    public string SerializationTag
    {
        get { return serializationTag; }
    }

    #region Event Subscription
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnAreaEnter, this);
    }
    #endregion

    #region EventReceivers
    private void OnAreaEnter(EventContextBase context)
    {
        AreaEventContext areaContext = context as AreaEventContext;
        // IsTriggered is set before either path runs, so later entries are ignored even while the
        // delayed switch is still waiting.
        if (IsTriggered) { return; }
        if (areaContext.IsEntering)
        {
            IsTriggered = true;
            if (WaitWhileMoving && Actor != null)
            {
                StartCoroutine(DelaySequencer());
            }
            else
            {
                Act.SetToSequencer(true);
                Act.SetAnimationSequence(StartingSequence);
                // An InitialSignal of 0 sends nothing.
                if (InitialSignal != 0)
                {
                    Act.SetSequencerSignal(InitialSignal);
                }
            }
        }
    }

    /// <summary>
    /// Polls every 0.1 s until the chaser stops, then invokes MoveEnd, where
    /// TransportObjectOnSequenceStart hooks its Transfer. It waits 0.25 s more before switching.
    /// MoveEnd is raised only on this delayed path.
    /// </summary>
    public IEnumerator DelaySequencer()
    {
        while (Actor.IsMoving)
        {
            yield return Timeline.WaitForSeconds(0.1f);
        }
        if (MoveEnd != null)
        {
            MoveEnd.Invoke();
        }
        yield return Timeline.WaitForSeconds(0.25f);
        Act.SetToSequencer(true);
        Act.SetAnimationSequence(StartingSequence);
        if (InitialSignal != 0)
        {
            Act.SetSequencerSignal(InitialSignal);
        }
    }
    #endregion

    #region ISerializeLevelObject
    public SerializationDataBase GetSerializationData()
    {
        return new TrapBasicData(serializationTag)
        {
            Triggered = IsTriggered
        };
    }

    public void SetSerializedData(SerializationDataBase data)
    {
        TrapBasicData trapData = data as TrapBasicData;
        IsTriggered = trapData.Triggered;
    }

    /// <summary>
    /// Restores only the triggered flag.
    /// </summary>
    public void LoadSerializedData(ES2Reader reader)
    {
        IsTriggered = reader.Read<bool>();
    }

    public void OnLevelLoaded()
    {
    }
    #endregion
}
