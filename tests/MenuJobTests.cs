// The main menu: new game and continue on a profile slot, delete a profile, choose a chapter, settings, quit;
// each driven by keys from the first scene FirstScene.Boot() builds. The new game loads its chapter through the loading
// screen; continuing restores the saved level data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GALDEVIO.UI;
using GALDEVIO.UI.StartGame;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;
using static TestSetup;

/// <summary>
/// Each test boots the first scene through its own helpers; this instance also records Unity's log
/// messages so a test can check what the game wrote.
/// </summary>
public class MenuJobTests : JobTests
{
    /// <summary>
    /// Every log message raised while this test instance is alive, in arrival order; only the quit
    /// test reads it.
    /// </summary>
    readonly List<string> log = new List<string>();

    public MenuJobTests()
    {
        // xUnit makes a new instance for each test, so subscribing here gives each test its own
        // log starting before the boot.
        Application.logMessageReceived += OnLog;
    }

    public override void Dispose()
    {
        // Application.logMessageReceived is static, so without removing the handler this list
        // would keep receiving messages from every later test.
        Application.logMessageReceived -= OnLog;
        base.Dispose();
    }

    /// <summary>
    /// Only the message text is kept; the stack trace and log type are dropped.
    /// </summary>
    void OnLog(string message, string stack, LogType type) => log.Add(message);

    [Fact]
    public void NewGameOnAnEmptySlotCreatesThePlayerAndLoadsTheFirstChapterThroughTheLoadingScreen()
    {
        // Set by the chapter builder when the chapter scene loads, so it stays null until then.
        LevelInfo level = null;
        var music = Assets.Clip("Chapter 1 music");
        RegisterChapter(Entry, info =>
        {
            level = info;
            info.MusicClip = music;
            info.SceneryPrefabs = new[] { new SceneryManager.SceneryInfo { Tag = "default", SceneryObject = Engine.CreatePrefab("Chapter 1 sky") } };
        });
        FirstScene.Boot();
        // The first skill is raised to LevelTwo before the game starts, so seeing NotLearned
        // afterwards proves the empty slot's profile data was pushed into UnlockableManager.
        var piercing = UnityEngine.Object.FindObjectOfType<UnlockableManager>().AllSkills[0];
        piercing.CurrentLevel = SkillBase.SkillLevel.LevelTwo;
        // Counted after the boot, so only exceptions raised by the new game itself fail the test.
        int errors = Engine.ExceptionCount;

        OpenSlot(0);
        Assert.True(SlotIsEmpty(0));
        // Thirty frames after DownArrow let the slot's panel settle before Return presses its
        // START GAME button.
        Press("DownArrow", 30); Press("Return");            // START GAME on the slot's panel
        var loading = UnityEngine.Object.FindObjectOfType<LoadingScreenController>().GetComponent<CanvasGroup>();
        var fader = GameObject.Find("FaderImg").GetComponent<CanvasGroup>();
        bool fadedOut = false, loadingShown = false;
        // The third delegate runs every frame. fadedOut is set only while the loading screen has
        // not yet been seen, and both flags stick once set, so together they prove the fader
        // reached full black before the loading screen was shown at full alpha.
        RunUntil(() => SceneManager.GetSceneByName("Chapter 1").isLoaded, 1200, () =>
        {
            fadedOut |= fader.alpha == 1f && !loadingShown;
            loadingShown |= GameControl.Instance.ViewMode == GUIControl.GameViewMode.LoadingScreen && loading.alpha == 1f;
        });
        // The chapter scene can finish loading before the view returns to free roam and the level
        // info is registered, so a second wait is needed; the 40 frames give the fade-in time to
        // finish.
        RunUntil(() => GameControl.Instance.ViewMode == GUIControl.GameViewMode.InGameFree && GameControl.Instance.InfoAboutCurrentLevel != null);
        Engine.Run(40);

        var game = GameControl.Instance;
        Assert.True(fadedOut && loadingShown);
        Assert.Equal(0f, loading.alpha);
        Assert.Equal(0f, fader.alpha);
        Assert.Equal(0, game.ProfileIndex);
        Assert.Equal("Player(Clone)", game.Player.name);
        // Single fails if the new game leaves more than one player alive.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<PlayerSystemHub>());
        Assert.Equal(SkillBase.SkillLevel.NotLearned, piercing.CurrentLevel);    // SetProfileDataEvent → UnlockableManager
        Assert.True(SceneManager.GetSceneByName(FirstScene.Name).isLoaded);     // additive: the first scene stays
        Assert.Equal("Chapter 1", level.gameObject.scene.name);
        Assert.Equal(level, game.InfoAboutCurrentLevel);
        Assert.Equal("Chapter 1", game.CurrentProfile.CurrentChapterName);
        AssertPlacedAt(Entry);
        var levelMusic = GameObject.Find("LevelMusic").GetComponent<AudioSource>();
        Assert.True(levelMusic.clip == music && levelMusic.isPlaying);
        Assert.Equal(1f, GameObject.Find("MainHUD").GetComponent<CanvasGroup>().alpha);
        // The chapter gives one scenery entry, so Single also checks that no duplicate scenery
        // object was created.
        var sky = SceneryManager.Singleton.SceneryObjects.Single().SceneryObject;
        Assert.True(sky.activeSelf);
        Assert.Equal(Camera.main.transform, sky.transform.parent);
        Assert.Equal(errors, Engine.ExceptionCount);
    }

    [Fact]
    public void NewGameWithNoChapterSceneLoadsAnEmptySceneAndLeavesThePlayerParked()
    {
        FirstScene.Boot();
        int errors = Engine.ExceptionCount;
        // No chapter builder is registered here, so the scene that loads holds no LevelInfo.
        StartOnSlot(0);
        RunUntil(() => GameControl.Instance.ViewMode == GUIControl.GameViewMode.InGameFree);
        Engine.Run(2);

        Assert.Null(GameControl.Instance.InfoAboutCurrentLevel);                  // OnLevelLoaded skips placing and SetupScene
        // The player keeps the x of GameControl's transition position, the place it waits at
        // between levels.
        Assert.Equal(GameControl.Instance.TransitionPosition.x, GameControl.Instance.Player.transform.position.x);
        Assert.Equal(errors, Engine.ExceptionCount);
    }

    [Fact]
    public void ContinueOnASavedSlotLoadsTheSavedChapterWithItsLevelData()
    {
        FirstScene.Boot();
        // The crate was moved before the save; "gone" is saved, then missing from the scene: its record is read past.
        SaveProfile(1, "Chapter 2", "cp2", hp: 4, blood: 1, new TransformData("gone", CrateMoved, Quaternion.identity, Vector3.one),
            new TransformData("crate", CrateMoved, Quaternion.identity, Vector3.one));
        // Reboot restarts the game on the same save folder, so slot 1 is read back from the files
        // SaveProfile just wrote rather than from memory.
        Reboot();
        Transform crate = null;
        RegisterChapter(Vector3.zero, info =>
        {
            // The checkpoint tag "cp2" matches the saved checkpoint tag, and the crate starts at
            // (20, 6, 0), so only a restored record can move it to CrateMoved (24, 9, 0).
            info.SceneTag = 2;
            Checkpoint("cp2", new Vector3(12f, 0f, 0f));
            crate = new GameObject("crate").transform;
            crate.position = new Vector3(20f, 6f, 0f);
            crate.gameObject.AddComponent<SerilizeTransformScript>().serializationTag = "crate";
        }, "Chapter 2");
        int errors = Engine.ExceptionCount;

        OpenSlot(1);
        Assert.False(SlotIsEmpty(1));
        Assert.Equal("Chapter 2", SlotTexts(1)[0]);        // read back by PopulateProfiles
        Press("DownArrow", 30); Press("Return");
        RunUntil(() => GameControl.Instance.ViewMode == GUIControl.GameViewMode.InGameFree);

        Assert.Equal(1, GameControl.Instance.ProfileIndex);
        Assert.True(SceneManager.GetSceneByName("Chapter 2").isLoaded);
        var cp = UnityEngine.Object.FindObjectsOfType<LevelCheckpointSystemHub>().Single(c => c.CheckpointTag == "cp2");
        // HP 4 and blood 1 come from SaveProfile's level file; they reach the checkpoint first and
        // then the new player.
        Assert.Equal(4, cp.CurrentPlayerHP);
        Assert.Equal(1, cp.ChildRespawnPoint.CurrentCondition.CurrentBlood);
        Assert.True(cp.ChildRespawnPoint.AlreadyTaken);
        AssertPlacedAt(cp.transform.position);
        Assert.Equal(4, GameControl.Instance.Player.PlayerHealth.currentHealth);
        Assert.Equal(1, GameControl.Instance.Player.BloodManager.CurrentBlood);
        Assert.Equal(CrateMoved, crate.position);
        // After continuing, LoadWriteBlock must be false again.
        Assert.False(DataPersistanceManager.Instance.LoadWriteBlock);
        Assert.Equal(errors, Engine.ExceptionCount);
    }
    static readonly Vector3 Entry = new Vector3(5f, 0f, 0f), CrateMoved = new Vector3(24f, 9f, 0f);

    [Fact]
    public void DeleteProfileAsksAndYesDeletesTheFilesWhileNoKeepsThem()
    {
        FirstScene.Boot();
        SaveProfile(2, "Chapter 2", "cp2", hp: 4, blood: 1);
        Reboot();
        // A slot's data is two files: ProfileN.bws and "<chapter>_profileN.dbq" for its current
        // chapter.
        string[] files = { "Profile2.bws", "Chapter 2_profile2.dbq" };

        Keys("S", "Return");                                // START GAME: the slot list
        Keys("Q");                                          // no slot's panel is open: nothing happens
        Assert.False(ConfirmationShown());

        OpenSlot(2, fromMainMenu: false);
        Keys("Q");
        Assert.True(ConfirmationShown());
        Keys("A", "Return");                                // No
        Assert.False(ConfirmationShown());
        // Answering No leaves both files on disk and the slot shown as used.
        Assert.All(files, f => Assert.True(File.Exists(Path.Combine(DataPath, f))));
        Assert.False(SlotIsEmpty(2));

        Keys("Return", "Q");                                // the slot is selected again: open it and ask
        Keys("D", "Return");                                // Yes
        Assert.All(files, f => Assert.False(File.Exists(Path.Combine(DataPath, f))));
        Assert.True(SlotIsEmpty(2));
        Assert.True(GameControl.Instance.AllProfiles[2].EmptySlot);
        // The cleared slot keeps its ID, so the next save still writes to Profile2.bws and not to
        // another slot's file.
        Assert.Equal(2, GameControl.Instance.AllProfiles[2].ProfileID);    // its next save is Profile2.bws again
        // The cleared profile gets a full skill list, as long as a fresh slot 0's.
        Assert.Equal(GameControl.Instance.AllProfiles[0].SkillsLevel.Count, GameControl.Instance.AllProfiles[2].SkillsLevel.Count);
    }

    [Fact]
    public void ChapterSelectOffersOnlyUnlockedChaptersAndLoadsTheChosenOneAfresh()
    {
        FirstScene.Boot();
        // Chapter 1 is unlocked before saving so that its lock state is written to Profile0.bws
        // and read back after the reboot.
        GameControl.Instance.AllProfiles[0].GetChapterLock("Chapter 1").Locked = false;
        SaveProfile(0, "Chapter 1", "empty", hp: 4, blood: 1);
        Reboot();
        // The entry checkpoint is at x = -3 and there is no checkpoint named "empty", so landing
        // at -3 shows the chapter was started from its entry.
        RegisterChapter(new Vector3(-3f, 0f, 0f));
        var oldPlayerCount = UnityEngine.Object.FindObjectsOfType<PlayerSystemHub>().Length;

        OpenSlot(0);
        Keys("S", "S", "Return");                           // CHAPTER SELECT
        var texts = ChapterButtons().Select(b => b.GetComponentInChildren<TMP_Text>().text).ToArray();
        // After the first two unlocked chapters, the 12 remaining buttons all read "Locked".
        Assert.Equal(new[] { "Chapter 0", "Chapter 1", "Locked" }, texts.Take(3));
        Assert.Equal(12, texts.Count(t => t == "Locked"));

        // The pointer click is sent straight to the locked button; it must start nothing, and the
        // view stays on the main menu.
        var locked = ChapterButtons()[2];                   // a click on a locked chapter does nothing
        ExecuteEvents.Execute(locked.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        Keys("S");
        Assert.Equal("Chapter 0", EventSystem.current.currentSelectedGameObject.name);
        // Keyboard navigation skips locked buttons, so two presses of S from Chapter 0 go to
        // Chapter 1 and wrap round to Chapter 0.
        Keys("S", "S");                                     // Chapter 1, then past the locked ones back to Chapter 0
        Assert.Equal("Chapter 0", EventSystem.current.currentSelectedGameObject.name);
        Assert.Equal(GUIControl.GameViewMode.MainMenu, GameControl.Instance.ViewMode);
        // While the menu is open the saved level file is still there; only choosing the chapter
        // removes it.
        Assert.True(File.Exists(Path.Combine(DataPath, "Chapter 1_profile0.dbq")));

        Keys("S", "Return");                                // Chapter 1
        RunUntil(() => GameControl.Instance.ViewMode == GUIControl.GameViewMode.InGameFree);
        // Choosing a chapter deletes its level file, so no checkpoint or object state is restored.
        Assert.False(File.Exists(Path.Combine(DataPath, "Chapter 1_profile0.dbq")));
        Assert.True(SceneManager.GetSceneByName("Chapter 1").isLoaded);
        // The chosen chapter adds exactly one player to those that were there before.
        Assert.Equal(oldPlayerCount + 1, UnityEngine.Object.FindObjectsOfType<PlayerSystemHub>().Length);
        AssertPlacedAt(new Vector3(-3f, 0f, 0f));
    }

    [Fact]
    public void SettingsListTheirValuesAndEachChangeReachesSettingsManager()
    {
        FirstScene.Boot();
        // Each SettingsManager event adds its setting's name and new value; resolution is written
        // as "WxH" so it can be compared as text.
        var changes = new List<(string name, object value)>();
        var sm = SettingsManager.instance;
        sm.OnResolutionChanged += v => changes.Add(("Resolution", v.width + "x" + v.height));
        sm.OnFullscreenChanged += v => changes.Add(("Fullscreen", v));
        sm.OnBorderlessChanged += v => changes.Add(("Borderless", v));
        sm.OnVSyncChanged += v => changes.Add(("VSync", v));
        sm.OnBrightnessChanged += v => changes.Add(("Brightness", v));
        sm.OnSfxVolumeChanged += v => changes.Add(("Sfx", v));
        sm.OnMusicVolumeChanged += v => changes.Add(("Music", v));
        sm.OnVoiceVolumeChanged += v => changes.Add(("Voice", v));
        sm.OnLanguageChanged += v => changes.Add(("Language", v));
        sm.OnSubtitlesChanged += v => changes.Add(("Subtitles", v));
        sm.OnTutorialsChanged += v => changes.Add(("Tutorials", v));
        sm.OnVibrationChanged += v => changes.Add(("Vibration", v));
        sm.OnYAxisInvertChanged += v => changes.Add(("InvertY", v));

        Keys("S", "S", "Return");                           // SETTINGS
        Assert.Contains("Screen: SettingsScreenController", FirstScene.Show());
        // Each row: Return (adjust), D (next value), Return (back to selecting), S (next row); D in selecting mode moves to the right column.
        for (int row = 0; row < 8; row++) Keys("Return", "D", "Return", "S");
        // Eight rows of the left column, then five of the right: 13 rows in all, with Language the
        // only one that sends no event, which leaves 12.
        Keys("D");
        for (int row = 0; row < 5; row++) Keys("Return", "D", "Return", "S");

        // A setting can fire more than once; only the last value sent for each name is checked.
        var last = changes.GroupBy(c => c.name).ToDictionary(g => g.Key, g => g.Last().value);
        Assert.Equal("1600x900", last["Resolution"]);
        foreach (var name in new[] { "Fullscreen", "Borderless", "VSync", "Subtitles", "Tutorials", "Vibration", "InvertY" })
            Assert.Equal(true, last[name]);
        foreach (var name in new[] { "Brightness", "Sfx", "Music", "Voice" })
            Assert.Equal(1, last[name]);
        Assert.False(last.ContainsKey("Language"));         // one language: D at the end of the list sends nothing
        Assert.Equal(12, last.Count);
        var labels = FirstScene.Show();
        Assert.Contains("1600 x 900", labels);
        Assert.Contains("On", labels);

        Keys("Escape");                                     // back to the main menu
        Assert.DoesNotContain("SettingsScreenController", FirstScene.Show());
        Assert.Contains("Screen: MainMenuScreenController", FirstScene.Show());
    }

    [Fact]
    public void QuitOnTheMainMenuEndsTheHostLoop()
    {
        // W from no selection picks the last button (QUIT), W again CREDITS, which has no handler; S back to QUIT.
        var input = new StringReader("W\nW\nReturn\nwait 30\nS\nReturn\nwait 30\nshow\n");
        var stdin = Console.In;
        // Program.Main reads its host commands ("wait 30", "show", key names) from Console.In. The
        // original reader is put back in finally so that a failing assertion does not leave later
        // tests reading this script.
        Console.SetIn(input);
        try { Assert.Equal(0, Program.Main(new string[0])); }
        finally { Console.SetIn(stdin); }

        Assert.True(Engine.QuitRequested);
        // Both messages have to be in the log: the game's quit handler and the engine's
        // Application.Quit.
        Assert.Contains("QuitGame (only visible in build)", log);
        Assert.Contains("Application.Quit", log);
    }

    // ---- helpers ----

    // One key pressed for a frame, then time for the menu's animations.
    static void Keys(params string[] names)
    {
        // Each key is held for one frame, and the remaining 30 frames let the menu's transition
        // finish before the next key.
        foreach (var n in names) Press(n, 31);
    }

    // The player is placed (and the camera targets it) a frame after the view turns to free roam; then it falls (no ground).
    static void AssertPlacedAt(Vector3 checkpoint)
    {
        // Two frames cover the one-frame delay between free roam and placing the player.
        Engine.Run(2);
        var player = GameControl.Instance.Player.transform;
        Assert.Equal(checkpoint.x, player.position.x);
        // There is no ground, so the player has begun to fall; up to 0.5 units below the
        // checkpoint's y is accepted.
        Assert.InRange(player.position.y, checkpoint.y - 0.5f, checkpoint.y);
        Assert.Contains(UnityEngine.Object.FindObjectOfType<ProCamera2DController>().CameraTargets, t => t.Target == player);
    }

    /// <summary>
    /// Single throws if no slot button, or more than one, has this ID.
    /// </summary>
    static StartGameScreenButtonController SlotButton(int slot)
        => UnityEngine.Object.FindObjectsOfType<StartGameScreenButtonController>().Single(b => b.ButtonID == slot);
    static bool SlotIsEmpty(int slot) => SlotButton(slot).transform.Find("EmptySlot").gameObject.activeSelf;
    static string[] SlotTexts(int slot) => SlotButton(slot).transform.Find("UsedSlot").GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToArray();
    static bool ConfirmationShown() => FirstScene.Show().Contains("Screen: ConfirmationMessageController");
    static UnityEngine.UI.Button[] ChapterButtons()
        => GameObject.Find("Chapters").GetComponentsInChildren<UnityEngine.UI.Button>();

    // Saves slot `slot` through the game's own DataPersistanceManager: the profile file and, for its chapter, a level file
    // whose checkpoint `checkpointTag` holds the given HP and blood and whose respawn point is taken, after the given records.
    static void SaveProfile(int slot, string chapter, string checkpointTag, int hp, int blood, params SerializationDataBase[] records)
    {
        var profile = GameControl.Instance.AllProfiles[slot];
        profile.CurrentChapterName = chapter;
        profile.CheckpointTag = checkpointTag;
        LevelCheckpointSystemHub cp = null;
        // Engine.Build runs the checkpoint's creation; cp is set inside the delegate and is used
        // after Build returns.
        Engine.Build(() => cp = Checkpoint(checkpointTag, Vector3.zero));
        cp.CurrentPlayerHP = hp;
        cp.ChildRespawnPoint.CurrentCondition.CurrentBlood = blood;
        // AlreadyTaken is set before GetSerializationData is called, so the appended respawn
        // record stores the point as taken.
        cp.ChildRespawnPoint.AlreadyTaken = true;
        DataPersistanceManager.Instance.SaveProfileData(profile);
        // The checkpoint's own respawn record goes after the given records, so it is read last on
        // load.
        DataPersistanceManager.Instance.SaveLevelData(profile, new DataPersistanceManager.LevelSaveData
        { Checkpoint = cp, LevelObjects = records.Append(cp.ChildRespawnPoint.GetSerializationData()).ToList() });
    }

    // The game starts again on the same save folder.
    static void Reboot()
    {
        // Engine.Reset clears the running game; the boot that follows reads the profiles again
        // from the files on disk.
        Engine.Reset();
        FirstScene.Boot();
    }
}
