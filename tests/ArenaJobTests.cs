// Jobs 26-34 (turn-based arena): each test boots the first scene with a chapter already open (GameControl spawns the player
// at its entry checkpoint, B4), the chapter holding the fewest objects an arena needs: a BattleSystemHub with its trigger area,
// grid, NavigationMesh2D waypoints (in their serialized form), and one gunslinger whose behaviour tree is Root -> Shoot <- Sense
// Player (in the serialized node form the tree reads). The player walks in and plays from the keyboard and mouse.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GALDEVIO.UI;
using GALDEVIO.UI.RadialMenu;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;
using static Assets;
using AT = TurnBasedControlComponent.ActionType;
using GUI = BattleArenaInputController.BattleArenaGUIState;

public class ArenaJobTests : IDisposable
{
    readonly string data = Path.Combine(Path.GetTempPath(), "arena-jobs-" + Guid.NewGuid().ToString("N"));
    readonly ITestOutputHelper output;

    public ArenaJobTests(ITestOutputHelper output)
    {
        this.output = output;
        Engine.Reset();
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", data);
    }

    public void Dispose()
    {
        Engine.Reset();
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
        try { Directory.Delete(data, true); } catch (IOException) { }
    }

    // ---- the chapter with the arena ----
    const string Chapter = "Chapter 1";
    const float Spacing = 2f;
    static readonly string[] Ways = Enumerable.Range(0, 11).Select(i => "W" + i).ToArray();   // x = -16 .. 4 on the ground (y 0)
    static float X(int way) => -16f + Spacing * way;

    BattleSystemHub arena;
    GunslingerEnemy enemy;

    void Boot(bool tutorial = false)
    {
        SceneManager.RegisterBuilder(Chapter, () => BuildChapter(tutorial));
        FirstScene.Register();
        SceneManager.LoadScene(FirstScene.Name);
        SceneManager.LoadScene(Chapter, LoadSceneMode.Additive);
        RunUntil(() => GameControl.Instance != null && GameControl.Instance.Player != null && View == GUIControl.GameViewMode.InGameFree, 300);
    }

    void BuildChapter(bool tutorial)
    {
        var level = new GameObject("LevelInfo");
        var info = level.AddComponent<LevelInfo>();
        info.SceneName = Chapter; info.SceneTag = 1;
        info.HudEnabled = true; info.FightingEnabled = true; info.LaunchPreLevelScr = false;
        info.SceneryPrefabs = new SceneryManager.SceneryInfo[0];
        var cp = new GameObject("Checkpoint Entry");
        cp.transform.position = new Vector3(-11f, 1f, 0f);
        info.EntryCheckPoint = cp.AddComponent<LevelCheckpointSystemHub>();
        var rp = new GameObject("RespawnPoint");
        rp.transform.SetParent(cp.transform, false);
        info.EntryCheckPoint.ChildRespawnPoint = rp.AddComponent<RespawnPointSystemHub>();
        var ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("Ground") };
        ground.transform.position = new Vector3(0f, -0.5f, 0f);
        ground.AddComponent<BoxCollider2D>().size = new Vector2(60f, 1f);
        arena = BuildArena(tutorial);
    }

    BattleSystemHub BuildArena(bool tutorial)
    {
        var go = new GameObject("BattleArena");
        go.AddComponent<Chronos.Timeline>();
        var hub = go.AddComponent<BattleSystemHub>();
        var grid = go.AddComponent<BattleArenaGridController>();
        var actors = go.AddComponent<BattleArenaActorManager>();
        var slows = go.AddComponent<BattleArenaSlowControl>();
        var icons = go.AddComponent<BattleIconsControl>();
        go.AddComponent<BattleArenaHintHelper>();
        hub.serializationTag = "CH1_BA_1";   // the profile's encounter for this arena
        hub.BloodScore = new[] { 10, 25, 50 };
        hub.EndType = BattleSystemHub.BattleEndEnum.Elimination;
        hub.Reinforcements = new ReinforcementsPortalSystemHub[0];
        hub.BattleMusicClip = Clip("Battle music");
        hub.TutorialBasic = tutorial;
        hub.GridController = grid; hub.ActorManager = actors; hub.SlowControl = slows; hub.Icons = icons;
        // Set by the arena's editor in the scene ([HideInInspector] fields).
        actors.Battle = hub; slows.BattleArena = hub; grid.Battle = hub;
        slows.DefaultSlows = new List<BattleArenaSlowControl.SlowInfoSerialized>();
        icons.IconParent = go.transform;

        // The waypoints: a row on the ground, each linked to the next, with their left/right keys (link indices).
        var navGO = new GameObject("NavMesh");
        navGO.transform.SetParent(go.transform, false);
        var nav = navGO.AddComponent<NavigationMesh2D>();
        for (int i = 0; i < Ways.Length; i++)
            nav.SerializedNodes.Add(new NavigationMesh2D.Waypoint_Serialized
            {
                Name = Ways[i], Type = NavigationMesh2D.WaypointType.Regular, Position = new Vector2(X(i), 0f), Index = i,
                Left = i == 0 ? -1 : 0, Right = i == Ways.Length - 1 ? -1 : (i == 0 ? 0 : 1), Up = -1, Down = -1
            });
        for (int i = 0; i < Ways.Length - 1; i++)
            nav.SerializedLinks.Add(new NavigationMesh2D.Link_Serialized
            { FirstPoint = i, SecondPoint = i + 1, ControlPoint = new Vector2(X(i) + Spacing / 2, 0f), Overstep = 1.5f, Index = i });
        nav.OnAfterDeserialize();
        hub.NavMesh = nav;

        grid.BoundsBox = new Bounds(new Vector3(-6f, 0f, 0f), new Vector3(24f, 4f, 1f));
        grid.SpritePrefab = Engine.CreatePrefab("GridSprite", typeof(SpriteRenderer), typeof(LineRenderer));
        grid.SpriteParent = new GameObject("Grid").transform;
        grid.SpriteParent.SetParent(go.transform, false);

        var area = new GameObject("Area");
        area.transform.SetParent(go.transform, false);
        area.transform.position = new Vector3(-2f, 1f, 0f);
        var box = area.AddComponent<BoxCollider2D>();
        box.isTrigger = true; box.size = new Vector2(10f, 3f);  // x -7 .. 3
        area.AddComponent<AreaEnterExitTrigger>().triggeredBy = AreaEnterExitTrigger.TriggeredBy.playerOnly;

        var enemies = new GameObject("Enemies");
        enemies.transform.SetParent(go.transform, false);
        hub.EnemyParent = enemies;
        enemy = BuildEnemy(enemies.transform, new Vector3(X(10), 0f, 0f));
        actors.Actors = new List<BattleArenaActorManager.ActorStartPos>
        {
            new BattleArenaActorManager.ActorStartPos { WaypointName = "W6" },
            new BattleArenaActorManager.ActorStartPos { Act = enemy, WaypointName = "W10" },
        };
        return hub;
    }

    // ---- the enemy: a gunslinger with its hub, health, state machine (Animator + Spine), movement, weapon and hitbox ----
    static GunslingerEnemy BuildEnemy(Transform parent, Vector3 pos)
    {
        var go = new GameObject("Gunslinger") { tag = "Enemy", layer = LayerMask.NameToLayer("Characters") };
        go.transform.SetParent(parent, false);
        go.transform.position = pos;
        go.AddComponent<Chronos.Timeline>().globalClockKey = "Enemy";
        var box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(0.8f, 1.8f); box.offset = new Vector2(0f, 0.9f);
        var cc = go.AddComponent<Prime31.CharacterController2D>();
        cc.platformMask = LayerMask.GetMask("Ground", "Obstacles");
        go.AddComponent<TBEnemySystemHub>();
        var swapper = go.AddComponent<PlayerColliderSwapper>();   // answers the collider (and chest) queries for enemies too
        swapper.PlayerCollider = box;
        swapper.StandingSetting = swapper.CrouchSetting = swapper.HangingSetting =
            new PlayerColliderSwapper.Collider2DSetting { Offset = box.offset, Size = box.size, TargetOffset = new Vector2(0f, 1.2f) };
        var health = go.AddComponent<Health>();
        health.maxHealth = health.currentHealth = 2;

        // Spine: idle, a graded shot that fires at 0.2 s, death.
        var skeletonGO = new GameObject("Skeleton");
        skeletonGO.transform.SetParent(go.transform, false);
        var skeleton = skeletonGO.AddComponent<SkeletonAnimation>();
        skeleton.skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
        var sd = skeleton.skeletonDataAsset.GetSkeletonData(true);
        sd.AddAnimation("idle", 1f);
        sd.AddAnimation("death", 1f);
        foreach (var g in new[] { "-1", "0", "+1" }) sd.AddAnimation("shoot_" + g, 0.6f).AddEvent(0.2f, "gunshot");
        sd.AddSlot("hitbox", "body", null);
        sd.DefaultSkin.SetAttachment(0, "body", new Spine.BoundingBoxAttachment("body", -0.4f, 0f, 0.4f, 0f, 0.4f, 1.8f, -0.4f, 1.8f));

        var anim = new RuntimeAnimatorController { name = "Gunslinger" };
        anim.AddState("Idle", 1f, loop: true);
        anim.AddState("Shoot", 0.6f);
        anim.AddState("Death", 1f);
        EnemyState State<T>(string name, EnemyStateMachine.EnemyStates s, string clip, bool loop, bool notifyEnd) where T : EnemyState
        {
            var b = anim.AddBehaviour<T>(name);
            b.State = s; b.StateAnimation = clip; b.Loop = loop; b.NotifyAnimationEnd = notifyEnd;
            return b;
        }
        State<EnemyState>("Idle", EnemyStateMachine.EnemyStates.Idle, "idle", true, false);
        State<EnemyGradedState>("Shoot", EnemyStateMachine.EnemyStates.Shoot, "shoot_", false, true);
        State<EnemyState>("Death", EnemyStateMachine.EnemyStates.Death, "death", false, false);
        anim.AddTransition("Idle", "Shoot").WhenTrigger("Shoot");
        anim.AddTransition("Shoot", "Idle").WhenTrigger("AnimationEnd");
        anim.AddAnyStateTransition("Death").WhenTrigger("Death");
        anim.AddParameter("Alive", AnimatorControllerParameterType.Bool, 1f);
        var animator = Animate(go, anim);
        var grades = go.AddComponent<AimingGradeTable>();
        grades.GradePoints = new List<AimingGradeTable.AimingGradePoint>
        {
            new AimingGradeTable.AimingGradePoint { Grade = -1, Angle = -30f },
            new AimingGradeTable.AimingGradePoint { Grade = 0, Angle = 0f },
            new AimingGradeTable.AimingGradePoint { Grade = 1, Angle = 30f },
        };
        var machine = go.AddComponent<EnemyStateMachine>();
        machine.StateController = animator; machine.Animation = skeleton;

        Transform Bone(string name, Vector3 local)
        {
            var b = new GameObject(name).transform;
            b.SetParent(go.transform, false);
            b.localPosition = local;
            return b;
        }
        var move = go.AddComponent<EnemyMovementController>();
        move.Controller = cc; move.FacingRight = false;
        var weapon = go.AddComponent<EnemyWeaponController>();
        weapon.HipBone = Bone("Hip", new Vector3(0f, 1f, 0f));
        weapon.StraightAimBone = Bone("Aim", new Vector3(0f, 1.3f, 0f));
        weapon.GunTipFront = weapon.GunTipBack = weapon.GunTipBottomFront = weapon.GunTipBottonBack = Bone("GunTip", new Vector3(-0.6f, 1.3f, 0f));
        weapon.PrimaryWeapon = EnemyGun();
        weapon.MeleeDamage = 1;
        var actor = go.AddComponent<GunslingerEnemy>();
        actor.Behaviour = PlainestTree();
        actor.MovementController = move; actor.WeaponController = weapon;
        actor.Affiliation = Actor.Factions.Enemy;
        actor.Motion = new Actor.MotionCapabilities();
        actor.MaxAp = 2;
        actor.SkeletonObject = skeleton;
        move.Actor = actor; weapon.Actor = actor;
        go.AddComponent<StatusEffectControl>();

        // The hitbox: the skeleton's bounding box, tagged BodyHead, reporting body shots to Health.
        var hitGO = new GameObject("Hitbox") { tag = "BodyHead", layer = LayerMask.NameToLayer("Characters") };
        hitGO.transform.SetParent(skeletonGO.transform, false);
        var follower = hitGO.AddComponent<BoundingBoxFollower>();
        follower.skeletonRenderer = skeleton; follower.slotName = "hitbox";
        hitGO.AddComponent<BodyshotReciever>().BoundingBoxName = "body";
        hitGO.AddComponent<ColliderPenetrableByAmmo>().Blocks = Actor.Factions.Player;

        var bar = go.AddComponent<EnemyHealthBarControl>();
        bar.HealthBarBase = new GameObject("HealthBar").AddComponent<SpriteRenderer>();
        bar.HealthBarBase.transform.SetParent(go.transform, false);
        bar.HealthPoints = Enumerable.Range(0, 2).Select(i =>
        {
            var p = new GameObject("HP" + i).AddComponent<SpriteRenderer>();
            p.transform.SetParent(bar.HealthBarBase.transform, false);
            return p;
        }).ToArray();
        return actor;
    }

    static ColtWeapon EnemyGun()
    {
        var gun = ScriptableObject.CreateInstance<ColtWeapon>();
        gun.name = "EnemyRevolver"; gun.Tag = "EnemyRevolver"; gun.MaxAmmo = 6; gun.DamageDealt = 1; gun.ShotForce = 2000f;
        gun.CameraShakePreset = string.Empty;
        var shot = Engine.CreatePrefab("EnemyBullet", typeof(Chronos.Timeline));
        shot.AddComponent<Rigidbody2D>().gravityScale = 0f;
        shot.AddComponent<CircleCollider2D>().isTrigger = true;
        shot.AddComponent<Bullet>();
        gun.ShotPrefab = shot;
        return gun;
    }

    // Root -> Shoot, whose target is Sense Player's player output: the serialized nodes (ClassType ids, knob connections)
    // as the tree asset holds them, rebuilt by OnAfterDeserialize.
    static BehaviourTreeScriptableObject PlainestTree()
    {
        var tree = ScriptableObject.CreateInstance<BehaviourTreeScriptableObject>();
        tree.name = tree.Name = "Gunslinger";
        // The mandatory variables the actor's memory fills in.
        tree.Variables = new[] { ("MoveSpeed", NodeBase.VarTypes.Int), ("Range", NodeBase.VarTypes.Float), ("MinRange", NodeBase.VarTypes.Float), ("MaxAPCount", NodeBase.VarTypes.Int) }
            .Select(v => new BehaviourTreeScriptableObject.TreeVariable { DefaultVariable = true, VarName = v.Item1, VariableType = v.Item2 }).ToList();
        BehaviourTreeScriptableObject.IO_Serialized IO(NodeBase.VarTypes type = NodeBase.VarTypes.Void, params BehaviourTreeScriptableObject.Connection_Serialized[] to)
        {
            var io = new BehaviourTreeScriptableObject.IO_Serialized(new Rect(0, 0, 10, 10), type);
            io.NodeIndices.AddRange(to);
            return io;
        }
        BehaviourTreeScriptableObject.Connection_Serialized C(int node, NodeBase.ClickedKnobType type, int index = 0) => new BehaviourTreeScriptableObject.Connection_Serialized(node, type, index);
        var nodes = new List<BehaviourTreeScriptableObject.Node_Serialized>
        {
            new BehaviourTreeScriptableObject.Node_Serialized   // 0: Root, flow out to Shoot
            { ClassType = (int)BehaviourTreeScriptableObject.NodeType.RootNode, FlowOutputs = new[] { IO(NodeBase.VarTypes.Void, C(1, NodeBase.ClickedKnobType.InputFlow)) } },
            new BehaviourTreeScriptableObject.Node_Serialized   // 1: Shoot, flow in from Root, target from Sense Player's output 0 (player)
            {
                ClassType = (int)BehaviourTreeScriptableObject.NodeType.ShootNode,
                FlowInput = IO(NodeBase.VarTypes.Void, C(0, NodeBase.ClickedKnobType.OutputFlow)),
                FlowOutputs = new[] { IO() },
                VariableInputs = new[] { IO(NodeBase.VarTypes.GameObject, C(2, NodeBase.ClickedKnobType.OutputVariable, 0)) },
            },
            new BehaviourTreeScriptableObject.Node_Serialized   // 2: Sense Player, not in the flow; its player output feeds Shoot
            {
                ClassType = (int)BehaviourTreeScriptableObject.NodeType.SensePlayerNode,
                FlowInput = IO(), FlowOutputs = new[] { IO() },
                VariableOutputs = new[] { IO(NodeBase.VarTypes.GameObject, C(1, NodeBase.ClickedKnobType.InputVariable, 0)), IO(NodeBase.VarTypes.Vector), IO(NodeBase.VarTypes.Float),
                    IO(NodeBase.VarTypes.Float), IO(NodeBase.VarTypes.Bool), IO(NodeBase.VarTypes.String), IO(NodeBase.VarTypes.Vector) },
            },
        };
        Set(tree, "SerializedNodes", nodes);
        tree.OnAfterDeserialize();
        return tree;
    }

    // ---- a listener on the master hub recording the arena's events (what the HUD and other screens hear) ----
    public class Probe : MyBehaviour
    {
        public readonly List<EventContextBase> Heard = new List<EventContextBase>();
        public readonly List<string> Names = new List<string>();
        void Add<T>() where T : EventBase => Subscribe<T>(c => { Heard.Add(c); Names.Add(typeof(T).Name); });
        protected override void SubscribeForEvents()
        {
            base.SubscribeForEvents();
            Add<UpdateAPEvent>(); Add<ActionConfirmedEvent>(); Add<UpdateMovementApCostEvent>(); Add<TurnEndsEvent>(); Add<ActorChangesEvent>();
            Add<EnemyActionInitializedEvent>(); Add<ShowSummaryScreenEvent>(); Add<BattleArenaClearedEvent>(); Add<BattleEndsEvent>();
        }
        public IEnumerable<T> Of<T>(string evt) where T : EventContextBase => Heard.Where((c, i) => Names[i] == evt).OfType<T>();
    }

    Probe Listen()
    {
        var go = new GameObject("Probe");
        go.transform.SetParent(GameObject.FindGameObjectWithTag("MasterSystemHub").transform, false);
        var probe = go.AddComponent<Probe>();
        Engine.Step();
        return probe;
    }

    // ---- driving the game ----
    static GameControl Game => GameControl.Instance;
    static GUIControl.GameViewMode View => Game.ViewMode;
    static GUI State => BattleArenaInputController.Instance.ArenaState;
    PlayerActor Player => Game.Player.Actor;

    static int RunUntil(Func<bool> done, int max = 1200)
    {
        for (int i = 0; i < max; i++)
        {
            if (done()) return i;
            Engine.Step();
        }
        Assert.Fail("timed out; last exception: " + Engine.LastException);
        return max;
    }

    static void Press(string key, int frames = 1) { StandInInput.Press(key); Engine.Run(frames); }

    // Walks right into the arena's area and waits for the player's turn (the intro banner brings the HUD back).
    void EnterArena(Func<bool> ready = null)
    {
        StandInInput.Hold("D");
        RunUntil(() => arena.Active, 300);
        StandInInput.Release("D");
        RunUntil(ready ?? (() => State == GUI.NoActionSelected && arena.SubscribedToBattle), 600);
    }

    static RadialMenuItem WheelItem(AT type) => UnityEngine.Object.FindObjectsOfType<RadialMenuItem>().FirstOrDefault(i => i.GetRadialMenuItem()?.GetActionType == type);

    // E opens the wheel; the mouse points from the screen centre toward the action's item; Space confirms it.
    void Pick(AT type)
    {
        Press("E");
        RunUntil(() => WheelItem(type) != null, 60);
        Engine.Run(30);
        var dir = (Vector2)WheelItem(type).transform.localPosition;
        StandInInput.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f) + (Vector3)(dir.normalized * 100f);
        Engine.Run(30);
        Press("Space", 60);
    }

    [Fact]
    public void EnteringTheAreaStartsTheBattle()
    {
        Boot();
        int errors = Engine.ExceptionCount;
        Assert.False(arena.Active);
        EnterArena();
        Assert.Equal(errors, Engine.ExceptionCount);
        Assert.Equal(GUIControl.GameViewMode.BattleArena, View);
        Assert.Same(Player, arena.ActorManager[0]);
        Assert.Equal("W6", Player.CurrentWaypoint.Name);
        Assert.Equal("W10", enemy.CurrentWaypoint.Name);
        Assert.Equal(X(6), Player.transform.position.x, 2);
        Assert.Equal(Player.MaxAp, Player.CurrentAp);
        var sound = UnityEngine.Object.FindObjectOfType<SoundMasterControl>();
        Assert.Same(sound.BattleArenaMusicSnapshot, sound.MusicMixer.activeSnapshot);
        Assert.Same(arena.BattleMusicClip, sound.BattleMusicSource.clip);
    }

    [Fact]
    public void TheActionWheelPicksAnAction()
    {
        Boot();
        EnterArena();
        int errors = Engine.ExceptionCount;
        Press("E", 40);
        Assert.Equal(GUI.RadialMenuOpen, State);
        var aim = WheelItem(AT.Shoot);
        Assert.True(aim.IsSelectable);
        Press("E", 40);   // E again closes it
        Assert.Equal(GUI.NoActionSelected, State);

        Pick(AT.Shoot);
        Assert.Equal(errors, Engine.ExceptionCount);
        Assert.Equal(AT.Shoot, arena.ActionSelected);
        Assert.Equal(GUI.ShootSelected, State);
        Assert.True(Player.GetComponentInChildren<Animator>().GetBool("Aiming"));
        Assert.Null(WheelItem(AT.Shoot));   // the wheel closed
    }

    [Fact]
    public void ShootingAnEnemySpendsApAndDamagesIt()
    {
        Boot();
        EnterArena();
        var probe = Listen();
        int errors = Engine.ExceptionCount;
        var enemyHealth = enemy.GetComponent<Health>();
        int ammo = Player.AmmoInfo.PrimaryShotCount;
        Pick(AT.Shoot);
        Press("Space");
        RunUntil(() => enemyHealth.currentHealth < enemyHealth.maxHealth, 120);
        Assert.Equal(errors, Engine.ExceptionCount);
        Assert.Equal(1, enemy.CurrentHealth);
        Assert.Equal(Player.MaxAp - 1, Player.CurrentAp);
        Assert.Equal(ammo - 1, Player.AmmoInfo.PrimaryShotCount);
        Assert.Contains("ActionConfirmedEvent", probe.Names);
        Assert.Equal(Player.MaxAp - 1, probe.Of<APEventContext>("UpdateAPEvent").Last().ApCount);
        Assert.Equal(GUI.NoActionSelected, State);
    }

    // Holding F (with the wheel open, an arena state the hold timer accepts) ends the turn.
    void EndTurn()
    {
        Press("E", 40);
        StandInInput.Hold("F");
        RunUntil(() => State == GUI.EnemyTurn, 120);
        StandInInput.Release("F");
    }

    [Fact]
    public void HoldingFEndsTheTurnAndTheCycleComesBack()
    {
        Boot();
        EnterArena();
        var probe = Listen();
        int errors = Engine.ExceptionCount;
        StandInInput.Hold("F");   // no action selected: the hold timer does not run
        Engine.Run(90);
        StandInInput.Release("F");
        Assert.Equal(GUI.NoActionSelected, State);
        Assert.Same(Player, arena.ActorManager.CurrentActor);

        EndTurn();
        Assert.Same(enemy, arena.ActorManager.CurrentActor);
        Assert.Same(enemy, probe.Of<ActorEventContext>("ActorChangesEvent").Last().CurrentActor);
        RunUntil(() => arena.ActorManager.CurrentIsPlayer && State == GUI.NoActionSelected, 1200);
        Assert.Equal(errors, Engine.ExceptionCount);
        Assert.Equal(1, arena.TurnCount);
        Assert.Equal(1, probe.Of<TurnsLeftEventContext>("TurnEndsEvent").Single().TurnCount);
        Assert.Equal(Player.MaxAp, Player.CurrentAp);
    }

    [Fact]
    public void TheEnemyEvaluatesItsTreeAndShoots()
    {
        Boot();
        EnterArena();
        var probe = Listen();
        int errors = Engine.ExceptionCount;
        var health = Game.Player.PlayerHealth;
        EndTurn();
        RunUntil(() => probe.Names.Contains("EnemyActionInitializedEvent"), 300);
        Assert.Equal("Shoot", probe.Of<EnemyActionEventContext>("EnemyActionInitializedEvent").Single().ActionName);
        Assert.Equal(EnemyActor.ActionTypes.Shoot, enemy.Instructions.Single().Type);
        Assert.Equal((Vector2)Player.transform.position + new Vector2(0f, 1.2f), enemy.Instructions[0].Target);   // the player's chest
        Assert.Equal(health.maxHealth, health.currentHealth);   // it shoots a second later
        RunUntil(() => arena.ActorManager.CurrentIsPlayer, 1200);
        Assert.Equal(errors, Engine.ExceptionCount);
        Assert.Equal(health.maxHealth - 1, health.currentHealth);
        Assert.Equal(0, enemy.CurrentAp);
        Assert.Equal(new List<int> { 0, 1, 2 }, enemy.Behaviour.LastUsedNodes.Distinct().OrderBy(i => i).ToList());
    }

    void ShootEnemy()
    {
        int before = enemy.CurrentHealth;
        Pick(AT.Shoot);
        Press("Space");
        RunUntil(() => enemy.CurrentHealth < before, 120);
    }

    [Fact]
    public void KillingTheLastEnemyWinsAndTheSummaryContinues()
    {
        Boot();
        EnterArena();
        var probe = Listen();
        int errors = Engine.ExceptionCount;
        int blood = Game.Player.BloodManager.CurrentBlood;
        ShootEnemy();
        ShootEnemy();
        Assert.False(enemy.Alive);
        var triumph = UnityEngine.Object.FindObjectOfType<TriumphScreenController>();
        RunUntil(() => triumph.CurrentCanvasGroup.alpha == 1f && View == GUIControl.GameViewMode.SummaryScreen, 300);
        Assert.Equal(GUI.SummaryScreen, State);
        Assert.Contains("ShowSummaryScreenEvent", probe.Names);
        Engine.Run(120);   // the score table comes in, then its buttons answer
        // Two pistol hits and one turn, each worth 10 in an elimination arena.
        Assert.Contains("+30", FirstScene.Show());
        Assert.True(arena.Active);

        Press("RightArrow", 5);
        Press("Return", 10);
        Assert.Equal(errors, Engine.ExceptionCount);
        Assert.False(arena.Active);
        Assert.Contains("BattleArenaClearedEvent", probe.Names);
        Assert.Contains("BattleEndsEvent", probe.Names);
        Assert.Equal(GUIControl.GameViewMode.InGameFree, View);
        var encounter = Game.CurrentProfile.GetEncounterInfo("CH1_BA_1");
        Assert.Equal(30, encounter.TopScore);
        Assert.Equal(2, encounter.DropCount);   // 30 passes the arena's blood thresholds 10 and 25
        Assert.Equal(blood + 2, Game.Player.BloodManager.CurrentBlood);
    }

    [Fact]
    public void MovingOnTheGridCostsApAndWalksThere()
    {
        Boot();
        EnterArena();
        var probe = Listen();
        int errors = Engine.ExceptionCount;
        Pick(AT.Move);
        Assert.Equal(GUI.MoveSelected, State);
        // Reachable: AP 2 x move speed 4 steps, up to the enemy's waypoint (which blocks).
        Assert.Equal(Ways.Take(10).OrderBy(n => n), arena.GridController.AvailableWays.Select(w => w.Name).OrderBy(n => n));
        Press("D", 10);
        Press("D", 10);
        Assert.Equal("W8", arena.GridController.SelectedGridPoint.Name);
        Assert.Equal(1, probe.Of<UpdateMovementApCostEventContext>("UpdateMovementApCostEvent").Last().ApCost);
        Press("Space");
        Assert.Equal(Player.MaxAp - 1, Player.CurrentAp);
        Assert.Equal("W8", Player.CurrentWaypoint.Name);
        RunUntil(() => !Player.PerformingAction, 300);
        Assert.Equal(errors, Engine.ExceptionCount);
        Assert.Equal(X(8), Player.transform.position.x, 2);
        Assert.Equal(Player.MaxAp - 1, probe.Of<APEventContext>("UpdateAPEvent").Last().ApCount);
    }

    static string ShownTutorial() => string.Join(",", UnityEngine.Object.FindObjectsOfType<TutorialItem>()
        .Where(t => t.GetComponent<CanvasGroup>().alpha > 0f).Select(t => t.name));

    [Fact]
    public void TheBattleTutorialAdvancesAndTabShowsEnemyHealth()
    {
        Boot(tutorial: true);
        EnterArena(() => InputManager.Instance.TutorialState == BattleArenaInputController.BattleArenaTutorialState.HUD);
        int errors = Engine.ExceptionCount;
        Assert.Equal("TutorialHUD", ShownTutorial());
        Assert.False(arena.SubscribedToBattle);   // the battle's own input waits for the tutorial
        Press("Space", 20);
        Assert.Equal("TutorialAP", ShownTutorial());
        Press("Space", 20);
        Assert.Equal("TutorialActionWheel", ShownTutorial());
        Press("E", 40);
        Assert.Equal("TutorialActionSelect", ShownTutorial());
        Assert.Equal(GUI.RadialMenuOpen, State);
        Press("Space", 20);
        Assert.Equal("", ShownTutorial());
        Assert.Equal(BattleArenaInputController.BattleArenaTutorialState.TutorialEnd, BattleArenaInputController.Instance.TutorialState);
        Assert.True(arena.SubscribedToBattle);
        Press("E", 40);   // closes the wheel

        // Tab, held, shows the enemies' health bars.
        var bar = enemy.GetComponent<EnemyHealthBarControl>().HealthBarBase;
        Assert.Equal(0f, bar.color.a);
        StandInInput.Hold("Tab");
        Engine.Run(5);
        Assert.Equal(1f, bar.color.a);
        StandInInput.Release("Tab");
        Engine.Run(5);
        Assert.Equal(0f, bar.color.a);
        Assert.Equal(errors, Engine.ExceptionCount);
    }

    [Fact]
    public void AMoveCannotReachFurtherThanTheApLeft()
    {
        Boot();
        EnterArena();
        var probe = Listen();
        int errors = Engine.ExceptionCount;
        ShootEnemy();
        Assert.Equal(1, Player.CurrentAp);   // one AP: MoveSpeed (4) steps
        Pick(AT.Move);
        for (int i = 0; i < 6; i++) Press("A", 10);
        Assert.Equal("W2", arena.GridController.SelectedGridPoint.Name);   // the fifth and sixth steps are refused
        Assert.Equal(1, probe.Of<UpdateMovementApCostEventContext>("UpdateMovementApCostEvent").Last().ApCost);
        Press("Space");
        Assert.Equal(0, Player.CurrentAp);
        RunUntil(() => arena.ActorManager.CurrentIsEnemy, 300);   // out of AP, the turn passes
        Assert.Equal(X(2), Player.transform.position.x, 2);
        Assert.Equal(errors, Engine.ExceptionCount);
    }
}
