// Free roam, from the player's keys through InputManager to the result: move, sprint, jump, ledges and
// ladders; draw, aim, shoot and reload; drink a potion; interact; pick up items, cash and collectibles; a hazard and the
// respawn after a small death, with its heatmap event. Each test boots the first scene, starts a new game into a
// "Chapter 1" built with the fewest objects the job needs (a LevelInfo with its entry checkpoint, a floor on the
// "Ground" layer, ...), and plays the player made from the host's player prefab. Also: the arena skill keys 1–4 reaching
// SkillControl.
using System;
using System.Collections.Generic;
using System.Linq;
using GALDEVIO.UI;
using Spine.Unity;
using UnityEngine;
using UnityAnalyticsHeatmap;
using Xunit;
using static TestSetup;
using State = PlayerStateSystemHub.StateNames;

public class FreeRoamJobTests : JobTests
{
    PlayerSystemHub player;
    PlayerStateSystemHub states;
    readonly List<State> body = new List<State>(), hands = new List<State>();
    int errors;

    public FreeRoamJobTests()
    {
        UnityEngine.Random.InitState(7);
    }

    // ---- the level and the player ----

    static GameObject Obj(string name, float x, float y, Transform parent = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, 0f);
        return go;
    }
    static GameObject Block(string name, float x0, float x1, float y0, float y1, string layer = "Ground")
    {
        var go = Obj(name, (x0 + x1) / 2f, (y0 + y1) / 2f);
        go.layer = LayerMask.NameToLayer(layer);
        go.AddComponent<BoxCollider2D>().size = new Vector2(x1 - x0, y1 - y0);
        return go;
    }
    // An area the player walks into (its owner hub hears ObjectEntersOrExitsAreaEvent), centred at (x, y) under the owner.
    static GameObject Area(Transform owner, float x, float y, float width, float height)
    {
        var go = Obj("Area", x, y, owner);
        var box = go.AddComponent<BoxCollider2D>();
        box.isTrigger = true; box.size = new Vector2(width, height);
        go.AddComponent<AreaEnterExitTrigger>();
        return go;
    }

    // New game on slot 0 loads "Chapter 1": the level's info and entry checkpoint at x = 0, the floor, and what `build` adds.
    void Enter(Action build, bool defaultPotion = true)
    {
        RegisterChapter(Vector3.zero, info =>
        {
            info.DefaultPotion = defaultPotion;
            build();
        });
        NewGame();
        RunUntil(() => UIControll.instance.ViewMode == GUIControl.GameViewMode.InGameFree);
        player = GameControl.Instance.Player;
        states = player.GetComponentInChildren<PlayerStateSystemHub>();
        Run(30);
        errors = Engine.ExceptionCount;
    }

    float X => player.transform.position.x;
    float Y => player.transform.position.y;

    // Runs frames, noting each state the body and hands layers of the player's state machine enter.
    void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            Engine.Step();
            if (states?.CurrentState == null) continue;
            if (body.Count == 0 || body[body.Count - 1] != states[0]) body.Add(states[0]);
            if (hands.Count == 0 || hands[hands.Count - 1] != states[1]) hands.Add(states[1]);
        }
    }
    void RunUntil(Func<bool> done, int max = 600) { for (int i = 0; i < max && !done(); i++) Run(1); }
    static void AssertInOrder(IList<State> seen, params State[] expected)
    {
        int at = 0;
        foreach (var s in seen) if (at < expected.Length && s == expected[at]) at++;
        Assert.True(at == expected.Length, "states seen: " + string.Join(", ", seen));
    }

    // ---- moving, ledges and ladders ----

    [Fact]
    public void KeysWalkSprintJumpGrabALedgePullUpAndClimbALadder()
    {
        Enter(() =>
        {
            Block("Ledge", 10f, 14f, 0f, 4f);
            Block("Cliff", 18f, 22f, 0f, 5f);
            var ladder = Obj("Ladder", 17.55f, 0f).AddComponent<LadderSystemHub>();
            ladder.StepDistance = 0.5f; ladder.StepCount = 8; ladder.LastStepDistance = 1f;
            Area(ladder.transform, -0.5f, 2.5f, 2f, 5f).AddComponent<InteractObjectControl>();
        });
        Assert.Equal(0f, Y, 2);   // standing on the floor the character controller found

        StandInInput.Hold("D"); Run(30);
        float walked = X;
        StandInInput.Hold("LeftShift"); Run(30);
        float sprinted = X - walked;
        Assert.True(walked > 1f && sprinted > 1.5f * walked, $"walked {walked}, sprinted {sprinted}");
        StandInInput.Release("LeftShift");
        // Stop short of the ledge's wall and jump straight up: rising while touching a wall stops the jump, since
        // PhysicsSensors' outermost ceiling ray starts 0.01 beyond the collider, inside the wall.
        RunUntil(() => X > 9.1f);
        StandInInput.Release("D"); Run(10);
        StandInInput.Hold("Space");
        float peak = 0f;
        for (int i = 0; i < 90 && states[0] != State.Hanging; i++) { Run(1); peak = Mathf.Max(peak, Y); }
        StandInInput.Release("Space");
        Assert.True(peak > 2.5f, "peak " + peak);
        Assert.Equal(State.Hanging, states[0]);
        Run(30);
        StandInInput.Hold("W"); Run(60); StandInInput.Release("W");
        Assert.Equal(State.Idle, states[0]);
        Assert.Equal(4f, Y, 1);                // pulled up onto the ledge
        Assert.True(X > 10f);

        StandInInput.Hold("D"); RunUntil(() => X > 17.5f);   // off the ledge, along the floor to the ladder
        StandInInput.Release("D"); Run(10);
        StandInInput.Press("E"); Run(10);
        Assert.Equal(State.Ladder_Idle, states[0]);
        StandInInput.Hold("W"); Run(60); StandInInput.Release("W");   // up two steps, then straight back down, and stop
        StandInInput.Hold("S"); Run(60); StandInInput.Release("S"); Run(30);
        StandInInput.Hold("W"); Run(300); StandInInput.Release("W");
        Assert.Equal(5f, Y, 1);                // climbed and pulled up onto the cliff
        Assert.True(X > 18f);
        AssertInOrder(body, State.Idle, State.Walk, State.Sprint, State.Walk, State.Idle, State.JumpUp, State.JumpFall,
            State.Hanging, State.PullingUp, State.Idle, State.Walk, State.JumpFall, State.Idle, State.Ladder_Idle,
            State.Ladder_Up, State.Ladder_Down, State.Ladder_Idle, State.Ladder_Up, State.Ladder_PullingUp, State.Idle);
        Assert.Equal(errors, Engine.ExceptionCount);
    }

    // ---- the gun ----

    [Fact]
    public void RightMouseDrawsAimsAndLeftMouseShootsATargetDownThenRReloads()
    {
        Health target = null;
        Enter(() =>
        {
            var hub = Obj("Target", 4f, 0f).AddComponent<SystemHub>();
            target = hub.gameObject.AddComponent<Health>();
            target.maxHealth = target.currentHealth = 3; target.HitShakePreset = "";
            var hitBox = Block("HitBox", 3.5f, 4.5f, 0f, 3f, "Characters");
            hitBox.transform.SetParent(hub.transform, true);
            hitBox.AddComponent<BoundingBoxFollower>();
            hitBox.AddComponent<BodyshotReciever>();
        });
        var weapons = player.WeaponControls;
        var gun = weapons.WeaponInfo[weapons.PrimaryWeapon];

        StandInInput.Hold("Mouse1"); Run(20);
        Assert.True(gun.GunDrawn);
        Assert.Equal(State.Aiming, states[1]);
        Assert.True(weapons.AimControl.TargetingLine.gameObject.activeInHierarchy);
        float angle = weapons.AimControl.AimingAngle;
        StandInInput.SetAxis("Mouse Y", 0.5f); Run(3); StandInInput.SetAxis("Mouse Y", 0f);
        Assert.True(weapons.AimControl.AimingAngle > angle + 3f);   // the mouse raises the aim (3 per unit)

        StandInInput.Press("Mouse0"); Run(1);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Bullet>());
        Assert.True(Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.IsShaking);   // the shot shakes the camera (the gun's preset)
        Assert.Equal(5, gun.CurrentAmmo);
        Run(30);
        Assert.Equal(2, target.currentHealth);   // the bullet hit the BodyshotReciever, whose Health took the damage
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Bullet>());

        StandInInput.Press("R"); Run(40);
        Assert.Equal(6, gun.CurrentAmmo);
        StandInInput.Release("Mouse1"); Run(20);
        Assert.False(gun.GunDrawn);
        AssertInOrder(hands, State.Idle, State.Aiming, State.Reloading, State.Aiming, State.Idle);
        Assert.Equal(errors, Engine.ExceptionCount);
    }

    // ---- the potion ----

    [Fact]
    public void HoldingFDrinksThePotionAndHealsButNotWithoutOne()
    {
        Enter(() => { });                        // LevelInfo.DefaultPotion: the level starts the player with one potion
        var actor = player.Actor;
        Assert.Equal(1, actor.HealthPotionAmount);
        player.PlayerHealth.Damage(6, player.transform.position + Vector3.right);
        Assert.Equal(4, player.PlayerHealth.currentHealth);

        StandInInput.Hold("F"); Run(40); StandInInput.Release("F"); Run(5);
        Assert.Equal(0, actor.HealthPotionAmount);
        Assert.Equal(9, player.PlayerHealth.currentHealth);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<Notification>(), n => n.textmesh.text == "5");
        Assert.Contains(State.HealthPotionAction, hands);

        StandInInput.Hold("F"); Run(40); StandInInput.Release("F"); Run(5);
        Assert.Equal(9, player.PlayerHealth.currentHealth);
        Assert.Equal(0, actor.HealthPotionAmount);
        Assert.Equal(errors, Engine.ExceptionCount);
    }

    // ---- interacting ----

    [Fact]
    public void EAtAFlagSwitchFlipsItAndEAtALeverOpensAGateThatStaysOpen()
    {
        FlagSwitchSystemHub flag = null;
        GateControlSystemHub gate = null;
        Enter(() =>
        {
            flag = Obj("FlagSwitch", 3f, 0f).AddComponent<FlagSwitchSystemHub>();
            flag.TargetSkin = "raised";
            var asset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            asset.GetSkeletonData(true).AddSkin("raised");
            flag.Flag = Obj("Flag", 0f, 2f, flag.transform).AddComponent<SkeletonAnimation>();
            flag.Flag.skeletonDataAsset = asset;
            Area(flag.transform, 0f, 1f, 2f, 2f).AddComponent<InteractObjectControl>();
            // A gate whose closed wall blocks the way at x = 10, and its lever at x = 7.
            gate = Obj("Gate", 10f, 0f).AddComponent<GateControlSystemHub>();
            gate.OpeningAnimationName = "opening"; gate.ClosingAnimationName = "closing";
            gate.ClosedCollider = Block("Closed", 10f, 10.5f, 0f, 3f).GetComponent<BoxCollider2D>();
            gate.OpenedCollider = Block("Opened", 10f, 10.5f, 3f, 3.5f).GetComponent<BoxCollider2D>();
            gate.ClosedCollider.transform.SetParent(gate.transform, true);
            gate.OpenedCollider.transform.SetParent(gate.transform, true);
            gate.OpenedCollider.gameObject.SetActive(false);
            var lever = Obj("Lever", -3f, 0f, gate.transform).AddComponent<InteractableTripWireSystemHub>();
            Area(lever.transform, 0f, 1f, 2f, 2f).AddComponent<InteractObjectControl>();
        });
        StandInInput.Hold("D"); RunUntil(() => X > 2.5f); StandInInput.Release("D"); Run(10);
        Assert.False(flag.Taken);
        StandInInput.Press("E"); Run(1);
        Assert.True(flag.Taken);
        Assert.False(flag.InteractControl.IsActive);
        Assert.Null(player.GetComponent<PlayerInteractHandler>().InteractedObject);
        Run(100);
        Assert.Equal("raised", flag.Flag.skeleton.Skin.Name);

        StandInInput.Hold("D"); RunUntil(() => X > 6.5f); StandInInput.Release("D"); Run(10);
        Assert.False(gate.Open);
        StandInInput.Press("E"); Run(5);
        Assert.True(gate.Open);
        StandInInput.Hold("D"); RunUntil(() => X > 12f, 200); StandInInput.Release("D"); Run(10);
        Assert.True(gate.Open);                 // walking away from the lever leaves the gate open
        Assert.True(X > 12f);                   // and the player walked through it
        Assert.Equal(errors, Engine.ExceptionCount);
    }

    [Fact]
    public void EAtAnOutOfServiceElevatorsCallButtonOnlyWobblesItAndBackInServiceCallsIt()
    {
        ElevatorSystemHub lift = null;
        Enter(() =>
        {
            // An out-of-service elevator at x = 8, its cabin at floor 0 (top y = 0) below floor 1 (top y = 5), and a
            // call button for floor 1 at x = 3. Its own clock, no easing (so no speed curve), no wheels, one sound for all.
            lift = Obj("Elevator", 8f, 0f).AddComponent<ElevatorSystemHub>();
            lift.gameObject.AddComponent<Chronos.Timeline>().globalClockKey = "DynamicObjects";
            lift.OutOfService = true;
            lift.TargetFloors = new List<BoxCollider2D> { Obj("Floor 0", 0f, -0.5f, lift.transform).AddComponent<BoxCollider2D>(),
                                                          Obj("Floor 1", 0f, 4.5f, lift.transform).AddComponent<BoxCollider2D>() };
            lift.CabinObject = Obj("Cabin", 0f, 0f, lift.transform);
            lift.CabinGroundCollider = Obj("Cabin ground", 0f, -0.5f, lift.CabinObject.transform).AddComponent<BoxCollider2D>();
            lift.RestrictionCollidersObject = Obj("Restriction", 0f, 0f, lift.transform);
            lift.AccelerationLength = 0f; lift.Wheels = new ElevatorSystemHub.WheelVisual[0];
            lift.ElevatorStartSound = lift.ElevatorMoveSound = lift.ElevatorStopSound = lift.gameObject.AddComponent<AudioSource>();
            lift.PopulationOverwatch = lift.gameObject.AddComponent<AreaPopulationOverwatch>();
            var button = Obj("Call button", -5f, 0f, lift.transform).AddComponent<ElevatorButton>();
            button.FloorNumber = 1;
            Area(button.transform, 0f, 1f, 2f, 2f).AddComponent<InteractObjectControl>();
        });
        float cabinY = lift.CabinObject.transform.position.y;
        StandInInput.Hold("D"); RunUntil(() => X > 2.5f); StandInInput.Release("D"); Run(10);
        StandInInput.Press("E"); Run(150);
        Assert.Equal(0, lift.CurrentlyAt);      // out of service, the call only wobbled the elevator: the cabin stayed
        Assert.Equal(cabinY, lift.CabinObject.transform.position.y);

        lift.OutOfService = false;              // back in service, the same button (re-armed) calls the cabin up
        StandInInput.Press("E"); Run(150);
        Assert.Equal(1, lift.CurrentlyAt);
        Assert.Equal(cabinY + 5f, lift.CabinObject.transform.position.y, 2);
        Assert.Equal(errors, Engine.ExceptionCount);
    }

    // ---- pickups ----

    [Fact]
    public void WalkingOverPickupsAddsThePotionAndCashAndECollectsAMementoThatIsSaved()
    {
        CollectibleItem memento = null;
        Enter(() =>
        {
            var pick = Obj("PotionPickup", 2f, 0f).AddComponent<PickItemOnEntryTrigger>();
            pick.ItemToPick = ScriptableObject.CreateInstance<HealthPotionItem>();
            pick.ItemToPick.ItemName = "Health potion";
            Area(pick.transform, 0f, 1f, 1f, 2f);
            var cash = Obj("CashReward", 4f, 0f).AddComponent<CashRecieveTrigger>();
            cash.CashAmount = 10; cash.TagCondition = "reward_cash_1";
            Area(cash.transform, 0f, 1f, 1f, 2f);
            memento = Obj("Memento", 6f, 0f).AddComponent<CollectibleItem>();
            memento.CollectibleTag = "memento_harmonica";
            memento.IdleAnimation = "idle"; memento.HoveredAnimation = "hovered"; memento.StaticAnimation = "static";
            memento.Graphics = Obj("Graphics", 0f, 1f, memento.transform).AddComponent<SkeletonAnimation>();
            Area(memento.transform, 0f, 1f, 1f, 2f).AddComponent<InteractObjectControl>();
        }, defaultPotion: false);
        var profile = GameControl.Instance.CurrentProfile;
        int money = profile.MoneyAmount;
        Assert.Equal(0, player.Actor.HealthPotionAmount);

        StandInInput.Hold("D"); RunUntil(() => X > 6f); StandInInput.Release("D"); Run(10);
        Assert.Equal(1, player.Actor.HealthPotionAmount);
        Assert.Equal(money + 10, profile.MoneyAmount);
        Assert.Contains("reward_cash_1", profile.Tags);
        StandInInput.Press("E"); Run(5);
        Assert.Contains("memento_harmonica", profile.Tags);
        Assert.False(memento.Graphics.gameObject.activeSelf);
        using (var saved = ES2Reader.Create("Profile0.bws"))
        {
            var tags = Enumerable.Range(0, saved.Read<int>("tag_count")).Select(i => saved.Read<string>("tag_global_" + i)).ToList();
            Assert.Contains("memento_harmonica", tags);
            Assert.Equal(money + 10, saved.Read<int>("money_earned"));
        }
        Assert.Equal(errors, Engine.ExceptionCount);
    }

    // ---- hazards and the small death ----

    // A bear trap as its scene holds it: the jaws' animations (closing raises "closed"), the trigger area that springs it,
    // the overwatch that finds the player, and the hidden interact area that E holds to break free.
    static BearTrapSystemHub BearTrap(float x)
    {
        var trap = Obj("BearTrap", x, 0f).AddComponent<BearTrapSystemHub>();
        trap.gameObject.AddComponent<Chronos.Timeline>().globalClockKey = "DynamicObjects";
        var asset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
        var data = asset.GetSkeletonData(true);
        foreach (var clip in new[] { "idle", "triggered", "triggered_idle", "closed", "destroy", "sad" }) data.AddAnimation(clip, 0.3f);
        data.AddAnimation("closing", 0.2f).AddEvent(0.1f, "closed");
        trap.AnimationObject = Obj("Jaws", 0f, 0f, trap.transform).AddComponent<SkeletonAnimation>();
        trap.AnimationObject.skeletonDataAsset = asset;
        trap.RestingIdleAnim = "idle"; trap.TriggeredTransitionAnim = "triggered"; trap.TriggeredIdleAnim = "triggered_idle";
        trap.ClosingAnim = "closing"; trap.ClosedAnim = "closed"; trap.DestroyAnim = "destroy"; trap.SadTrapAnim = "sad";
        trap.TriggerDelay = 0.1f;
        trap.TriggerCollider = Area(trap.transform, 0f, 0.5f, 0.5f, 1f).GetComponent<BoxCollider2D>();
        var watch = Obj("Overwatch", 0f, 1f, trap.transform);
        var box = watch.AddComponent<BoxCollider2D>();
        box.isTrigger = true; box.size = new Vector2(3f, 2f);
        trap.Overwatch = watch.AddComponent<AreaPopulationOverwatch>();
        var menu = Area(trap.transform, 0f, 1f, 2f, 2f);
        menu.AddComponent<InteractObjectControl>();
        trap.ContextMenuCollider = menu.AddComponent<ContextMenu>();
        menu.SetActive(false);
        return trap;
    }

    [Fact]
    public void ABearTrapHoldsThePlayerTillEFreesAndAKillerAreaKillsThePlayerWhoRespawnsAtTheCheckpointTaken()
    {
        // A checkpoint on the way past the trap, taken as the player walks through it. The spikes are farther from it than
        // the camera's DistanceTolerance (4), so the killer is still off (waiting for the camera) when the respawned player
        // leaves its area.
        BearTrapSystemHub trap = null;
        Transform scope = null;
        Enter(() =>
        {
            trap = BearTrap(3f);
            Checkpoint("Ahead", new Vector3(6f, 0f, 0f));
            Area(Obj("Spikes", 12f, 0f).AddComponent<TouchKillerSystemHub>().transform, 0f, 0.5f, 1f, 1f);
            // A sniper whose area holds the spikes: its scope, far up, closes in on the player while the player is inside.
            var sniper = Obj("Sniper", 10f, 0f).AddComponent<SniperMechanicSystemHub>();
            sniper.gameObject.AddComponent<Chronos.Timeline>().globalClockKey = "DynamicObjects";
            scope = Obj("Scope", 0f, 80f, sniper.transform).transform;
            sniper.ScopePosition = scope;
            sniper.SniperScopeSprite = scope.gameObject.AddComponent<SpriteRenderer>();
            Area(sniper.transform, 0f, 0.5f, 6f, 1f);
        });
        StandInInput.Hold("D"); RunUntil(() => states[0] == State.Webbed, 200); Run(60);
        Assert.Equal(State.Webbed, states[0]);
        Assert.Equal(8, player.PlayerHealth.currentHealth);   // the jaws' damage (2)
        Assert.Equal(3f, X, 1);                 // held in the jaws while D is held
        StandInInput.Release("D");
        StandInInput.Hold("E"); Run(150); StandInInput.Release("E"); Run(10);
        Assert.Equal(BearTrapSystemHub.BearTrapState.Destroyed, trap.State);
        Assert.Equal(State.Idle, states[0]);

        int heatmaps = HeatmapEvent.Sent.Count;
        StandInInput.Hold("D"); RunUntil(() => player.PlayerHealth.currentHealth == 0); StandInInput.Release("D");
        Assert.True(X > 11f);
        Run(30);
        Assert.Equal(State.Dead, states[0]);
        var scopeAtDeath = scope.position;
        // The small death: after RespawnDelay the player is back at the respawn point of the checkpoint taken last,
        // with one hit point less; the heatmap gets a "respawn" event at the player's position there.
        int frames = 30;
        for (; frames < 300 && Math.Abs(X - 6f) > 0.5f; frames++) Run(1);
        Assert.Equal(scopeAtDeath, scope.position);   // the player's death stopped the sniper's scope
        Assert.InRange(frames, (int)(GameControl.Instance.RespawnDelay * 60) - 5, (int)(GameControl.Instance.RespawnDelay * 60) + 5);
        var sent = Assert.Single(HeatmapEvent.Sent.Skip(heatmaps));
        Assert.Equal("respawn", sent.Name);
        Assert.Equal(6f, sent.Position.x, 2);
        Assert.Equal(Time.timeSinceLevelLoad, sent.Time, 1);
        RunUntil(() => states[0] != State.Dead, 200);
        Assert.Equal(6f, X, 1);
        Assert.Equal(7, player.PlayerHealth.currentHealth);
        Assert.Equal(State.Idle, states[0]);
        StandInInput.Hold("D"); Run(20); StandInInput.Release("D");
        Assert.True(X > 6.5f);                  // the keys move the player again
        Assert.Equal(errors, Engine.ExceptionCount);
    }

    // Under a chase hub: counts the countdowns that ran out (the hub tells its children TimerRunOutEvent).
    class Countdowns : Probe
    {
        protected override void SubscribeForEvents() { base.SubscribeForEvents(); Subscribe<TimerRunOutEvent>(c => Heard.Add((nameof(TimerRunOutEvent), c))); }
    }

    [Fact]
    public void AChaseGoalRequestedWhileTheChaserMovesEndsWithOneCountdown()
    {
        // A chase whose chaser waits at C0 of its NavigationMesh2D (C0..C3 on the ground 2 apart from x 20); goal 0 is C2
        // and goal 1 is C3, each asked for by an advance trigger the player walks through, at x 2 and x 3.
        ChaseSystemHub chase = null;
        Enter(() =>
        {
            chase = Obj("Chase", 0f, 0f).AddComponent<ChaseSystemHub>();
            chase.gameObject.AddComponent<Chronos.Timeline>();
            var nav = chase.NavMesh = Obj("NavMesh", 0f, 0f, chase.transform).AddComponent<NavigationMesh2D>();
            for (int i = 0; i < 4; i++)
                nav.SerializedNodes.Add(new NavigationMesh2D.Waypoint_Serialized { Name = "C" + i, Position = new Vector2(20f + 2f * i, 0f), Index = i,
                    Left = i == 0 ? -1 : 0, Right = i == 3 ? -1 : (i == 0 ? 0 : 1), Up = -1, Down = -1 });
            for (int i = 0; i < 3; i++)
                nav.SerializedLinks.Add(new NavigationMesh2D.Link_Serialized { FirstPoint = i, SecondPoint = i + 1, ControlPoint = new Vector2(21f + 2f * i, 0f), Overstep = 1.5f, Index = i });
            nav.OnAfterDeserialize();
            chase.OriginWaypointName = "C0";
            chase.ChasePath = new List<ChaseSystemHub.ChaseGoal> { new ChaseSystemHub.ChaseGoal { WaypointName = "C2", TimeToWait = 0.2f },
                new ChaseSystemHub.ChaseGoal { WaypointName = "C3", TimeToWait = 0.2f } };
            var chaser = Obj("Chaser", 20f, 0.05f, chase.transform);
            chaser.AddComponent<Chronos.Timeline>();
            var box = chaser.AddComponent<BoxCollider2D>();
            box.size = new Vector2(0.8f, 1.8f); box.offset = new Vector2(0f, 0.9f);
            var actor = chase.Actor = chaser.AddComponent<ChaseActor>();
            actor.Motion = new Actor.MotionCapabilities();
            var move = actor.MovementController = chaser.AddComponent<EnemyMovementController>();
            move.Actor = actor; move.Controller = chaser.AddComponent<Prime31.CharacterController2D>();
            for (int goal = 0; goal < 2; goal++)
            {
                var advance = Obj("Advance " + goal, 2f + goal, 0f, chase.transform).AddComponent<ChaseAdvanceSystemHub>();
                advance.GoalIndexToTrigger = goal;
                Area(advance.transform, 0f, 1f, 0.5f, 2f);
            }
        });
        var countdowns = Obj("Countdowns", 0f, 0f, chase.transform).AddComponent<Countdowns>();
        StandInInput.Hold("D"); RunUntil(() => chase.CurrentGoal == 1); StandInInput.Release("D");
        Assert.True(chase.Actor.IsMoving);      // goal 1 was asked for before the chaser reached goal 0
        RunUntil(() => !chase.Actor.IsMoving); Run(60);
        Assert.Equal(26f, chase.Actor.transform.position.x, 1);   // the chaser went on to goal 1 (C3)
        Assert.Equal(1, countdowns.Count(nameof(TimerRunOutEvent)));   // one countdown for the goal reached, not one per request
        Assert.Equal(errors, Engine.ExceptionCount);
    }

    [Fact]
    public void ACannonBallWithoutADamagerExplodesAtItsTargetZoneAndIsDestroyedAfterTheExplosion()
    {
        // A target zone (a trigger tagged "CanonTarget") at x 8 to 9; a cannon ball as the cannon's weapon fires it
        // (flying by its force solver, under the dynamic objects) but with no BattleArenaAreaDamager.
        Enter(() =>
        {
            var zone = Obj("TargetZone", 8.5f, 2f);
            zone.tag = "CanonTarget";
            var box = zone.AddComponent<BoxCollider2D>();
            box.isTrigger = true; box.size = new Vector2(1f, 4f);
        });
        var ball = Obj("CanonBall", 5f, 3f);
        ball.AddComponent<Chronos.Timeline>().globalClockKey = "DynamicObjects";
        ball.AddComponent<BoxCollider2D>().size = new Vector2(0.3f, 0.3f);
        ball.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        ball.AddComponent<MoveForceSolvedObject>();
        var ammo = ball.AddComponent<CanonBallAmmo>();
        ammo.Force = ball.AddComponent<ForceSolver>();
        ammo.TargetZoneTag = "CanonTarget";
        ammo.ProjectileRenderer = ball.AddComponent<SpriteRenderer>();
        ammo.ExplosionSoundSource = ball.AddComponent<AudioSource>();
        var explosion = Obj("Explosion", 0f, 0f, ball.transform);
        explosion.AddComponent<MeshRenderer>().enabled = false;
        ammo.ExplosionAnimation = explosion.AddComponent<SkeletonAnimation>();
        ammo.ExplosionAnimation.skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
        ammo.ExplosionAnimation.skeletonDataAsset.GetSkeletonData(true).AddAnimation("animation", 0.5f);
        ammo.Force.AddAcceleration(new Vector2(8f, 0f), ForceSolver.ForceTypes.Instant);
        ball.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;

        RunUntil(() => !ammo.ProjectileRenderer.enabled, 120);
        Assert.Equal(errors, Engine.ExceptionCount);   // reaching the zone threw nothing
        Assert.InRange(ball.transform.position.x, 7.5f, 8.5f);   // the ball stopped at the zone and its explosion shows
        Assert.True(explosion.GetComponent<MeshRenderer>().enabled);
        Run(15);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<CanonBallAmmo>());   // still there while the explosion plays (0.5 s)
        Run(30);
        Assert.Null(UnityEngine.Object.FindObjectOfType<CanonBallAmmo>());      // then destroyed
        Assert.Equal(errors, Engine.ExceptionCount);
    }

    // ---- the skill keys 1–4 (arena) ----

    // An arena with the player as its only actor, at W2.
    static BattleSystemHub Arena()
    {
        var hub = TestSetup.Arena(null, 0f, 4, 3f, 2f);
        hub.serializationTag = "arena";
        hub.ActorManager.Actors = new List<BattleArenaActorManager.ActorStartPos> { new BattleArenaActorManager.ActorStartPos { WaypointName = "W2" } };
        return hub;
    }

    // InputManager.CheckSkillButtons had no caller; SkillControl hears InputSkillEvent only between BattleEnteredEvent and
    // BattleEndsEvent, while InputManager runs the combat controls, so it is called there (src/InputManager.cs).
    [Fact]
    public void InTheArenaKeyOneSelectsTheFirstSkillAndPressedAgainDropsIt()
    {
        BattleSystemHub arena = null;
        Enter(() => arena = Arena());
        // The Good path with its skills learned (what the pre-level screen and the skill tree give).
        SkillManager.Instance.SelectedPath = SkillControl.SkillPath.Good;
        EventManager.Notify<LearnAllCurrentSkillsEvent>(new EventContextBase(GameControl.Instance), GameControl.Instance.ParentSystemHub);
        StandInInput.Hold("D"); RunUntil(() => arena.Active); StandInInput.Release("D");
        RunUntil(() => BattleArenaInputController.Instance.ArenaState == BattleArenaInputController.BattleArenaGUIState.NoActionSelected && arena.SubscribedToBattle);
        Assert.Equal(GUIControl.GameViewMode.BattleArena, UIControll.instance.ViewMode);
        var skills = player.SkillController;
        Assert.Null(skills.SkillInUse);

        StandInInput.Press("Alpha1"); Run(5);
        Assert.Equal("PiercingShot", skills.SkillInUse.Tag);   // the Good skill with Order 1
        StandInInput.Press("Alpha1"); Run(5);
        Assert.Null(skills.SkillInUse);
        Assert.Equal(errors, Engine.ExceptionCount);
    }
}
