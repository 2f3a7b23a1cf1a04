using UnityEngine;

public class SpriteCutscenePlayerSystemHub : SystemHub
{
    [Tooltip("Video to play.")]
    private SpriteCutscenePlayer video;
    [Tooltip("Did the trigger start the video?")]
    bool videoStarted;

    [Tooltip("Is this trigger blocking? (should the game be paused?)")]
    public bool PauseGame = true;

    public override void Start()
    {
        base.Start();

        // Get child components
        video = gameObject.GetComponent<SpriteCutscenePlayer>();

        // Cache the usual settings for later
        video.play = false;
        video.loop = false;
    }

    public override void Update()
    {     
        base.Update();

        // Play() sets videoStarted and the player's play flag together; once the player clears
        // play on its own, the cutscene is treated as finished, so this runs once per playback.
        if (videoStarted && !video.play)
        {
            videoStarted = false;

            // Unpause only when Play() paused, so a non-blocking cutscene never touches global
            // pause state.
            if (PauseGame)
            {
                // Unpause the game
                TimeControl.Instance.SetGamePaused(false);
            }
            // Notify the rest of the game that the cutscene is done
            Notify<SpriteCutsceneEndsEvent>(new EventContextBase(this));
        }
    }

    public void Play()
    {
        // A second Play() while the video runs is ignored, so pause and the start event are not
        // sent twice.
        if (!video.play)
        {
            video.play = true;
            videoStarted = true;

            if (PauseGame)
            {
                // Pause the game
                TimeControl.Instance.SetGamePaused(true);
            }
            // Notify the rest of the game that a cutscene started
            Notify<SpriteCutsceneStartsEvent>(new EventContextBase(this));
        }
    }
}
