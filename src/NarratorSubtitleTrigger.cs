using UnityEngine;
using GALDEVIO;

/// <summary>
/// Triggers the subtitles on the nearest Subo when the narrator's speaking
/// </summary>
public class NarratorSubtitleTrigger : MyBehaviour
{
    public string NarratorTag;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        Subscribe<NarratorSubtitlesEvent>(OnNarrator);
    }

    void OnNarrator(EventContextBase context)
    {
        Notify<OnNaratorSpeechStartEvent>(new OnNaratorSpeechStartEventContext(this, NarratorTag));
    }
}
