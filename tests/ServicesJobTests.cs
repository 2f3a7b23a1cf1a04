// Services: Steam stats and achievements, audio, camera, time control. Each test boots the first scene with
// Chapter 1 (the fewest objects a scene holds: LevelInfo, entry checkpoint, ground, and what the job needs), then drives
// the job from the player's input or from the player stepping into the area that starts it. The language at boot is
// StartJobTests' boot test; the heatmap event on respawn is FreeRoamJobTests' bear-trap test.
using System;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using Facepunch.Steamworks;
using UnityEngine;
using Xunit;
using static TestSetup;
using static Assets;
using Object = UnityEngine.Object;
using AT = TurnBasedControlComponent.ActionType;

public class ServicesJobTests : JobTests
{
    // ---- the chapter ----
    static readonly Vector3 Entry = new Vector3(0f, 1f, 0f);

    // Chapter 1 with its music, and what `extra` adds under the level.
    static void RegisterChapter(AudioClip music, Action<Transform> extra = null) => TestSetup.RegisterChapter(Entry, info =>
    {
        info.MusicClip = music;
        extra?.Invoke(info.transform);
    });

    // An object with the component T and a child trigger area the player fires (AreaEnterExitTrigger), at x on the ground.
    static T Area<T>(Transform level, float x, bool onExit = true) where T : Component
    {
        var go = Obj(typeof(T).Name, level);
        go.transform.position = new Vector3(x, 1f, 0f);
        var t = go.AddComponent<T>();
        TriggerArea(go.transform).triggerOnExit = onExit;
        return t;
    }

    // A battle arena at x: the player's waypoint, then one per enemy (1 HP, 2 blood, a head hitbox), and its music.
    static BattleSystemHub Arena(Transform level, float x, AudioClip music, int enemies = 1)
    {
        var battle = TestSetup.Arena(level, x, enemies + 1, x, 1f);
        battle.BattleMusicClip = music;
        for (int i = 0; i <= enemies; i++)
            battle.ActorManager.Actors.Add(new BattleArenaActorManager.ActorStartPos { Act = i == 0 ? null : Enemy(battle.transform, x + 2f * i), WaypointName = "W" + i });
        return battle;
    }

    static EnemyActor Enemy(Transform arena, float x)
    {
        var go = Obj("Enemy", arena, typeof(Chronos.Timeline));
        go.transform.position = new Vector3(x, 1f, 0f);
        go.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 1.8f);
        go.AddComponent<TBEnemySystemHub>();
        var health = go.AddComponent<Health>();
        health.maxHealth = health.currentHealth = 1;
        var enemy = go.AddComponent<EnemyActor>();
        enemy.Affiliation = Actor.Factions.Enemy;
        enemy.Behaviour = ScriptableObject.CreateInstance<BehaviourTreeScriptableObject>();
        BehaviourTreeScriptableObject.TreeVariable Var(string n, NodeBase.VarTypes t) => new BehaviourTreeScriptableObject.TreeVariable { DefaultVariable = true, VarName = n, VariableType = t };
        enemy.Behaviour.Variables = new List<BehaviourTreeScriptableObject.TreeVariable>
            { Var("MoveSpeed", NodeBase.VarTypes.Int), Var("Range", NodeBase.VarTypes.Float), Var("MinRange", NodeBase.VarTypes.Float), Var("MaxAPCount", NodeBase.VarTypes.Int) };
        enemy.MovementController = go.AddComponent<EnemyMovementController>();
        enemy.MovementController.Actor = enemy;
        enemy.MovementController.Controller = go.AddComponent<Prime31.CharacterController2D>();
        Obj("Head", go.transform, typeof(Spine.Unity.BoundingBoxFollower), typeof(HeadshotReciever));
        return enemy;
    }

    // ---- driving the game ----
    static GameControl Game => GameControl.Instance;
    static PlayerSystemHub Player => Game.Player;

    static void WaitInLevel() => RunUntil(() => Game != null && Game.Player != null && Game.InfoAboutCurrentLevel != null
        && Game.ViewMode == GUIControl.GameViewMode.InGameFree);

    // A click on the named button of the open screen.
    static void Click(string button)
    {
        Array.Find(Object.FindObjectsOfType<UnityEngine.UI.Button>(), b => b.name == button && b.gameObject.activeInHierarchy).onClick.Invoke();
        Engine.Step();
    }

    // The player steps to x (the trigger areas fire as its collider enters and leaves them).
    static void StepTo(float x, int frames = 10)
    {
        Player.transform.position = new Vector3(x, 1f, 0f);
        Engine.Run(frames);
    }

    // The player steps into the arena; the battle starts and, after its title, the player's turn.
    static void EnterBattle(BattleSystemHub arena)
    {
        StepTo(arena.transform.position.x);
        RunUntil(() => arena.SubscribedToBattle && BattleArenaInputController.Instance.ArenaState == BattleArenaInputController.BattleArenaGUIState.NoActionSelected, 600);
    }

    // Space again confirms the picked action.
    static void PickAndConfirm(AT type) { Pick(type); Press("Space", 60); }

    // ---- Steam ----
    [Fact]
    public void SteamStatsAndAchievementsFollowThePlay()
    {
        BattleSystemHub arena = null;
        RegisterChapter(Clip("Chapter music"), level =>
        {
            Area<SetAchievementOnAreaEnter>(level, 10f).AchievementID = "frontier";
            Area<AddTagTrigger>(level, 20f).TagsToAdd = new List<string> { "sullivan_resolved", "ramirez_resolved", "Sullivan_alive", "Ramirez_alive" };
            arena = Arena(level, 40f, Clip("Battle music"), 2);
        });
        NewGame();
        WaitInLevel();
        int errors = Engine.ExceptionCount;
        Engine.Run(10);

        // The first scene's SteamClient has brought up Steam's client for the game's app; the tracker is online.
        var steam = Client.Instance;
        Assert.Equal(SteamClient.ClientStatus.Online, AchievementTracker.Instance.Status);

        // Entering the area sets its achievement; leaving it clears it.
        StepTo(10f);
        Assert.True(steam.Achievements.Find("frontier").State);
        StepTo(20f);
        Assert.False(steam.Achievements.Find("frontier").State);

        // The tags added at 20 are mapped to achievements on CheckProfileForAchievmentsEvent.
        Assert.True(steam.Achievements.Find("sullivan_settled").State);
        Assert.True(steam.Achievements.Find("ramirez_settled").State);
        Assert.True(steam.Achievements.Find("both_alive").State);
        Assert.Null(steam.Achievements.Find("both_dead"));
        Assert.Null(steam.Achievements.Find("the_end"));

        // In the arena the player picks Bloodsuck on the action wheel and confirms it: a kill, blood and melee damage.
        EnterBattle(arena);
        var enemy = (EnemyActor)arena.ActorManager[1];
        PickAndConfirm(AT.Bloodsuck);
        Assert.False(enemy.Alive);
        Assert.Equal(1, steam.Stats.GetInt("total_kills"));
        Assert.Equal(2, steam.Stats.GetInt("blood_sucked"));
        Assert.Equal(1, steam.Stats.GetInt("blood_suck_count"));
        Assert.Equal(1, steam.Stats.GetInt("melee_damage_cum"));

        // A shot of the player's hits the second enemy's head hitbox (what the bullet calls on it): a headshot kill.
        var outlaw = (EnemyActor)arena.ActorManager[2];
        outlaw.GetComponentInChildren<HeadshotReciever>().OnShotHit(1, Player.transform.position, Ammo.DamageType.PrimaryWeapon);
        Engine.Run(2);
        Assert.False(outlaw.Alive);
        Assert.Equal(2, steam.Stats.GetInt("total_kills"));
        Assert.Equal(1, steam.Stats.GetInt("headshot_kill_count"));

        // A full death in the arena counts a death and an arena death.
        Player.PlayerHealth.Damage(100, enemy.transform.position);
        Engine.Run(2);
        Assert.Equal(1, steam.Stats.GetInt("death_count"));
        Assert.Equal(1, steam.Stats.GetInt("arena_death_count"));
        Assert.Equal(errors, Engine.ExceptionCount);
    }

    // ---- audio ----
    [Fact]
    public void MusicFollowsMenuLevelBattleAndCutscene()
    {
        var music = Clip("Chapter music", 90f);
        var battleMusic = Clip("Battle music", 60f);
        BattleSystemHub arena = null;
        RegisterChapter(music, level =>
        {
            Area<CutsceneTriggerSystemHub>(level, 10f, onExit: false).CutsceneToPlay = Video("Cutscene", 2.0);
            arena = Arena(level, 40f, battleMusic);
        });
        FirstScene.Boot();
        var sound = SoundMasterControl.Instance;
        Assert.Same(sound.MainMenuMusicSnapshot, sound.MusicMixer.activeSnapshot);
        Assert.Same(sound.MainMenuMusic, sound.MainMenuMusicSource.clip);
        Assert.True(sound.MainMenuMusicSource.isPlaying);

        StartOnSlot();
        WaitInLevel();
        int errors = Engine.ExceptionCount;
        Assert.Same(sound.LevelMusicSnapshot, sound.MusicMixer.activeSnapshot);
        Assert.Same(music, sound.LevelMusicSource.clip);
        Assert.True(sound.LevelMusicSource.isPlaying);

        // A cutscene stops AudioSystem's music; its end plays it again.
        var main = AudioSystem.Instance.MainMusicAudioSource;
        Assert.True(main.isPlaying);
        StepTo(10f, 30);
        Assert.Equal(GUIControl.GameViewMode.Cutscene, Game.ViewMode);
        Assert.False(main.isPlaying);
        RunUntil(() => Game.ViewMode != GUIControl.GameViewMode.Cutscene, 400);
        Assert.True(main.isPlaying);

        EnterBattle(arena);
        Assert.Same(sound.BattleArenaMusicSnapshot, sound.MusicMixer.activeSnapshot);
        Assert.Same(battleMusic, sound.BattleMusicSource.clip);
        Assert.True(sound.BattleMusicSource.isPlaying);

        // The enemy bloodsucked, Continue on the triumph screen ends the battle: back to the level's mix.
        PickAndConfirm(AT.Bloodsuck);
        RunUntil(() => Game.ViewMode == GUIControl.GameViewMode.SummaryScreen, 300);
        Engine.Run(60);
        Press("Return", 30);
        Assert.False(arena.Active);
        Assert.Same(sound.LevelMusicSnapshot, sound.MusicMixer.activeSnapshot);
        Assert.Equal(errors, Engine.ExceptionCount);
    }

    // ---- the camera ----
    [Fact]
    public void CameraFollowsFocusesPansIsShakenAndFreedOnReload()
    {
        ProCamera2DCinematics cinematic = null;
        Transform shot = null;
        BattleSystemHub arena = null;
        RegisterChapter(Clip("Chapter music"), level =>
        {
            var hazard = Area<DamageHazzardSystemHub>(level, 10f);
            hazard.gameObject.AddComponent<Chronos.Timeline>();
            hazard.Damage = 1; hazard.PushForceSize = 0f;
            arena = Arena(level, 40f, Clip("Battle music"));
            // The arena's camera boundaries, taken when the camera's target enters them.
            var bounds = Obj("ArenaCameraBounds", arena.transform, typeof(BoxCollider2D), typeof(ProCamera2DTriggerBoundaries));
            bounds.GetComponent<BoxCollider2D>().isTrigger = true;
            bounds.GetComponent<BoxCollider2D>().size = new Vector2(20f, 20f);
            var b = bounds.GetComponent<ProCamera2DTriggerBoundaries>();
            b.LeftBoundary = -15f; b.RightBoundary = 15f; b.TopBoundary = 10f; b.BottomBoundary = -5f;
            var trigger = Area<CameraCinematicSystemHub>(level, 60f);
            trigger.PauseMode = CameraCinematicSystemHub.CinematicPauseMode.NoChange;
            shot = Obj("CinematicShot", level).transform;
            shot.position = new Vector3(45f, 4f, 0f);   // inside the arena's camera boundaries, still in force
            cinematic = trigger.CinematicsToPlay = trigger.gameObject.AddComponent<ProCamera2DCinematics>();
            cinematic.CinematicTargets.Add(new CinematicTarget { TargetTransform = shot, EaseInDuration = 0.5f, HoldDuration = 60f });
        });
        NewGame();
        WaitInLevel();
        var camera = Object.FindObjectOfType<ProCamera2DController>();
        StandInInput.mousePosition = ScreenCentre;

        // The new game's level load gives the camera the player as its target, at the entry checkpoint.
        Assert.Same(Player.transform, Assert.Single(camera.CameraTargets).Target);
        Assert.Equal(Entry.x, camera.transform.position.x, 2);
        int errors = Engine.ExceptionCount;

        // The camera follows the player; a hit on the player shakes it with the camera's preset that the player's Health names.
        StepTo(5f);
        Assert.Equal(5f, camera.transform.position.x, 2);
        Assert.False(ProCamera2DShake.Instance.IsShaking);
        StepTo(10f, 2);
        Assert.True(ProCamera2DShake.Instance.IsShaking);

        // In the arena, on the player's turn, the mouse at the screen's right edge pans the camera (InputPanCameraEvent);
        // picking an action focuses it back on the player.
        EnterBattle(arena);
        float x = camera.transform.position.x;
        StandInInput.mousePosition = new Vector3(Screen.width * 0.99f, Screen.height / 2f);
        Engine.Run(60);
        Assert.True(camera.transform.position.x > x + 0.5f);
        StandInInput.mousePosition = ScreenCentre;
        Engine.Run(2);
        Pick(AT.Bloodsuck);
        Assert.Equal(Player.transform.position.x, camera.transform.position.x, 1);
        Assert.Equal(0, camera.CameraNotifyAmount);

        // Confirmed, the bloodsuck ends the battle; Continue on the triumph screen gives the camera back to the player.
        Press("Space", 60);
        RunUntil(() => Game.ViewMode == GUIControl.GameViewMode.SummaryScreen, 300);
        Engine.Run(60);
        Press("Return", 30);
        Assert.Same(Player.transform, Assert.Single(camera.CameraTargets).Target);

        // A cinematic trigger holds the camera on the cinematic's shot.
        StepTo(60f, 60);
        Assert.True(cinematic.IsPlaying);
        Assert.Equal(shot.position.y, camera.transform.position.y, 2);

        // Death, then Retry on the defeat screen reloads the chapter: FixCameraBoundaries frees the camera from the
        // still-playing cinematic before the unload, and the new player replaces the old one as the camera's target.
        var oldPlayer = Player;
        Player.PlayerHealth.Damage(100, Player.transform.position);
        RunUntil(() => FirstScene.Show().Contains("DefeatScreenController"), 300);
        Engine.Run(30);
        Click("Retry");
        RunUntil(() => oldPlayer.transform.position == Game.TransitionPosition, 300);
        Engine.Run(5);
        Assert.True(cinematic.IsPlaying);
        Assert.True(Math.Abs(camera.transform.position.y - shot.position.y) > 2f);
        RunUntil(() => Game.Player != oldPlayer && Game.InfoAboutCurrentLevel != null && Game.ViewMode == GUIControl.GameViewMode.InGameFree, 1200);
        Engine.Run(10);
        Assert.Same(Player.transform, Assert.Single(camera.CameraTargets).Target);
        Assert.Equal(errors, Engine.ExceptionCount);
    }

    // ---- time control ----
    [Fact]
    public void TimeKeysScaleTheClocks()
    {
        RegisterChapter(Clip("Chapter music"));
        NewGame();
        WaitInLevel();
        var player = Player;
        var camera = Object.FindObjectOfType<ProCamera2DController>();
        int errors = Engine.ExceptionCount;

        // `-` slows the player's and the non-player clocks by 0.1 a press, `=` speeds them up, `o` resets; the GUI and
        // camera clocks keep running. Every MyBehaviour reads its Timeline's scale.
        Press("Minus", 2); Press("Minus", 2);
        Assert.Equal(0.8f, player.Timeline.timeScale, 3);
        Assert.Equal(0.8f, Chronos.Timekeeper.instance.Clock("Enemy").timeScale, 3);
        Assert.Equal(1f, camera.Timeline.timeScale, 3);
        Press("Equals", 2);
        Assert.Equal(0.9f, player.Timeline.timeScale, 3);
        Press("O", 2);
        Assert.Equal(1f, player.Timeline.timeScale, 3);
        Assert.Equal(errors, Engine.ExceptionCount);
    }
}
