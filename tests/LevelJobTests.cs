// Jobs 8-15 (levels, loading, saving, dying): each test boots the first scene, registers the chapter scenes it loads
// (the fewest objects a scene would hold: LevelInfo with its entry checkpoint, checkpoints with respawn points and
// trigger areas) and drives the game from the player's input or the trigger that starts the job.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GALDEVIO.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Assets;

public class LevelJobTests : IDisposable
{
    readonly string data = Path.Combine(Path.GetTempPath(), "level-jobs-" + Guid.NewGuid().ToString("N"));

    readonly int errors; // the engine counts exceptions for the whole run
    public LevelJobTests()
    {
        Engine.Reset();
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", data);
        errors = Engine.ExceptionCount;
    }

    public void Dispose()
    {
        Engine.Reset();
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
        try { Directory.Delete(data, true); } catch (IOException) { }
    }

    // ---- a chapter scene ----
    class Chapter
    {
        public LevelInfo Info;
        public LevelCheckpointSystemHub Entry, Mid;
        public AudioClip Music;
    }

    static readonly Vector3 EntryPos = new Vector3(5f, 2f, 0f), MidPos = new Vector3(40f, 2f, 0f);

    // Registers a builder for the chapter: LevelInfo, the entry checkpoint and a second checkpoint, each with its respawn
    // point and the respawn point's trigger area (AreaEnterExitTrigger with a trigger collider).
    static Chapter Register(string name, Action<Chapter> extra = null)
    {
        var ch = new Chapter();
        SceneManager.RegisterBuilder(name, () =>
        {
            var level = new GameObject("LevelInfo");
            ch.Info = level.AddComponent<LevelInfo>();
            ch.Info.SceneName = name; ch.Info.SceneTag = 1;
            ch.Info.HudEnabled = true; ch.Info.LaunchPreLevelScr = false;
            ch.Music = ch.Info.MusicClip = Clip(name + " music");
            ch.Info.SceneryPrefabs = new[] { new SceneryManager.SceneryInfo { Tag = "default", SceneryObject = Engine.CreatePrefab(name + " sky") } };
            ch.Entry = ch.Info.EntryCheckPoint = Checkpoint("Entry", EntryPos);
            ch.Mid = Checkpoint("Mid", MidPos);
            var ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("Ground") };
            ground.transform.position = new Vector3(0f, EntryPos.y - 0.5f, 0f);
            ground.AddComponent<BoxCollider2D>().size = new Vector2(400f, 1f);
            extra?.Invoke(ch);
        });
        return ch;
    }

    static LevelCheckpointSystemHub Checkpoint(string tag, Vector3 pos)
    {
        var cp = new GameObject("Checkpoint " + tag);
        cp.transform.position = pos;
        var hub = cp.AddComponent<LevelCheckpointSystemHub>();
        hub.CheckpointTag = tag;
        var rp = new GameObject("RespawnPoint " + tag);
        rp.transform.SetParent(cp.transform, false);
        hub.ChildRespawnPoint = rp.AddComponent<RespawnPointSystemHub>();
        hub.ChildRespawnPoint.serializationTag = "respawn " + tag;
        Area(rp.transform);
        return hub;
    }

    // A trigger area the player fires on entering, as the respawn point's or next-level trigger's child.
    static AreaEnterExitTrigger Area(Transform parent)
    {
        var go = new GameObject("Area");
        go.transform.SetParent(parent, false);
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        var area = go.AddComponent<AreaEnterExitTrigger>();
        area.triggeredBy = AreaEnterExitTrigger.TriggeredBy.playerOnly;
        return area;
    }

    // ---- driving the game ----
    static void Press(string key, int frames = 1) { StandInInput.Press(key); Engine.Run(frames); }

    static int RunUntil(Func<bool> done, int max = 1200, Action eachFrame = null)
    {
        for (int i = 0; i < max; i++)
        {
            if (done()) return i;
            Engine.Step();
            eachFrame?.Invoke();
        }
        Assert.Fail("timed out");
        return max;
    }

    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 0.1f, $"expected {expected}, was {actual}");

    static GameControl Game => GameControl.Instance;
    static GUIControl.GameViewMode View => Game.ViewMode;

    // Main menu: Start game, profile slot 0, Start game (new game on an empty slot, continue on a saved one).
    static void StartOnSlot0()
    {
        Press("DownArrow"); Press("Return", 60);
        Press("Return", 60);
        Press("DownArrow", 5); Press("Return");
    }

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
        FirstScene.Boot();
        StartOnSlot0();
        WaitInLevel();
        return ch;
    }

    // A NextLevelTrigger (area entry) with its trigger area at pos.
    static void NextLevel(Vector3 pos)
    {
        var go = new GameObject("NextLevelTrigger");
        go.transform.position = pos;
        go.AddComponent<NextLevelTrigger>().LevelLoadCondition = NextLevelTrigger.TriggerType.AreaEnter;
        Area(go.transform);
    }
    static readonly Vector3 ExitPos = new Vector3(80f, 2f, 0f);

    static void Teleport(Vector3 pos, int frames = 5) { Game.Player.transform.position = pos; Engine.Run(frames); }

    // ---- job 8 ----
    [Fact]
    public void NewGameLoadsChapterThroughLoadingScreenAndPlacesPlayerAtEntry()
    {
        var ch = Register("Chapter 1");
        FirstScene.Boot();
        StartOnSlot0();
        var loading = UnityEngine.Object.FindObjectOfType<LoadingScreenController>().GetComponent<CanvasGroup>();
        var fader = GameObject.Find("FaderImg").GetComponent<CanvasGroup>();
        bool fadedOut = false, loadingShown = false;
        RunUntil(() => SceneManager.GetSceneByName("Chapter 1").isLoaded, 1200, () =>
        {
            fadedOut |= fader.alpha == 1f && !loadingShown;
            loadingShown |= View == GUIControl.GameViewMode.LoadingScreen && loading.alpha == 1f;
        });

        WaitInLevel();
        Engine.Run(10);

        Assert.True(fadedOut && loadingShown);
        Assert.Equal(0f, loading.alpha);
        Assert.Equal(0f, fader.alpha);
        Assert.True(SceneManager.GetSceneByName(FirstScene.Name).isLoaded); // additive: the first scene stays
        Assert.Equal("Chapter 1", ch.Info.gameObject.scene.name);
        Assert.Equal(ch.Info, Game.InfoAboutCurrentLevel);
        Near(EntryPos, Game.Player.transform.position);
        Near(new Vector3(EntryPos.x, EntryPos.y, -20f), Camera.main.transform.position);
        var music = GameObject.Find("LevelMusic").GetComponent<AudioSource>();
        Assert.True(music.clip == ch.Music && music.isPlaying);
        Assert.Equal(1f, GameObject.Find("MainHUD").GetComponent<CanvasGroup>().alpha);
        var sky = SceneryManager.Singleton.SceneryObjects.Single().SceneryObject;
        Assert.True(sky.activeSelf);
        Assert.Equal(Camera.main.transform, sky.transform.parent);
        Assert.Equal(errors, Engine.ExceptionCount);
    }

    // ---- job 9 ----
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

    // ---- job 10 ----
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

    // ---- job 11 ----
    [Fact]
    public void ContinuingRestoresSavedCheckpointPlayerStateAndLevelObjects()
    {
        bool firstRun = true;
        var crates = new Dictionary<string, Transform>();
        Action<Chapter> crateBuilder = c =>
        {
            if (firstRun) crates["gone"] = Crate("gone", CratePos); // saved, then missing from the scene: its record is skipped
            crates["crate"] = Crate("crate", CratePos);
        };
        Play(crateBuilder);
        Game.Player.PlayerHealth.currentHealth = 6;
        Game.Player.BloodManager.CurrentBlood = 1;
        crates["crate"].position = CrateMoved;
        Teleport(MidPos, 40);
        Assert.True(ES2.Exists("Chapter 1_profile0.dbq"));

        // A new run of the game: the slot now holds Chapter 1; continuing loads it with its level data.
        Engine.Reset();
        firstRun = false;
        var ch = Play(crateBuilder);

        Near(MidPos, Game.Player.transform.position);
        Assert.Equal(6, Game.Player.PlayerHealth.currentHealth);
        Assert.Equal(1, Game.Player.BloodManager.CurrentBlood);
        Assert.True(ch.Entry.ChildRespawnPoint.AlreadyTaken);
        Assert.True(ch.Mid.ChildRespawnPoint.AlreadyTaken);
        Near(CrateMoved, crates["crate"].position);
        Assert.False(DataPersistanceManager.Instance.LoadWriteBlock);
        Assert.Equal(errors, Engine.ExceptionCount);
    }

    // ---- job 12 ----
    [Fact]
    public void SmallDeathRespawnsAtCheckpointAndFullDeathShowsDefeatScreenWhoseRetryReloads()
    {
        Play(c =>
        {
            var pit = new GameObject("Pit");
            pit.transform.position = PitPos;
            pit.AddComponent<TouchKillerSystemHub>(); // spikes: a touch is a small death
            Area(pit.transform);
        });
        Teleport(MidPos, 40);

        // Small death: the player falls into a pit; after RespawnDelay it is back at the checkpoint's respawn point.
        Teleport(PitPos, 2);
        Assert.True(Game.Player.PlayerHealth.currentHealth <= 0);
        int frames = RunUntil(() => (Game.Player.transform.position - MidPos).magnitude < 0.5f, 300);
        Assert.InRange(frames, (int)(Game.RespawnDelay * 60) - 5, (int)(Game.RespawnDelay * 60) + 5);
        Engine.Run(30);
        Assert.True(Game.Player.PlayerHealth.currentHealth > 0);

        // Full death: the defeat screen; Retry reloads the chapter from the checkpoint with a new player.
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
    static readonly Vector3 PitPos = new Vector3(60f, 2f, 0f);

    // ---- job 13 ----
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

    // ---- job 14 ----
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

    // ---- job 15 ----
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

    // ---- the rule job 11 rests on: a record whose object is gone is read past by its type ----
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
