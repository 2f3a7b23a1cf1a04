using UnityEngine;

/// <summary>
/// Asks for a speech bubble with the given tag over Target, at Offset, for Duration seconds.
/// </summary>
public class CreateSpeechBubbleEventContext : EventContextBase
{
    public CreateSpeechBubbleEventContext(MyBehaviour source, string tag, Transform target, Vector2 offset, float duration) : base(source)
    {
        Tag = tag;
        Target = target;
        Offset = offset;
        Duration = duration;
    }

    public string Tag;
    public Transform Target;
    public Vector2 Offset;
    public float Duration;
}
