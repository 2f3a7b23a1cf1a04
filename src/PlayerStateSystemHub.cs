/*
 * Drives the player's Animator from gameplay events, turning each event into the bool, int or
 * trigger parameters that the animation controller reads. SubscribeForEvents registers one handler
 * per event. Most handlers write a parameter directly, or through private properties that keep no
 * field of their own and read and write Animator values. Entering and leaving battle swaps two
 * input sets: real-time sprint, jump and crouch handlers, and turn-based arena interaction
 * handlers. The RealTimeInputs flag keeps either set from being subscribed twice. Coroutines time
 * short windows: the post-hit penalty, the pre-jump block, and triggers that reset themselves
 * after 0.2 s.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerStateSystemHub : StateMachineSystemHub
{
    [HideInInspector] public int AllowedInteruptCounter = 0;
    public bool BloackHands = false;
    [Header("State Machine")]
    public float AfterHitRecovery = 0.5f;
    public PlayerAnimationHub AnimationHub;
    public List<Pair<int, StateNames>> AnimationRefresher = new List<Pair<int, StateNames>>();
    /// <summary>
    /// True while the sprint, jump and crouch handlers are subscribed, and false while the arena
    /// interaction handlers are. Both Subscribe...Inputs methods check this flag, so calling one of
    /// them twice does nothing the second time.
    /// </summary>
    private bool RealTimeInputs = false;
    /// <summary>
    /// Set by OnSkillConfirm and cleared by OnSkillFinish. While it is set, OnSkillUseStops leaves
    /// SkillActive and SkillID alone, so a confirmed skill keeps both until it finishes.
    /// </summary>
    private bool SkillConfirmed = false;
    public bool[] Triggered;

    private StateNames CurrentStateName;
    private PhysicsSensors.VerticalStates currentVerticalState;

    /// <summary>
    /// Last facing reported by FacingChangesEvent; Oriented compares it with inputX.
    /// </summary>
    private bool FacingRight = true;
    private float inputX;
    /// <summary>
    /// Two slots that OnFacingChange and OnInputHorizontal both scan. Each slot must hold a state
    /// before those handlers run, because they read StateAnimationType without a null check.
    /// </summary>
    [HideInInspector] public PlayerStateBase[] ActiveStates = new PlayerStateBase[2];

    /// <summary>
    /// True for the first 0.15 s of PreJumpBlock. During that window CurrentVerticalState does not
    /// touch Ascending, so a ground reading arriving just after OnJump cannot set Ascending back to
    /// false.
    /// </summary>
    private bool PreJumpSequence = false;
    /// <summary>
    /// Kept so that a new hit can stop the pending recovery and restart the full AfterHitRecovery
    /// delay, instead of an earlier timer clearing HitPenalty too soon.
    /// </summary>
    private IEnumerator RecoverAfterHitCoroutine;

    /// <summary>
    /// CanBeHit, OnAnimationEnds and OnStateChange compare the first active state, or the changed
    /// state, against these names.
    /// </summary>
    public enum StateNames
    {
        Idle, Walk, Sprint, Crouch, JumpUp, JumpFall, Interact, Impact, InCover, InCoverAiming, TakingHit, HipShot, Aiming, Reloading,
        PushPullIdle, PushingObject, PullingObject, UsingCanon, Hanging, PullingUp, KnockedBack, MeleeAttack, DodgeSlide, DynamiteAiming, DynamiteThrow,
        CannonPickup, UsingSkill, Dead, Ladder_Idle, Ladder_Up, Ladder_Down, Ladder_PullingUp, Webbed, MeleeAttackIdle, BloodsuckIdle, Bloodsuck, ReloadBattle,
        HealthPotionIdle, HealthPotionAction, Idle_BA
    }

    /// <summary>
    /// A plain mutable two-field holder; its element type is what AnimationRefresher holds.
    /// </summary>
    public class Pair<T, R>
    {
        public T fst;
        public R snd;

        public Pair() { }
        public Pair(T first, R second)
        {
            fst = first;
            snd = second;
        }
    }
    #region PROPERTIES
    /// <summary>
    /// The setter pushes the value to the HorizontalAxis float before storing it. OnInputHorizontal
    /// reads the backing field inputX before it assigns through this property, so its comparison
    /// sees the previous input.
    /// </summary>
    private float InputX
    {
        get { return inputX; }
        set
        {
            Animator.SetFloat("HorizontalAxis", value);
            inputX = value;
        }
    }

    /// <summary>
    /// Grounded is true only for ON_THE_GROUND. Outside the pre-jump window, Ascending is true only
    /// for IN_THE_AIR_MOVING_UP. It is false on the ground and in every other airborne state.
    /// </summary>
    private PhysicsSensors.VerticalStates CurrentVerticalState
    {
        get { return currentVerticalState; }
        set
        {
            if (value == PhysicsSensors.VerticalStates.ON_THE_GROUND)
            {
                Animator.SetBool("Grounded", true);
                if (!PreJumpSequence)
                {
                    Animator.SetBool("Ascending", false);
                }
            }
            else
            {
                Animator.SetBool("Grounded", false);
                if (!PreJumpSequence)
                {
                    Animator.SetBool("Ascending", value == PhysicsSensors.VerticalStates.IN_THE_AIR_MOVING_UP);
                }
            }
            currentVerticalState = value;
        }
    }

    /// <summary>
    /// This property and the bool properties after it hold no field: each reads and writes an
    /// Animator parameter. The controller is therefore the only store, and a parameter changed
    /// elsewhere shows up here too.
    /// </summary>
    private bool IsSprinting
    {
        get { return Animator.GetBool("Sprint"); }
        set { Animator.SetBool("Sprint", value); }
    }

    private bool ImpactFired
    {
        get { return Animator.GetBool("Impact"); }
        set { Animator.SetBool("Impact", value); }
    }

    private bool JumpButtonPressed
    {
        get { return Animator.GetBool("JumpPressed"); }
        set { Animator.SetBool("JumpPressed", value); }
    }

    private bool PlayerInCover
    {
        get { return Animator.GetBool("InCover"); }
        set { Animator.SetBool("InCover", value); }
    }

    private bool HitPenalty
    {
        get { return Animator.GetBool("HitPenalty"); }
        set { Animator.SetBool("HitPenalty", value); }
    }

    private bool ShouldCrouch
    {
        get { return Animator.GetBool("Crouch"); }
        set { Animator.SetBool("Crouch", value); }
    }

    /// <summary>
    /// Turning aim on clears ReloadState first, so an active reload flag does not stay set once
    /// aiming begins. Turning aim off leaves ReloadState as it is.
    /// </summary>
    private bool Aiming
    {
        get { return Animator.GetBool("Aiming"); }
        set
        {
            if (value == true && Animator.GetBool("ReloadState"))
            {
                Animator.SetBool("ReloadState", false);
            }
            Animator.SetBool("Aiming", value);
            Debug.Log("Setting Aim to " + value);
        }
    }

    private bool InteractingWithPushPullObject
    {
        get { return Animator.GetBool("InteractingWithPushPullObject"); }
        set { Animator.SetBool("InteractingWithPushPullObject", value); }
    }

    private bool PushPullObjectIsToTheRight
    {
        get { return Animator.GetBool("InteractObjectRight"); }
        set { Animator.SetBool("InteractObjectRight", value); }
    }

    private bool UsingCanon
    {
        get { return Animator.GetBool("UsingCanon"); }
        set { Animator.SetBool("UsingCanon", value); }
    }

    /// <summary>
    /// True only when the horizontal input points the same way the player faces. Zero input gives
    /// false either way. For example, FacingRight true with inputX -0.5 gives false.
    /// </summary>
    public bool Oriented
    {
        get
        {
            if ((FacingRight && inputX > 0) || (!FacingRight && inputX < 0))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
    #endregion

    /// <summary>
    /// The base Start runs first; Triggered is then allocated with two entries.
    /// </summary>
    public override void Start()
    {
        base.Start();
        Triggered = new bool[2];
    }

    #region SUBSCRIPTION LOGIC
    /// <summary>
    /// Registers every event handler, then sets RealTimeInputs to false and calls
    /// SubscribeRealTimeInputs(false). The flag must be false for that call to act. The false
    /// argument skips unsubscribing arena handlers that were never added.
    /// </summary>
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        Subscribe<HorizontalUpdateEvent>(OnInputHorizontal);
        Subscribe<PreJumpEvent>(OnJump);
        Subscribe<PhysicsStateChangesEvent>(OnPhysicsStateChanges);
        Subscribe<FacingChangesEvent>(OnFacingChange);
        Subscribe<LedgeGrabEvent>(OnLedgeGrab);
        Subscribe<LedgePullUpStartEvent>(OnLedgePullUpStart);
        Subscribe<LedgeLetGoEvent>(OnLedgeLetGo);
        Subscribe<LedgePullUpFinishEvent>(OnLedgePullUpFinish);
        Subscribe<ThisSystemEntersCoverEvent>(OnPlayerEntersCover);
        Subscribe<ThisSystemExitsCoverEvent>(OnPlayerExitsCover);
        Subscribe<HealthChangesEvent>(OnHealthChanges);
        Subscribe<DodgeOccuredEvent>(OnDodge);
        Subscribe<PlayerInteractsWithPushPullObjectEvent>(OnPlayerInteractsWithPushPullObject);
        Subscribe<EnterInteractStateEvent>(OnInteract);
        Subscribe<InteractEndEvent>(OnInteractEnd);
        Subscribe<EnterAimingStateEvent>(OnWeaponDrawStarts);
        Subscribe<HolsterWeaponEvent>(OnWeaponHolster);
        Subscribe<MeleeStateEnterDirectiveEvent>(OnMeleeEnter);
        Subscribe<MeleeStateExitDirectiveEvent>(OnMeleeExit);
        Subscribe<MeleeAttackTriggeredEvent>(OnMeleeTriggered);
        Subscribe<HipShotEvent>(OnHipShot);
        Subscribe<ReloadStartsEvent>(OnReloadStart);
        Subscribe<ReloadEndsEvent>(OnReloadEnd);
        Subscribe<ReloadCompletesEvent>(OnReloadComplete);
        Subscribe<SetReloadStateEvent>(OnReloadState);

        Subscribe<ReloadDirectiveEvent>(OnBattleReaload);

        Subscribe<DynamiteAimStartEvent>(OnDynamiteAimStart);
        Subscribe<DynamiteAimEndEvent>(OnDynamiteAimEnd);
        Subscribe<DynamiteThrowStartEvent>(OnDynamiteThrowStart);
        Subscribe<DynamiteReleaseEvent>(OnDynamiteRelease);

        Subscribe<PlayerStartsUsingSkillEvent>(OnSkillUseStarts);
        Subscribe<SkillConfirmEvent>(OnSkillConfirm);
        Subscribe<SkillFinishedEvent>(OnSkillFinish);
        Subscribe<BackstabSkillInitEvent>(OnBackstabSkill);
        Subscribe<SkillMovementEndEvent>(OnSkillMovementEnd);
        Subscribe<PlayerStopsUsingSkillEvent>(OnSkillUseStops);

        Subscribe<BloodsuckInitiateEvent>(OnBloodsuck);
        Subscribe<BloodsuckStateEnterEvent>(OnBloodsuckStateEnter);
        Subscribe<BloodsuckStateExitEvent>(OnBloodsuckStateExit);

        Subscribe<EnteringCanonEvent>(OnCanonEnter);
        Subscribe<ExitingCanonEvent>(OnCanonExit);
        Subscribe<CanonPickDropEvent>(OnCannonPickDrop);
        Subscribe<CanonShootsEvent>(OnCanonShoots);
        Subscribe<AnimationEndsEvent>(OnAnimationEnds);
        Subscribe<RespawnStartsEvent>(OnRespawnStarts);

        Subscribe<BattleEnteredEvent>(OnBattleEntered);
        Subscribe<BattleEndsEvent>(OnBattleEnds);

        Subscribe<ActorMovesEvent>(OnActorMoves);
        Subscribe<ActorStopsEvent>(OnActorStop);
        Subscribe<HealthPotionToggleEvent>(OnHealthPotionState);
        Subscribe<HealthPotionActionEvent>(OnHealthPotionAction);
        Subscribe<PlayerInteractsWithLadderEvent>(OnLadderInteract);
        Subscribe<LadderMovementUpdateEvent>(OnLadderMovementUpdate);
        Subscribe<PlayerCaughtInWebEvent>(OnCaughtInWeb);
        Subscribe<PlayerWebBreakFreeEvent>(OnWebBreakFree);
        Subscribe<PlayerBreakingFreeEvent>(OnWebBreking);

        // State-change events are received as a child of this hub; OnStateChange re-notifies the
        // same context after its own check.
        SubscribeAsChild<PlayerStateChangesEvent>(OnStateChange, this);

        RealTimeInputs = false;

        SubscribeRealTimeInputs(false);
    }
    #endregion

    #region RECIEVED EVENTS

    /// <summary>
    /// Each struggle flashes WebStruggle for 0.2 s, so repeated struggles fire it again and an
    /// unused trigger does not linger.
    /// </summary>
    private void OnWebBreking(EventContextBase context)
    {
        StartCoroutine(FlashTrigger("WebStruggle"));
    }

    private void OnSkillMovementEnd(EventContextBase context)
    {
        Animator.SetBool("SkillMovement", false);
    }

    /// <summary>
    /// The context must be a BackstabEventContext; any other type makes bsc null and the property
    /// reads throw.
    /// </summary>
    private void OnBackstabSkill(EventContextBase context)
    {
        BackstabEventContext bsc = context as BackstabEventContext;
        Animator.SetBool("SkillMovement", bsc.IsMoving);
        Animator.SetBool("SkillTarget",bsc.HasTarget);
    }

    private void OnInteractEnd(EventContextBase context)
    {
        Animator.SetBool("Interacting", false);
    }

    /// <summary>
    /// A negative IntValue is ignored entirely, so neither InteractType nor Interacting changes.
    /// </summary>
    private void OnInteract(EventContextBase context)
    {
        IntEventContext iec = context as IntEventContext;
        if (iec.IntValue >= 0)
        {
            Animator.SetInteger("InteractType", iec.IntValue);
            Animator.SetBool("Interacting", true);
        }
    }

    /// <summary>
    /// InBattle copies BattleEntered only when the first active state becomes Idle_BA. OnBattleEnds
    /// and OnRespawnStarts clear both flags directly. The context is then forwarded unchanged.
    /// </summary>
    private void OnStateChange(EventContextBase context)
    {
        PlayerStateChangesContext stateContext = context as PlayerStateChangesContext;
        if(stateContext.CurrentState[0]==StateNames.Idle_BA)
        {
            bool inBattle = Animator.GetBool("BattleEntered");
            Animator.SetBool("InBattle", inBattle);
        }
        Notify<PlayerStateChangesEvent>(context);
    }

    private void OnHealthPotionAction(EventContextBase context)
    {
        Animator.SetTrigger("PotionTrigger");
    }

    private void OnHealthPotionState(EventContextBase context)
    {
        ToggleEventContext tec = context as ToggleEventContext;
        Animator.SetBool("HealthPotion", tec.Toggle);
    }

    /// <summary>
    /// Fires Reload but clears ReloadState, whereas OnReloadStart sets it while firing the same
    /// trigger.
    /// </summary>
    private void OnBattleReaload(EventContextBase context)
    {
        Animator.SetTrigger("Reload");
        Animator.SetBool("ReloadState", false);
    }

    private void OnReloadState(EventContextBase context)
    {
        ToggleEventContext tec = context as ToggleEventContext;
        if(tec.Toggle)
        {
            Animator.SetBool("ReloadState",true);
        }
        else
        {
            Animator.SetBool("ReloadState", false);
        }
    }

    private void OnActorStop(EventContextBase context)
    {
        Animator.SetBool("ScheduledMovement",false);
    }

    private void OnActorMoves(EventContextBase context)
    {
        Animator.SetBool("ScheduledMovement",true);
    }

    private void OnWebBreakFree(EventContextBase context)
    {
        Animator.SetBool("Web", false);
        Animator.ResetTrigger("WebCaught");
    }

    private void OnCaughtInWeb(EventContextBase context)
    {
        Animator.SetBool("Web", true);
        Animator.SetTrigger("WebCaught");
    }

    /// <summary>
    /// Values below -1 become 0, and -1 and above pass through unchanged: -3 gives 0, -1 gives -1,
    /// and 1 gives 1.
    /// </summary>
    private void OnLadderMovementUpdate(EventContextBase context)
    {
        LadderMovementEventContext lmec = context as LadderMovementEventContext;
            if (lmec.LadderMovementState < -1)
            {
                Animator.SetInteger("LadderMovement", 0);
            }
            else
            {
                Animator.SetInteger("LadderMovement", lmec.LadderMovementState);
            }
    }

    /// <summary>
    /// A non-null LadderUsed starts climbing with LadderMovement reset to 0. A null value ends
    /// climbing and leaves LadderMovement as it was.
    /// </summary>
    private void OnLadderInteract(EventContextBase context)
    {
        LadderEventContext lec = context as LadderEventContext;
        if (lec.LadderUsed != null)
        {
            Animator.SetBool("ClimbingLadder", true);
            Animator.SetInteger("LadderMovement", 0);
        }
        else
        {
            Animator.SetBool("ClimbingLadder", false);
        }
    }

    /// <summary>
    /// Restores the real-time input handlers, dropping the arena ones, then clears both battle
    /// flags.
    /// </summary>
    private void OnBattleEnds(EventContextBase context)
    {
        SubscribeRealTimeInputs();
        Animator.SetBool("InBattle", false);
        Animator.SetBool("BattleEntered", false);
    }

    /// <summary>
    /// Sprint, crouch, jump and the pending Jump trigger are cleared before the real-time handlers
    /// are unsubscribed. After that, OnSprintStop and OnJumpStop can no longer clear them, so a
    /// held sprint or jump would stay set through the battle.
    /// </summary>
    private void OnBattleEntered(EventContextBase context)
    {
        ShouldCrouch = false;
        IsSprinting = false;
        JumpButtonPressed = false;
        Animator.ResetTrigger("Jump");
        Animator.SetBool("BattleEntered", true);
        SubscribeTurnBasedInputs();
    }
    
    /// <summary>
    /// Acts only while the flag is false: it sets the flag and subscribes the five real-time
    /// handlers. With unsubscribe false, the arena handlers are left in place, which is the startup
    /// case.
    /// </summary>
    private void SubscribeRealTimeInputs(bool unsubscribe = true)
    {
        if (RealTimeInputs == false)
        {
            RealTimeInputs = true;
            Subscribe<InputSprintStartEvent>(OnSprintStart);
            Subscribe<InputSprintStopEvent>(OnSprintStop);
            Subscribe<InputJumpOrContinueEvent>(OnJumpPressed);
            Subscribe<InputJumpStopEvent>(OnJumpStop);
            Subscribe<CrouchToggleEvent>(OnCrouch);

            if (unsubscribe)
            {
                Unsubscribe<ToggleArenaInteractableEvent>(OnToggleArenaInteract);
                Unsubscribe<ConfirmArenaInteractEvent>(OnConfirmArenaInteract);
            }
        }
    }

    /// <summary>
    /// The mirror of SubscribeRealTimeInputs: it acts only while the flag is true and swaps in the
    /// arena handlers. With unsubscribe true, it also removes the five real-time handlers.
    /// </summary>
    private void SubscribeTurnBasedInputs(bool unsubscribe = true)
    {
        if (RealTimeInputs == true)
        {
            RealTimeInputs = false;
            Subscribe<ToggleArenaInteractableEvent>(OnToggleArenaInteract);
            Subscribe<ConfirmArenaInteractEvent>(OnConfirmArenaInteract);

            if (unsubscribe)
            {
                Unsubscribe<InputSprintStartEvent>(OnSprintStart);
                Unsubscribe<InputSprintStopEvent>(OnSprintStop);
                Unsubscribe<InputJumpOrContinueEvent>(OnJumpPressed);
                Unsubscribe<InputJumpStopEvent>(OnJumpStop);
                Unsubscribe<CrouchToggleEvent>(OnCrouch);
            }
        }
    }

    private void OnConfirmArenaInteract(EventContextBase context)
    {
        Animator.SetTrigger("ConfirmInteract");
    }

    /// <summary>
    /// Toggling on copies the interactable's InteractType and sets Interacting. Toggling off resets
    /// InteractType to 0 and clears Interacting.
    /// </summary>
    private void OnToggleArenaInteract(EventContextBase context)
    {
        ArenaInteractableEventContext aiec = context as ArenaInteractableEventContext;
        if(aiec.Toggle)
        {
            Animator.SetInteger("InteractType", aiec.Interactable.InteractType);
            Animator.SetBool("Interacting",true);
        }
        else
        {
            Animator.SetInteger("InteractType", 0);
            Animator.SetBool("Interacting", false);
        }
    }

    private void OnCanonShoots(EventContextBase context)
    {
        Animator.SetTrigger("CanonShoots");
    }

    /// <summary>
    /// TargetObjectInPosition is cleared on both pick-up and drop, and UsingCanon follows
    /// PickingUp.
    /// </summary>
    private void OnCannonPickDrop(EventContextBase context)
    {
        CanonPickDropContext cpdc = context as CanonPickDropContext;
        Animator.SetBool("TargetObjectInPosition",false);
        UsingCanon = cpdc.PickingUp;
    }

    /// <summary>
    /// ReloadState is cleared here only while aiming or in cover. Otherwise it stays set until
    /// OnReloadEnd, OnReloadState, OnBattleReaload or the Aiming setter clears it.
    /// </summary>
    private void OnReloadComplete(EventContextBase context)
    {
        if(Aiming || PlayerInCover)
        {
            Animator.SetBool("ReloadState",false);
        }
    }

    private void OnReloadEnd(EventContextBase context)
    {
        Animator.SetBool("ReloadState",false);
    }

    private void OnDynamiteRelease(EventContextBase context)
    {
        Animator.SetBool("DynamiteThrow",false);
    }

    private void OnDynamiteThrowStart(EventContextBase context)
    {
        Animator.SetBool("DynamiteThrow", true);
    }

    private void OnDynamiteAimEnd(EventContextBase context)
    {
        Animator.SetBool("DynamiteDrawn", false);
    }

    private void OnDynamiteAimStart(EventContextBase context)
    {
        Animator.SetBool("DynamiteDrawn", true);
    }

    /// <summary>
    /// AnimationHub is told once if any active state is Oriented. The break prevents a second call
    /// when both slots are Oriented.
    /// </summary>
    private void OnFacingChange(EventContextBase context)
    {
        FacingChangesContext fc = context as FacingChangesContext;
        FacingRight = fc.FacingRight;
        for (int i = 0; i < ActiveStates.Length; i++)
        {
            if (ActiveStates[i].StateAnimationType == PlayerStateBase.AnimationType.Oriented)
            {
                AnimationHub.OnFacingChange();
                break;
            }
        }
    }

    /// <summary>
    /// Dodge is not triggered at all while Aiming is true.
    /// </summary>
    private void OnDodge(EventContextBase context)
    {
        if(!Aiming)
        {
            Animator.SetTrigger("Dodge");
        }
    }

    private void OnReloadStart(EventContextBase context)
    {
        Animator.SetBool("ReloadState", true);
        Animator.SetTrigger("Reload");
    }
    
    /// <summary>
    /// Resetting Holster drops a holster trigger still pending from OnWeaponHolster, so it does not
    /// fire after the shot.
    /// </summary>
    private void OnHipShot(EventContextBase context)
    {
        Animator.SetTrigger("Hipshot");
        Animator.ResetTrigger("Holster");
    }

    private void OnBloodsuckStateExit(EventContextBase context)
    {
        Animator.SetBool("BloodsuckState",false);
    }

    private void OnBloodsuckStateEnter(EventContextBase context)
    {
        Animator.SetBool("BloodsuckState", true);
    }

    /// <summary>
    /// BloodsuckType comes from the target and is written before the trigger, so both are set
    /// together.
    /// </summary>
    private void OnBloodsuck(EventContextBase context)
    {
        BloodsuckDirectiveEventContext bsdec = context as BloodsuckDirectiveEventContext;
        Animator.SetInteger("BloodsuckType",bsdec.Target.BloodsuckAnimation);
        Animator.SetTrigger("Bloodsuck");
    }

    private void OnMeleeExit(EventContextBase context)
    {
        Animator.SetBool("MeleeState", false);
    }

    private void OnMeleeEnter(EventContextBase context)
    {
        Animator.SetBool("MeleeState",true);
    }

    private void OnMeleeTriggered(EventContextBase context)
    {
        Animator.SetTrigger("MeleeAttack");
    }

    /// <summary>
    /// Matching is by substring, so any clip whose name contains one of these fragments fires
    /// AnimationEnd. For example, "shotgun" alone covers every clip with shotgun anywhere in its
    /// name.
    /// </summary>
    private void OnAnimationEnds(EventContextBase context)
    {
        AnimationEndsEventContext aec = context as AnimationEndsEventContext;
        if (aec.AnimationName.Contains("melee_attack") || aec.AnimationName.Contains("canon_shoot") ||
            aec.AnimationName.Contains("shotgun_shot") || aec.AnimationName.Contains("bloodsuck_action") ||
            aec.AnimationName.Contains("bloodsuck_tank_action") ||
            aec.AnimationName.Contains("dynamite_action") || aec.AnimationName.Contains("reload_ba_action") ||
            aec.AnimationName.Contains("pull_up") || aec.AnimationName.Contains("canon_pickup") ||
            aec.AnimationName.Contains("derringer_holster") || aec.AnimationName.Contains("heal_action") ||
            aec.AnimationName.Contains("shotgun")|| aec.AnimationName.Contains("heal_action")||
            aec.AnimationName.Contains("those_who_dig") || aec.AnimationName.Contains("for_a_few") ||
            aec.AnimationName.Contains("harmonica") || aec.AnimationName.Contains("knife")||
            aec.AnimationName.Contains("cancel") || aec.AnimationName.Contains("interact")||
            aec.AnimationName.Contains("chest_open")|| aec.AnimationName.Contains("gatling_shooting")||
            aec.AnimationName.Contains("smokebomb")|| aec.AnimationName.Contains("high_noon")||
            aec.AnimationName.Contains("backstab") || aec.AnimationName.Contains("decoy_action"))
        {
            Debug.Log(aec.AnimationName + " just finished.");
            Animator.SetTrigger("AnimationEnd");
        }

        // Slide and dodge need an exact name match and only count while the first active state is
        // DodgeSlide. The Dodge trigger is also reset, so a queued dodge does not replay.
        if(aec.AnimationName.Equals("slide")|| aec.AnimationName.Equals("dodge"))
        {
            if(CurrentState[0] == StateNames.DodgeSlide)
            {
                Animator.SetTrigger("AnimationEnd");
                Animator.ResetTrigger("Dodge");
            }
        }
    }

    /// <summary>
    /// In real-time mode the Jump trigger is flashed and resets after 0.2 s if unused. In
    /// turn-based mode it is set and stays pending. Both modes then open the pre-jump window and
    /// force Ascending true.
    /// </summary>
    private void OnJump(EventContextBase context)
    {
        if (RealTimeInputs)
        {
            StartCoroutine(FlashTrigger("Jump"));
        }
        else
        {
            Animator.SetTrigger("Jump");
        }
        StartCoroutine(PreJumpBlock());
        Animator.SetBool("Ascending", true);
    }

    /// <summary>
    /// Grounded is forced true at the end of a pull-up without waiting for a physics state event.
    /// </summary>
    private void OnLedgePullUpFinish(EventContextBase context)
    {
        Animator.SetTrigger("PullUpFinished");
        Animator.SetBool("Grounded", true);
    }

    private void OnLedgeLetGo(EventContextBase context)
    {
        Animator.SetTrigger("LetGo");
    }

    private void OnLedgePullUpStart(EventContextBase context)
    {
        Animator.SetTrigger("PullUpStart");
    }

    private void OnLedgeGrab(EventContextBase context)
    {
        Animator.SetTrigger("LedgeGrab");
    }

    private void OnCanonExit(EventContextBase context)
    {
        UsingCanon = false;
    }

    private void OnCanonEnter(EventContextBase context)
    {
        Animator.SetBool("TargetObjectInPosition", true);
        UsingCanon = true;
    }

    /// <summary>
    /// check is sign(old) × sign(new) × |new|, and a value below -0.1 means the input reversed
    /// direction. Old 0.8 with new -0.5 gives -0.5, a reversal; new -0.05 gives -0.05, which is
    /// not. Unity's Mathf.Sign returns 1 for zero, so from rest an input of -0.5 counts as a
    /// reversal and +0.5 does not.
    /// </summary>
    public void OnInputHorizontal(EventContextBase eventContext)
    {
        InputEventContext ctx = (InputEventContext)eventContext;
        float check = ((Mathf.Sign(inputX)) * Mathf.Sign(ctx.FloatValue)) * Mathf.Abs(ctx.FloatValue);
        InputX = ctx.FloatValue;
        if (check < -0.1f)
        {
            for (int i = 0; i < ActiveStates.Length; i++)
            {
                if (ActiveStates[i].StateAnimationType == PlayerStateBase.AnimationType.Oriented)
                {
                    AnimationHub.OnFacingChange();
                    break;
                }
            }
        }
    }

    private void OnCrouch(EventContextBase context)
    {
        ToggleEventContext tc = context as ToggleEventContext;
        if (tc.Toggle)
        {
            ShouldCrouch = true;
            Debug.Log("Crouch set to True");
        }
        else
        {
            ShouldCrouch = false;
            Debug.Log("Crouch set to False");
        }
    }

    private void OnPhysicsStateChanges(EventContextBase context)
    {
        PhysicsStateChangesContext ctx = (PhysicsStateChangesContext)context;
        CurrentVerticalState = ctx.CurrentVerticalState;
    }

    private void OnSprintStart(EventContextBase context)
    {
        IsSprinting = true;
    }

    private void OnSprintStop(EventContextBase context)
    {
        IsSprinting = false;
    }

    private void OnJumpPressed(EventContextBase context)
    {
        JumpButtonPressed = true;
    }

    private void OnJumpStop(EventContextBase context)
    {
        JumpButtonPressed = false;
    }

    private void OnPlayerEntersCover(EventContextBase context)
    {
        PlayerInCover = true;
    }

    private void OnPlayerExitsCover(EventContextBase context)
    {
        PlayerInCover = false;
    }

    /// <summary>
    /// Only damage can start a hit reaction. A lethal hit plays one even in the states CanBeHit
    /// excludes. Any earlier recovery is stopped and a fresh one started, so HitPenalty lasts the
    /// full AfterHitRecovery after the latest hit.
    /// </summary>
    private void OnHealthChanges(EventContextBase context)
    {
        HealthChangesContext hcc = (HealthChangesContext)context;
        if (hcc.HealthChange < 0)
        {
            if (CanBeHit() || hcc.CurrentHealth <= 0)
            {
                if (RecoverAfterHitCoroutine != null)
                {
                    StopCoroutine(RecoverAfterHitCoroutine);
                }
                HitPenalty = true;
                RecoverAfterHitCoroutine = RecoverAfterHit();
                StartCoroutine(RecoverAfterHitCoroutine);
                Animator.SetTrigger("Hit");
            }
        }
        // Alive is cleared whenever health is at or below 0, whatever the sign of the change.
        if (hcc.CurrentHealth <= 0)
        {
            Animator.SetBool("Alive", false);
        }
    }

    /// <summary>
    /// Aiming is not started while ClimbingLadder is set; the draw event is otherwise only logged.
    /// </summary>
    private void OnWeaponDrawStarts(EventContextBase context)
    {
        Debug.Log("Aiming start");
        if (!Animator.GetBool("ClimbingLadder"))
        {
            Debug.Log("Climbing ladder is false");
            Aiming = true;
        }
    }

    private void OnWeaponHolster(EventContextBase context)
    {
        Aiming = false;
        Animator.SetTrigger("Holster");
    }

    /// <summary>
    /// SkillPath maps Good to 1, Bad to 2 and Ugly to 3, and any other path to 0.
    /// </summary>
    private void OnSkillUseStarts(EventContextBase context)
    {
        SkillUsedEventContext sc = context as SkillUsedEventContext;
        switch (sc.SelectedPath)
        {
            case SkillControl.SkillPath.Good:
                Animator.SetInteger("SkillPath", 1);
                break;
            case SkillControl.SkillPath.Bad:
                Animator.SetInteger("SkillPath", 2);
                break;
            case SkillControl.SkillPath.Ugly:
                Animator.SetInteger("SkillPath", 3);
                break;
            default:
                Animator.SetInteger("SkillPath", 0);
                break;
        }

        // Skill1 to Skill4 map to SkillID 1 to 4. Any other ID leaves SkillID at its previous
        // value, while SkillActive is still set.
        if (sc.TargetSkill.SkillID == TurnBasedControlComponent.ActionType.Skill1)
        {
            Animator.SetInteger("SkillID", 1);
        }
        else if (sc.TargetSkill.SkillID == TurnBasedControlComponent.ActionType.Skill2)
        {
            Animator.SetInteger("SkillID", 2);
        }
        else if (sc.TargetSkill.SkillID == TurnBasedControlComponent.ActionType.Skill3)
        {
            Animator.SetInteger("SkillID", 3);
        }
        else if(sc.TargetSkill.SkillID == TurnBasedControlComponent.ActionType.Skill4)
        {
            Animator.SetInteger("SkillID", 4);
        }

        Animator.SetBool("SkillActive", true);
    }

    /// <summary>
    /// Stopping resets SkillActive and SkillID only before confirmation; after it, OnSkillFinish
    /// does the reset.
    /// </summary>
    private void OnSkillUseStops(EventContextBase context)
    {
        if(!SkillConfirmed)
        {
            Animator.SetBool("SkillActive",false);
            Animator.SetInteger("SkillID",0);
        }
    }

    /// <summary>
    /// A pending AnimationEnd is cleared before SkillConfirm flashes, so an earlier end trigger is
    /// not left waiting when the skill plays.
    /// </summary>
    private void OnSkillConfirm(EventContextBase context)
    {
        SkillConfirmed = true;
        Animator.ResetTrigger("AnimationEnd");
        StartCoroutine(FlashTrigger("SkillConfirm"));
    }

    /// <summary>
    /// Clears the confirmation and every skill parameter, including a SkillConfirm trigger that was
    /// never used.
    /// </summary>
    private void OnSkillFinish(EventContextBase context)
    {
        SkillConfirmed = false;
        Animator.ResetTrigger("SkillConfirm");
        Animator.SetBool("SkillActive", false);
        Animator.SetInteger("SkillID", 0);
    }

    /// <summary>
    /// Restores Alive and clears the battle, ladder, skill, bloodsuck, cover and push-pull flags.
    /// Other parameters, such as Aiming, Web or ReloadState, are not touched here.
    /// </summary>
    private void OnRespawnStarts(EventContextBase context)
    {
        Animator.SetBool("Alive", true);
        Animator.SetBool("InBattle", false);
        Animator.SetBool("BattleEntered", false);
        Animator.SetBool("ClimbingLadder",false);
        Animator.SetBool("SkillActive", false);
        Animator.SetBool("BloodsuckState",false);
        PlayerInCover = false;
        InteractingWithPushPullObject = false;
    }

    /// <summary>
    /// The object's side comes from comparing x positions; an equal x counts as not to the right.
    /// </summary>
    private void OnPlayerInteractsWithPushPullObject(EventContextBase context)
    {
        PlayerInteractsWithPushPullObjectContext ctx = (PlayerInteractsWithPushPullObjectContext)context;
        Log("Notification recieved.");
        if (ctx.IsEntering)
        {
            InteractingWithPushPullObject = true;
            if (ctx.PushPullObject.transform.position.x > transform.position.x)
            {
                PushPullObjectIsToTheRight = true;
            }
            else
            {
                PushPullObjectIsToTheRight = false;
            }
        }
        else
        {
            InteractingWithPushPullObject = false;
            Debug.Log("Setting Interact to false.");
        }
    }
    #endregion

    /// <summary>
    /// False while the first active state is Sprint, Crouch or DodgeSlide; any other state can take
    /// a hit reaction.
    /// </summary>
    public bool CanBeHit()
    {
        return CurrentState[0] != StateNames.Sprint && CurrentState[0] != StateNames.Crouch && CurrentState[0] != StateNames.DodgeSlide;
    }

    /// <summary>
    /// Waits AfterHitRecovery through Timeline, then clears HitPenalty; OnHealthChanges may stop it
    /// before that.
    /// </summary>
    IEnumerator RecoverAfterHit()
    {
        yield return Timeline.WaitForSeconds(AfterHitRecovery);
        HitPenalty = false;
    }

    /// <summary>
    /// The field clears after 0.15 s and the Animator flag after 0.3 s in total. Between the two,
    /// vertical-state updates control Ascending again while the controller still sees
    /// PreJumpSequence.
    /// </summary>
    public IEnumerator PreJumpBlock()
    {
        PreJumpSequence = true;
        Animator.SetBool("PreJumpSequence", true);
        yield return Timeline.WaitForSeconds(0.15f);
        PreJumpSequence = false;
        yield return Timeline.WaitForSeconds(0.15f);
        Animator.SetBool("PreJumpSequence", false);
    }

    /// <summary>
    /// Sets the trigger, waits 0.2 s, then resets it. If the controller used the trigger earlier,
    /// the reset has nothing left to clear.
    /// </summary>
    public IEnumerator FlashTrigger(string name)
    {
        Animator.SetTrigger(name);
        yield return Timeline.WaitForSeconds(0.2f);
        Animator.ResetTrigger(name);
    }
}
