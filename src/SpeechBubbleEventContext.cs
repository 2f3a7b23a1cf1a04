using UnityEngine;

/// <summary>
/// Carries the tag of a speech bubble.
/// </summary>
public class SpeechBubbleEventContext : EventContextBase
{
    public SpeechBubbleEventContext(MyBehaviour source, string tag) : base(source)
    {
        Tag = tag;
    }

    public string Tag;
}
