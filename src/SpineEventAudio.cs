/*
 * Plays sounds in response to Spine animation events by matching each event name, ignoring case,
 * against a list of entries. An event named interrupt stops each entry's own AudioSource instead
 * of playing anything. Any other event plays the clip set of every matching entry, on the entry's
 * source or on DefaultSource when it has none.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine;

public class SpineEventAudio : MyBehaviour
{
    #region Classes
    [System.Serializable]
    public class AudioOnEvent
    {
        public string EventName;
        [Tooltip("Can this sound be triggered even if there already is one playing?")]
        public bool MultipleSoundsAllowed = false;
        public AudioSystem.SoundBundle SoundToPlay;
        public SoundMasterControl.AudioClipSet SoundSet;
        public AudioSource SoundSource;

        public AudioOnEvent() { }

        /// <summary>
        /// Only the entry's own SoundSource is checked, so an entry that plays through
        /// DefaultSource always reports false and is never held back when MultipleSoundsAllowed is
        /// off.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                if (SoundSource != null)
                {
                    return SoundSource.isPlaying;
                }
                return false;
            }
        }
    }
    #endregion

    // Parameters
    public Spine.Unity.SkeletonAnimation Skeleton;

    public List<AudioOnEvent> SoundsOnEvents;
    public AudioSource DefaultSource;

    public override void Start()
    {
        base.Start();
        if (Skeleton == null)
        {
            Skeleton = GetComponent<Spine.Unity.SkeletonAnimation>();
        }

        // The handler is attached once here; when no Skeleton is assigned, one on this object is
        // used.
        Skeleton.state.Event += PlayAudio;
    }

    #region Private Functions
    private void PlayAudio(TrackEntry entry, Spine.Event e)
    {

        if (string.Compare(e.Data.Name, "interrupt", true) == 0)
        {
            for (int i = 0; i < SoundsOnEvents.Count; i++)
            {
                if (SoundsOnEvents[i].SoundSource != null)
                {
                    SoundsOnEvents[i].SoundSource.Stop();
                }
            }
            return;
        }

        // Entries with the same event name all play, each checked on its own.
        for (int i = 0; i < SoundsOnEvents.Count; i++)
        {
            if (!SoundsOnEvents[i].MultipleSoundsAllowed && SoundsOnEvents[i].IsPlaying)
            {
                continue;
            }
            if (string.Compare(e.Data.Name, SoundsOnEvents[i].EventName, true) == 0)
            {

                AudioSource source = SoundsOnEvents[i].SoundSource != null ? SoundsOnEvents[i].SoundSource : DefaultSource;
                SoundsOnEvents[i].SoundSet.PlaySound(source);
            }
        }
    }
    #endregion

}
