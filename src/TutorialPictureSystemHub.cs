using UnityEngine;

public class TutorialPictureSystemHub : SystemHub
{
    public enum TutorialType { Movement, Shooting, Reloading, Bloodsucking, SkillSelect, Dodging, Cover, LongJumping};

    /// <summary>
    /// 0 means the tutorial never expires on its own.
    /// </summary>
    [Tooltip("The time limit [s] after which this tutorial disappears automatically. 0 = eternity")]
    public float HardTimeToLiveLimit = 0f;        // Time Limit in seconds for Tutorial (if 0 -> eternity)

    [Tooltip("The time [s] after which this tutorial will be removed after the event that removes the tutorial happens - e.g. when Player leaves the Exit trigger")]
    public float RemovalDelay = 2f;     // Delay after which the game will attempt to remove this object from the scene after the player leaves the trigger area

    public Sprite KeyboardTutorialPicture;
    public Sprite ControllerTutorialPicture;
    public TutorialType TypeOfTutorial;

    /// <summary>
    /// Subscribe here for events
    /// </summary>
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnPlayerEntersOrExitsArea, this);
    }

    /// <summary>
    /// Factory Method
    /// Object enters or exits the area
    /// </summary>
    private void OnPlayerEntersOrExitsArea(EventContextBase context)
    {
        var c = (AreaEventContext)context;
        // Entering sends the pictures for both input types and both timings; exiting only needs
        // the type and the removal delay.
        if (c.IsEntering)
            Notify<PlayerEntersTutorialAreaEvent>(new TutorialAreaEventContext(this, TypeOfTutorial, ControllerTutorialPicture, KeyboardTutorialPicture, HardTimeToLiveLimit, RemovalDelay));
        else
            Notify<PlayerExitsTutorialAreaEvent>(new TutorialAreaEventContext(this, TypeOfTutorial, RemovalDelay));
    }
}
