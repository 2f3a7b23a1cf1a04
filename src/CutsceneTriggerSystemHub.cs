/*
 * Turns a player's entry into a child area trigger into either a cutscene request carrying the
 * assigned clip or, when playback is skipped, an immediate cutscene-end notification.
 */
using UnityEngine;
using UnityEngine.Video;

public class CutsceneTriggerSystemHub : SystemHub
{
    [Header("Video")]
    public VideoClip CutsceneToPlay;
    public bool SkipCutsceneInEditMode;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnPlayerEnters, this);
    }

    private void OnPlayerEnters(EventContextBase context)
    {
        AreaEventContext areaEventContext = (AreaEventContext)context;
        if (!areaEventContext.IsEntering)
        {
            return;
        }
        // Skipping, or having no clip, still sends CutsceneEndsEvent, so listeners carry on as if
        // the cutscene had played.
        if (SkipCutsceneInEditMode || CutsceneToPlay == null)
        {
            Notify<CutsceneEndsEvent>(new EventContextBase(this));
            return;
        }
        Notify<PlayerEntersCutsceneTriggerEvent>(new PlayerEntersCutsceneTriggerContext(this, CutsceneToPlay, true));
    }
}
