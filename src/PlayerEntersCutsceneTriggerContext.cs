/*
 * Event context carrying the VideoClip to play and whether to pause the game, both taken unchanged
 * from the constructor.
 */
using UnityEngine;
using UnityEngine.Video;

public class PlayerEntersCutsceneTriggerContext : EventContextBase
{
    public PlayerEntersCutsceneTriggerContext(MyBehaviour eventSource, VideoClip cutscene, bool pauseGame) : base(eventSource)
    {
        CutsceneToPlay = cutscene;
        PauseGame = pauseGame;
    }



    public VideoClip CutsceneToPlay { get; set; }
    public bool PauseGame { get; set; }

}
