using UnityEngine;

/// <summary>
/// Plays back different sounds when entered and exited
/// </summary>
public class PlaySoundOnAreaTrigger : MyBehaviour
{
    public SoundMasterControl.AudioClipSet SoundsOnEnter, SoundsOnExit;
    public AudioSource SoundSource; // Leave this empty to use the Narrator Source

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        Subscribe<ObjectEntersOrExitsAreaEvent>(OnAreaEvent);
    }

    void OnAreaEvent(EventContextBase context)
    {
        AreaEventContext ConcreteAreaEvent = context as AreaEventContext;

        // Falls back to the narrator source on the SoundMasterControl singleton, which must exist
        // by the time an area event arrives.
        AudioSource ActualSoundSource = SoundSource != null ? SoundSource : SoundMasterControl.Instance.NarratorSource;

        if (ConcreteAreaEvent.IsEntering)
        {
            // Subtitles are announced only when a sound actually played and it went through the
            // narrator fallback.
            if(SoundsOnEnter.PlaySound(ActualSoundSource) && SoundSource == null)
            {
                // This is experimental. It'll let the system inform the player that the Narrator is talking (most narrator narration doesn't have accompanying voice)
                // If we end up doing this for other sounds, or change the sources to different sound systems, we'll need to be more generic.
                Notify<NarratorSubtitlesEvent>(new EventContextBase(this));
            }
        }
        else
        {
            if (SoundsOnExit.PlaySound(ActualSoundSource) && SoundSource == null)
            {
                // This is experimental. It'll let the system inform the player that the Narrator is talking (most narrator narration doesn't have accompanying voice)
                // If we end up doing this for other sounds, or change the sources to different sound systems, we'll need to be more generic.
                Notify<NarratorSubtitlesEvent>(new EventContextBase(this));
            }
        }
    }
}
