/*
 * Hub for the in-game UI canvas. It shows and hides its canvas group and, in step with that, turns
 * on or off the forwarding of a long list of gameplay and input events down to its child UI
 * components. A few events reach children at all times, and many events raised inside the child
 * hierarchy are forwarded outward so other systems can receive them. The isForwardingToChildren
 * flag is the shared state that keeps the start and stop routines from registering or removing the
 * same list twice. When a level finishes loading, the hub asks for level info and, if the level
 * asks for it, tells its children to show the pre-level screen.
 */
using GALDEVIO.Localization;
using CanvasGroupExtension;
using UnityEngine;


namespace GALDEVIO.UI
{
    public class GameplayUIHub : SystemHub
    {
        /// <summary>
        /// Looked up in Awake from this GameObject. If there is no CanvasGroup there it stays null,
        /// and the Enable and Disable extension calls below then fail with a null reference.
        /// </summary>
        private CanvasGroup gameplayCanvasGroup;
        /// <summary>
        /// True while the gameplay event list is forwarded to children. It starts false, so the
        /// first DisableGameplayUI call, which UIControll.Start makes, skips the stop routine
        /// entirely.
        /// </summary>
        private bool isForwardingToChildren = false;
        //Hardcoded, oh well.
        [SerializeField] private HUDScreenController hudController;
        /// <summary>
        /// Both controllers are assigned in the Inspector and are used only by EnableGameplayUI,
        /// which resets them each time that method runs.
        /// </summary>
        [SerializeField] private RadialMenuController radialMenuController;

        public override void Awake()
        {
            base.Awake();
            // The canvas group is cached here, after base Awake, so it is ready before any Enable
            // or Disable method can be called.
            gameplayCanvasGroup = gameObject.GetComponent<CanvasGroup>();
        }

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Registers the subscriptions this class never removes. Unlike the list in
        /// startForwardingEventsToChildren, language changes keep reaching children even while the
        /// gameplay canvas is disabled.
        /// </summary>
        protected override void SubscribeForEvents()
        {
            //Forward Events
            ForwardEventToChildren<LanguageChangedEvent>();

            //Scene Load Event
            Subscribe<LevelLoadFinishedEvent>(onLevelLoadingFinished);

            //Forward Event to outside world - these are "common" events, coming from various places in the child hierarchy.
            //So, instead of checking things several times, we simply forward the Event Context object to the outside world.
            ForwardEvent<FadeInRequestEvent>(this);
            // None of the outward forwards below is ever removed in this class, so they stay
            // registered for the life of the hub whatever state the canvas is in.
            ForwardEvent<RequestAmmoInfoEvent>(this);
            ForwardEvent<EndTurnPressedEvent>(this);
            ForwardEvent<EntryTextDisappearedEvent>(this);
            ForwardEvent<AllowedActionsRequestEvent>(this);
            ForwardEvent<ActionsRequestEvent>(this);
            // ActionChangedEvent is registered here for outward forwarding and again in
            // startForwardingEventsToChildren, so while child forwarding is on it is registered in
            // both directions.
            ForwardEvent<ActionChangedEvent>(this);
            ForwardEvent<ActionInteractEvent>(this);
            ForwardEvent<ActionBloodsuckEvent>(this);
            ForwardEvent<ActionDynamiteEvent>(this);
            ForwardEvent<ActionHealEvent>(this);
            ForwardEvent<ActionMeleeEvent>(this);
            ForwardEvent<ActionMoveEvent>(this);
            ForwardEvent<ActionReloadEvent>(this);
            ForwardEvent<ActionSecondaryShootEvent>(this);
            ForwardEvent<ActionAimEvent>(this);
            ForwardEvent<ActionSkillEvent>(this);
            ForwardEvent<DialogueEndsEvent>(this);
            ForwardEvent<GunShopLeaveEvent>(this);
            ForwardEvent<RequestActorEvent>(this);
            ForwardEvent<HUDDataRequestEvent>(this);
            ForwardEvent<BountyBoardCloseEvent>(this);
            ForwardEvent<NoticeAcceptedEvent>(this);
            ForwardEvent<RequestSkillsEvent>(this);
            ForwardEvent<AddStarToSkillEvent>(this);
            ForwardEvent<OnTriumphContinueEvent>(this);
            ForwardEvent<OnRestartLevelEvent>(this);
            ForwardEvent<OnExitToMainMenuEvent>(this);
            ForwardEvent<OnSettingsScreenEnableEvent>(this);
            ForwardEvent<OnMementosScreenEnableEvent>(this);
            ForwardEvent<OnRestartFromCheckpointPauseScreenEvent>(this);
            ForwardEvent<OnRestartLevelDefeatScreenEvent>(this);
            ForwardEvent<WeaponInfoRequestEvent>(this);
            ForwardEvent<OnMementoInspectedEvent>(this);
            ForwardEvent<RequestCollectibleAudioEvent>(this);
            ForwardEvent<OnCharacterNamesRequest>(this);
            ForwardEvent<RequestUnlockablesEvent>(this);
            ForwardEvent<OnGunConfirmedEvent>(this);
            ForwardEvent<OnDefeatRetryEvent>(this);
            ForwardEvent<OnDeadOrAliveDecisionEvent>(this);
            ForwardEvent<CurrentProfileRequestEvent>(this);
            ForwardEvent<OnGunBoughtEvent>(this);
        }

        /// <summary>
        /// Registers child forwarding for the whole gameplay list in one go. The flag check makes
        /// repeat calls add nothing, for example when a level start and a load finish both call
        /// EnableGameplayUI.
        /// </summary>
        private void startForwardingEventsToChildren()
        {
            if (!isForwardingToChildren)
            {
                // Any type added here needs a matching call in stopForwardingEventsToChildren;
                // otherwise children keep receiving it after the gameplay canvas is disabled.
                ForwardEventToChildren<InputResumeGameEvent>();
                ForwardEventToChildren<InputPauseMenuEvent>();
                ForwardEventToChildren<UpdateAPEvent>();
                ForwardEventToChildren<ToggleTBControlsEvent>();
                ForwardEventToChildren<BattleEnteredEvent>();
                ForwardEventToChildren<TurnEndsEvent>();
                ForwardEventToChildren<BattleEndsEvent>();
                ForwardEventToChildren<RespawnStartsEvent>();
                ForwardEventToChildren<PlayerHealthChangesEvent>();
                ForwardEventToChildren<PlayerPrimaryWeaponAmmoChangesEvent>();
                ForwardEventToChildren<BloodAmountChangesEvent>();
                ForwardEventToChildren<ActionChangedEvent>();
                ForwardEventToChildren<InputEndTurnEvent>();
                ForwardEventToChildren<InputConfirmActionEvent>();
                ForwardEventToChildren<BattleArenaStateChangeEvent>();
                ForwardEventToChildren<ToggleUIComponentEvent>();
                ForwardEventToChildren<InputControllerConnectionChangesEvent>();
                ForwardEventToChildren<InputDrawWeaponEvent>();
                ForwardEventToChildren<InputHolsterWeaponEvent>();
                ForwardEventToChildren<FlashHUDEvent>();
                ForwardEventToChildren<ActionCancelEvent>();
                ForwardEventToChildren<ActionConfirmedEvent>();
                ForwardEventToChildren<EnemyActionInitializedEvent>();
                ForwardEventToChildren<DialogueStartEvent>();
                ForwardEventToChildren<InputNextDialogueMsgEvent>();
                ForwardEventToChildren<GunShopEnterEvent>();
                ForwardEventToChildren<InputNextGunEvent>();
                ForwardEventToChildren<InputPrevGunEvent>();
                ForwardEventToChildren<InputConfirmGunEvent>();
                ForwardEventToChildren<InputGunStoreExitEvent>();
                ForwardEventToChildren<TutorialStartsEvent>();
                ForwardEventToChildren<TutorialContinueEvent>();
                ForwardEventToChildren<ActionTutorialRequestEvent>();
                ForwardEventToChildren<RadialMenuPositionEvent>();
                ForwardEventToChildren<UpdateMovementApCostEvent>();
                ForwardEventToChildren<ActorChangesEvent>();
                ForwardEventToChildren<BountyBoardOpenEvent>();
                ForwardEventToChildren<InputBountyBoardCancel>();
                ForwardEventToChildren<InputBountyBoardConfirm>();
                ForwardEventToChildren<DOARadialEvent>();
                ForwardEventToChildren<OnSkillTreeScreenEnable>();
                ForwardEventToChildren<CloseCharacterScreenEvent>();
                ForwardEventToChildren<UpdateSkillDataEvent>();
                ForwardEventToChildren<TimerStartEvent>();
                ForwardEventToChildren<TimerUpdateEvent>();
                ForwardEventToChildren<TimerStopEvent>();
                ForwardEventToChildren<ShowSummaryScreenEvent>();
                ForwardEventToChildren<ShowDefeatScreenEvent>();
                ForwardEventToChildren<InputHorizontalMenuEvent>();
                ForwardEventToChildren<InputMementoScreenHorizontal>();
                ForwardEventToChildren<InputVerticalMenuEvent>();
                ForwardEventToChildren<InputMementoScreenVertical>();
                ForwardEventToChildren<InputConfirmMenuEvent>();
                ForwardEventToChildren<CharacterScreenConfirmEvent>();
                ForwardEventToChildren<InputMementoConfirmEvent>();
                ForwardEventToChildren<InputBloodsuckingOrBackEvent>();
                ForwardEventToChildren<InputMementoScreenBackEvent>();
                ForwardEventToChildren<LegendaryGunSwitchEvent>();
                ForwardEventToChildren<OnCharacterScreenEnableEvent>();
                ForwardEventToChildren<InputMousePositionEvent>();
                ForwardEventToChildren<OnDeadOrAliveScreenEnableEvent>();
                ForwardEventToChildren<OnEnableMementoScreenEvent>();
                ForwardEventToChildren<OnMoneyValueChangedEvent>();
                ForwardEventToChildren<PlayerSecondaryWeaponAmmoChangesEvent>();
                ForwardEventToChildren<UpdatePlayerHUD>();
                ForwardEventToChildren<UpdateSkillInfos>();
                // The flag is set last, so the next stopForwardingEventsToChildren call removes
                // the whole list.
                isForwardingToChildren = true;
            }
        }

        /// <summary>
        /// Mirror of the start routine. It removes child forwarding only if forwarding was turned
        /// on, so calling it while already stopped, as happens at launch, changes nothing.
        /// </summary>
        private void stopForwardingEventsToChildren()
        {
            if (isForwardingToChildren)
            {
                StopForwardingEventToChildren<InputResumeGameEvent>();
                StopForwardingEventToChildren<InputPauseMenuEvent>();
                StopForwardingEventToChildren<InputResumeGameEvent>();
                StopForwardingEventToChildren<UpdateAPEvent>();
                StopForwardingEventToChildren<ToggleTBControlsEvent>();
                StopForwardingEventToChildren<BattleEnteredEvent>();
                StopForwardingEventToChildren<TurnEndsEvent>();
                StopForwardingEventToChildren<BattleEndsEvent>();
                StopForwardingEventToChildren<RespawnStartsEvent>();
                StopForwardingEventToChildren<PlayerHealthChangesEvent>();
                StopForwardingEventToChildren<PlayerPrimaryWeaponAmmoChangesEvent>();
                StopForwardingEventToChildren<BloodAmountChangesEvent>();
                StopForwardingEventToChildren<ActionChangedEvent>();
                StopForwardingEventToChildren<InputEndTurnEvent>();
                StopForwardingEventToChildren<InputConfirmActionEvent>();
                StopForwardingEventToChildren<BattleArenaStateChangeEvent>();
                StopForwardingEventToChildren<ToggleUIComponentEvent>();
                StopForwardingEventToChildren<InputControllerConnectionChangesEvent>();
                StopForwardingEventToChildren<InputDrawWeaponEvent>();
                StopForwardingEventToChildren<InputHolsterWeaponEvent>();
                StopForwardingEventToChildren<FlashHUDEvent>();
                StopForwardingEventToChildren<ActionCancelEvent>();
                StopForwardingEventToChildren<ActionConfirmedEvent>();
                StopForwardingEventToChildren<EnemyActionInitializedEvent>();
                StopForwardingEventToChildren<DialogueStartEvent>();
                StopForwardingEventToChildren<InputNextDialogueMsgEvent>();
                StopForwardingEventToChildren<GunShopEnterEvent>();
                StopForwardingEventToChildren<InputNextGunEvent>();
                StopForwardingEventToChildren<InputPrevGunEvent>();
                StopForwardingEventToChildren<InputConfirmGunEvent>();
                StopForwardingEventToChildren<InputGunStoreExitEvent>();
                StopForwardingEventToChildren<TutorialStartsEvent>();
                StopForwardingEventToChildren<TutorialContinueEvent>();
                StopForwardingEventToChildren<ActionTutorialRequestEvent>();
                StopForwardingEventToChildren<RadialMenuPositionEvent>();
                StopForwardingEventToChildren<UpdateMovementApCostEvent>();
                StopForwardingEventToChildren<ActorChangesEvent>();
                StopForwardingEventToChildren<BountyBoardOpenEvent>();
                StopForwardingEventToChildren<InputBountyBoardCancel>();
                StopForwardingEventToChildren<InputBountyBoardConfirm>();
                StopForwardingEventToChildren<DOARadialEvent>();
                StopForwardingEventToChildren<OnSkillTreeScreenEnable>();
                StopForwardingEventToChildren<CloseCharacterScreenEvent>();
                StopForwardingEventToChildren<UpdateSkillDataEvent>();
                StopForwardingEventToChildren<TimerStartEvent>();
                StopForwardingEventToChildren<TimerUpdateEvent>();
                StopForwardingEventToChildren<TimerStopEvent>();
                StopForwardingEventToChildren<ShowSummaryScreenEvent>();
                StopForwardingEventToChildren<ShowDefeatScreenEvent>();
                StopForwardingEventToChildren<InputHorizontalMenuEvent>();
                StopForwardingEventToChildren<InputMementoScreenHorizontal>();
                StopForwardingEventToChildren<InputMementoScreenVertical>();
                StopForwardingEventToChildren<InputVerticalMenuEvent>();
                StopForwardingEventToChildren<InputMementoConfirmEvent>();
                StopForwardingEventToChildren<InputConfirmMenuEvent>();
                StopForwardingEventToChildren<CharacterScreenConfirmEvent>();
                StopForwardingEventToChildren<InputBloodsuckingOrBackEvent>();
                StopForwardingEventToChildren<InputMementoScreenBackEvent>();
                StopForwardingEventToChildren<LegendaryGunSwitchEvent>();
                StopForwardingEventToChildren<OnCharacterScreenEnableEvent>();
                StopForwardingEventToChildren<InputMousePositionEvent>();
                StopForwardingEventToChildren<OnDeadOrAliveScreenEnableEvent>();
                StopForwardingEventToChildren<OnEnableMementoScreenEvent>();
                StopForwardingEventToChildren<OnMoneyValueChangedEvent>();
                StopForwardingEventToChildren<PlayerSecondaryWeaponAmmoChangesEvent>();
                StopForwardingEventToChildren<UpdatePlayerHUD>();
                StopForwardingEventToChildren<UpdateSkillInfos>();
                // Cleared so that the next startForwardingEventsToChildren call registers the full
                // list again.
                isForwardingToChildren = false;
            }
        }

        /// <summary>
        /// Runs for LevelLoadFinishedEvent. That subscription is made in SubscribeForEvents, so it
        /// is active whether or not the gameplay canvas is on.
        /// </summary>
        private void onLevelLoadingFinished(EventContextBase context)
        {
            //Request Level Info to check if we should launch the level preview screen
            RequestLevelInfoEventContext requestInfoContext = new RequestLevelInfoEventContext(this);
            // Info is read right after Notify returns, so a listener has to put the level info on
            // the context during this call.
            Notify<RequestLevelInfoEvent>(requestInfoContext);
            // The children are told to show the pre-level screen only when LaunchPreLevelScr is
            // true; otherwise the handler ends here.
            if(requestInfoContext.Info.LaunchPreLevelScr)
            {
                //Notify to launch!
                NotifyChildren<OnPreLevelScreenEnableEvent>(new EventContextBase(this));
            }
        }

        /// <summary>
        /// Turns on the canvas and child forwarding without resetting the HUD or radial menu,
        /// unlike EnableGameplayUI. UIControll uses it when the main menu closes.
        /// </summary>
        public void EnableGameplayCanvas()
        {
            startForwardingEventsToChildren();
            gameplayCanvasGroup.Enable();
        }

        /// <summary>
        /// Has the same body as DisableGameplayUI; UIControll calls this one when the main menu
        /// opens.
        /// </summary>
        public void DisableGameplayCanvas()
        {
            stopForwardingEventsToChildren();
            gameplayCanvasGroup.Disable();
        }

        /// <summary>
        /// Full entry into free play. Besides turning on the canvas and child forwarding, it sets
        /// the HUD to its free-game-only layout and hides the radial menu, so both controllers
        /// start from a known state each time gameplay UI is entered.
        /// </summary>
        public void EnableGameplayUI()
        {
            startForwardingEventsToChildren();
            gameplayCanvasGroup.Enable();
            hudController.EnableOnlyFreeGameHUD();
            radialMenuController.DisableRadialMenu();
        }
        
        /// <summary>
        /// UIControll.Start calls this at launch, while forwarding is still off, so at that point
        /// the stop step does nothing and only the canvas is hidden.
        /// </summary>
        public void DisableGameplayUI()
        {
            stopForwardingEventsToChildren();
            gameplayCanvasGroup.Disable();
        }
    }
}
