using UnityEngine;

/// <summary>
/// Carries the name of the Spine animation that just ended.
/// </summary>
public class AnimationEndsEventContext : EventContextBase
{
    public AnimationEndsEventContext(MyBehaviour source, string animationName) : base(source)
    {
        AnimationName = animationName;
    }

    public string AnimationName;
}
