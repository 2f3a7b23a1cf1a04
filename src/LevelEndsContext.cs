/*
 * Event context carrying two delays, one before fading to black and one before the end screen,
 * plus whether to show an end image.
 */
using UnityEngine;

public class LevelEndsContext : EventContextBase
{
    public LevelEndsContext(MyBehaviour eventSource, float fadeToBlackDelay, float endScreenDelay, bool showEndImage) : base(eventSource)
    {
        FadeToBlackDelay = fadeToBlackDelay;
        EndScreenDelay = endScreenDelay;
        ShowEndImage = showEndImage;
    }

    public float FadeToBlackDelay { get; set; }
    public float EndScreenDelay { get; set; }
    public bool ShowEndImage { get; set; }
}
