using UnityEngine;

/// <summary>
/// Carries the name of the animation sequence to start.
/// </summary>
public class AnimationSequenceEventContext : EventContextBase
{
    public AnimationSequenceEventContext(MyBehaviour source, string sequenceName) : base(source)
    {
        SequenceName = sequenceName;
    }

    public string SequenceName;
}
