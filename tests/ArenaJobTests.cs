// The turn-based arena: each test boots the first scene and starts a new game through the menu keys; the chapter
// it loads holds the fewest objects an arena needs: a BattleSystemHub with its trigger area,
// grid and NavigationMesh2D waypoints (in their serialized form), and one gunslinger whose behaviour tree is Root -> Shoot <-
// Sense Player (in the serialized node form the tree reads), or a demolisher whose tree throws dynamite. The player walks in
// and plays from the keyboard and mouse.
using System;
using System.Collections.Generic;
using System.Linq;
using GALDEVIO.UI;
using Spine.Unity;
using UnityEngine;
using Xunit;
using static TestSetup;
using static Assets;
using AT = TurnBasedControlComponent.ActionType;
using BT = BehaviourTreeScriptableObject;
using GUI = BattleArenaInputController.BattleArenaGUIState;
using K = NodeBase.ClickedKnobType;
using V = NodeBase.VarTypes;

public class ArenaJobTests : JobTests
{
    // ---- the chapter with the arena: waypoints W0..W10 on the ground (y 0) at x = -16 .. 4; the player starts at W6, the
    // enemy at W10 ----
    static readonly string[] Ways = Enumerable.Range(0, 11).Select(i => "W" + i).ToArray();
    static float X(int way) => -16f + 2f * way;

    BattleSystemHub arena;
    EnemyActor enemy;
    AceActor ace;

    void Boot(bool tutorial = false, int enemyHealth = 2, bool companion = false, bool demolisher = false)
    {
        RegisterChapter(new Vector3(-11f, 1f, 0f), info => BuildArena(tutorial, enemyHealth, companion, demolisher));
        NewGame();
        RunUntil(() => GameControl.Instance != null && GameControl.Instance.Player != null && View == GUIControl.GameViewMode.InGameFree, 300);
    }

    static GameObject Go(string name, Transform parent, Vector3 pos, string layer = null, string tag = null)
    {
        var go = Obj(name, parent);
        go.transform.position = pos;
        if (layer != null) go.layer = LayerMask.NameToLayer(layer);
        if (tag != null) go.tag = tag;
        return go;
    }

    // The arena's area spans x -7 .. 3.
    void BuildArena(bool tutorial, int enemyHealth, bool companion, bool demolisher)
    {
        Go("GroundHitbox", null, new Vector3(0f, -0.5f, 0f), "HitBoxSolid").AddComponent<BoxCollider2D>().size = new Vector2(60f, 1f);   // what thrown dynamite bounces on
        arena = Arena(null, X(0), Ways.Length, -2f, 10f);
        arena.serializationTag = "CH1_BA_1";   // the profile's encounter for this arena
        arena.BloodScore = new[] { 10, 25, 50 };
        arena.BattleMusicClip = Clip("Battle music");
        arena.TutorialBasic = tutorial;

        arena.EnemyParent = Obj("Enemies", arena.transform);
        enemy = BuildEnemy(arena.EnemyParent.transform, new Vector3(X(10), 0f, 0f), enemyHealth, demolisher);
        arena.ActorManager.Actors = new List<BattleArenaActorManager.ActorStartPos>
        {
            new BattleArenaActorManager.ActorStartPos { WaypointName = "W6" },
            new BattleArenaActorManager.ActorStartPos { Act = enemy, WaypointName = "W10" },
        };
        if (!companion) return;
        ace = BuildAce(arena.transform, new Vector3(X(3), 0f, 0f));
        arena.ActorManager.Actors.Insert(1, new BattleArenaActorManager.ActorStartPos { Act = ace, WaypointName = "W3" });
    }

    // A character's body, its feet the pivot: clock, collider, ground controller, and the collider swapper that answers the
    // collider (and chest) queries for enemies and companions too.
    static GameObject Character(string name, Transform parent, Vector3 pos, string layer, string clock, int hp)
    {
        var go = Go(name, parent, pos, layer);
        go.AddComponent<Chronos.Timeline>().globalClockKey = clock;
        var box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(0.8f, 1.8f); box.offset = new Vector2(0f, 0.9f);
        go.AddComponent<Prime31.CharacterController2D>().platformMask = LayerMask.GetMask("Ground", "Obstacles");
        var swapper = go.AddComponent<PlayerColliderSwapper>();
        swapper.PlayerCollider = box;
        swapper.StandingSetting = swapper.CrouchSetting = swapper.HangingSetting =
            new PlayerColliderSwapper.Collider2DSetting { Offset = box.offset, Size = box.size, TargetOffset = new Vector2(0f, 1.2f) };
        var health = go.AddComponent<Health>();
        health.maxHealth = health.currentHealth = hp;
        return go;
    }

    static SkeletonAnimation Skeleton(Transform parent)
    {
        var skeleton = Obj("Skeleton", parent).AddComponent<SkeletonAnimation>();
        skeleton.skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
        return skeleton;
    }

    // ---- the enemy: a gunslinger (or a demolisher, throwing the game's dynamite) with its hub, state machine (Animator with
    // its states on the Spine skeleton), aiming grades, movement, weapon, hitbox and health bar ----
    static EnemyActor BuildEnemy(Transform parent, Vector3 pos, int hp, bool demolisher)
    {
        var go = Character(demolisher ? "Demolisher" : "Gunslinger", parent, pos, "Characters", "Enemy", hp);
        go.tag = "Enemy";
        go.AddComponent<TBEnemySystemHub>();
        var skeleton = Skeleton(go.transform);
        var sd = skeleton.skeletonDataAsset.GetSkeletonData(true);
        sd.AddAnimation("idle", 1f);
        sd.AddAnimation("death", 1f);
        foreach (var g in new[] { "-1", "0", "+1" }) sd.AddAnimation("shoot_" + g, 0.6f).AddEvent(0.2f, "gunshot");
        foreach (var g in new[] { "-1", "0", "+1" }) sd.AddAnimation("throw_" + g, 0.6f).AddEvent(0.3f, g + "_shoot");
        sd.DefaultSkin.SetAttachment(sd.AddSlot("hitbox", "body").Index, "body", new Spine.BoundingBoxAttachment("body", -0.4f, 0f, 0.4f, 0f, 0.4f, 1.8f, -0.4f, 1.8f));

        var anim = new RuntimeAnimatorController { name = "Gunslinger" };
        foreach (var (name, state, clip, notifyEnd) in new[] { ("Idle", EnemyStateMachine.EnemyStates.Idle, "idle", false),
            ("Shoot", EnemyStateMachine.EnemyStates.Shoot, "shoot_", true), ("Throw", EnemyStateMachine.EnemyStates.Throwing, "throw_", true),
            ("Death", EnemyStateMachine.EnemyStates.Death, "death", false) })
        {
            anim.AddState(name, 1f);
            var b = name == "Shoot" || name == "Throw" ? anim.AddBehaviour<EnemyGradedState>(name) : anim.AddBehaviour<EnemyState>(name);
            b.State = state; b.StateAnimation = clip; b.Loop = name == "Idle"; b.NotifyAnimationEnd = notifyEnd;
        }
        anim.AddTransition("Idle", "Shoot").WhenTrigger("Shoot");
        anim.AddTransition("Shoot", "Idle").WhenTrigger("AnimationEnd");
        anim.AddTransition("Idle", "Throw").WhenTrigger("Throw");
        anim.AddTransition("Throw", "Idle").WhenTrigger("AnimationEnd");
        anim.AddAnyStateTransition("Death").WhenTrigger("Death");
        anim.AddParameter("Alive", AnimatorControllerParameterType.Bool, 1f);
        var animator = Animate(go, anim);
        go.AddComponent<AimingGradeTable>().GradePoints = new[] { -1, 0, 1 }
            .Select(g => new AimingGradeTable.AimingGradePoint { Grade = g, Angle = 30f * g }).ToList();
        var machine = go.AddComponent<EnemyStateMachine>();
        machine.StateController = animator; machine.Animation = skeleton;

        Transform Bone(string name, float x, float y) => Go(name, go.transform, pos + new Vector3(x, y)).transform;
        var move = go.AddComponent<EnemyMovementController>();
        move.Controller = go.GetComponent<Prime31.CharacterController2D>();
        var weapon = go.AddComponent<EnemyWeaponController>();
        weapon.HipBone = Bone("Hip", 0f, 1f);
        weapon.StraightAimBone = Bone("Aim", 0f, 1.3f);
        weapon.GunTipFront = weapon.GunTipBack = weapon.GunTipBottomFront = weapon.GunTipBottonBack = Bone("GunTip", -0.6f, 1.3f);
        weapon.PrimaryWeapon = Revolver();
        EnemyActor actor;
        if (demolisher)
        {
            var dynamite = UnityEngine.Object.FindObjectOfType<UnlockableManager>().ExplosiveWeapons[0];
            weapon.DynamiteWeapon = dynamite;
            weapon.AreaDamager = go.AddComponent<BattleArenaAreaDamager>();
            var thrower = go.AddComponent<DemolisherActor>();
            thrower.Dynamite = dynamite;
            thrower.Behaviour = DynamiteTree();
            actor = thrower;
        }
        else
        {
            actor = go.AddComponent<GunslingerEnemy>();
            actor.Behaviour = PlainestTree();
        }
        actor.MovementController = move; actor.WeaponController = weapon;
        actor.Motion = new Actor.MotionCapabilities();
        actor.SkeletonObject = skeleton;
        move.Actor = weapon.Actor = actor;
        go.AddComponent<StatusEffectControl>();

        // The hitbox: the skeleton's bounding box, tagged BodyHead, reporting body shots to Health; it stops the player's shots.
        var hit = Go("Hitbox", skeleton.transform, pos, "Characters", "BodyHead");
        var follower = hit.AddComponent<BoundingBoxFollower>();
        follower.skeletonRenderer = skeleton; follower.slotName = "hitbox";
        hit.AddComponent<BodyshotReciever>().BoundingBoxName = "body";
        hit.AddComponent<ColliderPenetrableByAmmo>().Blocks = Actor.Factions.Player;

        var bar = go.AddComponent<EnemyHealthBarControl>();
        bar.HealthBarBase = Obj("HealthBar", go.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        bar.HealthPoints = Enumerable.Range(0, hp).Select(i => Obj("HP" + i, bar.HealthBarBase.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>()).ToArray();
        return actor;
    }

    // ---- the companion: Ace with his SecondaryPlayerCharacterSystemHub, movement, weapon, skill control and his own state
    // machine (Idle and Walk on his skeleton) ----
    static AceActor BuildAce(Transform parent, Vector3 pos)
    {
        var go = Character("Ace", parent, pos, "PlayerLayer", "Player", 6);
        go.AddComponent<SecondaryPlayerCharacterSystemHub>().PlayerCollider = go.GetComponent<BoxCollider2D>();
        go.AddComponent<PhysicsSensors>();
        var move = go.AddComponent<SecondaryPCMovementController>();
        move.WalkSpeed = 4f;
        var weapons = go.AddComponent<PCWeaponController>();
        weapons.PrimaryWeapon = Revolver();
        var skills = go.AddComponent<SecondarySkillControl>();
        skills.Skills = new SkillBase[0]; skills.MaxSkillResource = 3; skills.WeaponControler = weapons;
        var skeleton = Skeleton(go.transform);
        var states = new RuntimeAnimatorController { name = "Ace" };
        foreach (var (name, state, clip) in new[] { ("Idle", PlayerStateSystemHub.StateNames.Idle, "idle"), ("Walk", PlayerStateSystemHub.StateNames.Walk, "walk") })
        {
            states.AddState(name, 1f, loop: true);
            var b = states.AddBehaviour<PlayerCharacterState>(name);
            b.StateEnum = state; b.StateAnimation = clip;
        }
        states.AddTransition("Idle", "Walk").WhenBool("IsMoving", true);
        states.AddTransition("Walk", "Idle").WhenFloat("SpeedX", RuntimeAnimatorController.ConditionMode.Less, 0.1f).WhenFloat("SpeedX", RuntimeAnimatorController.ConditionMode.Greater, -0.1f);
        var machineGO = Obj("StateMachine", go.transform);
        var animator = Animate(machineGO, states);
        animator.enabled = false;   // the state machine hub enables it once its states are registered
        var machine = machineGO.AddComponent<SecondaryPCStateMachine>();
        machine.Animator = animator; machine.AnimationTarget = skeleton;

        var actor = go.AddComponent<AceActor>();
        actor.HUD = PlayerActor.HUDType.Ace;
        actor.Affiliation = Actor.Factions.Player;
        actor.Motion = new Actor.MotionCapabilities();
        actor.MoveController = move; actor.Graphics = skeleton;
        return actor;
    }

    static ColtWeapon Revolver()
    {
        var gun = ScriptableObject.CreateInstance<ColtWeapon>();
        gun.name = gun.Tag = "Revolver"; gun.MaxAmmo = 6; gun.DamageDealt = 1; gun.ShotForce = 2000f; gun.CameraShakePreset = "";
        gun.ShotPrefab = Engine.CreatePrefab("Bullet", typeof(Chronos.Timeline), typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(Bullet));
        gun.ShotPrefab.GetComponent<Rigidbody2D>().gravityScale = 0f;
        gun.ShotPrefab.GetComponent<CircleCollider2D>().isTrigger = true;
        return gun;
    }

    // Root -> Shoot, whose target is Sense Player's player output (0): the serialized nodes (ClassType ids, knob connections)
    // as the tree asset holds them, rebuilt by OnAfterDeserialize; the variables are the mandatory ones the actor's memory fills.
    static BT PlainestTree() => Tree("Gunslinger",
        new BT.Node_Serialized { ClassType = (int)BT.NodeType.RootNode, FlowOutputs = new[] { IO(V.Void, 1, K.InputFlow) } },
        new BT.Node_Serialized { ClassType = (int)BT.NodeType.ShootNode, FlowInput = IO(V.Void, 0, K.OutputFlow), FlowOutputs = new[] { IO() },
            VariableInputs = new[] { IO(V.GameObject, 2, K.OutputVariable) } },
        SensePlayer(IO(V.GameObject, 1, K.InputVariable)));

    // Root -> Dynamite Targeting (target: Sense Player's player; forces 5 to 15 in 11 steps: constants) -> Then -> Throw
    // Dynamite, whose angle is the targeting's angle output (1) and whose target is the player.
    static BT DynamiteTree()
    {
        var player = IO(V.GameObject, 1, K.InputVariable);
        player.NodeIndices.Add(new BT.Connection_Serialized(2, K.InputVariable, 1));
        return Tree("Demolisher",
            new BT.Node_Serialized { ClassType = (int)BT.NodeType.RootNode, FlowOutputs = new[] { IO(V.Void, 1, K.InputFlow) } },
            new BT.Node_Serialized { ClassType = (int)BT.NodeType.SingleDynamiteTargetingNode, FlowInput = IO(V.Void, 0, K.OutputFlow),
                FlowOutputs = new[] { IO(V.Void, 2, K.InputFlow), IO() },
                VariableInputs = new[] { IO(V.GameObject, 3, K.OutputVariable), IO(V.Float, 4, K.OutputVariable), IO(V.Float, 5, K.OutputVariable), IO(V.Int, 6, K.OutputVariable) },
                VariableOutputs = new[] { IO(V.Float), IO(V.Float, 2, K.InputVariable) } },
            new BT.Node_Serialized { ClassType = (int)BT.NodeType.ThrowDynamiteActionNode, FlowInput = IO(V.Void, 1, K.OutputFlow), FlowOutputs = new[] { IO() },
                VariableInputs = new[] { IO(V.Float, 1, K.OutputVariable, 1), IO(V.GameObject, 3, K.OutputVariable) } },
            SensePlayer(player),
            Constant(new EnemyActor.VarBase(5f), 1, 1), Constant(new EnemyActor.VarBase(15f), 1, 2), Constant(new EnemyActor.VarBase(11), 1, 3));
    }

    static BT Tree(string name, params BT.Node_Serialized[] nodes)
    {
        var tree = ScriptableObject.CreateInstance<BT>();
        tree.name = tree.Name = name;
        tree.Variables = new[] { ("MoveSpeed", V.Int), ("Range", V.Float), ("MinRange", V.Float), ("MaxAPCount", V.Int) }
            .Select(v => new BT.TreeVariable { DefaultVariable = true, VarName = v.Item1, VariableType = v.Item2 }).ToList();
        Set(tree, "SerializedNodes", nodes.ToList());
        tree.OnAfterDeserialize();
        return tree;
    }

    static BT.IO_Serialized IO(V type = V.Void, int node = -1, K knob = K.None, int index = 0)
    {
        var io = new BT.IO_Serialized(new Rect(0, 0, 10, 10), type);
        if (node >= 0) io.NodeIndices.Add(new BT.Connection_Serialized(node, knob, index));
        return io;
    }

    static BT.Node_Serialized SensePlayer(BT.IO_Serialized player) => new BT.Node_Serialized { ClassType = (int)BT.NodeType.SensePlayerNode,
        FlowInput = IO(), FlowOutputs = new[] { IO() }, VariableOutputs = new[] { player, IO(V.Vector), IO(V.Float), IO(V.Float), IO(V.Bool), IO(V.String), IO(V.Vector) } };

    static BT.Node_Serialized Constant(EnemyActor.VarBase value, int node, int input) => new BT.Node_Serialized { ClassType = (int)BT.NodeType.ConstantNode,
        FlowInput = IO(), VariableOutputs = new[] { IO(value.Type, node, K.InputVariable, input) }, Values = value };

    // ---- driving the game ----
    static GameControl Game => GameControl.Instance;
    static GUIControl.GameViewMode View => Game.ViewMode;
    static GUI State => BattleArenaInputController.Instance.ArenaState;
    PlayerActor Player => Game.Player.Actor;

    static void NoErrorsSince(int errors) => Assert.True(errors == Engine.ExceptionCount, Engine.LastException?.ToString());

    // Walks right into the arena's area and waits for the player's turn (the intro banner brings the HUD back).
    void EnterArena(Func<bool> ready = null)
    {
        StandInInput.Hold("D");
        RunUntil(() => arena.Active, 300);
        StandInInput.Release("D");
        RunUntil(ready ?? (() => State == GUI.NoActionSelected && arena.SubscribedToBattle), 600);
    }

    [Fact]
    public void EnteringTheAreaStartsTheBattle()
    {
        Boot();
        int errors = Engine.ExceptionCount;
        Assert.False(arena.Active);
        EnterArena();
        NoErrorsSince(errors);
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
        NoErrorsSince(errors);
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
        NoErrorsSince(errors);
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
        var actor = arena.ActorManager.CurrentActor;
        Press("E", 40);
        StandInInput.Hold("F");
        RunUntil(() => arena.ActorManager.CurrentActor != actor, 120);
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
        NoErrorsSince(errors);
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
        NoErrorsSince(errors);
        Assert.Equal(health.maxHealth - 1, health.currentHealth);
        Assert.Equal(0, enemy.GetComponent<Animator>().GetInteger("AimGrade"));   // the aim (a few degrees down) snapped to grade 0
        Assert.Equal(0, enemy.CurrentAp);
        Assert.Equal(new List<int> { 0, 1, 2 }, enemy.Behaviour.LastUsedNodes.Distinct().OrderBy(i => i).ToList());

        // A tree loads when its variable nodes' saved choice is past its variables (the fifth of four, since removed).
        Tree("Gunslinger", new BT.Node_Serialized { ClassType = (int)BT.NodeType.VariableAccesNode, FlowInput = IO(),
            VariableOutputs = new[] { IO(), IO(), IO() }, SelectedPopup = 4 }, Assign(4, IO()));
    }

    [Fact]
    public void TheDemolisherThrowsDynamiteTowardThePlayer()
    {
        Boot(demolisher: true);
        EnterArena();
        int errors = Engine.ExceptionCount;
        EndTurn();
        RunUntil(() => enemy.Instructions?.Count > 0, 300);
        var throwing = enemy.Instructions.Single();
        Assert.Equal(EnemyActor.ActionTypes.Throw, throwing.Type);
        Assert.InRange(throwing.Angle, 91f, 179f);   // the targeting node's angle: up and to the left, where the player stands
        RunUntil(() => arena.ThrownDynamites.Count == 1, 300);
        Assert.Same(enemy, arena.ThrownDynamites[0].Owner);
        RunUntil(() => arena.ActorManager.CurrentIsPlayer, 1200);   // his turn ends once the stick rests
        NoErrorsSince(errors);
        // It rests in the arena on the player's side (thrown at angle 0 it would fly right, out of the arena).
        Assert.True(arena.ThrownDynamites.Single().DynamiteObject.transform.position.x < Player.transform.position.x);
    }

    // Gives the enemy a tree whose variables are the mandatory four and then the extra ones, its memory filled from their
    // defaults.
    void Think(BT.TreeVariable[] extra, params BT.Node_Serialized[] nodes)
    {
        var tree = Tree("Thinker");
        tree.Variables.AddRange(extra);
        Set(tree, "SerializedNodes", nodes.ToList());
        tree.OnAfterDeserialize();
        enemy.Behaviour = tree;
        enemy.InitializeMemory();
    }

    // A Variable Assign node: what its input is given goes into the tree's variable at that index.
    static BT.Node_Serialized Assign(int variable, BT.IO_Serialized input) => new BT.Node_Serialized {
        ClassType = (int)BT.NodeType.VariableAssignNode, VariableInputs = new[] { input }, SelectedPopup = variable };

    [Fact]
    public void ARandomMoveCostsTheStepsFromWhereTheEnemyStands()
    {
        Boot();
        EnterArena();
        int errors = Engine.ExceptionCount;
        // Root -> Random Movement with 1 AP to use; the waypoint it picks goes to Goal (4) and its AP cost to Cost (5).
        Think(new[] { new BT.TreeVariable { VarName = "Goal", VariableType = V.String }, new BT.TreeVariable { VarName = "Cost", VariableType = V.Int } },
            new BT.Node_Serialized { ClassType = (int)BT.NodeType.RootNode, FlowOutputs = new[] { IO(V.Void, 1, K.InputFlow) } },
            new BT.Node_Serialized { ClassType = (int)BT.NodeType.RandomMovementNode, FlowInput = IO(V.Void, 0, K.OutputFlow), FlowOutputs = new[] { IO() },
                VariableInputs = new[] { IO(V.Int, 2, K.OutputVariable) },
                VariableOutputs = new[] { IO(V.String, 3, K.InputVariable), IO(V.Int, 4, K.InputVariable) } },
            Constant(new EnemyActor.VarBase(1), 1, 0),
            Assign(4, IO(V.String, 1, K.OutputVariable)), Assign(5, IO(V.Int, 1, K.OutputVariable, 1)));
        enemy.MoveSpeedBase = 1;   // 1 AP walks one step: from W10 to W9, or he stays
        UnityEngine.Random.InitState(3);   // he may stay on W10 or step to W9: a draw that picks W9
        EndTurn();
        RunUntil(() => arena.ActorManager.CurrentIsPlayer, 1200);   // with no instructions his turn ends
        NoErrorsSince(errors);
        Assert.Equal("W9", enemy.Memory["Goal"].Str);   // the neighbour is in range
        Assert.Equal(1, enemy.Memory["Cost"].Int);      // one step, one AP
    }

    [Fact]
    public void AVectorVariablesXAndYReachTheNodesOnItsPartialOutputs()
    {
        Boot();
        EnterArena();
        int errors = Engine.ExceptionCount;
        // Root -> the vector variable Spot (4), (8, 3), its whole output unconnected: its x output feeds Range (1), its y MinRange (2).
        Think(new[] { new BT.TreeVariable { VarName = "Spot", VariableType = V.Vector, DefaultVector = new Vector2(8f, 3f) } },
            new BT.Node_Serialized { ClassType = (int)BT.NodeType.RootNode, FlowOutputs = new[] { IO(V.Void, 1, K.InputFlow) } },
            new BT.Node_Serialized { ClassType = (int)BT.NodeType.VariableAccesNode, FlowInput = IO(V.Void, 0, K.OutputFlow), SelectedPopup = 4,
                VariableOutputs = new[] { IO(V.Vector), IO(V.Float, 2, K.InputVariable), IO(V.Float, 3, K.InputVariable) } },
            Assign(1, IO(V.Float, 1, K.OutputVariable, 1)), Assign(2, IO(V.Float, 1, K.OutputVariable, 2)));
        EndTurn();
        RunUntil(() => arena.ActorManager.CurrentIsPlayer, 1200);
        NoErrorsSince(errors);
        Assert.Equal(8f, enemy.Memory["Range"].Float);      // they held the gunslinger's shooting ranges, 10 and 5
        Assert.Equal(3f, enemy.Memory["MinRange"].Float);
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
        EndTurn();   // the enemy's turn: its shot costs the player 1 health
        RunUntil(() => arena.ActorManager.CurrentIsPlayer && State == GUI.NoActionSelected, 1200);
        ShootEnemy();
        ShootEnemy();
        Assert.False(enemy.Alive);
        var triumph = UnityEngine.Object.FindObjectOfType<TriumphScreenController>();
        RunUntil(() => triumph.CurrentCanvasGroup.alpha == 1f && View == GUIControl.GameViewMode.SummaryScreen, 300);
        Assert.Equal(GUI.SummaryScreen, State);
        Assert.Contains("ShowSummaryScreenEvent", probe.Names);
        Engine.Run(120);   // the score table comes in, then its buttons answer
        // Two pistol hits and two turns, each worth 10 in an elimination arena; the health lost takes 10 off.
        Assert.Contains("+30", FirstScene.Show());
        Assert.True(arena.Active);

        Press("RightArrow", 5);
        Press("Return", 10);
        NoErrorsSince(errors);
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
        NoErrorsSince(errors);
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
        NoErrorsSince(errors);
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
        NoErrorsSince(errors);
    }

    [Fact]
    public void ReloadHealAndMeleeDoWhatTheirCodeSays()
    {
        Boot(enemyHealth: 3);   // a tougher gunslinger, so next to him the knife is not swapped for a bloodsuck
        EnterArena();
        int errors = Engine.ExceptionCount;
        var health = Game.Player.PlayerHealth;
        ShootEnemy();
        Assert.Equal(5, Player.AmmoInfo.PrimaryShotCount);
        // Reload refills the cylinder; it costs 1 AP unless the Good path's passive skill is learned.
        Pick(AT.Reload);
        Press("Space", 30);
        Assert.Equal(6, Player.AmmoInfo.PrimaryShotCount);
        Assert.Equal(0, Player.CurrentAp);
        RunUntil(() => arena.ActorManager.CurrentIsPlayer && State == GUI.NoActionSelected, 1200);   // the enemy shot back
        Assert.Equal(health.maxHealth - 1, health.currentHealth);

        // Heal drinks the potion: 5 HP, up to the maximum.
        Pick(AT.Heal);
        Press("Space", 30);
        Assert.Equal(health.maxHealth, health.currentHealth);
        Assert.Equal(0, Player.HealthPotionAmount);
        Assert.Equal(Player.MaxAp - 1, Player.CurrentAp);

        // Melee needs an enemy on a neighbouring waypoint: walk up (3 steps, 1 AP), then, next turn, stab.
        Pick(AT.Move);
        for (int i = 0; i < 3; i++) Press("D", 10);
        Press("Space");
        RunUntil(() => arena.ActorManager.CurrentIsPlayer && State == GUI.NoActionSelected && !Player.PerformingAction, 1200);
        Assert.Equal("W9", Player.CurrentWaypoint.Name);
        Pick(AT.Melee);
        Press("Space");
        RunUntil(() => enemy.CurrentHealth == 1, 120);
        Assert.Equal(Player.MaxAp - 1, Player.CurrentAp);
        RunUntil(() => !Player.PerformingAction, 120);
        NoErrorsSince(errors);
    }

    [Fact]
    public void DynamiteIsThrownAndBlowsUpOnTheThrowersNextTurn()
    {
        Boot();
        EnterArena();
        int errors = Engine.ExceptionCount;
        int sticks = Player.AmmoInfo.DynamiteCount;
        Pick(AT.Dynamite);
        Press("Space");
        RunUntil(() => arena.ThrownDynamites.Count == 1 && !Player.PerformingAction, 300);
        // It burns for the weapon's turns, counted on its thrower's turns.
        Assert.Same(Player, arena.ThrownDynamites[0].Owner);
        Assert.Equal(1, arena.ThrownDynamites[0].TurnsLeft);
        Assert.Equal(Player.MaxAp - 1, Player.CurrentAp);
        Assert.Equal(sticks - 1, Player.AmmoInfo.DynamiteCount);
        EndTurn();
        RunUntil(() => arena.ThrownDynamites.Count == 0, 1200);   // the new round starts with the player's fuse
        Assert.True(Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.IsShaking);   // the blast shakes the camera (the "Dynamite" preset)
        RunUntil(() => !enemy.Alive, 1200);   // the blast reaches the enemy
        Assert.True(Game.Player.PlayerHealth.currentHealth < Game.Player.PlayerHealth.maxHealth);   // he shot before it blew
        NoErrorsSince(errors);
    }

    [Fact]
    public void TheCompanionTakesHisTurn()
    {
        Boot(companion: true);
        EnterArena();
        var probe = Listen();
        int errors = Engine.ExceptionCount;
        Assert.Equal("W3", ace.CurrentWaypoint.Name);
        EndTurn();
        RunUntil(() => arena.ActorManager.CurrentActor == ace && State == GUI.NoActionSelected, 300);
        var change = probe.Of<ActorEventContext>("ActorChangesEvent").Last();
        Assert.Same(ace, change.CurrentActor);
        Assert.Equal(PlayerActor.HUDType.Ace, change.HUD);
        Assert.Equal(ace.MaxAp, ace.CurrentAp);
        // The player plays his turn from the same wheel: a step to the right.
        Pick(AT.Move);
        Press("D", 10);
        Press("Space");
        RunUntil(() => !ace.PerformingAction, 300);
        Assert.Equal("W4", ace.CurrentWaypoint.Name);
        Assert.Equal(X(4), ace.transform.position.x, 2);
        Assert.Equal(ace.MaxAp - 1, ace.CurrentAp);
        EndTurn();
        Assert.Same(enemy, arena.ActorManager.CurrentActor);
        NoErrorsSince(errors);
    }
}
