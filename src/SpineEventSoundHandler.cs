using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine;
using Spine.Unity;

/// <summary>
/// This class handles sound related animation events.
/// If a sound is triggered, it'll play the assigned sounds, or one of the possible other sounds (useful for most attacks, where the hits need variance)
/// You can also assign multiple events to this, and all of them will play sounds back if triggered
/// 
/// Just one thing is important: 
/// If you're going to use it with a skeleton animation or a graphics thing bound to spines (like UIspines), you should set it for said object, and you should 
/// use it's source then.
/// If your object has nothing to do with animations, but you still want it to play back sounds on some animation events, you should assign a default source.
/// </summary>
public class SpineEventSoundHandler : MyBehaviour
{
    /// <summary>
    /// One Spine event name mapped to a sound set and an optional source of its own.
    /// </summary>
    [System.Serializable]
    public class EventSoundMapping
    {
        public string EventName;
        public SoundMasterControl.AudioClipSet SoundSet;
        /// <summary>
        /// Left empty, DefaultSource is used instead.
        /// </summary>
        public AudioSource SoundSource;

        public AudioSystem.SoundBundle Sound;
    }

    public SkeletonAnimation Skeleton;
    public SkeletonGraphic Graphics;

    public List<EventSoundMapping> EventMappings;

    public AudioSource DefaultSource;

    public override void Start()
    {
        base.Start();

        // Runs as a coroutine because the Spine AnimationState may not exist yet during Start.
        StartCoroutine(SubscribeForSpineEvents());
    }

    /// <summary>
    /// This function is called by Spine in response to an animation event, and plays back a the sound that would
    /// be associated with the said event
    /// </summary>
    /// <param name="trackEntry"></param>
    /// <param name="e"></param>
    void SoundOnEvent(TrackEntry trackEntry, Spine.Event e)
    {
        for (int i = 0; i < EventMappings.Count; ++i)
        {
            // Compares e.ToString() with the mapping name, ignoring case; every matching mapping
            // plays, so duplicate names play more than one sound.
            if (string.Compare(e.ToString(), EventMappings[i].EventName, true) == 0) // If the event's name matches the mapping's name, ignoring case
            {
                AudioSource ActualSoundSource = EventMappings[i].SoundSource != null ? EventMappings[i].SoundSource : DefaultSource;
                EventMappings[i].SoundSet.PlaySound(ActualSoundSource);
            }
        }
    }

    public IEnumerator SubscribeForSpineEvents()
    {
        if (Skeleton != null)
        {
            // Waits a frame at a time until Spine creates the state; if it never does, this
            // coroutine never finishes.
            while (Skeleton.AnimationState == null)
            {
                yield return null;
            }

            // The handler stays attached for the life of the state and is never removed here.
            Skeleton.AnimationState.Event += SoundOnEvent;
        }

        // Checked only after the Skeleton wait ends, so a stalled skeleton also keeps the graphic
        // from ever being hooked.
        if (Graphics != null)
        {
            while (Graphics.AnimationState == null)
            {
                yield return null;
            }

            Graphics.AnimationState.Event += SoundOnEvent;
        }
    }
}
