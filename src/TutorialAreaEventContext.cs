/*
 * Holds a tutorial type, two sprites and two timing values as public fields, which one of two
 * constructors sets on top of the EventContextBase source.
 */
using UnityEngine;

/// <summary>
/// Tutorial area entered (pictures and time limit given) or left (type and removal delay only).
/// </summary>
public class TutorialAreaEventContext : EventContextBase
{
    public TutorialAreaEventContext(MyBehaviour source, TutorialPictureSystemHub.TutorialType tutorialType, Sprite pictureForController, Sprite pictureForKeyboard, float hardTimeToLiveLimit, float removalDelay) : base(source)
    {
        TutorialType = tutorialType;
        TutorialPictureForController = pictureForController;
        TutorialPictureForKeyboard = pictureForKeyboard;
        // Both timing values are stored as given, with no sign or range check here.
        HardTimeToLiveLimit = hardTimeToLiveLimit;
        RemovalDelay = removalDelay;
    }

    /// <summary>
    /// This form leaves both sprites null and HardTimeToLiveLimit at 0, so a reader of it gets no
    /// pictures and no time limit.
    /// </summary>
    public TutorialAreaEventContext(MyBehaviour source, TutorialPictureSystemHub.TutorialType tutorialType, float removalDelay) : base(source)
    {
        TutorialType = tutorialType;
        RemovalDelay = removalDelay;
    }

    public TutorialPictureSystemHub.TutorialType TutorialType;
    public Sprite TutorialPictureForController;
    public Sprite TutorialPictureForKeyboard;
    public float HardTimeToLiveLimit;
    public float RemovalDelay;
}
