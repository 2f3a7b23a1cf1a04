// The story: bounty board, dead-or-alive decision, dialogue, cutscenes, subtitles/speech bubbles/objectives.
// Each test boots the first scene, starts a new game into "Chapter 1", whose builder holds a LevelInfo (scene tag 1, so
// the CH1 localization files), its entry checkpoint and the job's objects, then walks the player into the job's trigger.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using GALDEVIO.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Video;
using Xunit;
using static TestSetup;
using static Assets;
using Object = UnityEngine.Object;

public class StoryJobTests : JobTests
{
    Probe probe;
    int errors;

    // ---- the chapter and the player ----

    // Boots to the menu, then Start game on the first slot loads "Chapter 1" holding the given objects.
    void EnterChapter(Action objects)
    {
        RegisterChapter(Vector3.zero, info =>
        {
            info.Sections = new GameObject("Sections");
            objects();
        });
        NewGame();
        RunUntil(() => View == GUIControl.GameViewMode.InGameFree && GameControl.Instance.InfoAboutCurrentLevel != null);
        Engine.Run(15); // past the input block that follows a view change
        probe = Listen();
        errors = Engine.ExceptionCount;
    }

    void NoErrors() => Assert.Equal(errors, Engine.ExceptionCount);

    static GUIControl.GameViewMode View => GameControl.Instance.ViewMode;
    static PlayerProfileScript Profile => GameControl.Instance.CurrentProfile;

    // A chapter object of type T at x with a trigger area child, as the level's trigger hubs are built; a one-shot area
    // fires on the first entry only (cutscene and cinematic triggers play on any area event).
    static T Area<T>(string name, float x, bool once = false) where T : Component
    {
        var go = new GameObject(name);
        go.transform.position = new Vector3(x, 0f, 0f);
        var trigger = Area(Obj("Area", go.transform));
        if (once) { trigger.numberOfRepeats = 1; trigger.triggerOnExit = false; }
        return go.AddComponent<T>();
    }

    static AreaEnterExitTrigger Area(GameObject go)
    {
        var box = go.AddComponent<BoxCollider2D>();
        box.isTrigger = true; box.size = new Vector2(4f, 40f);
        return go.AddComponent<AreaEnterExitTrigger>();
    }

    // The player arrives at x (moved there; walking with the keys is FreeRoamJobTests').
    static void WalkTo(float x, int frames = 10)
    {
        GameControl.Instance.Player.transform.position = new Vector3(x, 0f, 0f);
        Engine.Run(frames);
    }

    static bool Shown(Component screen) => screen.GetComponent<CanvasGroup>().alpha > 0.99f;
    static string TextOf(Component root, string name) => root.GetComponentsInChildren<TMP_Text>(true).First(t => t.name == name).text;

    // ---- the bounty board ----

    [Fact]
    public void BountyBoardOpensOnInteractClosesOnEscapeAndAcceptsOnReturn()
    {
        InteractObjectControl interact = null;
        EnterChapter(() =>
        {
            var board = new GameObject("BountyBoard").AddComponent<BountyBoardSystemHub>();
            board.TargetTag = "Sullivan"; board.PosterSprite = Sprite("SullivanPoster");
            var spot = Obj("Interact", board.transform);                  // its own area tells it the player is near
            spot.transform.position = new Vector3(20f, 0f, 0f);
            Area(spot);
            interact = spot.AddComponent<InteractObjectControl>();
        });
        var screen = Object.FindObjectOfType<BountyBoardController>();
        Assert.False(Shown(screen));

        WalkTo(20f);
        Press("E", 20);
        Assert.Equal(GUIControl.GameViewMode.BountyBoard, View);
        Assert.True(Shown(screen));
        Assert.Equal("The bounty on Sullivan.", TextOf(screen, "Details"));
        Assert.Equal("SullivanPoster", screen.GetComponentsInChildren<UnityEngine.UI.Image>().First(i => i.name == "Portrait").sprite.name);

        Press("Escape", 20);
        Assert.False(Shown(screen));
        Assert.Equal(GUIControl.GameViewMode.InGameFree, View);
        Assert.Equal(1, probe.Count("BountyBoardCloseEvent"));
        Assert.True(interact.IsActive);

        Press("E", 20);
        Press("Return", 20);
        Assert.False(Shown(screen));
        Assert.Equal(GUIControl.GameViewMode.InGameFree, View);
        Assert.Equal(1, probe.Count("NoticeAcceptedEvent"));
        Assert.False(interact.IsActive); // the board is used once
        NoErrors();
    }

    // ---- dead or alive ----

    [Fact]
    public void DeadOrAliveChoiceAddsItsTagPlaysItsCutsceneAndPaysOnce()
    {
        DeadOrAliveTrigger trigger = null;
        EnterChapter(() =>
        {
            trigger = Area<DeadOrAliveTrigger>("DeadOrAlive", 20f);
            trigger.ConfirmationTag = "SullivanJudged"; trigger.Reward = 50;
            trigger.AliveTag = "SullivanAlive"; trigger.AliveClip = Video("SullivanSpared", 1.0);
            trigger.DeadTag = "SullivanDead"; trigger.DeadClip = Video("SullivanShot", 1.0);
        });
        var screen = Object.FindObjectOfType<DeadOrAliveScreenController>();
        var cutscene = Object.FindObjectOfType<CutsceneController>().GetComponent<VideoPlayer>();
        int money = Profile.MoneyAmount;

        WalkTo(20f, 20);
        Assert.Equal(GUIControl.GameViewMode.DeadOrAlive, View);
        Assert.True(Shown(screen));
        StandInInput.mousePosition = new Vector3(200f, 540f, 0f); // left of centre: alive
        Engine.Run(30);
        Assert.Equal("Alive", TextOf(screen, "State"));
        Press("Space", 5);
        Assert.False(Shown(screen));
        Assert.Contains("SullivanAlive", Profile.Tags);
        Assert.Contains("SullivanJudged", Profile.Tags);
        Assert.Equal(money + 50, Profile.MoneyAmount);
        Assert.Equal("SullivanSpared", cutscene.clip.name);
        Engine.Run(120);
        Assert.Equal(1, probe.Count("CutsceneEndsEvent"));
        Assert.Equal(GUIControl.GameViewMode.InGameFree, View);

        WalkTo(0f); WalkTo(20f, 20);                               // back in: the choice again, now dead
        StandInInput.mousePosition = new Vector3(1700f, 540f, 0f);
        Engine.Run(30);
        Assert.Equal("Dead", TextOf(screen, "State"));
        Press("Space", 120);
        Assert.Contains("SullivanDead", Profile.Tags);
        Assert.Equal(money + 50, Profile.MoneyAmount);               // paid once
        Assert.Equal("SullivanShot", cutscene.clip.name);
        Assert.Equal(2, probe.Count("CutsceneEndsEvent"));
        Assert.Equal(GUIControl.GameViewMode.InGameFree, View);
        NoErrors();
    }

    // ---- dialogue ----

    [Fact]
    public void DialogueStartsOnEntryTakesItsLineFromTheChapterFileAndSpaceEndsIt()
    {
        DialogueSystemHub talk = null;
        EnterChapter(() =>
        {
            talk = Area<DialogueSystemHub>("Dialogue", 20f);
            talk.TriggerOnEnter = true;
            var dialogue = ScriptableObject.CreateInstance<DialogueObject>();
            dialogue.DialogueTag = "CH1-dialogue"; dialogue.ChapterNumber = 1;
            Set(dialogue, "charactersSpriteMapping", new List<DialogueObject.SpriteMapping> { new DialogueObject.SpriteMapping { Character = Character.JACK, Sprite = Sprite("Jack") } });
            talk.Dialogue = dialogue;
        });
        // The level load replaced the line texts with the chapter's English dialogue file.
        Assert.Equal("Jack speaks in Chapter 1.", Assert.Single(talk.Dialogue.Lines).ReplicaText);

        var ui = Object.FindObjectOfType<DialogueUIView>();
        WalkTo(20f, 5);
        Assert.Equal(GUIControl.GameViewMode.Dialogue, View);
        string typed = TextOf(ui, "Content");
        Assert.True(typed.Length > 0 && typed.Length < 25, typed); // typing one letter a physics step

        Press("Space", 2);                                          // the first press completes the line
        Assert.Equal("Jack speaks in Chapter 1.", TextOf(ui, "Content"));
        Assert.Equal("Jack", TextOf(ui, "LeftName"));
        Assert.Equal(0, probe.Count("DialogueEndsEvent"));

        Press("Space", 40);                                         // the last line: the panel closes
        Assert.True(ui.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("DisabledDialoguesPanelState"));
        Assert.Equal(1, probe.Count("DialogueEndsEvent"));
        Assert.Equal(GUIControl.GameViewMode.InGameFree, View);
        NoErrors();
    }

    // ---- cutscenes ----

    [Fact]
    public void CutscenesEndAtTheClipsEndOrOnSkipAndSpriteCutscenesAndCinematicsEndToo()
    {
        SpriteCutscenePlayerSystemHub frames = null;
        Transform lookAt = null;
        string folder = Path.Combine(AppContext.BaseDirectory, "Resources", "StoryFrames" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        for (int i = 0; i < 3; i++) File.WriteAllBytes(Path.Combine(folder, "frame" + i + ".png"), new byte[0]);
        try
        {
            EnterChapter(() =>
            {
                Area<CutsceneTriggerSystemHub>("ShortCutscene", 20f, true).CutsceneToPlay = Video("Short", 1.0);
                Area<CutsceneTriggerSystemHub>("LongCutscene", 40f, true).CutsceneToPlay = Video("Long", 30.0);
                var go = new GameObject("SpriteCutscene", typeof(SpriteRenderer));
                var player = go.AddComponent<SpriteCutscenePlayer>();
                player.imagesFolderName = Path.GetFileName(folder); player.picturesPerSecond = 12f;
                frames = go.AddComponent<SpriteCutscenePlayerSystemHub>();
                var cinematic = Area<CameraCinematicSystemHub>("Cinematic", 60f);
                lookAt = new GameObject("LookAt").transform;
                lookAt.position = new Vector3(80f, 10f, 0f);
                cinematic.CinematicsToPlay = cinematic.gameObject.AddComponent<ProCamera2DCinematics>();
                cinematic.CinematicsToPlay.CinematicTargets.Add(new CinematicTarget { TargetTransform = lookAt, EaseInDuration = 0.5f, HoldDuration = 0.5f });
                cinematic.CinematicsToPlay.EndDuration = 0.5f;
            });
            var video = Object.FindObjectOfType<CutsceneController>().GetComponent<VideoPlayer>();

            WalkTo(20f);                                         // plays to the clip's end
            Assert.Equal(GUIControl.GameViewMode.Cutscene, View);
            Assert.True(video.isPlaying);
            Engine.Run(90);
            Assert.False(video.isPlaying);
            Assert.Equal(1, probe.Count("CutsceneEndsEvent"));
            Assert.Equal(GUIControl.GameViewMode.InGameFree, View);

            WalkTo(40f, 30);                                     // skipped: Escape twice
            Assert.True(video.isPlaying);
            Press("Escape", 5);
            Assert.True(video.isPlaying);
            Press("Escape", 5);
            Assert.False(video.isPlaying);
            Engine.Run(30);
            Assert.Equal(2, probe.Count("CutsceneEndsEvent"));
            Assert.Equal(GUIControl.GameViewMode.InGameFree, View);

            frames.Play();                                       // a sprite cutscene pauses the game while its frames run
            Engine.Run(2);
            Assert.True(TimeControl.Instance.GamePaused);
            Press("Equals", 2);                                  // a time key meanwhile keeps the game paused
            Assert.True(TimeControl.Instance.GamePaused);
            Engine.Run(60);
            Assert.False(TimeControl.Instance.GamePaused);
            Assert.Equal(1.1f, GameControl.Instance.Player.Timeline.timeScale, 3);    // and speeds it up once it runs again
            Assert.Equal(1, probe.Count("SpriteCutsceneEndsEvent"));

            WalkTo(60f, 45);                                     // a camera cinematic looks at its target, then ends
            Assert.Equal(80f, Camera.main.transform.position.x, 1);
            Engine.Run(60);
            Assert.Equal(1, probe.Count("CinematicEndsEvent"));
            WalkTo(100f, 120);                                   // leaving its area plays it no more
            Assert.Equal(1, probe.Count("CinematicEndsEvent"));
            NoErrors();
        }
        finally { Directory.Delete(folder, true); }
    }

    // ---- subtitles, speech bubbles, objectives ----

    [Fact]
    public void NarratorShowsSubtitlesBubblesFollowEachOtherAndAnObjectiveCompletes()
    {
        Transform speaker = null;
        EnterChapter(() =>
        {
            var sound = Area<PlaySoundOnAreaTrigger>("Narrator", 20f);               // under no hub: at the master hub, where
            sound.SoundsOnEnter = new SoundMasterControl.AudioClipSet { AudioSet = new[] { Clip("Narration", 3f) } }; // SubtitlesController listens
            sound.SoundsOnExit = new SoundMasterControl.AudioClipSet();
            sound.gameObject.AddComponent<NarratorSubtitleTrigger>().NarratorTag = "CH1-subtitles";

            var speech = Area<SpeechBubbleSystemHub>("Speech", 40f);
            speaker = speech.transform;
            speech.InitialBubble = new SpeechBubbleSystemHub.SpeechInfo { SpeechBubbleTag = "CH1-bubble", Anchor = speaker, Offset = new Vector2(0f, 2f), Duration = 1f };
            speech.FollowUps = new[] { new SpeechBubbleSystemHub.SpeechInfo { SpeechBubbleTag = "CH1-bubble-reply", Anchor = speaker, Offset = new Vector2(1f, 3f), Duration = 1f } };

            new GameObject("Objective").AddComponent<ObjectiveOnMementoInspect>().MementoTagToInspect = "Harmonica";
        });

        var subtitles = Object.FindObjectOfType<SubtitlesController>();
        WalkTo(20f, 5);
        Assert.True(Shown(subtitles));
        Assert.Equal("The narrator speaks in Chapter 1.", TextOf(subtitles, "SubtitlesText"));
        Engine.Run(180);                                                   // the line's length is 3 s
        Assert.False(Shown(subtitles));

        // The chapter's bubble text shows over the speaker, then the reply follows once the first bubble has finished.
        WalkTo(40f, 150);                                                  // the text fades in, then stays for 1 s
        var bubble = Object.FindObjectOfType<InGameSpeechBubbleController>();
        Assert.Equal("A speech bubble in Chapter 1.", bubble.GetComponentInChildren<TMP_Text>().text);
        Assert.Equal(speaker.position + new Vector3(0f, 2f), bubble.transform.position);
        Engine.Run(50);
        Assert.Equal(1, probe.Count("CreateSpeechBubbleEvent"));
        Engine.Run(30);                                                    // its time is up: it hides, and the reply follows
        Assert.Equal(2, probe.Count("CreateSpeechBubbleEvent"));
        Engine.Run(120);
        Assert.Equal("A reply in Chapter 1.", bubble.GetComponentInChildren<TMP_Text>().text);
        Assert.Equal(speaker.position + new Vector3(1f, 3f), bubble.transform.position);

        // The memento screen reports the inspected memento; the objective completes on the return to free play.
        GameControl.Instance.Notify<OnMementoInspectedEvent>(new TagEventContext(GameControl.Instance, "Harmonica"));
        Press("Escape", 20);
        Assert.Equal(GUIControl.GameViewMode.PauseMenu, View);
        Assert.Equal(0, probe.Count("ObjectiveCompleteEvent"));
        Press("Escape", 20);
        Assert.Equal(GUIControl.GameViewMode.InGameFree, View);
        Assert.Equal(1, probe.Count("ObjectiveCompleteEvent"));
        NoErrors();
    }
}
