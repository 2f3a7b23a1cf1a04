// What the test classes share: the keys and frames that drive the game, the menu's new-game keys, a chapter scene as its
// builder makes it (LevelInfo, checkpoints, floor, battle arena), the action wheel, and a listener at the master hub.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GALDEVIO.UI.RadialMenu;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Assets;
using AT = TurnBasedControlComponent.ActionType;

// The engine stand-in keeps one world in static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts on a fresh engine with its own save folder (GAME_DATA_PATH), removed after it.
public abstract class JobTests : IDisposable
{
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-jobs-" + Guid.NewGuid().ToString("N"));

    protected JobTests()
    {
        Engine.Reset();
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
    }

    public virtual void Dispose()
    {
        Engine.Reset();
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
        if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
    }
}

public static class TestSetup
{
    // ---- driving the game ----

    // One key pressed for a frame, then `frames` frames run.
    public static void Press(string key, int frames = 1)
    {
        StandInInput.Press(key);
        Engine.Run(frames);
    }

    // Frames until `done`; returns how many it took.
    public static int RunUntil(Func<bool> done, int max = 1200, Action eachFrame = null)
    {
        for (int i = 0; i < max; i++)
        {
            if (done()) return i;
            Engine.Step();
            eachFrame?.Invoke();
        }
        Assert.True(done(), "timed out; last exception: " + Engine.LastException);
        return max;
    }

    // From the main menu: START GAME (or from its slot list already open), down to profile slot `slot`, open its panel.
    public static void OpenSlot(int slot, bool fromMainMenu = true)
    {
        if (fromMainMenu)
        {
            Press("DownArrow", 30);
            Press("Return", 60);
        }
        for (int i = 0; i < slot; i++) Press("DownArrow", 30);
        Press("Return", 60);
    }

    // Then START GAME on the slot's panel: a new game on an empty slot, continue on a saved one.
    public static void StartOnSlot(int slot = 0)
    {
        OpenSlot(slot);
        Press("DownArrow", 30);
        Press("Return");
    }

    // Boots the first scene and starts a new game on slot 0 through the menu keys: "Chapter 1" loads.
    public static void NewGame()
    {
        FirstScene.Boot();
        StartOnSlot();
    }

    // ---- a chapter scene ----

    // Registers the builder of the chapter scene `name` with what the scene holds: its LevelInfo (scene tag 1, so the CH1
    // localization files; HUD and fighting on; no pre-level screen, no scenery) whose entry checkpoint stands at `entry`,
    // a floor on the "Ground" layer whose top is at y 0, and what `extra` adds (given the LevelInfo, on the level's root).
    public static void RegisterChapter(Vector3 entry, Action<LevelInfo> extra = null, string name = "Chapter 1")
    {
        SceneManager.RegisterBuilder(name, () =>
        {
            var info = new GameObject("LevelInfo").AddComponent<LevelInfo>();
            info.SceneName = name; info.SceneTag = 1;
            info.HudEnabled = true; info.FightingEnabled = true; info.LaunchPreLevelScr = false;
            info.SceneryPrefabs = new SceneryManager.SceneryInfo[0];
            info.EntryCheckPoint = Checkpoint("Entry", entry);
            var floor = new GameObject("Floor") { layer = LayerMask.NameToLayer("Ground") };
            floor.transform.position = new Vector3(0f, -0.5f, 0f);
            floor.AddComponent<BoxCollider2D>().size = new Vector2(400f, 1f);
            extra?.Invoke(info);
        });
    }

    // A checkpoint with its respawn point and the respawn point's trigger area, which the player takes on entering.
    public static LevelCheckpointSystemHub Checkpoint(string tag, Vector3 position)
    {
        var go = new GameObject("Checkpoint " + tag);
        go.transform.position = position;
        var cp = go.AddComponent<LevelCheckpointSystemHub>();
        cp.CheckpointTag = tag;
        var respawn = Obj("RespawnPoint " + tag, go.transform);
        cp.ChildRespawnPoint = respawn.AddComponent<RespawnPointSystemHub>();
        cp.ChildRespawnPoint.serializationTag = "respawn " + tag;
        TriggerArea(respawn.transform);
        return cp;
    }

    // A trigger area under its owner that the player fires on entering (and leaving): the owner hears
    // ObjectEntersOrExitsAreaEvent.
    public static AreaEnterExitTrigger TriggerArea(Transform owner)
    {
        var go = Obj("Area", owner);
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        var area = go.AddComponent<AreaEnterExitTrigger>();
        area.triggeredBy = AreaEnterExitTrigger.TriggeredBy.playerOnly;
        return area;
    }

    // A battle arena with the fewest objects it needs to start when the player walks in: the hub at x with its clock, grid,
    // actor manager, slow control, icons and hints; a NavigationMesh2D of `ways` waypoints W0, W1, ... on the ground 2 apart
    // from x, each linked to the next (in the serialized form the mesh reads); the grid's bounds around them, with room
    // above for thrown dynamite; and the area the player enters by, `areaWidth` wide and centred at areaX. The test adds
    // the actors and their waypoints.
    public static BattleSystemHub Arena(Transform parent, float x, int ways, float areaX, float areaWidth)
    {
        var go = Obj("BattleArena", parent, typeof(Chronos.Timeline));
        go.transform.position = new Vector3(x, 0f, 0f);
        var arena = go.AddComponent<BattleSystemHub>();
        var grid = arena.GridController = go.AddComponent<BattleArenaGridController>();
        var actors = arena.ActorManager = go.AddComponent<BattleArenaActorManager>();
        var slows = arena.SlowControl = go.AddComponent<BattleArenaSlowControl>();
        arena.Icons = go.AddComponent<BattleIconsControl>();
        go.AddComponent<BattleArenaHintHelper>();
        arena.EndType = BattleSystemHub.BattleEndEnum.Elimination;
        arena.Reinforcements = new ReinforcementsPortalSystemHub[0];
        // Set by the arena's editor in the scene ([HideInInspector] fields).
        actors.Battle = slows.BattleArena = grid.Battle = arena;
        slows.DefaultSlows = new List<BattleArenaSlowControl.SlowInfoSerialized>();
        arena.Icons.IconParent = go.transform;

        // A waypoint's left/right keys index its links.
        var nav = arena.NavMesh = Obj("NavMesh", go.transform).AddComponent<NavigationMesh2D>();
        for (int i = 0; i < ways; i++)
            nav.SerializedNodes.Add(new NavigationMesh2D.Waypoint_Serialized { Name = "W" + i, Position = new Vector2(x + 2f * i, 0f), Index = i,
                Left = i == 0 ? -1 : 0, Right = i == ways - 1 ? -1 : (i == 0 ? 0 : 1), Up = -1, Down = -1 });
        for (int i = 0; i < ways - 1; i++)
            nav.SerializedLinks.Add(new NavigationMesh2D.Link_Serialized { FirstPoint = i, SecondPoint = i + 1, ControlPoint = new Vector2(x + 2f * i + 1f, 0f), Overstep = 1.5f, Index = i });
        nav.OnAfterDeserialize();
        grid.BoundsBox = new Bounds(new Vector3(x + ways - 1f, 3f, 0f), new Vector3(2f * ways + 6f, 10f, 1f));
        grid.SpritePrefab = Engine.CreatePrefab("GridSprite", typeof(SpriteRenderer), typeof(LineRenderer));
        grid.SpriteParent = Obj("Grid", go.transform).transform;

        var area = TriggerArea(go.transform);
        area.transform.position = new Vector3(areaX, 1f, 0f);
        area.GetComponent<BoxCollider2D>().size = new Vector2(areaWidth, 3f);
        return arena;
    }

    // ---- the action wheel ----

    public static RadialMenuItem WheelItem(AT type) => UnityEngine.Object.FindObjectsOfType<RadialMenuItem>().FirstOrDefault(i => i.GetRadialMenuItem()?.GetActionType == type);

    public static Vector3 ScreenCentre => new Vector3(Screen.width / 2f, Screen.height / 2f);

    // E opens the wheel; the mouse points from the screen's centre toward the action's item; Space picks it.
    public static void Pick(AT type)
    {
        Press("E");
        RunUntil(() => WheelItem(type) != null, 60);
        Engine.Run(30);
        StandInInput.mousePosition = ScreenCentre + (Vector3)(((Vector2)WheelItem(type).transform.localPosition).normalized * 100f);
        Engine.Run(30);
        Press("Space", 60);
    }

    // ---- a listener ----

    // Under the master hub: records the events the jobs end with (what the HUD and other screens hear) and their contexts.
    public class Probe : MyBehaviour
    {
        public readonly List<(string name, EventContextBase context)> Heard = new List<(string, EventContextBase)>();
        void Add<T>() where T : EventBase => Subscribe<T>(c => Heard.Add((typeof(T).Name, c)));
        protected override void SubscribeForEvents()
        {
            base.SubscribeForEvents();
            Add<UpdateAPEvent>(); Add<ActionConfirmedEvent>(); Add<UpdateMovementApCostEvent>(); Add<TurnEndsEvent>(); Add<ActorChangesEvent>();
            Add<EnemyActionInitializedEvent>(); Add<ShowSummaryScreenEvent>(); Add<BattleArenaClearedEvent>(); Add<BattleEndsEvent>();
            Add<UpdateSkillDataEvent>(); Add<OnMementoInspectedEvent>(); Add<OnMoneyValueChangedEvent>();
            Add<BountyBoardCloseEvent>(); Add<NoticeAcceptedEvent>(); Add<DialogueEndsEvent>(); Add<CutsceneEndsEvent>();
            Add<CinematicEndsEvent>(); Add<SpriteCutsceneEndsEvent>(); Add<CreateSpeechBubbleEvent>(); Add<ObjectiveCompleteEvent>();
        }
        public IEnumerable<string> Names => Heard.Select(h => h.name);
        public int Count(string evt) => Heard.Count(h => h.name == evt);
        public IEnumerable<T> Of<T>(string evt) where T : EventContextBase => Heard.Where(h => h.name == evt).Select(h => (T)h.context);
    }

    public static Probe Listen()
    {
        var probe = Obj("Probe", GameObject.FindGameObjectWithTag("MasterSystemHub").transform).AddComponent<Probe>();
        Engine.Step();
        return probe;
    }
}
