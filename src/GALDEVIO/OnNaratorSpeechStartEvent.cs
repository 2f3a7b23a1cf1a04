using UnityEngine;
namespace GALDEVIO
{
    /// <summary>
    /// Notification event, triggered on subtitles activation.
    /// </summary>
    public class OnNaratorSpeechStartEvent : EventBase { }

    /// <summary>
    /// EventContext implementation <see cref="OnNaratorSpeechStartEvent"/>, subtitle specific.
    /// </summary>
    public class OnNaratorSpeechStartEventContext : EventContextBase
    {
        public OnNaratorSpeechStartEventContext(MyBehaviour eventSource, string speechTag) : base(eventSource)
        {
            // Tag naming the speech whose subtitles should start.
            SpeechTag = speechTag;
        }

        public string SpeechTag { get; set; }
    }
}
