using GALDEVIO;
using System;
using UnityEngine;

/// <summary>
/// Event raised to respond to a fade in request. Context <see cref="FadingEventContext"/> is utilised.
/// </summary>
public class FadeInRequestEvent : EventBase
{ }
/// <summary>
/// Event raised to respond to a fade out request. Context <see cref="FadingEventContext"/> is utilised.
/// </summary>
public class FadeOutRequestEvent : EventBase
{ }

public class FadingEventContext : EventContextBase
{
    public FadingEventContext(MyBehaviour source,
        bool guiFader, float delay = 0f, float transitionDuration = -1f,
        Action fadeInFinishAction = null, Action fadeOutFinishAction = null, float duration = -1) : base(source)
    {
        // Negative duration values are the defaults, kept apart from a valid zero length.
        FadeGUI = guiFader;
        Delay = delay;
        Duration = duration;
        TransitionDuration = transitionDuration;
        FadeInFinishAction = fadeInFinishAction;
        FadeOutFinishAction = fadeOutFinishAction;
    }

    public bool FadeGUI;
    /// <summary>
    /// Fade in or out after this amount of time has passed
    /// </summary>
    public float Delay;
    /// <summary>
    /// How long will it take for the fading to end after it starts
    /// </summary>
    public float Duration;
    /// <summary>
    /// For how long the image will flicker from full to none fade pf brightness (Can be reused for the other flickers)
    /// </summary>
    public float TransitionDuration;
    /// <summary>
    /// Call back function on finish of the fade out.
    /// </summary>
    public Action FadeOutFinishAction;
    /// <summary>
    /// Call back function on finish of the fade in.
    /// </summary>
    public Action FadeInFinishAction;
    /// <summary>
    /// Not set by the constructor, so it starts false until a responder sets it.
    /// </summary>
    public bool Faded;
}
