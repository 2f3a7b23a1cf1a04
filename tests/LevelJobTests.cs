// Levels, saving and dying (the first load and the restore on continue are MenuJobTests' new game and continue): each test
// boots the first scene, registers the chapter scenes it loads (the fewest objects a scene would hold: LevelInfo with its
// entry checkpoint, checkpoints with respawn points and trigger areas) and drives the game from the player's input or the
// trigger that starts the job.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static TestSetup;

public class LevelJobTests : JobTests
{
    readonly int errors = Engine.ExceptionCount; // the engine counts exceptions for the whole run

    // ---- a chapter scene ----
    class Chapter
    {
        public LevelInfo Info;
        public LevelCheckpointSystemHub Entry, Mid;
    }

    static readonly Vector3 EntryPos = new Vector3(5f, 0f, 0f), MidPos = new Vector3(40f, 0f, 0f);

    // Registers a builder for the chapter: LevelInfo, the entry checkpoint and a second checkpoint, each with its respawn
    // point and the respawn point's trigger area.
    static Chapter Register(string name, Action<Chapter> extra = null)
    {
        var ch = new Chapter();
        RegisterChapter(EntryPos, info =>
        {
            ch.Info = info;
            ch.Entry = info.EntryCheckPoint;
            ch.Mid = Checkpoint("Mid", MidPos);
            extra?.Invoke(ch);
        }, name);
        return ch;
    }

    // ---- driving the game ----
    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 0.1f, $"expected {expected}, was {actual}");

    static GameControl Game => GameControl.Instance;
    static GUIControl.GameViewMode View => Game.ViewMode;

    // Until a chapter is loaded and played by a player other than `old` (off its parking place), then a few frames for
    // the physics to settle (the entry checkpoint is taken).
    static void WaitInLevel(PlayerSystemHub old = null)
    {
        RunUntil(() => View == GUIControl.GameViewMode.InGameFree && Game.InfoAboutCurrentLevel != null && Game.Player != null
            && Game.Player != old && Game.Player.transform.position.x < 500f, 1200);
        Engine.Run(30);
    }

    // Keyboard choice on the open screen: the arrow key until the named button is selected, then Return.
    static void Choose(string button, string key = "DownArrow")
    {
        for (int i = 0; i < 12 && Selected != button; i++) Press(key, 2);
        Assert.Equal(button, Selected);
        Press("Return");
    }
    static string Selected => UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject?.name;

    // Boots the first scene and starts a game on slot 0 into Chapter 1.
    static Chapter Play(Action<Chapter> extra = null)
    {
        var ch = Register("Chapter 1", extra);
        NewGame();
        WaitInLevel();
        return ch;
    }

    // A NextLevelTrigger (area entry) with its trigger area at pos.
    static void NextLevel(Vector3 pos)
    {
        var go = new GameObject("NextLevelTrigger");
        go.transform.position = pos;
        go.AddComponent<NextLevelTrigger>().LevelLoadCondition = NextLevelTrigger.TriggerType.AreaEnter;
        TriggerArea(go.transform);
    }
    static readonly Vector3 ExitPos = new Vector3(80f, 0f, 0f);

    static void Teleport(Vector3 pos, int frames = 5) { Game.Player.transform.position = pos; Engine.Run(frames); }

    // ---- the next level ----
    [Fact]
    public void NextLevelTriggerUnlocksSavesAndLoadsSuccessorAndLastChapterGoesToMenu()
    {
        var town = Register("DriftwoodTown", c => NextLevel(ExitPos));
        Play(c => NextLevel(ExitPos));
        Assert.True(Game.CurrentProfile.GetChapterLock("DriftwoodTown").Locked);

        Teleport(ExitPos);
        RunUntil(() => Game.InfoAboutCurrentLevel == town.Info && View == GUIControl.GameViewMode.InGameFree);
        Assert.False(SceneManager.GetSceneByName("Chapter 1").isLoaded);
        Assert.False(Game.CurrentProfile.GetChapterLock("DriftwoodTown").Locked);
        var profile = ES2Reader.Create("Profile0.bws");
        Assert.False(profile.Read<bool>("DriftwoodTown"));
        Assert.Equal("DriftwoodTown", profile.Read<string>("chapter"));    // continuing starts the new chapter
        Near(EntryPos, Game.Player.transform.position);

        // A table whose last entry leads to "<main_menu>": finishing it exits to the menu.
        Game.ChapterTable.First(c => c.CurrentChapter == "DriftwoodTown").SuccessorChapter = "<main_menu>";
        Teleport(ExitPos);
        RunUntil(() => View == GUIControl.GameViewMode.MainMenu, 1200);
        Engine.Run(30);
        Assert.False(SceneManager.GetSceneByName("DriftwoodTown").isLoaded);
        Assert.True(Game.Player == null);
        Assert.Contains("MainMenuScreenController", FirstScene.Show());
        Assert.Equal(errors, Engine.ExceptionCount);
    }

    // A serialized level object: a crate whose transform is saved at checkpoints.
    static Transform Crate(string tag, Vector3 pos)
    {
        var go = new GameObject(tag);
        go.transform.position = pos;
        go.AddComponent<SerilizeTransformScript>().serializationTag = tag;
        return go.transform;
    }
    static readonly Vector3 CratePos = new Vector3(20f, 6f, 0f), CrateMoved = new Vector3(24f, 9f, 0f);

    // ---- checkpoints ----
    [Fact]
    public void EnteringRespawnPointTakesCheckpointAndWritesProfileAndLevelFiles()
    {
        Transform crate = null;
        var ch = Play(c => crate = Crate("crate", CratePos));
        Assert.True(ch.Entry.ChildRespawnPoint.AlreadyTaken); // the player starts inside the entry checkpoint
        Game.Player.PlayerHealth.currentHealth = 7;
        Game.Player.BloodManager.CurrentBlood = 2;
        crate.position = CrateMoved;

        Teleport(MidPos, 40);

        Assert.True(ch.Mid.ChildRespawnPoint.AlreadyTaken);
        Assert.Equal(7, ch.Mid.CurrentPlayerHP);
        var profile = ES2Reader.Create("Profile0.bws");
        Assert.Equal("Chapter 1", profile.Read<string>("chapter"));
        Assert.Equal("Mid", profile.Read<string>("checkpoint_tag"));
        var level = ES2Reader.Create("Chapter 1_profile0.dbq");
        Assert.Equal(DataPersistanceManager.Version, level.Read<int>());
        Assert.Equal(7, level.Read<int>());
        Assert.Equal(2, level.Read<int>());
        Assert.Equal(ch.Mid.ChildRespawnPoint.CurrentCondition.CurrentDynamiteCount, level.Read<int>());
        Assert.Equal(ch.Mid.ChildRespawnPoint.CurrentCondition.CurrentPotionCount, level.Read<int>());
        var records = new Dictionary<string, object>();
        for (int n = level.Read<int>(), i = 0; i < n; i++)
        {
            string tag = level.Read<string>();
            if (level.Read<int>() == (int)LoadSave.SerializationTypeEnum.RespawnPoint) records[tag] = level.Read<bool>();
            else { records[tag] = level.Read<Vector3>(); level.Read<Quaternion>(); level.Read<Vector3>(); }
        }
        Assert.Equal(3, records.Count);
        Assert.Equal(true, records["respawn Entry"]);
        Assert.Equal(true, records["respawn Mid"]);
        Assert.Equal(CrateMoved, records["crate"]);
        Assert.Equal(errors, Engine.ExceptionCount);
    }

    // ---- the full death ----
    [Fact]
    public void FullDeathShowsTheDefeatScreenWhoseRetryReloadsFromTheCheckpoint()
    {
        Play();
        Teleport(MidPos, 40);

        // Full death (the small death is FreeRoamJobTests' bear-trap test): the defeat screen; Retry reloads the chapter from
        // the checkpoint with a new player.
        var player = Game.Player;
        Game.Player.PlayerHealth.Damage(100, Game.Player.transform.position);
        RunUntil(() => FirstScene.Show().Contains("DefeatScreenController"), 300);
        Engine.Run(30);
        Choose("Retry", "RightArrow");
        WaitInLevel(player);
        Assert.True(player == null);
        Near(MidPos, Game.Player.transform.position);
        Assert.Equal(errors, Engine.ExceptionCount);
    }

    // ---- the pause menu ----
    [Fact]
    public void EscapeOpensPauseMenuAndEscapeAgainResumes()
    {
        Play();

        Press("Escape", 20);
        Assert.Equal(GUIControl.GameViewMode.PauseMenu, View);
        Assert.Contains("PauseScreenController", FirstScene.Show());
        Assert.Contains("Restart from checkpoint", FirstScene.Show());

        Press("Escape", 20);
        Assert.Equal(GUIControl.GameViewMode.InGameFree, View);
        Assert.DoesNotContain("PauseScreenController", FirstScene.Show());
        Assert.Equal(errors, Engine.ExceptionCount);
    }

    // ---- restarting ----
    [Fact]
    public void RestartFromCheckpointKeepsLevelDataAndRestartLevelDeletesIt()
    {
        var ch = Play();
        Teleport(MidPos, 40);

        var player = Game.Player;
        Press("Escape", 20);
        Choose("RestartFromCheckpoint");
        WaitInLevel(player);
        Assert.True(player == null);
        Near(MidPos, Game.Player.transform.position);
        Assert.True(ch.Mid.ChildRespawnPoint.AlreadyTaken);

        player = Game.Player;
        Press("Escape", 20);
        Choose("RestartLevel");
        RunUntil(() => !ES2.Exists("Chapter 1_profile0.dbq"), 60);
        WaitInLevel(player);
        Assert.True(player == null);
        Near(EntryPos, Game.Player.transform.position);
        Assert.False(ch.Mid.ChildRespawnPoint.AlreadyTaken);
        Assert.Equal(errors, Engine.ExceptionCount);
    }

    // ---- exiting to the menu ----
    [Fact]
    public void ExitToMainMenuUnloadsChapterDestroysPlayerAndShowsMenu()
    {
        Play();
        var player = Game.Player;
        var menuMusic = GameObject.Find("MainMenuMusic").GetComponent<AudioSource>();
        menuMusic.Stop();

        Press("Escape", 20);
        Choose("ExitToMainMenu");
        RunUntil(() => View == GUIControl.GameViewMode.MainMenu, 1200);
        Engine.Run(30);

        Assert.False(SceneManager.GetSceneByName("Chapter 1").isLoaded);
        Assert.True(player == null && Game.Player == null);
        Assert.True(menuMusic.isPlaying);
        Assert.Contains("MainMenuScreenController", FirstScene.Show());
        Assert.Equal(errors, Engine.ExceptionCount);
    }

    // ---- the rule continuing rests on: a record whose object is gone is read past by its type ----
    [Fact]
    public void LevelDataReadsPastRecordsOfEveryTypeWithNoObject()
    {
        var ch = Play();
        T Raw<T>(string tag) where T : SerializationDataBase
        {
            var d = (T)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(T));
            d.SerializableTag = tag;
            return d;
        }
        var arena = new BattleArenaData("arena") { ArenaCleared = true };
        arena.ReinforcedActors.Add(new BattleArenaData.ReinforcedActorsInfo { PortalIndex = 1, EnemyIndex = 2, Position = Vector2.one });
        arena.StandardActors.Add(new BattleArenaData.ReinforcedActorsInfo { EnemyIndex = 3, Position = Vector2.up });
        var chest = Raw<ChestData>("chest"); chest.CurrentState = 2; chest.ShouldRespawn = true;
        var cart = Raw<TransportObjectData>("cart"); cart.Moved = true; cart.ObjectCount = 2; cart.ObjectPositions = new[] { Vector3.one, Vector3.up };
        var missing = new List<SerializationDataBase>
        {
            new SerializationDataBase("base"), arena, new BearTrapData("trap"), chest, new CoverData("cover"), new ElevatorData("lift"),
            new RespawnPointData("respawn", true), new ShootableObjectData("bottle"), new TransformData("crate", Vector3.one, Quaternion.identity, Vector3.one),
            cart, new TrapBasicData("wire"), new TriggerData("trigger", true),
        };
        Assert.Equal(Enumerable.Range(0, 12), missing.Select(d => d.TypeEnum));
        missing.Add(new RespawnPointData("respawn Mid", true)); // the one record with an object, last
        var dpm = DataPersistanceManager.Instance;
        dpm.SaveLevelData(Game.CurrentProfile, new DataPersistanceManager.LevelSaveData { LevelObjects = missing, Checkpoint = ch.Mid });
        ch.Mid.ChildRespawnPoint.AlreadyTaken = false;

        dpm.LoadLevelData(Game.CurrentProfile);

        Assert.True(ch.Mid.ChildRespawnPoint.AlreadyTaken);
        Assert.Equal(errors, Engine.ExceptionCount);
    }
}
