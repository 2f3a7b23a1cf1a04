/*
 * Runs a turn-based battle arena. It waits for the player to enter its trigger area, places actors
 * on the navigation grid, then cycles turns between the player and enemies through ActorManager
 * until CheckEnd reports elimination, survival or reach-target completion. Player input arrives as
 * events: an action is first selected, with the old one torn down by DisableOldAction, and then
 * confirmed, which spends AP and starts WaitForEnemyActor to watch the acting actor. Before each
 * actor acts, CycleNextActor plays out the hazards that actor owns, such as collapsing platforms,
 * dynamites and falling knives; coroutines pan the camera and wait on TargetReached,
 * DynamiteExploded and ArenaInteruption before handing back to ProcessActorTurn or CycleNextActor.
 * After the last actor, TurnEnd counts the round, spawns reinforcements and starts a new pass, and
 * the cleared state and dead enemies are saved and restored through the serialization methods.
 */
using UnityEngine;
using UnityEngine.Video;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Holds the arena's shared state: ActorManager keeps turn order, the lists below hold hazards and
/// objects that register themselves, and the private flags gate input and coroutine hand-offs. Slot
/// 0 of ActorManager is treated as the player throughout, for example in PreStartPhase and
/// EndBattle.
/// </summary>
public class BattleSystemHub : SystemHub, ISerializeLevelObject
{
    public string ObjectiveTag;

    /// <summary>
    /// Action selected before the current one. Only the ActionSelected setter writes it, and
    /// DisableOldAction reads it to know which tool to put away.
    /// </summary>
    public TurnBasedControlComponent.ActionType PreviousAction;

    public bool BattleControlFold;

    public bool ActorListFold;

    public bool ActorMonitorFold;

    public bool ArenaObjectsFold;

    public bool ReinforcementsFold;

    public bool LadderFold;

    public bool CoverFold;

    public bool ShootableFold;

    public bool MonitoringFold;

    public bool[] ActorMonitoringListFoldout;

    public bool TutorialFoldout;

    public bool ScoreBloodFoldout;

    /// <summary>
    /// Number of entries in TargetReachWaypointNames that DeserializeAfterNavMeshReady resolves;
    /// the names array must hold at least this many.
    /// </summary>
    public int ReachWaypointCount;

    public string[] TargetReachWaypointNames;

    /// <summary>
    /// Finish waypoints for the ReachTarget end type; CheckEnd compares each player actor's
    /// CurrentWaypoint against them by reference.
    /// </summary>
    public NavigationMesh2D.Waypoint[] TargetReachWaypoints;

    public bool ReachWaypointsFoldout;

    public string SelectedWayName;

    public Sprite HoneySprite;

    public int SlowActionCount;

    public int WayPopup = -1;

    /// <summary>
    /// Rounds completed in this battle. It is reset to 0 on arena entry and incremented by TurnEnd
    /// after every actor has acted.
    /// </summary>
    public int TurnCount;

    /// <summary>
    /// Round count a Survival battle must reach; CheckEnd clears the arena once TurnCount is at
    /// least this value.
    /// </summary>
    public int TotalArenaTurns;

    public BattleEndEnum EndType;

    /// <summary>
    /// True from arena entry until EndBattle. WaitForEnemyActor stops waiting once it is false, and
    /// OnRespawn ends the battle only while it is true.
    /// </summary>
    public bool Active;

    /// <summary>
    /// Completion flag for a detonation or falling knife: the coroutines clear it before triggering
    /// and then poll until other code sets it back to true.
    /// </summary>
    public bool DynamiteExploded;

    public bool TutorialBasic;

    public bool TutorialBloodsuck;

    /// <summary>
    /// Records whether SubscribeForBattleEvents is in effect, so the tutorial path does not
    /// subscribe the battle handlers a second time.
    /// </summary>
    public bool SubscribedToBattle;

    /// <summary>
    /// Set while a cutscene interrupts the arena; turn hand-offs and hazard coroutines wait until
    /// OnCutsceneEnd clears it.
    /// </summary>
    public bool ArenaInteruption;

    public NavigationMesh2D NavMesh;

    public BattleArenaGridController GridController;

    public BattleArenaActorManager ActorManager;

    public BattleIconsControl Icons;

    public BattleArenaHintHelper Hints;

    public BattleArenaSlowControl SlowControl;

    public BattleArenaBossTable BossActionsTable;

    public GameObject EnemyParent;

    public string serializationTag;

    public AudioClip BattleMusicClip;

    /// <summary>
    /// Who is credited for damage happening now. ProcessActorTurn sets Player or Enemy,
    /// ExplodeDynamites sets Dynamites and FallSkystrikes sets Enemy, and EnemyDied reads it to
    /// count kills.
    /// </summary>
    public CurrentDamager SourceDamager;

    public List<TBCoverSystemHub> Covers = new List<TBCoverSystemHub>();

    public List<LadderBattleEnabler> Ladders = new List<LadderBattleEnabler>();

    public List<ShootableObjectSystemHub> ShootableObjects = new List<ShootableObjectSystemHub>();

    /// <summary>
    /// Dynamites placed in the arena, each with its own countdown that ProcessDynamites ticks.
    /// </summary>
    public List<DynamiteInfo> ThrownDynamites = new List<DynamiteInfo>();

    public List<FallingKnifeInfo> Skystrikes = new List<FallingKnifeInfo>();

    public List<BarrelSystemHub> Barrels = new List<BarrelSystemHub>();

    public List<BattleBreakablePlatformSystemHub> BreakablePlatforms = new List<BattleBreakablePlatformSystemHub>();

    public List<BreakableObjectArenaEnabler> BreakableItems = new List<BreakableObjectArenaEnabler>();

    public List<BattleArenaInteractableObject> BattleInteractableObjects = new List<BattleArenaInteractableObject>();

    public ReinforcementsPortalSystemHub[] Reinforcements;

    public bool OrientedToRight = true;
    public int[] BloodScore = new int[3] { 50, 125, 200 };

    /// <summary>
    /// Bodies the player collects by stepping onto their waypoint (CheckBleedingBodies); they also
    /// decay once per round (ProcessBleedingBodies).
    /// </summary>
    public List<BleedingBodyScript> BleedingBodies = new List<BleedingBodyScript>();

    /// <summary>
    /// Platforms queued to collapse at the start of their collapser's next turn. There is at most
    /// one entry per platform, because BreakablePlatformInfo compares only by Platform.
    /// </summary>
    public List<BreakablePlatformInfo> CollapsingPlatforms = new List<BreakablePlatformInfo>();

    /// <summary>
    /// Entry being detonated by ExplodeDynamites, so EnemyDied can credit the kill to the
    /// dynamite's thrower; it is null outside a detonation sequence.
    /// </summary>
    public DynamiteInfo CurrentDynamiteExploding;

    /// <summary>
    /// Short debounce set by BlockInputForTime; the input handlers return early while it is true.
    /// </summary>
    private bool InputBlock;

    /// <summary>
    /// Set by PlayerEntersBlockingStateEvent and cleared by ArenaInputBlockEndEvent, so input is
    /// ignored during blocking animations.
    /// </summary>
    private bool AnimationBlockedInput;

    /// <summary>
    /// Part of ArenaReady's condition: the pre-start phase waits until the entry text has gone.
    /// </summary>
    private bool IntroTextDisappeared;

    /// <summary>
    /// Handle of the running WaitForEnemyActor coroutine. Each place that starts a new one stops
    /// the old one first, so only one watcher decides when a turn ends.
    /// </summary>
    private Coroutine NextActorCoroutine;

    private Coroutine ReinforcementSolutionCoroutine;

    private TurnBasedControlComponent.ActionType currentAction;

    /// <summary>
    /// Latched by CheckEnd when its end condition holds. Once it is set, EnemyDied ignores deaths
    /// and the hazard coroutines stop handing out turns.
    /// </summary>
    private bool ArenaCleared;

    /// <summary>
    /// Set by OnCameraTargetReached_Message. Coroutines reset it through
    /// SetupCameraTargetNotification and then poll it to wait for the camera.
    /// </summary>
    private bool TargetReached;

    /// <summary>
    /// Child transform, created on first use, that serves as the camera focus point at dynamite and
    /// knife positions.
    /// </summary>
    private Transform ProxyTarget;

    /// <summary>
    /// Enemies next to the player on the left and on the right, found by MeleeTargetsSetup; the
    /// melee and bloodsuck confirm picks one by facing direction.
    /// </summary>
    private EnemyActor LeftMelee;

    private EnemyActor RightMelee;

    /// <summary>
    /// Cleared after a triumph, so OnRespawn stops resetting the arena for another attempt.
    /// </summary>
    private bool ShouldRespawn = true;

    /// <summary>
    /// Assigning records the outgoing value in PreviousAction. For example, going from Shoot to
    /// None leaves PreviousAction as Shoot, which lets DisableOldAction lower the weapon. For that
    /// reason this must be set before DisableOldAction is called.
    /// </summary>
    public TurnBasedControlComponent.ActionType ActionSelected
    {
        get { return currentAction; }
        set
        {
            PreviousAction = currentAction;
            currentAction = value;
        }
    }

    #region Framework functions

    /// <summary>
    /// Cleans the ladder list, builds the grid, and gives every actor and reinforcement portal a
    /// reference to this arena before any battle starts.
    /// </summary>
    public override void Start()
    {
        base.Start();

        // Removes null ladders in place. Stepping i back after RemoveAt keeps the element that
        // shifted into slot i from being skipped.
        for (int i = 0; i < Ladders.Count; i++)
        {
            if (Ladders[i] == null)
            {
                Ladders.RemoveAt(i);
                --i;
            }
        }

        if (GridController == null)
            GridController = GetComponent<BattleArenaGridController>();
        GridController.InitializeGrid();

        // Entries whose Act is null are skipped; the others get their BattleArena back-reference
        // before OnBattleRegistered runs.
        for (int i = 0; i < ActorManager.Actors.Count; i++)
        {
            if (ActorManager.Actors[i].Act == null)
                continue;
            ActorManager.Actors[i].Act.BattleArena = this;
            ActorManager.Actors[i].Act.OnBattleRegistered();
        }

        for (int i = 0; i < Reinforcements.Length; i++)
        {
            Reinforcements[i].Initialize(this);
        }

        // Hints is always taken from this GameObject, replacing any value assigned to the field.
        Hints = GetComponent<BattleArenaHintHelper>();

        if (BossActionsTable == null)
            BossActionsTable = GetComponent<BattleArenaBossTable>();
    }

    #endregion

    #region Event Subscribing & Unsubscribing

    /// <summary>
    /// Covers the events needed outside a battle: the arena entry trigger, respawn points and
    /// events forwarded outward. The turn-by-turn input handlers are added only later, by
    /// SubscribeForBattleEvents.
    /// </summary>
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnAreaEnter, this);

        Subscribe<PlayerEntersRespawnPointEvent>(OnRespawnPointEnter);

        ForwardEvent<RegisterInteractableEvent>(this);
        ForwardEvent<UnregisterInteractableEvent>(this);
        ForwardEvent<PlayerInteractsWithLadderEvent>(this);
        ForwardEvent<UpdateMovementApCostEvent>(this);

        ForwardEvent<PlayerHealthChangesEvent>(this);
        ForwardEvent<PlayerPrimaryWeaponAmmoChangesEvent>(this);

        ForwardEvent<CameraFocusTargetEvent>(this);

        ForwardEvent<NotificationSpawnEvent>(this);
    }

    /// <summary>
    /// Handles left and right input during the player's turn; the effect depends on the selected
    /// action.
    /// </summary>
    private void OnHorizontalInput(EventContextBase context)
    {
        InputEventContext axisContext = context as InputEventContext;

        if (InputBlock)
        {
            return;
        }

        // Axis values below 0.5 in magnitude are ignored, so only a clear push has any effect.
        if (Mathf.Abs(axisContext.FloatValue) < 0.5f)
            return;

        if (AnimationBlockedInput)
            return;

        PlayerActor player = ActorManager.PlayerActor;
        switch (ActionSelected)
        {
            case TurnBasedControlComponent.ActionType.Move:
                // Moves the grid cursor. The 0.1 s block starts only when the cursor actually
                // moved, so a held stick steps once per block rather than once per frame.
                if (GridController.SolveMoveHorizontalInput(axisContext.FloatValue))
                    StartCoroutine(BlockInputForTime(0.1f));
                break;

            case TurnBasedControlComponent.ActionType.Shoot:
            case TurnBasedControlComponent.ActionType.Dynamite:
                // Turns the player to face the pushed direction; a push toward the side already
                // faced does nothing.
                if (axisContext.FloatValue > 0 && !player.FacingRight ||
                    axisContext.FloatValue < 0 && player.FacingRight)
                    player.Flip();
                break;

            case TurnBasedControlComponent.ActionType.Melee:
            case TurnBasedControlComponent.ActionType.Bloodsuck:
                // Turns only toward a side that has a melee target. Example: facing right with
                // LeftMelee set, a push of -1 flips to the left; with LeftMelee null, nothing
                // happens.
                if (axisContext.FloatValue < 0 && player.FacingRight && LeftMelee != null ||
                    axisContext.FloatValue > 0 && !player.FacingRight && RightMelee != null)
                    player.Flip();
                break;

            case TurnBasedControlComponent.ActionType.Skill1:
            case TurnBasedControlComponent.ActionType.Skill2:
            case TurnBasedControlComponent.ActionType.Skill3:
            case TurnBasedControlComponent.ActionType.Skill4:
                if (player != null && ActorManager.PlayerActor.ActiveSkill != null && InputBlock == false)
                {
                    // SelectEnemy: the skill cycles its target by the input direction, and the
                    // player turns to face the first target returned.
                    if (ActorManager.PlayerActor.ActiveSkill.AimingType == SkillBase.SkillAimingType.SelectEnemy)
                    {
                        Actor[] targets = player.ActiveSkill.TargetSelect(player, axisContext.FloatValue);
                        if (Mathf.Abs(axisContext.FloatValue) > 0.1f)
                            StartCoroutine(BlockInputForTime(0.1f));

                        bool right = TargetsOnTheRight(player, targets);
                        player.SetFacing(right);
                    }
                    else if (ActorManager.PlayerActor.ActiveSkill.AimingType == SkillBase.SkillAimingType.SelectGrid)
                    {
                        // SelectGrid: the skill picks a new target spot from the direction, and
                        // the grid re-marks the affected waypoints.
                        if (Mathf.Abs(axisContext.FloatValue) > 0.1f)
                        {
                            NavigationMesh2D.Waypoint[] waypoints = player.ActiveSkill.TargetSpot(player, new Vector2(axisContext.FloatValue, 0));
                            StartCoroutine(BlockInputForTime(0.1f));
                            GridController.MarkSkillTargets(waypoints, player.ActiveSkill, player);
                        }
                    }
                    else if (ActorManager.PlayerActor.ActiveSkill.AimingType == SkillBase.SkillAimingType.ConfirmOriented)
                    {
                        // ConfirmOriented: only the facing changes; a positive axis faces right
                        // and a negative one faces left.
                        if (Mathf.Abs(axisContext.FloatValue) > 0.1f)
                        {
                            bool right = Mathf.Sign(axisContext.FloatValue) > 0;
                            player.SetFacing(right);
                        }
                    }
                    else if (ActorManager.PlayerActor.ActiveSkill.AimingType == SkillBase.SkillAimingType.ConfirmInstant ||
                        ActorManager.PlayerActor.ActiveSkill.AimingType == SkillBase.SkillAimingType.TargetingSprite ||
                        ActorManager.PlayerActor.ActiveSkill.AimingType == SkillBase.SkillAimingType.BombTargetingLine)
                    {
                        // Instant-confirm, targeting-sprite and bomb-line skills only turn the
                        // player toward the input.
                        if (axisContext.FloatValue > 0 && !player.FacingRight ||
                            axisContext.FloatValue < 0 && player.FacingRight)
                            player.Flip();
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Up and down input matters only for moving the grid cursor and for SelectGrid skills; every
    /// other action ignores it.
    /// </summary>
    private void OnVerticalInput(EventContextBase context)
    {
        InputEventContext axisContext = context as InputEventContext;

        if (InputBlock)
        {
            return;
        }

        if (Mathf.Abs(axisContext.FloatValue) < 0.5f)
            return;

        if (AnimationBlockedInput)
            return;

        PlayerActor player = ActorManager.PlayerActor;

        switch (ActionSelected)
        {
            case TurnBasedControlComponent.ActionType.Move:
                if (GridController.SolveMoveVerticalInput(axisContext.FloatValue))
                    StartCoroutine(BlockInputForTime(0.1f));
                break;

            case TurnBasedControlComponent.ActionType.Skill1:
            case TurnBasedControlComponent.ActionType.Skill2:
            case TurnBasedControlComponent.ActionType.Skill3:
            case TurnBasedControlComponent.ActionType.Skill4:
                if (player != null && ActorManager.PlayerActor.ActiveSkill != null && InputBlock == false &&
                    ActorManager.PlayerActor.ActiveSkill.AimingType == SkillBase.SkillAimingType.SelectGrid)
                {
                    if (Mathf.Abs(axisContext.FloatValue) > 0.1f)
                    {
                        NavigationMesh2D.Waypoint[] waypoints = player.ActiveSkill.TargetSpot(player, new Vector2(0, axisContext.FloatValue));
                        StartCoroutine(BlockInputForTime(0.1f));
                        GridController.MarkSkillTargets(waypoints, player.ActiveSkill, player);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Carries out the selected action. Shoot, secondary shot, interact, melee, dynamite and heal
    /// subtract one AP here, move subtracts AP in ConfirmMovement, and reload, bloodsuck and skills
    /// change no AP in this method. Afterwards the AP display is refreshed and a fresh
    /// WaitForEnemyActor watcher decides when the player's turn ends.
    /// </summary>
    private void OnActionConfirm(EventContextBase context)
    {
        if (ActionSelected == TurnBasedControlComponent.ActionType.None || InputBlock || AnimationBlockedInput)
        {
            return;
        }

        InputHoldButtonEventContext buttonContext = context as InputHoldButtonEventContext;
        PlayerActor player = ActorManager.PlayerActor;

        // The per-action achievement counters start from zero for every confirmed action.
        AchievementTracker.Instance.CurrentAPExplosiveDamage = 0;
        AchievementTracker.Instance.CurrentAPKills = 0;

        switch (ActionSelected)
        {
            case TurnBasedControlComponent.ActionType.Move:
                // Movement acts on button release only; the press event returns before any AP
                // refresh or watcher restart.
                if (buttonContext.IsDown)
                    return;
                ConfirmMovement();
                break;

            case TurnBasedControlComponent.ActionType.Shoot:
                player.ShootPrimaryWeapon();
                player.CurrentAp--;
                ActionSelected = TurnBasedControlComponent.ActionType.None;
                Notify<ActionConfirmedEvent>(new EventContextBase(this));
                DisableOldAction();
                break;

            case TurnBasedControlComponent.ActionType.SecondaryShoot:
                player.SecondaryShootPrimaryWeapon();
                player.CurrentAp--;
                ActionSelected = TurnBasedControlComponent.ActionType.None;
                Notify<ActionConfirmedEvent>(new EventContextBase(this));
                DisableOldAction();
                break;

            case TurnBasedControlComponent.ActionType.InteractObject:
                player.ConfirmInteract();
                player.CurrentAp--;
                ActionSelected = TurnBasedControlComponent.ActionType.None;
                Notify<ActionConfirmedEvent>(new EventContextBase(this));
                DisableOldAction();
                break;

            case TurnBasedControlComponent.ActionType.Reload:
                player.Reload();
                ActionSelected = TurnBasedControlComponent.ActionType.None;
                Notify<ActionConfirmedEvent>(new EventContextBase(this));
                DisableOldAction();
                break;

            case TurnBasedControlComponent.ActionType.Melee:
                player.MeleeAttack(player.FacingRight ? RightMelee : LeftMelee);
                player.CurrentAp--;
                ActionSelected = TurnBasedControlComponent.ActionType.None;
                Notify<ActionConfirmedEvent>(new EventContextBase(this));
                DisableOldAction();
                break;

            case TurnBasedControlComponent.ActionType.Bloodsuck:
                // The target is the adjacent enemy on the side the player faces. It is activated
                // and turned to face the player before the bloodsuck plays.
                EnemyActor enemy = player.FacingRight ? RightMelee : LeftMelee;
                enemy.ToggleActive(true);
                enemy.SetFacing(!player.FacingRight);
                player.Bloodsuck(enemy);
                ActionSelected = TurnBasedControlComponent.ActionType.None;
                Notify<ActionConfirmedEvent>(new EventContextBase(this));
                DisableOldAction();
                break;

            case TurnBasedControlComponent.ActionType.Dynamite:
                player.CurrentAp--;
                player.DynamiteThrow();
                ActionSelected = TurnBasedControlComponent.ActionType.None;
                Notify<ActionConfirmedEvent>(new EventContextBase(this));
                DisableOldAction();
                break;

            case TurnBasedControlComponent.ActionType.Heal:
                player.CurrentAp--;
                player.HealingPotion();
                ActionSelected = TurnBasedControlComponent.ActionType.None;
                Notify<ActionConfirmedEvent>(new EventContextBase(this));
                DisableOldAction();
                break;

            case TurnBasedControlComponent.ActionType.Skill1:
            case TurnBasedControlComponent.ActionType.Skill2:
            case TurnBasedControlComponent.ActionType.Skill3:
            case TurnBasedControlComponent.ActionType.Skill4:
                // An invalid target leaves the skill selected and returns; a refused confirm adds
                // a 0.1 s input block before returning.
                if (player.ActiveSkill.ValidTarget(player) == false)
                    return;
                if (player.ConfirmSkill() == false)
                {
                    StartCoroutine(BlockInputForTime(0.1f));
                    return;
                }
                ActionSelected = TurnBasedControlComponent.ActionType.None;
                Notify<ActionConfirmedEvent>(new EventContextBase(this));
                DisableOldAction();
                break;

        }

        Notify<UpdateAPEvent>(new APEventContext(this, player.CurrentAp, 0));

        // Restarts the turn watcher for the current actor so it sees the AP just spent.
        if (NextActorCoroutine != null)
            StopCoroutine(NextActorCoroutine);
        NextActorCoroutine = StartCoroutine(WaitForEnemyActor(ActorManager.CurrentActor));
    }

    /// <summary>
    /// End-turn button. It drops any selection, stops the watcher so that it cannot also cycle
    /// actors, records the actor and moves straight to the next one.
    /// </summary>
    private void OnForceTurnEnd(EventContextBase context)
    {
        if (ActionSelected != TurnBasedControlComponent.ActionType.None)
        {
            ActionSelected = TurnBasedControlComponent.ActionType.None;
            DisableOldAction();
        }

        if (NextActorCoroutine != null)
            StopCoroutine(NextActorCoroutine);
        NextActorCoroutine = null;

        ActorManager.RecordActor();
        CycleNextActor();
    }

    /// <summary>
    /// Holding the button shows health bars and forced hints; releasing it hides them again.
    /// </summary>
    private void OnHealthShow(EventContextBase context)
    {
        InputHoldButtonEventContext buttonContext = context as InputHoldButtonEventContext;
        if (buttonContext.IsDown)
        {
            ShowHealthBars();
            Hints.ToggleForceShow(true, ActorManager.CurrentActor);
        }
        else
        {
            HideHealthBars();
            Hints.ToggleForceShow(false, ActorManager.CurrentActor);
        }
    }

    /// <summary>
    /// Each selection handler follows the same order: set ActionSelected, tear down the previous
    /// tool if there was one, enable the new tool, then block input briefly. The block is 0.8 s for
    /// most actions, 0.1 s for move and 1.0 s for the secondary shot.
    /// </summary>
    private void OnBloodsuckSelect(EventContextBase context)
    {
        ActionSelected = TurnBasedControlComponent.ActionType.Bloodsuck;

        if (PreviousAction != TurnBasedControlComponent.ActionType.None)
            DisableOldAction();

        PlayerActor player = ActorManager.PlayerActor;
        // With bloodsuck set, only neighbours the player can kill in melee count as targets.
        MeleeTargetsSetup(player, true);
        player.ToggleBloodsuck(true);

        StartCoroutine(BlockInputForTime(0.8f));
    }

    private void OnMoveActionSelect(EventContextBase context)
    {
        ActionSelected = TurnBasedControlComponent.ActionType.Move;

        if (PreviousAction != TurnBasedControlComponent.ActionType.None)
            DisableOldAction();

        // Move keeps the grid visible; DisableOldAction hides the grid for every other action.
        GridController.ShowWalkablePaths(true);
        NotifyChildren<ActionMoveEvent>(context);

        StartCoroutine(BlockInputForTime(0.1f));
    }

    private void OnDynamiteSelect(EventContextBase context)
    {
        ActionSelected = TurnBasedControlComponent.ActionType.Dynamite;

        if (PreviousAction != TurnBasedControlComponent.ActionType.None)
            DisableOldAction();

        PlayerActor player = ActorManager.PlayerActor;
        player.ToggleDynamite(true);
        Hints.ToggleActionShow(true, true, ActorManager.CurrentActor);

        StartCoroutine(BlockInputForTime(0.8f));
    }

    private void OnAimActionSelect(EventContextBase context)
    {
        ActionSelected = TurnBasedControlComponent.ActionType.Shoot;
        Debug.Log("Selecting aim.");

        if (PreviousAction != TurnBasedControlComponent.ActionType.None)
            DisableOldAction();

        PlayerActor player = ActorManager.PlayerActor;
        player.ToggleAiming(true);
        Hints.ToggleActionShow(true, false, ActorManager.CurrentActor);

        StartCoroutine(BlockInputForTime(0.8f));
    }

    private void OnSecondaryActionSelect(EventContextBase context)
    {
        ActionSelected = TurnBasedControlComponent.ActionType.SecondaryShoot;

        if (PreviousAction != TurnBasedControlComponent.ActionType.None)
            DisableOldAction();

        PlayerActor player = ActorManager.PlayerActor;
        player.ToggleAiming(true);
        Hints.ToggleActionShow(true, false, ActorManager.CurrentActor);

        StartCoroutine(BlockInputForTime(1.0f));
    }

    /// <summary>
    /// Unlike the other selectors, this one enables the reload pose before tearing down the old
    /// action. DisableOldAction leaves the pose on, because ActionSelected is already Reload.
    /// </summary>
    private void OnReloadAction(EventContextBase context)
    {
        ActionSelected = TurnBasedControlComponent.ActionType.Reload;

        PlayerActor player = ActorManager.PlayerActor;
        player.ToggleReload(true);

        if (PreviousAction != TurnBasedControlComponent.ActionType.None)
            DisableOldAction();

        StartCoroutine(BlockInputForTime(0.8f));
    }

    private void OnHealSelect(EventContextBase context)
    {
        ActionSelected = TurnBasedControlComponent.ActionType.Heal;

        if (PreviousAction != TurnBasedControlComponent.ActionType.None)
            DisableOldAction();

        PlayerActor player = ActorManager.PlayerActor;
        player.ToggleHealthFlask(true);

        StartCoroutine(BlockInputForTime(0.8f));
    }

    private void OnMeleeActionSelect(EventContextBase context)
    {
        ActionSelected = TurnBasedControlComponent.ActionType.Melee;

        if (PreviousAction != TurnBasedControlComponent.ActionType.None)
            DisableOldAction();

        PlayerActor player = ActorManager.PlayerActor;
        MeleeTargetsSetup(player);
        player.ToggleMelee(true);

        StartCoroutine(BlockInputForTime(0.8f));
    }

    /// <summary>
    /// Picks the player's skill from the event and makes its ID the selected action. It then
    /// prepares the grid or the facing according to how the skill is aimed.
    /// </summary>
    private void OnSkillSelect(EventContextBase context)
    {
        PlayerActor player = ActorManager.PlayerActor;
        if (player == null)
            return;

        ActionSkillEventContext skillContext = context as ActionSkillEventContext;
        player.SelectSkill(skillContext);
        ActionSelected = skillContext.SkillInfo.SkillID;

        if (PreviousAction != TurnBasedControlComponent.ActionType.None)
            DisableOldAction();

        StartCoroutine(BlockInputForTime(0.8f));

        if (skillContext.SkillInfo.AimingType == SkillBase.SkillAimingType.SelectGrid)
        {
            // GetGridDistance fills the range and the vertical limits through its ref arguments.
            // The grid is limited to that area, and the first target is computed with a zero
            // direction.
            int maxUp = 0, maxDown = 0, range = 0;
            bool exact = true;
            skillContext.SkillInfo.GetGridDistance(player, ref range, ref maxUp, ref maxDown, ref exact);

            GridController.EnableGridInDist(range, maxUp, maxDown, skillContext.SkillInfo.LinkType, exact);

            NavigationMesh2D.Waypoint[] waypoints = skillContext.SkillInfo.TargetSpot(player, Vector2.zero);
            GridController.MarkSkillTargets(waypoints, player.ActiveSkill, player);
        }

        if (skillContext.SkillInfo.AimingType == SkillBase.SkillAimingType.SelectEnemy)
        {
            // The first facing is toward the first default target, or to the right if there is
            // none.
            Actor[] startTargets = skillContext.SkillInfo.TargetSelect(player, 0f);
            bool right = TargetsOnTheRight(player, startTargets);
            player.SetFacing(right);
        }

        if (skillContext.SkillInfo.AimingType == SkillBase.SkillAimingType.ConfirmInstant)
        {
            Actor[] startTargets = skillContext.SkillInfo.TargetSelect(player, 0f);
        }
    }

    private void OnInteractSelect(EventContextBase context)
    {
        ActionSelected = TurnBasedControlComponent.ActionType.InteractObject;

        if (PreviousAction != TurnBasedControlComponent.ActionType.None)
            DisableOldAction();

        PlayerActor player = ActorManager.PlayerActor;
        player.ToggleInteractObject(true);

        StartCoroutine(BlockInputForTime(0.8f));
    }

    /// <summary>
    /// Resets the selection to None, tears down the previous tool and then tells child components.
    /// </summary>
    private void OnCancelAction(EventContextBase context)
    {
        ActionSelected = TurnBasedControlComponent.ActionType.None;
        Debug.Log("Canceling.");
        DisableOldAction();

        NotifyChildren<ActionCancelEvent>(context);
    }

    /// <summary>
    /// Confirmation that comes from a child component. It takes the same path as confirming Move,
    /// followed by the AP refresh and watcher restart that OnActionConfirm also performs.
    /// </summary>
    private void OnMovementCofirmed(EventContextBase context)
    {
        ConfirmMovement();

        PlayerActor player = ActorManager.PlayerActor;
        Notify<UpdateAPEvent>(new APEventContext(this, player.CurrentAp, 0));

        if (NextActorCoroutine != null)
            StopCoroutine(NextActorCoroutine);
        NextActorCoroutine = StartCoroutine(WaitForEnemyActor(ActorManager.CurrentActor));
    }

    /// <summary>
    /// Undoes SubscribeForBattleEvents. It also turns forwarding of interactable registration back
    /// on, because that forwarding is paused during a battle.
    /// </summary>
    private void UnsubscribeFromBattleEvents()
    {
        SubscribedToBattle = false;
        Debug.Log("Unsubscribing Battle Events");

        Unsubscribe<InputHorizontalEvent>(OnHorizontalInput);
        Unsubscribe<InputVerticalEvent>(OnVerticalInput);
        Unsubscribe<InputConfirmActionEvent>(OnActionConfirm);
        Unsubscribe<EndTurnPressedEvent>(OnForceTurnEnd);
        Unsubscribe<InputShowHealthEvent>(OnHealthShow);
        Unsubscribe<RespawnStartsEvent>(OnRespawn);

        Unsubscribe<ActionMoveEvent>(OnMoveActionSelect);
        Unsubscribe<ActionHealEvent>(OnHealSelect);
        Unsubscribe<ActionBloodsuckEvent>(OnBloodsuckSelect);
        Unsubscribe<ActionDynamiteEvent>(OnDynamiteSelect);
        Unsubscribe<ActionSecondaryShootEvent>(OnSecondaryActionSelect);
        Unsubscribe<ActionAimEvent>(OnAimActionSelect);
        Unsubscribe<ActionReloadEvent>(OnReloadAction);
        Unsubscribe<ActionMeleeEvent>(OnMeleeActionSelect);
        Unsubscribe<ActionSkillEvent>(OnSkillSelect);
        Unsubscribe<ActionInteractEvent>(OnInteractSelect);
        Unsubscribe<ToggleTBControlsEvent>(OnRadialOpen);

        Unsubscribe<PlayerEntersBlockingStateEvent>(OnBlockInput);
        Unsubscribe<ArenaInputBlockEndEvent>(OnUnblockInput);

        Unsubscribe<OnTriumphContinueEvent>(OnTruimphContinue);
        Unsubscribe<ActionCancelEvent>(OnCancelAction);

        StopForwardingEvent<BulletCameraCallbackEvent>(this);
        StopForwardingEvent<UpdateAPEvent>(this);
        StopForwardingEvent<BloodAmountChangesEvent>(this);
        StopForwardingEvent<FlashHUDEvent>(this);

        StopForwardingEventToChildren<RequestActorEvent>(null);
        ForwardEvent<RegisterInteractableEvent>(this);
        ForwardEvent<UnregisterInteractableEvent>(this);

        UnsubscribeAsChild<MovementConfirmationEvent>(OnMovementCofirmed, this);

        StopForwardingEventToChildren<HUDDataRequestEvent>(null);
        StopForwardingEventToChildren<RequestAmmoInfoEvent>(null);
    }

    /// <summary>
    /// Adds the handlers that are active only while a battle runs. Forwarding of interactable
    /// register and unregister events is stopped for the duration.
    /// </summary>
    private void SubscribeForBattleEvents()
    {
        SubscribedToBattle = true;
        Debug.Log("Subscribing Battle Events");

        Subscribe<InputHorizontalEvent>(OnHorizontalInput);
        Subscribe<InputVerticalEvent>(OnVerticalInput);
        Subscribe<InputConfirmActionEvent>(OnActionConfirm);
        Subscribe<EndTurnPressedEvent>(OnForceTurnEnd);
        Subscribe<InputShowHealthEvent>(OnHealthShow);
        Subscribe<RespawnStartsEvent>(OnRespawn);

        Subscribe<ActionBloodsuckEvent>(OnBloodsuckSelect);
        Subscribe<ActionHealEvent>(OnHealSelect);
        Subscribe<ActionMoveEvent>(OnMoveActionSelect);
        Subscribe<ActionDynamiteEvent>(OnDynamiteSelect);
        Subscribe<ActionAimEvent>(OnAimActionSelect);
        Subscribe<ActionSecondaryShootEvent>(OnSecondaryActionSelect);
        Subscribe<ActionReloadEvent>(OnReloadAction);
        Subscribe<ActionMeleeEvent>(OnMeleeActionSelect);
        Subscribe<ActionSkillEvent>(OnSkillSelect);
        Subscribe<ActionInteractEvent>(OnInteractSelect);
        Subscribe<ToggleTBControlsEvent>(OnRadialOpen);

        Subscribe<PlayerEntersBlockingStateEvent>(OnBlockInput);
        Subscribe<ArenaInputBlockEndEvent>(OnUnblockInput);

        Subscribe<OnTriumphContinueEvent>(OnTruimphContinue);

        Subscribe<ActionCancelEvent>(OnCancelAction);

        StopForwardingEvent<RegisterInteractableEvent>(this);
        StopForwardingEvent<UnregisterInteractableEvent>(this);
        // In tutorial modes PreStartPhase has already started forwarding RequestActorEvent, so it
        // is added here only for normal battles.
        if (!TutorialBasic && !TutorialBloodsuck)
            ForwardEventToChildren<RequestActorEvent>(null);

        ForwardEvent<BulletCameraCallbackEvent>(this);
        ForwardEvent<UpdateAPEvent>(this);
        ForwardEvent<BloodAmountChangesEvent>(this);
        ForwardEvent<FlashHUDEvent>(this);

        SubscribeAsChild<MovementConfirmationEvent>(OnMovementCofirmed, this);

        ForwardEventToChildren<HUDDataRequestEvent>(null);
        ForwardEventToChildren<RequestAmmoInfoEvent>(null);
    }

    #endregion

    #region TBArena Event Callback

    /// <summary>
    /// Leaving the triumph screen ends the battle and turns off respawn resets before announcing
    /// that the arena is cleared.
    /// </summary>
    private void OnTruimphContinue(EventContextBase context)
    {
        EndBattle();
        ShouldRespawn = false;
        Notify<BattleArenaClearedEvent>(new EventContextBase(this));
    }

    /// <summary>
    /// One-shot handler: it unsubscribes itself so each camera move is reported once, then sets
    /// TargetReached for the polling coroutines.
    /// </summary>
    private void OnCameraTargetReached_Message(EventContextBase context)
    {
        Unsubscribe<CameraReachedTargetEvent>(OnCameraTargetReached_Message);
        TargetReached = true;
    }

    private void OnUnblockInput(EventContextBase context)
    {
        AnimationBlockedInput = false;
    }

    private void OnBlockInput(EventContextBase context)
    {
        AnimationBlockedInput = true;
    }

    /// <summary>
    /// When the tutorial reaches its end state, normal battle input is turned on once and the
    /// tutorial listener is removed.
    /// </summary>
    private void OnTutorialContinue(EventContextBase context)
    {
        TutorialEventContext tutContext = context as TutorialEventContext;
        if (tutContext.CurrentState == BattleArenaInputController.BattleArenaTutorialState.TutorialEnd)
        {
            if (SubscribedToBattle == false)
                SubscribeForBattleEvents();

            Unsubscribe<TutorialContinueEvent>(OnTutorialContinue);
        }
    }

    /// <summary>
    /// Opening the action wheel cancels the selected action; closing it does nothing.
    /// </summary>
    private void OnRadialOpen(EventContextBase context)
    {
        ActionWheelToggleEventContext toggleEvent = context as ActionWheelToggleEventContext;
        if (toggleEvent.Toggle)
            OnCancelAction(context);
    }


    /// <summary>
    /// One-shot camera response: it runs the attached action, if any, and then unsubscribes.
    /// </summary>
    private void OnCameraRefocused(EventContextBase context)
    {
        CameraResponseEventContext respContext = context as CameraResponseEventContext;
        Debug.Log("Camera Responses.");
        if (respContext.ResponseAction != null)
            respContext.ResponseAction();
        Unsubscribe<CameraReachedTargetEvent>(OnCameraRefocused);
    }

    /// <summary>
    /// Starts the battle, but only when the player's hub enters the area. The handler removes
    /// itself so that re-entering does not restart the battle; OnRespawn adds it back.
    /// </summary>
    private void OnAreaEnter(EventContextBase context)
    {
        AreaEventContext contextArea = context as AreaEventContext;
        if ((contextArea.ObjectSystemHub is PlayerSystemHub) == false)
            return;

        AchievementTracker.Instance.ResetOnArenaStart();

        UnsubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnAreaEnter, this);
        IntroTextDisappeared = false;

        ActorManager.AssignPlayerActor(GameControl.Instance.Player.Actor);

        Active = true;
        TurnCount = 0;

        Notify<BattleEnteredEvent>(new MusicEventContext(this, BattleMusicClip));
        NotifyChildren<BattleEnteredEvent>(new EventContextBase(this));

        // Non-targetable actors are left where they are. The others are moved to their starting
        // waypoint and shown as active only if they are in the middle of an action.
        for (int i = 0; i < ActorManager.Actors.Count; i++)
        {
            if (ActorManager[i].NotTargetable)
                continue;
            ActorManager[i].NavigateToStartingPoint(NavMesh, ActorManager.Actors[i].WaypointName);
            ActorManager[i].ToggleActive(ActorManager[i].PerformingAction);
        }
        SlowControl.SetupDefaultSlows();

        Subscribe<EntryTextDisappearedEvent>(OnEntryTextDisappear);

        GridController.HideGrid();
        // Turn order starts only after PreStartPhase finds the arena ready.
        StartCoroutine(PreStartPhase());
    }

    private void OnEntryTextDisappear(EventContextBase context)
    {
        Unsubscribe<EntryTextDisappearedEvent>(OnEntryTextDisappear);
        IntroTextDisappeared = true;
    }

    /// <summary>
    /// Resets the arena after the player respawns. It ends any running battle, rearms the entry
    /// trigger, removes spawned reinforcements, restarts the default actors and clears all hazards.
    /// </summary>
    private void OnRespawn(EventContextBase context)
    {
        if (Active)
            EndBattle();

        if (ShouldRespawn)
        {
            SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnAreaEnter, this);

            // The loop starts at 1, so slot 0, the player slot that EndBattle detached, is left
            // alone. Non-default actors are destroyed and removed, with i stepped back so the next
            // entry is not skipped.
            for (int i = 1; i < ActorManager.Actors.Count; i++)
            {
                if (ActorManager.Actors[i].Default == false)
                {
                    Destroy(ActorManager.Actors[i].Act.gameObject);
                    ActorManager.Actors.RemoveAt(i);
                    --i;
                    continue;
                }
                ActorManager.Actors[i].Act.BattleArenaRestart();
            }

            for (int i = 0; i < ThrownDynamites.Count; i++)
            {
                Destroy(ThrownDynamites[i].DynamiteObject.gameObject);
            }

            ThrownDynamites.Clear();
            Skystrikes.Clear();
            BleedingBodies.Clear();

            SlowControl.ClearAllSlows();
            CollapsingPlatforms.Clear();

            NotifyChildren<RespawnStartsEvent>(context);
        }
    }

    private void OnRespawnPointEnter(EventContextBase context)
    {
        NotifyChildren<PlayerEntersRespawnPointEvent>(context);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Moves the player along the marked path and charges ceil(path length / move speed) AP.
    /// Example: a path length of 5 with MoveSpeed 2 gives 2.5, which rounds up to 3 AP. Nothing
    /// happens without a selected point, for a one-node path, or when another actor stands on the
    /// destination.
    /// </summary>
    public void ConfirmMovement()
    {
        if (ActionSelected != TurnBasedControlComponent.ActionType.Move || GridController.SelectedGridPoint == null ||
                GridController.MarkedPath.Count == 1)
            return;

        PlayerActor player = ActorManager.PlayerActor;
        List<NavigationMesh2D.Waypoint> takenWaypoints = GetTakenWaypoints(player);
        if (takenWaypoints.Contains(GridController.SelectedGridPoint))
            return;
        player.MoveOverPath(NavMesh, GridController.MarkedPath, EnemyMovementController.FacingMode.NoFlip);

        int speed = Mathf.CeilToInt((float)GridController.PathLength / player.MoveSpeed);
        player.CurrentAp -= speed;
        ActionSelected = TurnBasedControlComponent.ActionType.None;
        Notify<ActionConfirmedEvent>(new EventContextBase(this));
        DisableOldAction();
    }

    /// <summary>
    /// Puts away whatever the previous action enabled by comparing PreviousAction with the new
    /// ActionSelected; nothing is toggled off when both name the same action. Hints always go off,
    /// and the grid and selected point are cleared unless the new action is Move.
    /// </summary>
    public void DisableOldAction()
    {
        PlayerActor player = ActorManager.PlayerActor;
        Hints.ToggleActionShow(false, false, ActorManager.CurrentActor);

        if (ActionSelected != TurnBasedControlComponent.ActionType.Move)
        {
            GridController.HideGrid();
            GridController.SelectedGridPoint = null;
            NotifyChildren<ActionChangedEvent>(new ActionChangedEventContext(this, TurnBasedControlComponent.ActionType.None, TurnBasedControlComponent.ActionType.None, null));
        }

        if (PreviousAction == TurnBasedControlComponent.ActionType.InteractObject && ActionSelected != TurnBasedControlComponent.ActionType.InteractObject)
            player.ToggleInteractObject(false);

        if ((PreviousAction == TurnBasedControlComponent.ActionType.Shoot || PreviousAction == TurnBasedControlComponent.ActionType.SecondaryShoot) &&
            (ActionSelected != TurnBasedControlComponent.ActionType.Shoot && ActionSelected != TurnBasedControlComponent.ActionType.SecondaryShoot))
        {
            Debug.Log("Canceling Aim.");
            // WaitBeforeHolster lowers the weapon once the player is no longer performing an
            // action.
            StartCoroutine(WaitBeforeHolster());
        }

        if (PreviousAction == TurnBasedControlComponent.ActionType.Melee && ActionSelected != TurnBasedControlComponent.ActionType.Melee)
            player.ToggleMelee(false);

        if (PreviousAction == TurnBasedControlComponent.ActionType.Heal && ActionSelected != TurnBasedControlComponent.ActionType.Heal)
            player.ToggleHealthFlask(false);

        if (PreviousAction == TurnBasedControlComponent.ActionType.Bloodsuck && ActionSelected != TurnBasedControlComponent.ActionType.Bloodsuck)
            player.ToggleBloodsuck(false);

        if (PreviousAction == TurnBasedControlComponent.ActionType.Dynamite && ActionSelected != TurnBasedControlComponent.ActionType.Dynamite)
            player.ToggleDynamite(false);

        if (PreviousAction == TurnBasedControlComponent.ActionType.Melee && ActionSelected != TurnBasedControlComponent.ActionType.Melee)
        {
            LeftMelee = null;
            RightMelee = null;
        }

        if (PreviousAction == TurnBasedControlComponent.ActionType.Reload && ActionSelected != TurnBasedControlComponent.ActionType.Reload)
            player.ToggleReload(false);

        if ((PreviousAction == TurnBasedControlComponent.ActionType.Skill1 || PreviousAction == TurnBasedControlComponent.ActionType.Skill2 ||
              PreviousAction == TurnBasedControlComponent.ActionType.Skill3 || PreviousAction == TurnBasedControlComponent.ActionType.Skill4) &&
            (ActionSelected != TurnBasedControlComponent.ActionType.Skill1 && ActionSelected != TurnBasedControlComponent.ActionType.Skill2 &&
              ActionSelected != TurnBasedControlComponent.ActionType.Skill3 && ActionSelected != TurnBasedControlComponent.ActionType.Skill4))
            player.DeselectSkill();
    }

    /// <summary>
    /// Shows bars on targetable enemies and decoys, on enabled covers and on all breakable items.
    /// HideHealthBars hides the cover bars whether or not the cover is enabled.
    /// </summary>
    public void ShowHealthBars()
    {
        for (int i = 0; i < ActorManager.Actors.Count; i++)
        {
            if ((ActorManager[i] is EnemyActor || ActorManager[i] is DecoyActor) == false)
                continue;

            if (ActorManager[i].NotTargetable)
                continue;

            ActorManager[i].ShowHealthBar(true);
        }

        for (int i = 0; i < Covers.Count; i++)
        {
            if (Covers[i].Enabled == false)
                continue;

            Covers[i].ShowHealthBar(true);
        }

        for (int i = 0; i < BreakableItems.Count; i++)
        {
            BreakableItems[i].ShowHealthBar(true);
        }
    }

    public void HideHealthBars()
    {
        for (int i = 0; i < ActorManager.Actors.Count; i++)
        {
            if ((ActorManager[i] is EnemyActor || ActorManager[i] is DecoyActor) == false)
                continue;

            if (ActorManager[i].NotTargetable)
                continue;

            ActorManager[i].ShowHealthBar(false);
        }

        for (int i = 0; i < Covers.Count; i++)
        {
            Covers[i].ShowHealthBar(false);
        }


        for (int i = 0; i < BreakableItems.Count; i++)
        {
            BreakableItems[i].ShowHealthBar(false);
        }
    }

    /// <summary>
    /// Advances to the next actor and plays out whatever is due before it acts; a true result from
    /// NextActor leads to TurnEnd instead. Otherwise the steps run in this order: stop if no player
    /// is alive, collapse platforms this actor broke, wait out a cutscene, explode this actor's due
    /// dynamites, drop its due knives, skip an actor that cannot act by recursing, or start its
    /// turn.
    /// </summary>
    public void CycleNextActor()
    {
        if (ActorManager.NextActor())
        {
            TurnEnd();
            return;
        }

        if (AreAllPlayersDead())
            return;

        ProcessBreakablePlatforms();
        if (ArenaInteruption)
        {
            StartCoroutine(DelayBeforeExplosionWithInteruption());
            return;
        }

        // Only one hazard coroutine starts here, and it calls ProcessActorTurn or CycleNextActor
        // itself when it is done.
        bool imminentExplosion = ProcessDynamites();
        if (imminentExplosion)
        {
            StartCoroutine(ExplodeDynamites());
        }
        else if (ProcessSkystrikes())
        {
            StartCoroutine(FallSkystrikes());
        }
        else if (ActorManager.CurrentActor.CanAct() == false)
        {
            CycleNextActor();
        }
        else
        {
            ProcessActorTurn(true);
        }
    }

    /// <summary>
    /// Starts the current actor's turn. It sets the damage credit, announces the actor and its HUD
    /// type, refills AP to MaxAp, and asks the camera to call ContinueEnemyActorActionsOnRefocus
    /// once it reaches the actor.
    /// </summary>
    public void ProcessActorTurn(bool removeLast = true)
    {
        Actor act = ActorManager.CurrentActor;
        if (act is PlayerActor)
        {
            SourceDamager = CurrentDamager.Player;
        }
        else
        {
            SourceDamager = CurrentDamager.Enemy;
        }

        ProCamera2DController.CameraMode camMode = ProCamera2DController.CameraMode.FocusSmooth;

        AchievementTracker.Instance.CurrentTurnKills = 0;

        PlayerActor.HUDType type = PlayerActor.HUDType.None;
        if (ActorManager.CurrentActor is PlayerActor)
        {
            type = (ActorManager.CurrentActor as PlayerActor).RealHUD;
        }
        Notify<ActorChangesEvent>(new ActorEventContext(this, act, type));
        // This focus request always uses FocusSmooth. camMode switches to FreeMovement for the
        // player only after this call, so the change applies only to the reach notification.
        Notify<CameraFocusTargetEvent>(new CameraTargetEventContext(this, act.transform, camMode));

        act.CurrentAp = act.MaxAp;
        if (act is PlayerActor)
        {
            Notify<UpdateAPEvent>(new APEventContext(this, act.CurrentAp, 0));
            camMode = ProCamera2DController.CameraMode.FreeMovement;
        }

        Subscribe<CameraReachedTargetEvent>(OnCameraTargetReached_Message);
        Notify<NotifyOnReachingTargetEvent>(new CameraTargetEventContext(this, act.transform, ContinueEnemyActorActionsOnRefocus, camMode));
    }

    /// <summary>
    /// Evaluates the arena's end condition and latches ArenaCleared when the condition is met.
    /// </summary>
    public bool CheckEnd()
    {
        switch (EndType)
        {
            case BattleEndEnum.Elimination:
                // Elimination: the arena is cleared when every actor outside the Player faction is
                // dead. Example: three such actors with two dead compares 3 with 2, so it is not
                // cleared; with no such actors both counts are 0 and the arena counts as cleared.
                int allNotPlayer = 0;
                int allDead = 0;
                for (int i = 0; i < ActorManager.Actors.Count; i++)
                {
                    if (ActorManager.Actors[i].Act.Affiliation != Actor.Factions.Player)
                    {
                        allNotPlayer++;
                        if (ActorManager[i].Alive == false)
                            allDead++;
                    }
                }
                ArenaCleared = (allNotPlayer == allDead);
                return ArenaCleared;

            // ReachTarget: every PlayerActor must stand on one of TargetReachWaypoints. If the
            // list holds no player actors, reached stays true.
            case BattleEndEnum.ReachTarget:
                if (ActorManager[0] != null)
                {
                    bool reached = true;
                    for (int i = 0; i < ActorManager.Actors.Count; i++)
                    {
                        if ((ActorManager[i] is PlayerActor) == false)
                            continue;
                        bool found = false;
                        for (int j = 0; j < TargetReachWaypoints.Length; j++)
                        {
                            if (TargetReachWaypoints[j] == ActorManager[i].CurrentWaypoint)
                            {
                                found = true;
                                break;
                            }
                        }
                        reached &= found;
                    }
                    ArenaCleared = reached;
                    return reached;
                }
                break;

            // Survival: with TotalArenaTurns 5, the check passes once TurnEnd has raised TurnCount
            // to 5.
            case BattleEndEnum.Survival:
                if (TurnCount >= TotalArenaTurns)
                {
                    ArenaCleared = true;
                    return true;
                }
                break;
        }

        return false;
    }

    public void ProcessEndCheck()
    {
        if (CheckEnd())
        {
            // The recorded count is TurnCount + 1, so a battle won in the first round (TurnCount
            // 0) is recorded as 1.
            Notify<RecordTurnCountEvent>(new IntEventContext(this, TurnCount + 1));
            StartCoroutine(DelayTriumph());
        }
    }

    /// <summary>
    /// Called on an enemy's death to credit achievement kills and test the end condition. A
    /// dynamite kill counts only if the exploding dynamite was thrown by the player; kills caused
    /// by enemies are not credited.
    /// </summary>
    public void EnemyDied()
    {
        if (ArenaCleared)
            return;

        switch (SourceDamager)
        {
            case CurrentDamager.Dynamites:
                if (CurrentDynamiteExploding != null && CurrentDynamiteExploding.DynamiteObject.SourceDamager == CurrentDamager.Player)
                    AchievementTracker.Instance.RegisterKill();
                break;

            case CurrentDamager.Player:
                AchievementTracker.Instance.RegisterKill();
                break;
        }

        if (CheckEnd())
        {
            Notify<RecordTurnCountEvent>(new IntEventContext(this, TurnCount + 1));
            StartCoroutine(DelayTriumph());
        }
    }

    /// <summary>
    /// Deals each targetable actor outside the Player faction damage equal to its current health,
    /// credited to the player.
    /// </summary>
    public void KillAllEnemies()
    {
        for (int i = 0; i < ActorManager.Actors.Count; i++)
        {
            if (ActorManager[i].Affiliation != Actor.Factions.Player && ActorManager[i].NotTargetable == false)
                ActorManager[i].DealDamage(ActorManager[i].CurrentHealth, ActorManager[i].transform.position, Ammo.DamageType.Enviromental, CurrentDamager.Player);
        }
    }

    /// <summary>
    /// Stops the battle: the player leaves any cover, listeners are told, battle handlers are
    /// removed, slot 0 is detached from the arena and the turn watcher is stopped. After this call,
    /// slot 0's Act is null.
    /// </summary>
    public void EndBattle()
    {
        Active = false;
        if (ActorManager[0].ActiveCover != null)
            ActorManager[0].ActiveCover.LeaveCover(ActorManager[0]);

        Notify<BattleEndsEvent>(new EventContextBase(this));
        NotifyChildren<BattleEndsEvent>(new EventContextBase(this));
        Unsubscribe<EntryTextDisappearedEvent>(OnEntryTextDisappear);

        UnsubscribeFromBattleEvents();

        ActorManager[0].BattleArena = null;
        ActorManager.Actors[0].Act = null;

        if (NextActorCoroutine != null)
            StopCoroutine(NextActorCoroutine);
    }

    /// <summary>
    /// Ends the round. It counts the round, releases the last actor from the camera and ages
    /// bleeding bodies; ProcessReinforcementsAndEndTurn then spawns reinforcements and starts the
    /// next round.
    /// </summary>
    public void TurnEnd()
    {
        ++TurnCount;

        ProCamera2DController.CameraMode camMode = ProCamera2DController.CameraMode.FocusSmooth;
        Notify<CameraRemoveTargetEvent>(new CameraTargetEventContext(this, ActorManager.LastActor.transform, camMode));

        ProcessBleedingBodies();

        ReinforcementSolutionCoroutine = StartCoroutine(ProcessReinforcementsAndEndTurn());
    }

    /// <summary>
    /// Lets the player collect any bleeding body on its waypoint. Bodies flagged JackExclusive are
    /// skipped unless the player's parent hub is a PlayerSystemHub. Collected bodies are removed,
    /// with i stepped back after each removal.
    /// </summary>
    public void CheckBleedingBodies()
    {
        PlayerActor player = ActorManager.PlayerActor;
        if (player == null)
            return;
        for (int i = 0; i < BleedingBodies.Count; i++)
        {
            if ((player.ParentSystemHub is PlayerSystemHub) == false && BleedingBodies[i].JackExclusive)
                continue;

            if (player.CurrentWaypoint == BleedingBodies[i].Waypoint)
            {
                player.TakeBloodBody(BleedingBodies[i]);
                BleedingBodies[i].Take();
                BleedingBodies.RemoveAt(i);
                --i;
            }
        }
    }

    public void RegisterBleedingBody(BleedingBodyScript body)
    {
        if (BleedingBodies.Contains(body) == false)
            BleedingBodies.Add(body);
    }

    /// <summary>
    /// Ticks every body once per round; a true result from Tick removes that body.
    /// </summary>
    public void ProcessBleedingBodies()
    {
        for (int i = 0; i < BleedingBodies.Count; i++)
        {
            bool decompose = BleedingBodies[i].Tick();
            if (decompose)
            {
                BleedingBodies.RemoveAt(i);
                --i;
            }
        }
    }

    public void RegisterShootableObject(ShootableObjectSystemHub shootable)
    {
        if (ShootableObjects.Contains(shootable) == false)
            ShootableObjects.Add(shootable);
    }

    public void RegisterBarrel(BarrelSystemHub barrel)
    {
        if (Barrels.Contains(barrel) == false)
            Barrels.Add(barrel);
    }

    /// <summary>
    /// Returns true when the dynamite's position lies inside the grid's bounds box.
    /// </summary>
    public bool CheckDynamiteBounds(ThrowableExplosiveAmmo ammo)
    {
        Vector2 pos = ammo.transform.position;
        if (GridController.BoundsBox.Contains(pos))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Destroys the object of the first matching dynamite and removes its entry. UnregisterDynamite
    /// removes the entry without destroying anything.
    /// </summary>
    public void RemoveDynamite(ThrowableExplosiveAmmo dynamite)
    {
        for (int i = 0; i < ThrownDynamites.Count; ++i)
        {
            if (ThrownDynamites[i].DynamiteObject == dynamite)
            {
                Destroy(ThrownDynamites[i].DynamiteObject.gameObject);
                ThrownDynamites.RemoveAt(i);
                break;
            }
        }
    }

    public void UnregisterDynamite(ThrowableExplosiveAmmo dyna)
    {
        for (int i = 0; i < ThrownDynamites.Count; ++i)
        {
            if (ThrownDynamites[i].DynamiteObject == dyna)
            {
                ThrownDynamites.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Detonates matching entries immediately, without the camera sequence of ExplodeDynamites, and
    /// clears DynamiteExploded first as that coroutine does.
    /// </summary>
    public void ExplodeDynamite(ThrowableExplosiveAmmo dynamite)
    {
        for (int i = 0; i < ThrownDynamites.Count; ++i)
        {
            if (ThrownDynamites[i].DynamiteObject == dynamite)
            {
                DynamiteExploded = false;
                ThrownDynamites[i].DynamiteObject.Explode(this);
            }
        }
    }

    /// <summary>
    /// Ticks down only the dynamites owned by the actor whose turn is starting, and reports whether
    /// any reached zero. Example: TurnsLeft 2 becomes 1 at the owner's next turn and 0 at the one
    /// after that, which triggers the explosion.
    /// </summary>
    public bool ProcessDynamites()
    {
        bool explode = false;
        for (int i = 0; i < ThrownDynamites.Count; ++i)
        {
            if (ThrownDynamites[i].Owner == ActorManager.CurrentActor)
            {
                ThrownDynamites[i].TurnsLeft--;

                if (ThrownDynamites[i].TurnsLeft <= 0)
                    explode = true;
            }
        }

        return explode;
    }

    /// <summary>
    /// Applies the same countdown as ProcessDynamites to the current actor's falling knives.
    /// </summary>
    public bool ProcessSkystrikes()
    {
        bool imminentSkystrike = false;
        for (int i = 0; i < Skystrikes.Count; ++i)
        {
            if (Skystrikes[i].Owner == ActorManager.CurrentActor)
            {
                Skystrikes[i].TurnsLeft--;

                if (Skystrikes[i].TurnsLeft <= 0)
                    imminentSkystrike = true;
            }
        }

        return imminentSkystrike;
    }

    public void RegisterSkystrike(FallingKnifeInfo info)
    {
        Skystrikes.Add(info);
    }

    public void RegisterBreakablePlatform(BattleBreakablePlatformSystemHub platform)
    {
        if (BreakablePlatforms.Contains(platform) == false)
            BreakablePlatforms.Add(platform);
    }

    /// <summary>
    /// Queues a platform to collapse at the start of the current actor's next turn. Because
    /// equality compares only Platform, a platform that is already queued keeps its first
    /// collapser.
    /// </summary>
    public void SetCollapsingPlatform(BattleBreakablePlatformSystemHub platform)
    {
        BreakablePlatformInfo info = new BreakablePlatformInfo() { Collapser = ActorManager.CurrentActor, Platform = platform };
        if (CollapsingPlatforms.Contains(info) == false)
            CollapsingPlatforms.Add(info);
    }

    /// <summary>
    /// Collapses every platform queued by the actor whose turn is starting and drops those entries.
    /// </summary>
    public void ProcessBreakablePlatforms()
    {
        for (int i = 0; i < CollapsingPlatforms.Count; i++)
        {
            if (CollapsingPlatforms[i].Collapser == ActorManager.CurrentActor)
            {
                CollapsingPlatforms[i].Platform.CollapsePlatform();
                CollapsingPlatforms.RemoveAt(i);
                --i;
            }
        }
    }

    /// <summary>
    /// Covers are added without a duplicate check, unlike most registrations here, and are also
    /// passed to Hints.
    /// </summary>
    public void RegisterCoverObject(TBCoverSystemHub cover)
    {
        Covers.Add(cover);
        Hints.RegisterCoverObject(cover);
    }

    /// <summary>
    /// Lets a shot pass through any cover or barrel standing on the shooter's own waypoint.
    /// </summary>
    public void CheckForColliderIgnore(Ammo shot, Actor actor)
    {
        for (int i = 0; i < Covers.Count; ++i)
        {
            if (actor.CurrentWaypoint == Covers[i].CenterWaypoint)
            {
                shot.IgnoreColliders.Add(Covers[i].Collider);
            }
        }
        for (int i = 0; i < Barrels.Count; ++i)
        {
            if (actor.CurrentWaypoint == Barrels[i].Waypoint)
            {
                shot.IgnoreColliders.Add(Barrels[i].Collider);
            }
        }
    }

    public void RegisterBreakableObject(BreakableObjectArenaEnabler enabler)
    {
        BreakableItems.Add(enabler);
        Hints.RegisterBreakableObject(enabler);
    }

    public void RegisterInteractableObject(BattleArenaInteractableObject interact)
    {
        if (BattleInteractableObjects == null)
            BattleInteractableObjects = new List<BattleArenaInteractableObject>();

        if (BattleInteractableObjects.Contains(interact) == false)
            BattleInteractableObjects.Add(interact);
    }

    #region Coroutines

    /// <summary>
    /// Camera callback from ProcessActorTurn. It starts the actor's turn, and for enemies it runs
    /// the AI after a delay; a player's turn then waits for input.
    /// </summary>
    public void ContinueEnemyActorActionsOnRefocus()
    {
        ActorManager.CurrentActor.TurnStart();

        if (ActorManager.CurrentIsEnemy)
        {
            StartCoroutine(DelayAIAction());
        }
    }

    /// <summary>
    /// Refocuses the camera on the current actor and runs onRefocus on arrival, fixed on enemies
    /// and free-moving for the player. Other kinds of actor get no callback.
    /// </summary>
    public void RefocusActor(Action onRefocus)
    {
        Notify<CameraFocusTargetEvent>(new CameraTargetEventContext(this, ActorManager.CurrentActor.transform, ProCamera2DController.CameraMode.FocusSmooth));
        if (ActorManager.CurrentIsEnemy)
        {
            Notify<NotifyOnReachingTargetEvent>(new CameraTargetEventContext(this, ActorManager.CurrentActor.transform, onRefocus, ProCamera2DController.CameraMode.FocusFixed));
            Debug.Log("Wait for Camera reach.");
        }
        else if (ActorManager.CurrentIsPlayer)
        {
            Notify<NotifyOnReachingTargetEvent>(new CameraTargetEventContext(this, ActorManager.CurrentActor.transform, onRefocus, ProCamera2DController.CameraMode.FreeMovement));
        }
    }

    /// <summary>
    /// Resets TargetReached and listens for the camera's arrival; callers then poll TargetReached.
    /// The arrival notification always uses FocusFixed, whatever mode the focus request uses.
    /// </summary>
    public void SetupCameraTargetNotification(Transform target, Action action, ProCamera2DController.CameraMode mode = ProCamera2DController.CameraMode.FocusFixed)
    {
        TargetReached = false;
        Subscribe<CameraReachedTargetEvent>(OnCameraTargetReached_Message);
        Notify<CameraFocusTargetEvent>(new CameraTargetEventContext(this, target, mode));
        Notify<NotifyOnReachingTargetEvent>(new CameraTargetEventContext(this, target, action, ProCamera2DController.CameraMode.FocusFixed));
    }

    #endregion

    /// <summary>
    /// Returns the first ladder whose top or bottom point name matches, ignoring case, or null if
    /// none does.
    /// </summary>
    public LadderBattleEnabler GetLadderWithWaypoint(string wayName)
    {
        for (int i = 0; i < Ladders.Count; i++)
        {
            if (string.Compare(Ladders[i].TopPoint, wayName, true) == 0)
            {
                return Ladders[i];
            }
            if (string.Compare(Ladders[i].BottomPoint, wayName, true) == 0)
            {
                return Ladders[i];
            }
        }

        return null;
    }


    /// <summary>
    /// Returns the smallest non-negative distance, in turns, to the next spawn among active
    /// portals. It returns -1 when there are no portals or none will spawn. 200 is the starting
    /// bound, so distances of 200 or more also give -1. Example: portals reporting 3, -1 and 1 give
    /// 1.
    /// </summary>
    public int GetNextReinforcements(int turn)
    {
        if (Reinforcements.Length == 0)
            return -1;

        int nextReinforcement = 200;
        bool foundReinforcement = false;

        for (int i = 0; i < Reinforcements.Length; i++)
        {
            if (Reinforcements[i].Active == false)
                continue;

            int dist = Reinforcements[i].TurnsTillNextSpawn(turn);
            if (dist < 0)
                continue;

            if (dist < nextReinforcement)
            {
                nextReinforcement = dist;
                foundReinforcement = true;
            }
        }

        if (foundReinforcement == false)
            return -1;

        return nextReinforcement;
    }

    /// <summary>
    /// Collects the waypoints held by other alive, targetable actors; ConfirmMovement uses the list
    /// to refuse a move onto an occupied spot.
    /// </summary>
    public List<NavigationMesh2D.Waypoint> GetTakenWaypoints(Actor actor)
    {
        List<NavigationMesh2D.Waypoint> taken = new List<NavigationMesh2D.Waypoint>();
        for (int i = 0; i < ActorManager.Actors.Count; i++)
        {
            if (ActorManager[i].NotTargetable)
                continue;
            if (ActorManager[i] != actor && ActorManager[i].Alive && ActorManager[i].CurrentWaypoint != null)
                taken.Add(ActorManager[i].CurrentWaypoint);
        }

        return taken;
    }

    /// <summary>
    /// Collects the waypoints of alive, targetable MiteActor instances.
    /// </summary>
    public List<NavigationMesh2D.Waypoint> GetMiteBlocks()
    {
        List<NavigationMesh2D.Waypoint> mites = new List<NavigationMesh2D.Waypoint>();
        for (int i = 0; i < ActorManager.Actors.Count; i++)
        {
            // Exclude those not present in the arena.
            if (ActorManager[i].NotTargetable)
                continue;
            if (ActorManager[i] is MiteActor && ActorManager[i].Alive)
                mites.Add(ActorManager[i].CurrentWaypoint);
        }

        return mites;
    }

    /// <summary>
    /// Collects the waypoints of alive, targetable actors whose affiliation differs from act's.
    /// </summary>
    public List<NavigationMesh2D.Waypoint> GetBlockingWaypoints(Actor act)
    {
        List<NavigationMesh2D.Waypoint> actors = new List<NavigationMesh2D.Waypoint>();
        for (int i = 0; i < ActorManager.Actors.Count; i++)
        {
            // Exclude those not present in the arena.
            if (ActorManager[i].NotTargetable)
                continue;
            if (ActorManager[i].Affiliation != act.Affiliation && ActorManager[i].Alive)
                actors.Add(ActorManager[i].CurrentWaypoint);
        }

        return actors;
    }

    /// <summary>
    /// Returns true unless some PlayerActor in the list is alive, so it is also true when there is
    /// no player actor at all.
    /// </summary>
    public bool AreAllPlayersDead()
    {
        for (int i = 0; i < ActorManager.Actors.Count; ++i)
        {
            PlayerActor player = ActorManager[i] as PlayerActor;
            if (player != null)
            {
                if (player.Alive == true)
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Polled by PreStartPhase: the arena is ready once the entry text is gone and no targetable
    /// actor is performing an action. Each poll also refreshes activation, so only actors in an
    /// action and the actor at the current index stay active.
    /// </summary>
    public bool ArenaReady()
    {
        bool oneActive = IntroTextDisappeared;
        for (int i = 0; i < ActorManager.Actors.Count; i++)
        {
            if (ActorManager[i].NotTargetable)
                continue;
            oneActive &= (!ActorManager[i].PerformingAction);
            ActorManager[i].ToggleActive(ActorManager[i].PerformingAction || ActorManager.CurrentActorIndex == i);
        }

        return oneActive;
    }

    public BattleArenaBossTable.WaypointMapping GetWaypointMapping(string name, bool flightGrid = false)
    {
        if (BossActionsTable != null)
            return BossActionsTable.GetMapping(name, flightGrid);
        return null;
    }

    /// <summary>
    /// Finds enemies on waypoints joined to the player's waypoint by non-aerial links. Left or
    /// right is chosen by whether the link index matches the waypoint's LeftKey or RightKey.
    /// Afterwards the player flips if the faced side has no target, even when the other side is
    /// empty too.
    /// </summary>
    public void MeleeTargetsSetup(PlayerActor actor, bool bloodsuck = false)
    {
        LeftMelee = null;
        RightMelee = null;
        for (int i = 0; i < ActorManager.Actors.Count; i++)
        {
            if (ActorManager[i] is EnemyActor == false || ActorManager[i].Alive == false)
                continue;
            if (ActorManager[i].NotTargetable)
                continue;
            if (ActorManager[i].Affiliation == actor.Affiliation)
                continue;
            for (int j = 0; j < actor.CurrentWaypoint.Links.Count; j++)
            {
                if (actor.CurrentWaypoint.Links[j].Setting.Type == NavigationMesh2D.LinkType.Aerial)
                    continue;

                if (actor.CurrentWaypoint.Links[j].Other(actor.CurrentWaypoint) == ActorManager[i].CurrentWaypoint)
                {
                    if (bloodsuck)
                        if (actor.CanKillEnemyWithMelee(ActorManager[i] as EnemyActor) == false)
                            continue;

                    if (actor.CurrentWaypoint.LeftKey == j)
                        LeftMelee = ActorManager[i] as EnemyActor;
                    else if (actor.CurrentWaypoint.RightKey == j)
                        RightMelee = ActorManager[i] as EnemyActor;
                    else
                        Debug.Log("Most pecculiar thing happend, for enemy next to player is not next to a player.");
                }
            }
        }

        bool right = actor.FacingRight;
        if ((right && RightMelee == null) || (!right && LeftMelee == null))
            actor.Flip();
    }

    /// <summary>
    /// Plays a cutscene while pausing the arena flow; ArenaInteruption stays set until
    /// CutsceneEndsEvent arrives.
    /// </summary>
    public void InteruptWithCutscene(VideoClip video)
    {
        ArenaInteruption = true;
        Subscribe<CutsceneEndsEvent>(OnCutsceneEnd);

        Notify<PlayerEntersCutsceneTriggerEvent>(new PlayerEntersCutsceneTriggerContext(this, video, false));
    }

    private void OnCutsceneEnd(EventContextBase context)
    {
        ArenaInteruption = false;
    }

    /// <summary>
    /// Resolves the saved waypoint names. It must run after NavMesh can look up waypoints and
    /// before a ReachTarget check in CheckEnd.
    /// </summary>
    public void DeserializeAfterNavMeshReady()
    {
        TargetReachWaypoints = new NavigationMesh2D.Waypoint[ReachWaypointCount];
        for (int i = 0; i < ReachWaypointCount; i++)
        {
            TargetReachWaypoints[i] = NavMesh.GetWaypointByName(TargetReachWaypointNames[i]);
        }
    }

    #endregion

    #region BTHub Serialize Methods

    public string SerializationTag
    {
        get { return serializationTag; }
    }

    /// <summary>
    /// Saves the cleared flag and every enemy actor: spawned enemies by portal index (-1 if their
    /// portal is not in Reinforcements), and default enemies by their index in the actor list.
    /// </summary>
    public SerializationDataBase GetSerializationData()
    {
        BattleArenaData data = new BattleArenaData(SerializationTag);
        data.ArenaCleared = this.ArenaCleared;

        for (int i = 0; i < ActorManager.Actors.Count; i++)
        {
            EnemyActor enemy = ActorManager[i] as EnemyActor;
            if (enemy == null)
                continue;

            if (ActorManager.Actors[i].Default == false)
            {
                int index = -1;
                for (int j = 0; j < Reinforcements.Length; j++)
                {
                    if (Reinforcements[j] == enemy.SpawningPortal)
                    {
                        index = j;
                        break;
                    }
                }
                data.AddReinforcedActor(index, enemy);
            }
            else
            {
                data.AddStandardActor(i, enemy);
            }
        }

        return data;
    }

    /// <summary>
    /// Restores a saved arena with every recorded enemy dead. Reinforced enemies are recreated from
    /// their portal's prefab, killed and added as non-default actors; default enemies are killed
    /// and moved to their saved positions.
    /// </summary>
    public void SetSerializedData(SerializationDataBase data)
    {
        BattleArenaData arenaData = data as BattleArenaData;
        ArenaCleared = arenaData.ArenaCleared;

        for (int i = 0; i < arenaData.ReinforcedActors.Count; i++)
        {
            BattleArenaData.ReinforcedActorsInfo info = arenaData.ReinforcedActors[i];
            ReinforcementsPortalSystemHub portal = Reinforcements[info.PortalIndex];
            EnemyActor actor = Instantiate(portal.EnemiesToSpawn[info.EnemyIndex].EnemyPrefab, info.Position, Quaternion.identity, EnemyParent.transform);
            actor.BattleArena = this;
            // Damage equal to the actor's current health kills it; the damage is credited to
            // Dynamites.
            actor.DealDamage(actor.CurrentHealth, Vector2.zero, Ammo.DamageType.Enviromental, CurrentDamager.Dynamites);

            ActorManager.Actors.Add(new BattleArenaActorManager.ActorStartPos()
            {
                Act = actor,
                Default = false,
                WaypointName = string.Empty
            });
        }

        for (int i = 0; i < arenaData.StandardActors.Count; i++)
        {
            BattleArenaData.ReinforcedActorsInfo info = arenaData.StandardActors[i];
            Actor actor = ActorManager[info.EnemyIndex];
            actor.DealDamage(actor.CurrentHealth, Vector2.zero, Ammo.DamageType.Enviromental, CurrentDamager.Dynamites);
            actor.transform.position = info.Position;
        }
    }

    /// <summary>
    /// Reads the stream in a fixed order that must match the writer. First comes the cleared flag.
    /// Only when it is set, a count of reinforced enemies follows, each stored as portal index,
    /// enemy index and position, then a count of default enemies, each stored as actor index and
    /// position.
    /// </summary>
    public void LoadSerializedData(ES2Reader reader)
    {
        ArenaCleared = reader.Read<bool>();
        if (ArenaCleared)
        {
            int reinforced = reader.Read<int>();
            for (int i = 0; i < reinforced; i++)
            {
                int portal = reader.Read<int>();
                int enemy = reader.Read<int>();
                Vector2 position = reader.Read<Vector2>();

                // Spawn the enemy.
                ReinforcementsPortalSystemHub por = Reinforcements[portal];
                EnemyActor actor = Instantiate(por.EnemiesToSpawn[enemy].EnemyPrefab, position, Quaternion.identity, EnemyParent.transform);
                actor.BattleArena = this;
                actor.ForceKill();
                actor.DealDamage(actor.CurrentHealth, Vector2.zero, Ammo.DamageType.Enviromental, CurrentDamager.Dynamites);

                ActorManager.Actors.Add(new BattleArenaActorManager.ActorStartPos()
                {
                    Act = actor,
                    Default = false,
                    WaypointName = string.Empty
                });
            }

            reinforced = reader.Read<int>();
            for (int i = 0; i < reinforced; i++)
            {
                int enemy = reader.Read<int>();
                Vector2 position = reader.Read<Vector2>();

                ActorManager[enemy].transform.position = position;
                (ActorManager[enemy] as EnemyActor).ForceKill();
                ActorManager[enemy].DealDamage(ActorManager[enemy].CurrentHealth, Vector2.zero, Ammo.DamageType.Enviromental, CurrentDamager.Dynamites);
            }

            // A cleared arena stops listening for the player's entry, so the battle does not start
            // again.
            UnsubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnAreaEnter, this);
        }
    }

    #endregion

    public void OnLevelLoaded()
    {

    }

    #region Coroutines

    /// <summary>
    /// Compares only the first target's x with the actor's x; a null or empty array counts as
    /// right.
    /// </summary>
    public bool TargetsOnTheRight(PlayerActor actor, Actor[] targets)
    {
        if (targets == null || targets.Length == 0)
            return true;
        if (actor.transform.position.x < targets[0].transform.position.x)
            return true;
        return false;
    }

    /// <summary>
    /// Waits one physics step at a time until ArenaReady, then gives slot 0 full AP, announces it
    /// and frees the camera. Tutorials start their own flow and turn on battle input later through
    /// OnTutorialContinue; otherwise battle input is turned on here.
    /// </summary>
    public IEnumerator PreStartPhase()
    {
        while (!ArenaReady())
        { yield return new WaitForFixedUpdate(); }

        PlayerActor.HUDType type = PlayerActor.HUDType.None;
        if (ActorManager.CurrentActor is PlayerActor)
        {
            type = (ActorManager.CurrentActor as PlayerActor).RealHUD;
        }
        Notify<ActorChangesEvent>(new ActorEventContext(this, ActorManager.CurrentActor, type));

        ActorManager[0].CurrentAp = ActorManager[0].MaxAp;
        ActorManager[0].ToggleActive(true);
        Notify<UpdateAPEvent>(new APEventContext(this, ActorManager[0].CurrentAp, 0));
        Notify<ChangeCameraModeEvent>(new CameraModeEventContext(this, ProCamera2DController.CameraMode.FreeMovement));

        if (TutorialBasic)
        {
            Subscribe<TutorialContinueEvent>(OnTutorialContinue);
            ForwardEventToChildren<RequestActorEvent>(null);
            Notify<TutorialStartsEvent>(new TutorialEventContext(this, BattleArenaInputController.BattleArenaTutorialState.HUD));
        }
        else if (TutorialBloodsuck)
        {
            Subscribe<TutorialContinueEvent>(OnTutorialContinue);
            ForwardEventToChildren<RequestActorEvent>(null);
            Notify<TutorialStartsEvent>(new TutorialEventContext(this, BattleArenaInputController.BattleArenaTutorialState.Bloodsuck1));
        }
        else
        {
            SubscribeForBattleEvents();
        }
    }

    /// <summary>
    /// Watches an actor, including the player, until it has no AP and no action running, or until
    /// the battle ends. ActionFinishedEvent is sent once each time an action ends: checkEnd is
    /// cleared after sending and set again while the actor performs. The turn is then closed, and
    /// the next actor is cycled unless all players are dead or the arena is cleared.
    /// </summary>
    public IEnumerator WaitForEnemyActor(Actor target)
    {
        bool checkEnd = true;
        while ((target.PerformingAction || target.CurrentAp > 0) && Active)
        {
            yield return new WaitForFixedUpdate();
            if (Active == false)
                break;
            if (!target.PerformingAction && checkEnd)
            {
                Notify<ActionFinishedEvent>(new ActionFinisheEventContext(this, target));
                checkEnd = false;
                AchievementTracker.Instance.RegisterMaxExplosiveDamage();
                AchievementTracker.Instance.RegisterMaxAPKills();
            }
            if (target.PerformingAction)
            {
                checkEnd = true;
            }
        }

        // A running cutscene holds back the hand-off to the next actor until it ends.
        while (ArenaInteruption)
            yield return null;

        AchievementTracker.Instance.RegisterMaxTurnKills();
        AchievementTracker.Instance.RegisterMaxAPKills();
        AchievementTracker.Instance.RegisterMaxExplosiveDamage();

        ActorManager.CurrentActor.SetArenaFacing();
        ActorManager.CurrentActor.ToggleActive(false);

        ActorManager.RecordActor();
        Debug.Log(ActorManager.CurrentActor.name + " ended his turn");

        if (!AreAllPlayersDead() && !CheckEnd())
        {
            Debug.Log("Cycling enemies on enemy turn end.");
            CycleNextActor();
        }
        NextActorCoroutine = null;
    }

    /// <summary>
    /// Runs an enemy turn: the AI picks its behaviour and its action name is announced if not
    /// empty. After one second the AI acts, and a new watcher waits for it to finish.
    /// </summary>
    public IEnumerator DelayAIAction()
    {
        Debug.Log("Waiting for awhile");
        EnemyActor act = ActorManager.EnemyActor;
        act.EvaluateBehaviour();
        string actionName = act.GetActionName();
        if (actionName != string.Empty)
        {
            Notify<EnemyActionInitializedEvent>(new EnemyActionEventContext(this, actionName));
        }
        yield return new WaitForSeconds(1.0f);
        act.ActivateAI();

        if (NextActorCoroutine != null)
            StopCoroutine(NextActorCoroutine);
        NextActorCoroutine = StartCoroutine(WaitForEnemyActor(ActorManager.CurrentActor));
    }

    /// <summary>
    /// Sets InputBlock for the given number of seconds. Overlapping calls are not counted, so
    /// whichever call finishes first clears the block.
    /// </summary>
    public IEnumerator BlockInputForTime(float time)
    {
        InputBlock = true;
        yield return new WaitForSeconds(time);
        InputBlock = false;
    }

    /// <summary>
    /// Lowers the weapon once the player has stopped performing an action.
    /// </summary>
    public IEnumerator WaitBeforeHolster()
    {
        PlayerActor act = ActorManager.PlayerActor;
        while (act.PerformingAction)
            yield return new WaitForFixedUpdate();

        act.ToggleAiming(false);
    }

    /// <summary>
    /// Handles the round change. For each portal due this round, the camera pans to it, waits 0.4
    /// s, announces and spawns, then waits 0.8 s; the occupied waypoints collected first are passed
    /// to each spawn. The HUD then gets the round number, the turns until the next reinforcement
    /// and the turns remaining, and a new pass over the actors starts.
    /// </summary>
    public IEnumerator ProcessReinforcementsAndEndTurn()
    {
        BattleArenaInputController.Instance.ArenaState = BattleArenaInputController.BattleArenaGUIState.ReinforcementsComing;

        List<NavigationMesh2D.Waypoint> waypoints = new List<NavigationMesh2D.Waypoint>();
        for (int i = 0; i < ActorManager.Actors.Count; i++)
        {
            if (ActorManager[i].Alive && ActorManager[i].NotTargetable == false)
                waypoints.Add(ActorManager[i].CurrentWaypoint);
        }

        bool removeTarget = false;
        int lastReinforcement = 0;

        ProCamera2DController.CameraMode mode = ProCamera2DController.CameraMode.FocusSmooth;
        for (int i = 0; i < Reinforcements.Length; i++)
        {
            if (Reinforcements[i].ShouldSpawn(TurnCount))
            {
                SetupCameraTargetNotification(Reinforcements[i].transform, null, mode);
                removeTarget = true;
                lastReinforcement = i;

                while (!TargetReached)
                { yield return new WaitForFixedUpdate(); }

                yield return Timeline.WaitForSeconds(0.4f);

                Notify<EnemyActionInitializedEvent>(new EnemyActionEventContext(this, "Reinforcements have arrived"));

                Reinforcements[i].SpawnReinforcements(waypoints);
                yield return Timeline.WaitForSeconds(0.8f);
            }
        }

        // Only the last spawning portal is removed as a camera target.
        if (removeTarget)
        {
            Notify<CameraRemoveTargetEvent>(new CameraTargetEventContext(this, Reinforcements[lastReinforcement].transform, mode));
        }

        ReinforcementSolutionCoroutine = null;
        int nestReinf = GetNextReinforcements(TurnCount);
        // Remaining turns exist only for Survival: with TotalArenaTurns 10 and TurnCount 3 this
        // sends 7; other end types send -1.
        int remining = EndType == BattleEndEnum.Survival ? TotalArenaTurns - TurnCount : -1;
        Notify<TurnEndsEvent>(new TurnsLeftEventContext(this, TurnCount, nestReinf, remining));

        // Resets the current index to -1 before CycleNextActor advances it.
        ActorManager.CurrentActorIndex = -1;

        CycleNextActor();

        if (CheckEnd() && ActorManager[0] != null)
        {
            Notify<RecordTurnCountEvent>(new IntEventContext(this, TurnCount + 1));
            StartCoroutine(DelayTriumph());
        }
    }

    /// <summary>
    /// Detonates each due dynamite in turn. It moves the proxy target to the dynamite, waits for
    /// the camera and 0.4 s, explodes it, and waits until DynamiteExploded is set. Entries whose
    /// object is gone are dropped, and damage in the meantime is credited to Dynamites.
    /// </summary>
    public IEnumerator ExplodeDynamites()
    {
        BattleArenaInputController.Instance.ArenaState = BattleArenaInputController.BattleArenaGUIState.DynamiteTicking;

        if (ProxyTarget == null)
        {
            ProxyTarget = new GameObject("BAProxyTarget").transform;
            ProxyTarget.parent = transform;
        }

        SourceDamager = CurrentDamager.Dynamites;
        for (int i = 0; i < ThrownDynamites.Count; ++i)
        {
            if (ThrownDynamites[i].DynamiteObject == null)
            {
                ThrownDynamites.RemoveAt(i);
                --i;
                continue;
            }
            if (ThrownDynamites[i].TurnsLeft <= 0)
            {
                AchievementTracker.Instance.CurrentAPExplosiveDamage = 0;
                ProxyTarget.position = ThrownDynamites[i].DynamiteObject.transform.position;
                SetupCameraTargetNotification(ProxyTarget, null, ProCamera2DController.CameraMode.FocusFixed);

                while (!TargetReached)
                { yield return new WaitForFixedUpdate(); }

                yield return Timeline.WaitForSeconds(0.4f);

                DynamiteExploded = false;
                CurrentDynamiteExploding = ThrownDynamites[i];
                ThrownDynamites[i].DynamiteObject.Explode(this);

                while (!DynamiteExploded)
                { yield return new WaitForFixedUpdate(); }

                AchievementTracker.Instance.RegisterMaxExplosiveDamage();

                // Steps back so the entry now in this slot is examined next; this relies on the
                // detonation having taken the exploded entry out of ThrownDynamites.
                --i;
            }
            while (ArenaInteruption)
                yield return new WaitForFixedUpdate();
        }

        CurrentDynamiteExploding = null;

        while (ArenaInteruption)
            yield return new WaitForFixedUpdate();

        // Knives due on the same turn fall next, and FallSkystrikes continues the turn flow in
        // place of this coroutine.
        if (ProcessSkystrikes())
        {
            StartCoroutine(FallSkystrikes());
            yield break;
        }

        // If the arena is still not cleared, a live actor that is not the last one starts its
        // turn; otherwise the cycle moves on.
        if (!ArenaCleared)
        {
            if (ActorManager.CurrentActor.Alive && ActorManager.CurrentActorIndex != ActorManager.LastActorIndex)
                ProcessActorTurn();
            else
                CycleNextActor();
        }
    }

    /// <summary>
    /// Resumes the hazard and turn selection of CycleNextActor once the cutscene ends; the platform
    /// step has already run.
    /// </summary>
    public IEnumerator DelayBeforeExplosionWithInteruption()
    {
        while (ArenaInteruption)
            yield return new WaitForFixedUpdate();

        bool imminentExplosion = ProcessDynamites();
        if (imminentExplosion)
        {
            StartCoroutine(ExplodeDynamites());
        }
        else if (ProcessSkystrikes())
        {
            StartCoroutine(FallSkystrikes());
        }
        else if (ActorManager.CurrentActor.CanAct() == false)
        {
            CycleNextActor();
        }
        else
        {
            ProcessActorTurn();
        }
    }

    /// <summary>
    /// Drops each due knife the same way ExplodeDynamites handles dynamites: pan, wait, spawn from
    /// the owning actor, then poll DynamiteExploded as the completion flag before removing the
    /// entry. Damage is credited to Enemy.
    /// </summary>
    public IEnumerator FallSkystrikes()
    {
        BattleArenaInputController.Instance.ArenaState = BattleArenaInputController.BattleArenaGUIState.AirStrikeTicking;

        if (ProxyTarget == null)
        {
            ProxyTarget = new GameObject("BAProxyTarget").transform;
            ProxyTarget.parent = transform;
        }

        SourceDamager = CurrentDamager.Enemy;
        for (int i = 0; i < Skystrikes.Count; ++i)
        {
            if (Skystrikes[i].TurnsLeft <= 0)
            {
                ProxyTarget.position = Skystrikes[i].Way.Position;
                SetupCameraTargetNotification(ProxyTarget, null, ProCamera2DController.CameraMode.FocusFixed);

                while (!TargetReached)
                { yield return new WaitForFixedUpdate(); }

                yield return Timeline.WaitForSeconds(0.4f);

                ThrowableKnife knife = Skystrikes[i].Owner.SpawnSkyStrike(Skystrikes[i]);

                DynamiteExploded = false;
                while (!DynamiteExploded)
                { yield return new WaitForFixedUpdate(); }

                Skystrikes.RemoveAt(i);
                --i;
            }
        }

        while (ArenaInteruption)
            yield return new WaitForFixedUpdate();

        if (!ArenaCleared)
        {
            if (ActorManager.CurrentActor.Alive && ActorManager.CurrentActorIndex != ActorManager.LastActorIndex)
                ProcessActorTurn();
            else
                CycleNextActor();
        }
    }

    /// <summary>
    /// Waits one second through Timeline.WaitForSeconds, then requests the summary screen.
    /// </summary>
    public IEnumerator DelayTriumph()
    {
        yield return Timeline.WaitForSeconds(1.0f);
        Notify<ShowSummaryScreenEvent>(new EventContextBase(this));
    }

    #endregion

    public enum BattleEndEnum
    {
        Elimination = 0, Survival = 1, ReachTarget = 2
    }

    /// <summary>
    /// Countdown entry for one thrown dynamite; TurnsLeft drops at the start of each of Owner's
    /// turns.
    /// </summary>
    public class DynamiteInfo
    {
        public Actor Owner;
        public int TurnsLeft;
        public ThrowableExplosiveAmmo DynamiteObject;
    }

    /// <summary>
    /// Countdown entry for one falling knife aimed at Way; Owner spawns the knife when TurnsLeft
    /// reaches zero.
    /// </summary>
    public class FallingKnifeInfo
    {
        public VanessaActor Owner;
        public int TurnsLeft;
        public JumpingIndicator Icon;
        public NavigationMesh2D.Waypoint Way;
    }

    public enum CurrentDamager { Player, Enemy, Dynamites, Unset }

    /// <summary>
    /// Equality looks only at Waypoint, so list lookups treat two entries on the same waypoint as
    /// the same entry.
    /// </summary>
    [Serializable]
    public class WaypointSlowInfo : IEquatable<WaypointSlowInfo>
    {
        public string WaypointName;
        public int ActionCountToPass;
        public NavigationMesh2D.Waypoint Waypoint;
        public SpriteRenderer VisualInstance;
        public Sprite SpriteToUse;

        public WaypointSlowInfo(Sprite sprite, int actionCount, NavigationMesh2D.Waypoint way)
        {
            SpriteToUse = sprite;
            ActionCountToPass = actionCount;
            Waypoint = way;
        }

        public bool Equals(WaypointSlowInfo other)
        {
            return other.Waypoint == Waypoint;
        }
    }

    /// <summary>
    /// Equality looks only at Platform, which is what limits SetCollapsingPlatform to one queued
    /// entry per platform.
    /// </summary>
    public class BreakablePlatformInfo : IEquatable<BreakablePlatformInfo>
    {
        public BattleBreakablePlatformSystemHub Platform;
        public Actor Collapser;

        public bool Equals(BreakablePlatformInfo other)
        {
            return Platform == other.Platform;
        }
    }
}
