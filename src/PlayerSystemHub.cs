/*
 * Routes events between the player's child components and the rest of the game. It subscribes to
 * game-wide events, passes many of them down to children, re-raises some child events as
 * player-level events, and forwards others outward. Input forwarding is split into three groups:
 * movement, battle and interact. Each group has its own flag, so repeated subscribe or unsubscribe
 * calls do nothing. Pause, death, exit to main menu, cannon use and push-pull objects switch
 * groups off, and the matching events switch them back on. OnRespawnStarts tears down the whole
 * routing table and rebuilds it through SubscribeForEvents.
 */
using System.Collections;
using UnityEngine;


public class PlayerSystemHub : SystemHub
{
    [HideInInspector]
    public PlayerStateSystemHub.StateNames CurrentState;
    /// <summary>
    /// True while the movement group (horizontal, vertical, jump and sprint input) is forwarded to
    /// children. It makes repeated subscribe or unsubscribe calls for that group do nothing.
    /// </summary>
    private bool SubscribedForInputEvents = false;
    /// <summary>
    /// True while the battle input group is active. It is cleared by UnsubscribeFromBattleEvents
    /// and by the UnsubscribeFromEvents override.
    /// </summary>
    private bool SubscribedForBattleEvents = false;
    /// <summary>
    /// Set by OnBattleEntered and cleared by OnBattleEnd. OnHUDDataRequest reads it to decide
    /// whether to check which actor is current.
    /// </summary>
    private bool InBattleArena = false;
    /// <summary>
    /// True while interact input is forwarded. Cannon and push-pull handling leave this group
    /// untouched.
    /// </summary>
    private bool SubscribedForInteractEvent = false;
    private bool GUIBlockingMovement = false;
    /// <summary>
    /// Set when health reaches zero, so the next respawn undoes the one disable that the death
    /// added to InputDisableState.
    /// </summary>
    private bool RespawnFromDeath = false;
    [HideInInspector]
    public BoxCollider2D PlayerCollider;
    [HideInInspector]
    public PlayerControllerMovement MovementController;
    public BloodManager BloodManager;
    public PlayerActor Actor;
    public SkillControl SkillController;
    public WeaponController WeaponControls;
    public Health PlayerHealth;
    /// <summary>
    /// Counts outstanding movement disables. AllowPlayerMovement(false) adds one, and
    /// AllowPlayerMovement(true) removes one, clamping at 0. Example: pausing twice gives 2, one
    /// unpause gives 1 and input stays off, and a second unpause reaches 0 and resubscribes.
    /// </summary>
    public int InputDisableState = 0;

    public override void Start()
    {
        // The base Start runs first; then the collider and movement controller are cached from
        // this GameObject.
        base.Start();

        this.PlayerCollider = GetComponent<BoxCollider2D>();
        this.MovementController = this.GetComponent<PlayerControllerMovement>();
    }
    /// <summary>
    /// Builds the full routing table. It calls the base first, then registers handlers,
    /// child-to-parent re-raising and plain forwarding. Input groups are subscribed last.
    /// </summary>
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        this.Subscribe<GamePausesEvent>(this.OnGamePauses);
        this.Subscribe<GameUnpausesEvent>(this.OnGameUnpauses);
        this.Subscribe<RespawnStartsEvent>(this.OnRespawnStarts);
        this.Subscribe<PlayerInteractsWithPushPullObjectEvent>(this.OnPlayerInteractsWithPushPullObject);
        this.ForwardEventToChildren<CinematicStartsEvent>();
        this.ForwardEventToChildren<CinematicEndsEvent>();
        this.Subscribe<EnteringCanonEvent>(this.OnEnterCanon);
        this.Subscribe<ToggleFightingEvent>(this.OnToggleFighting);
        this.Subscribe<PlayerWeaponInfoRequestEvent>(this.OnWeaponRequest);
        this.Subscribe<CanonPickDropEvent>(this.OnCanonPickDrop);
        this.Subscribe<HealTargetEvent>(this.OnHeal);
        this.Subscribe<HUDDataRequestEvent>(this.OnHUDDataRequest);
        Debug.LogWarning("HUDDataRequest subscibed \n" + StackTraceUtility.ExtractStackTrace());
        this.Subscribe<BattleEnteredEvent>(this.OnBattleEntered);
        this.Subscribe<BattleEndsEvent>(this.OnBattleEnd);
        this.Subscribe<RequestAmmoInfoEvent>(this.OnAmmoRequest);
        this.Subscribe<SetAttachmentEvent>(this.OnSetAttachment);
        this.Subscribe<OnExitToMainMenuEvent>(OnExitToMainMenu);
        //PROPAGATED FROM CHILD
        this.SubscribeAsChild<PrimaryWeaponAmmoChangesEvent>(OnPrimaryWeaponAmmoChanges);
        this.SubscribeAsChild<SecondaryWeaponAmmoChangesEvent>(OnSecondaryWeaponAmmoChanges);
        this.SubscribeAsChild<HealthChangesEvent>(this.OnHealthChanges);
        this.SubscribeAsChild<BloodAmountChangesEvent>(this.OnBloodAmountChanges);
        this.SubscribeAsChild<PlayerStateChangesEvent>(this.OnPlayerStateChange);
        //PROPAGATED TO CHILD
        this.ForwardEvent<FacingChangesEvent>(this);
        this.ForwardEvent<CameraColorfulPresetChangesEvent>(this);
        //PROPAGATED TO PARENT
        this.ForwardEvent<NotificationSpawnEvent>(this);
        this.ForwardEvent<ToggleHUDComponentEvent>(this);
        this.ForwardEvent<ScoreNotificationSpawnEvent>(this);
        this.ForwardEvent<ScorePointsChangeEvent>(this);
        this.ForwardEvent<TriggerCutsceneEvent>(this);
        this.ForwardEvent<SkillLearnedEvent>(this);
        this.ForwardEvent<ColorfulSettingChangeEvent>(this);
        this.ForwardEvent<CameraFocusTargetEvent>(this);
        this.ForwardEvent<CameraFocusTargetsEvent>(this);
        this.ForwardEvent<BulletCameraCallbackEvent>(this);
        this.ForwardEvent<PlayerEntersBlockingStateEvent>(this);
        this.ForwardEvent<ArenaInputBlockEndEvent>(this);
        //PROPAGATED TO CHILD AND BACK
        this.ForwardEventToChildren<ForceOutOfInteractibleEvent>();
        this.ForwardEventToChildren<ObjectTouchesKillerEvent>();
        this.ForwardEventToChildren<DamageIsDealtToAreaEvent>();

        this.ForwardEventToChildren<InputStopMovementEvent>();
        this.ForwardEventToChildren<PlayerOrientationEvent>();
        this.ForwardEventToChildren<BoneRequestEvent>();
        //PROPAGATED TO CHILD ONLY

        this.ForwardEventToChildren<CanonShootsEvent>();
        this.ForwardEventToChildren<RefreshInteractibleDisplayEvent>();
        this.ForwardEventToChildren<BloodRecievedEvent>();
        this.ForwardEventToChildren<WeaponInfoRequestEvent>();
        this.ForwardEventToChildren<DialogueEndsEvent>();
        this.ForwardEventToChildren<LevelLoadFinishedEvent>();

        this.ForwardEventToChildren<InputHealthPotionEvent>();
        this.ForwardEventToChildren<PlayerBreakingFreeEvent>();
        this.ForwardEventToChildren<GameViewChangeEvent>();
        this.ForwardEventToChildren<RegisterInteractableEvent>();
        this.ForwardEventToChildren<InteractInfoQueryEvent>();
        this.ForwardEventToChildren<UnregisterInteractableEvent>();
        this.ForwardEventToChildren<SwitchFlippedEvent>();
        this.ForwardEventToChildren<UnregisterAllEvent>();
        this.ForwardEventToChildren<PlayerInteractsWithLadderEvent>();
        this.ForwardEventToChildren<PlayerCaughtInWebEvent>();
        this.ForwardEventToChildren<PlayerWebBreakFreeEvent>();
        this.ForwardEventToChildren<InputLedgePullUpEvent>();
        this.ForwardEventToChildren<LearnAllCurrentSkillsEvent>();

        // All three input groups start enabled. After a respawn this works again only because
        // UnsubscribeFromEvents has already cleared the guard flags.
        this.SubscribeForInputEvents();
    }
    private void OnExitToMainMenu(EventContextBase context)
    {
        // Adds one to InputDisableState. No handler in this class makes the matching
        // AllowPlayerMovement(true) call.
        AllowPlayerMovement(false);
    }
    private void OnSetAttachment(EventContextBase context)
    {
        SpineAttachmentEventContext attachContext = context as SpineAttachmentEventContext;
        // Only passes the attachment down when this hub is the target, so attachment requests for
        // other hubs are ignored.
        if (attachContext.Target == this)
        {
            this.NotifyChildren<SetAttachmentEvent>(context);
        }


    }
    /// <summary>
    /// Outside a battle arena the player always answers ammo requests. Inside an arena, the hub
    /// first asks its children through CurrentActorRequestEvent whether this is the current actor.
    /// It forwards the request only if they say yes.
    /// </summary>
    private void OnAmmoRequest(EventContextBase context)
    {
        bool isPlayer = BattleArenaInputController.Instance.CurrentBattleArena == null;
        if (!isPlayer)
        {
            CurrentActorEventContext currentActorContext = new CurrentActorEventContext(this);
            this.NotifyChildren<CurrentActorRequestEvent>(currentActorContext);
            isPlayer = currentActorContext.IsCurrentActor;
        }
        if (isPlayer)
        {
            this.NotifyChildren<RequestAmmoInfoEvent>(context);
        }

    }
    private void OnBattleEntered(EventContextBase context)
    {
        if (!InBattleArena)
        {
            InBattleArena = true;
        }
        // Children are notified on every entry, even if the flag was already set.
        this.NotifyChildren<BattleEnteredEvent>(context);
    }
    private void OnBattleEnd(EventContextBase context)
    {
        if (InBattleArena)
        {
            InBattleArena = false;
        }
        // If a skill is still in use, children first receive SkillFinishedEvent, so the skill is
        // closed before they handle BattleEndsEvent.
        if (SkillController.SkillInUse != null)
        {
            this.NotifyChildren<SkillFinishedEvent>(new EventContextBase(this));
        }
        this.NotifyChildren<BattleEndsEvent>(context);
    }
    /// <summary>
    /// Fills the request context in place for the caller to read. The current-actor query runs on
    /// every call, but its answer only matters while InBattleArena is true.
    /// </summary>
    private void OnHUDDataRequest(EventContextBase context)
    {
        HUDDataEventContext HUDContext = context as HUDDataEventContext;
        CurrentActorEventContext currentActorContext = new CurrentActorEventContext(this);
        this.NotifyChildren<CurrentActorRequestEvent>(currentActorContext);
        // Data is written when any of these holds: there is no battle, this is the current actor
        // and no particular HUD was asked for, or the reported player's RealHUD matches the
        // requested HUD.
        if (!InBattleArena || (currentActorContext.IsCurrentActor && HUDContext.HUD == PlayerActor.HUDType.None) || currentActorContext.Player.RealHUD == HUDContext.HUD)
        {
            HUDContext.CurrentHealth = this.PlayerHealth.currentHealth;
            HUDContext.CurrentMana = this.BloodManager.CurrentBlood;
            HUDContext.MaxHealth = this.PlayerHealth.maxHealth;
            HUDContext.MaxMana = this.BloodManager.MaxBlood;
            // Ammo figures come from a new context that children fill when they receive
            // RequestAmmoInfoEvent. They are then copied into the HUD context.
            AmmoInfoEventContext ammoInfo = new AmmoInfoEventContext(this);
            this.NotifyChildren<RequestAmmoInfoEvent>(ammoInfo);
            HUDContext.CurrentSecondaryAmmo = ammoInfo.SecondaryAmmoCount;
            HUDContext.MaxSecondaryAmmo = ammoInfo.MaxSecondaryAmmo;
            HUDContext.CurrentAmmo = ammoInfo.PrimaryShotCount;
            HUDContext.MaxAmmo = ammoInfo.MaxPrimaryShot;
        }
    }
    public void OnHeal(EventContextBase context)
    {
        HealEventContext healContext = context as HealEventContext;
        // Only heals flagged as targeting the player reach the children.
        if (healContext.TargetPlayer)
        {
            this.NotifyChildren<HealTargetEvent>(context);
        }
    }
    private void OnSecondaryWeaponAmmoChanges(EventContextBase context)
    {
        // Re-raises the child's event outward under the player-level type, reusing the same
        // context.
        this.Notify<PlayerSecondaryWeaponAmmoChangesEvent>(context);
    }
    private void OnWeaponRequest(EventContextBase context)
    {
        this.NotifyChildren<WeaponInfoRequestEvent>(context);
    }
    /// <summary>
    /// The defaults switch on all three groups. A caller passes false to leave a group as it is.
    /// </summary>
    private void SubscribeForInputEvents(
        bool move = true
        , bool battle = true
        , bool interact = true
    )
    {
        if (move)
        {
            this.SubscribeForMovementAndInteractionEvents();
        }
        if (battle)
        {
            this.SubscribeForBattleEvents();
        }
        if (interact)
        {
            this.SubscribeForInteractEvents();
        }

    }
    /// <summary>
    /// Callers pass (true, true, false) to drop movement and battle input but keep interaction
    /// working.
    /// </summary>
    private void UnsubscribeFromInputEvents
    (
        bool move = true
        , bool battle = true
        , bool interact = true
    )
    {
        if (move)
        {
            this.UnsubscribeFromMovementAndInteractionEvents();
        }
        if (battle)
        {
            this.UnsubscribeFromBattleEvents();
        }
        if (interact)
        {
            this.UnsubscribeFromInteractEvents();
        }
    }
    /// <summary>
    /// Battle group: five input events go to children, three skill and HUD events go outward, and
    /// shoot-start is handled here. The flag makes a second call do nothing, so forwarding is never
    /// doubled.
    /// </summary>
    private void SubscribeForBattleEvents()
    {
        if (!this.SubscribedForBattleEvents)
        {
            this.ForwardEventToChildren<InputReloadEvent>();
            this.ForwardEventToChildren<InputSkillEvent>();
            this.ForwardEventToChildren<InputAimingEvent>();
            this.ForwardEventToChildren<InputDrawWeaponEvent>();
            this.ForwardEventToChildren<InputHolsterWeaponEvent>();
            this.ForwardEvent<PlayerStartsUsingSkillEvent>(this);
            this.ForwardEvent<PlayerStopsUsingSkillEvent>(this);
            this.ForwardEvent<FlashHUDEvent>(this);
            // Shoot-start input reaches children only after conversion in OnUsePrimaryWeapon.
            this.Subscribe<InputShootStartEvent>(this.OnUsePrimaryWeapon);
            this.SubscribedForBattleEvents = true;
        }
    }
    /// <summary>
    /// Removes exactly what SubscribeForBattleEvents added, guarded by the same flag.
    /// </summary>
    private void UnsubscribeFromBattleEvents()
    {
        if (this.SubscribedForBattleEvents)
        {
            this.StopForwardingEventToChildren<InputSkillEvent>();
            this.StopForwardingEventToChildren<InputReloadEvent>();
            this.StopForwardingEventToChildren<InputAimingEvent>();
            this.StopForwardingEventToChildren<InputDrawWeaponEvent>();
            this.StopForwardingEventToChildren<InputHolsterWeaponEvent>();
            this.StopForwardingEvent<PlayerStartsUsingSkillEvent>(this);
            this.StopForwardingEvent<PlayerStopsUsingSkillEvent>(this);
            this.StopForwardingEvent<FlashHUDEvent>(this);
            this.Unsubscribe<InputShootStartEvent>(this.OnUsePrimaryWeapon);
            this.SubscribedForBattleEvents = false;
        }
    }

    /// <summary>
    /// Interact group: a single input event forwarded to children.
    /// </summary>
    private void SubscribeForInteractEvents()
    {
        if (!this.SubscribedForInteractEvent)
        {
            this.ForwardEventToChildren<InputInteractEvent>();
            this.SubscribedForInteractEvent = true;
        }
    }
    private void UnsubscribeFromInteractEvents()
    {
        if (this.SubscribedForInteractEvent)
        {
            StopForwardingEventToChildren<InputInteractEvent>();
            this.SubscribedForInteractEvent = false;
        }
    }
    /// <summary>
    /// Movement group: horizontal, vertical, jump and sprint input forwarded to children.
    /// </summary>
    private void SubscribeForMovementAndInteractionEvents()
    {
        if (!SubscribedForInputEvents)
        {
            Log("Subscribing for input events");
            this.ForwardEventToChildren<InputHorizontalEvent>();
            this.ForwardEventToChildren<InputVerticalEvent>();
            this.ForwardEventToChildren<InputJumpOrContinueEvent>();
            this.ForwardEventToChildren<InputDownAndJumpTogetherEvent>();
            this.ForwardEventToChildren<InputJumpStopEvent>();
            this.ForwardEventToChildren<InputSprintStartEvent>();
            this.ForwardEventToChildren<InputSprintStopEvent>();
            SubscribedForInputEvents = true;
        }
    }
    private void UnsubscribeFromMovementAndInteractionEvents()
    {
        if (SubscribedForInputEvents)
        {
            Log("Unsubscribing from input events");
            // Only horizontal input is stopped with these extra arguments. They match the call
            // that ends push-pull forwarding in PlayerInteractWithPushPullObject.
            this.StopForwardingEventToChildren<InputHorizontalEvent>(null, true);
            this.StopForwardingEventToChildren<InputVerticalEvent>();
            this.StopForwardingEventToChildren<InputJumpOrContinueEvent>();
            this.StopForwardingEventToChildren<InputDownAndJumpTogetherEvent>();
            this.StopForwardingEventToChildren<InputJumpStopEvent>();
            this.StopForwardingEventToChildren<InputSprintStartEvent>();
            this.StopForwardingEventToChildren<InputSprintStopEvent>();
            SubscribedForInputEvents = false;
        }
    }
    private void OnGamePauses(EventContextBase context)
    {
        Log("Game pauses");
        // Each pause adds one to InputDisableState, and each unpause removes one.
        this.AllowPlayerMovement(false);
        Debug.Log("Setting input allow to false. Game Pause.");
    }
    private void OnGameUnpauses(EventContextBase context)
    {
        Log("Game unpauses");
        // Input is restored only when no other disable (death, another pause, exit) is still
        // counted.
        this.AllowPlayerMovement(true);
        Debug.Log("Setting input allow to true. Game Unpause.");
    }
    /// <summary>
    /// Moves the player to the active respawn point, then rebuilds every subscription.
    /// Unsubscribing first clears the guard flags, so the rebuild registers each input group again
    /// instead of skipping it.
    /// </summary>
    private void OnRespawnStarts(EventContextBase context)
    {
        RespawnEventContext respawnContext = (RespawnEventContext)context;
        this.transform.position = respawnContext.CurrentlyActiveRespawnPoint.transform.position;
        this.UnsubscribeFromEvents();
        this.SubscribeForEvents();
        // Undoes the disable added on death. Example: death raises InputDisableState from 0 to 1,
        // and this respawn brings it back to 0.
        if (RespawnFromDeath)
        {
            RespawnFromDeath = false;
            InputDisableState--;
        }
        this.NotifyChildren<RespawnStartsEvent>(context);

        // Records a respawn heatmap entry with the player's position and the time since the level
        // loaded.
        AnalyticsSender.SendHeatmapEvent(
            category: AnalyticsSender.HeatMapEventName.respawn,
            position: this.transform,
            playerActivityTime: Time.timeSinceLevelLoad
        );
    }
    private void OnPlayerInteractsWithPushPullObject(EventContextBase context)
    {
        // Children are notified before the hub snaps the player's position and changes input.
        this.NotifyChildren<PlayerInteractsWithPushPullObjectEvent>(context);
        PlayerInteractsWithPushPullObjectContext interactionContext = (PlayerInteractsWithPushPullObjectContext)context;
        this.PlayerInteractWithPushPullObject(interactionContext.PushPullObject, interactionContext.IsEntering);
    }
    /// <summary>
    /// Swaps listeners so that only the opposite transition is handled next: entering is dropped
    /// and exiting is added. The fake stop events keep children from acting on jump, sprint or
    /// drawn-weapon state that was held when input was cut. Interaction stays on.
    /// </summary>
    private void OnEnterCanon(EventContextBase context)
    {
        this.NotifyChildren<EnteringCanonEvent>(context);
        this.Unsubscribe<EnteringCanonEvent>(this.OnEnterCanon);
        this.SendFakeInputStopEventsToChildren();
        this.Subscribe<ExitingCanonEvent>(this.OnExitCanon);
        this.UnsubscribeFromInputEvents(true, true, false);

    }
    private void OnExitCanon(EventContextBase context)
    {
        this.NotifyChildren<ExitingCanonEvent>(context);
        // Restores all groups. The interact group is still subscribed, so its guard skips it.
        this.SubscribeForInputEvents();
        this.Unsubscribe<ExitingCanonEvent>(this.OnExitCanon);
        this.Subscribe<EnteringCanonEvent>(this.OnEnterCanon);
    }
    private void OnCanonPickDrop(EventContextBase context)
    {
        CanonPickDropContext canonPickDropContext = context as CanonPickDropContext;
        this.NotifyChildren<CanonPickDropEvent>(context);
        // Picking up a cannon blocks all input for 68/60 + 0.1 ≈ 1.233 s. Dropping it blocks only
        // horizontal input for 50/60 + 0.1 ≈ 0.933 s.
        if (canonPickDropContext.PickingUp)
        {
            this.StartCoroutine(this.DisableInputForTime(68f / 60f));
        }
        else
        {
            this.StartCoroutine(this.DisableHorizontalInputForTime(50.0f / 60.0f));
        }
    }
    /// <summary>
    /// Toggles only the battle group. Movement and interaction are left alone.
    /// </summary>
    private void OnToggleFighting(EventContextBase context)
    {
        ToggleEventContext toggleContext = context as ToggleEventContext;
        if (toggleContext.Toggle)
        {
            SubscribeForBattleEvents();
        }
        else
        {
            UnsubscribeFromBattleEvents();
        }
    }
    private void OnPrimaryWeaponAmmoChanges(EventContextBase context)
    {
        this.Notify<PlayerPrimaryWeaponAmmoChangesEvent>(context);
    }
    private void OnHealthChanges(EventContextBase context)
    {
        HealthChangesContext healthContext = (HealthChangesContext)context;
        // Rewraps the child's health data with this actor's RealHUD before sending it outward.
        this.Notify<PlayerHealthChangesEvent>(
            new PlayerHealthChangesContext(
                this,
                healthContext.CurrentHealth,
                healthContext.MaxHealth,
                healthContext.HealthChange,
                this.Actor.RealHUD,
                healthContext.SmallDeath
            )
        );
        // On death the hub stops listening for further child health changes; SubscribeForEvents
        // adds this handler back on respawn. It then disables movement, marks RespawnFromDeath,
        // and notifies children before raising the outward death event that carries the damage
        // details.
        if (healthContext.CurrentHealth <= 0)
        {
            Debug.Log("Player dies.");
            this.UnsubscribeAsChild<HealthChangesEvent>(this.OnHealthChanges);
            Log("Death suppresses Player movement");
            AllowPlayerMovement(false);
            RespawnFromDeath = true;
            this.NotifyChildren<PlayerDiesEvent>(new EventContextBase(this));
            this.Notify<PlayerDiesEvent>(new PlayerDiesEventContext(this,healthContext.HealthChange, healthContext.SmallDeath));

        }
    }
    private void OnBloodAmountChanges(EventContextBase context)
    {
        this.Notify<BloodAmountChangesEvent>(context);
        BloodAmountChangesContext bloodContext = (BloodAmountChangesContext)context;

    }
    private void OnUsePrimaryWeapon(EventContextBase context)
    {
        this.NotifyChildren<PrimaryWeaponShootsEvent>(context);
    }
    /// <summary>
    /// The first element of the state array becomes CurrentState. The second element decides
    /// whether a lean event is sent: InCover sends one with false and InCoverAiming with true. The
    /// original context is forwarded afterwards in every case.
    /// </summary>
    private void OnPlayerStateChange(EventContextBase context)
    {
        PlayerStateChangesContext StateContext = context as PlayerStateChangesContext;
        CurrentState = StateContext.CurrentState[0];

        switch (StateContext.CurrentState[1])
        {

            case PlayerStateSystemHub.StateNames.InCover:
                {
                    this.Notify<LeanInOutCoverEvent>(new LeaningEventContext(this, this.gameObject, false));
                    break;
                }
            case PlayerStateSystemHub.StateNames.InCoverAiming:
                {
                    this.Notify<LeanInOutCoverEvent>(new LeaningEventContext(this, this.gameObject, true));
                    break;
                }
        }
        this.Notify<PlayerStateChangesEvent>(context);



    }
    /// <summary>
    /// After the base removes subscriptions, the guard flags must be cleared. Otherwise they would
    /// stay true and the next SubscribeForInputEvents would skip every group.
    /// </summary>
    protected override void UnsubscribeFromEvents()
    {
        base.UnsubscribeFromEvents();
        this.SubscribedForBattleEvents = false;
        this.SubscribedForInputEvents = false;
        this.SubscribedForInteractEvent = false;
    }
    public void OnPotionPickup()
    {
        // Pickup is announced to children and outward, each with its own context.
        this.NotifyChildren<HealthPotionPickupEvent>(new EventContextBase(this));
        this.Notify<HealthPotionPickupEvent>(new EventContextBase(this));

    }

    /// <summary>
    /// Enabling removes one from the counter and resubscribes only when it reaches 0. Disabling
    /// adds one, drops all input groups, sends children a horizontal input event built with 0, and
    /// sends the fake stop events.
    /// </summary>
    void AllowPlayerMovement(bool allow = true)
    {
        if (allow)
        {
            InputDisableState--;
            if (InputDisableState <= 0)
            {
                InputDisableState = 0;
                SubscribeForInputEvents();
            }

        }
        else
        {
            InputDisableState++;
            UnsubscribeFromInputEvents();
            NotifyChildren<InputHorizontalEvent>(new InputEventContext(this, string.Empty, 0, false));
            SendFakeInputStopEventsToChildren();
        }
    }

    /// <summary>
    /// Tells children to holster, stop sprinting and stop jumping, as if that input had been
    /// released.
    /// </summary>
    private void SendFakeInputStopEventsToChildren()
    {
        NotifyChildren<InputHolsterWeaponEvent>(new EventContextBase(this));
        NotifyChildren<InputSprintStopEvent>(new EventContextBase(this));
        NotifyChildren<InputJumpStopEvent>(new EventContextBase(this));
    }

    /// <summary>
    /// On entry, SolveAccessibility returns an x offset from the object. The player is placed at
    /// the object's x plus that offset, with y and z kept. Example: object at x=10 and offset -1.5
    /// gives player x=8.5. Movement and battle input are then dropped and only horizontal input is
    /// forwarded again, with the extra arguments. On exit that forwarding is stopped and all groups
    /// are restored.
    /// </summary>
    public void PlayerInteractWithPushPullObject(PushPullBaseSystemHub pushPullObject, bool isEntering)
    {
        if (isEntering)
        {
            float xDiff = pushPullObject.SolveAccessibility(this.transform.position.x);
            this.transform.position =
                new Vector3(pushPullObject.transform.position.x + xDiff, this.transform.position.y, this.transform.position.z);
            this.UnsubscribeFromInputEvents(true, true, false);
            this.SendFakeInputStopEventsToChildren();
            this.ForwardEventToChildren<InputHorizontalEvent>(null, true);
        }
        else
        {
            this.StopForwardingEventToChildren<InputHorizontalEvent>(null, true);
            this.SubscribeForInputEvents();
        }
    }
    /// <summary>
    /// Coroutine started from OnCanonPickDrop. It adds 0.1 s to the requested time, then
    /// resubscribes all groups without checking InputDisableState.
    /// </summary>
    public IEnumerator DisableInputForTime(float time)
    {
        this.UnsubscribeFromInputEvents();
        yield return new WaitForSeconds(time + 0.1f);
        this.SubscribeForInputEvents();
    }
    /// <summary>
    /// Blocks only horizontal input for the time plus 0.1 s, then forwards it again.
    /// </summary>
    public IEnumerator DisableHorizontalInputForTime(float time)
    {
        this.StopForwardingEventToChildren<InputHorizontalEvent>();
        yield return new WaitForSeconds(time + 0.1f);
        this.ForwardEventToChildren<InputHorizontalEvent>();
    }
}
