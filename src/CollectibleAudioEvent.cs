using UnityEngine;
/// <summary>
/// Event raised to send-receive <see cref="CollectibleAudioEventContext"/>, which carries information
/// about the current collectible's audio clip and the collectible's string tag.
/// </summary>
public class RequestCollectibleAudioEvent: EventBase
{
}

/// <summary>
/// Event context for the above event
/// </summary>
public class CollectibleAudioEventContext : EventContextBase
{
    public CollectibleAudioEventContext(MyBehaviour source, string tag) : base(source)
    {
        // Clip starts null and is filled by a responder; null afterwards means no clip matched the
        // tag.
        CollectibleTag = tag;
        Clip = null;
    }

    /// <summary>
    /// A string tag that denotes the collectible that is currently active from its UI menu.
    /// It is participating in the collection quest.
    /// </summary>
    public string CollectibleTag;
    /// <summary>
    /// An audio clip that is picked from the GALDEVIO namespace. ( see the CollectibaleAudioClipsData script)
    /// It is played the moment the collectible is activated from itsy UI menu.
    /// </summary>
    public AudioClip Clip;

}
