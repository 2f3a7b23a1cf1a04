/*
 * Central UI hub that owns the game's screens and HUD components, passes game events down to them
 * and takes their events back. Start collects the child components and screens, then sets the
 * first view mode. Only one screen is held as active. Opening another screen disables the current
 * one and, if that screen agrees to be interrupted, pushes it on a stack so that closing the new
 * screen resumes it. The view mode is recomputed from the active screen and the battle flag after
 * screen changes and battle start and end.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GUIControl : SystemHub
{
    /// <summary>
    /// View modes announced through GameViewChangeEvent. SetGameViewMode selects only MainMenu,
    /// InGameFree, BattleArena, LoadingScreen, BountyBoard or Dialogue.
    /// </summary>
    public enum GameViewMode
    {
        MainMenu,
        InGameFree,
        BattleArena,
        LoadingScreen,
        Cinematic,
        Cutscene,
        BountyBoard,
        Dialogue,
        GunShop,
        PauseMenu,
        SummaryScreen,
        PreLevelScreen,
        DeadOrAlive,
        Memento
    }

    /// <summary>
    /// Keys for toggling components by event. ToggleUIComponentEvent carries one of these in its
    /// Info field, and EnableComponent and DisableComponent map it to a component field.
    /// </summary>
    public enum UIComponentTypes
    {
        TransitionFader,
        EndingImage,
        HUD,
        QuestTip,
        Controls,
        TurnBasedControl,
        BattleArenaHUD
    }

    [Header("Screens")]
    public MainMenuScreen MainMenuScreen;
    public BountyBoardScreen BountyBoardScreen;
    public DialogueScreen DialogueScreen;
    public LoadingScreen LoadingScreen;

    /// <summary>
    /// Screen currently shown, or null when none is. Within this class it changes only in
    /// ActivateScreen and DeactivateActiveScreen.
    /// </summary>
    public ScreenBase ActiveScreen;

    [Header("UI Components")]
    public TransitionFaderComponent FaderComponent;
    public EndingScreenComponent EndImage;
    public HudComponent HUDComponent;               
    public QuestTipComponent QuestTip;
    public ControlsComponent Controls;
    public SkillIndicatorComponent SkillUI;
    public TurnBasedControlComponent TurnBasedControl;
    public BattleArenaHUDComponent BattleArenaHud;

    [Header("Other Setttings")]
    public EventSystem UIEventSystem;

    /// <summary>
    /// Backing field for ViewMode. Assigning it directly skips the change notification.
    /// </summary>
    public GameViewMode viewMode;

    public GameViewMode ViewMode
    {
        get
        {
            return viewMode;
        }
        set
        {
            // The event carries both the new value and the old one, so it is raised before the
            // field is overwritten. It fires on every assignment, even when the mode stays the
            // same.
            this.Notify<GameViewChangeEvent>(new GameViewChangeEventContext(this, value, viewMode));
            viewMode = value;
        }
    }

    /// <summary>
    /// Set by the cutscene start and end events. While it is true, the main menu input is ignored.
    /// </summary>
    private bool CutscenePlaying;
    /// <summary>
    /// Set when the turn-based action wheel opens. Cleared when the wheel closes with no action
    /// chosen.
    /// </summary>
    private bool BattleActionSelected;
    /// <summary>
    /// Read by SetGameViewMode to choose BattleArena over InGameFree when no screen is open.
    /// </summary>
    private bool InBattle;

    /// <summary>
    /// Components found by EnumerateUIComponents, except those marked IDoNotEnumerate.
    /// HideAllComponents and ShowAllEnabledComponents act only on this list.
    /// </summary>
    private System.Collections.Generic.List<UIComponentBase> UIComponents = new System.Collections.Generic.List<UIComponentBase>();
    /// <summary>
    /// Screens that allowed themselves to be interrupted, with the most recent on top.
    /// DeactivateActiveScreen pops and resumes them in reverse order of interruption.
    /// </summary>
    private System.Collections.Generic.Stack<ScreenBase> InteruptedScreens = new System.Collections.Generic.Stack<ScreenBase>();

    public override void Start()
    {
        base.Start();
        // Components are collected before screens, and the view mode is set last. That assignment
        // raises GameViewChangeEvent with the serialized viewMode as the previous value.
        this.EnumerateUIComponents();
        this.EnumerateScreens();

        this.ViewMode = GameViewMode.InGameFree;
    }

    private void ForwardTutorialEvents()
    {
        //For screens, etc to subscribe to
        this.ForwardEventToChildren<PlayerEntersTutorialAreaEvent>();
        this.ForwardEventToChildren<PlayerExitsTutorialAreaEvent>();
    }

    protected override void SubscribeForEvents()
    {
        // Four kinds of wiring follow. ForwardEventToChildren passes these event types down to
        // child screens and components. Subscribe handles events here. SubscribeAsChild handles
        // events raised by the children, such as the CloseActiveScreenEvent that BountyBoardScreen
        // notifies. ForwardEvent registers the listed child event types with this hub as the
        // argument.
        base.SubscribeForEvents();

        this.ForwardInputEvents();
        this.ForwardTutorialEvents();

        //For other components to subscribe to
        this.ForwardEventToChildren<ChangeQuestTipEvent>();
        this.ForwardEventToChildren<PlayerHealthChangesEvent>();
        this.ForwardEventToChildren<BloodAmountChangesEvent>();
        this.ForwardEventToChildren<RespawnStartsEvent>();
        this.ForwardEventToChildren<PlayerPrimaryWeaponAmmoChangesEvent>();
        this.ForwardEventToChildren<PlayerSecondaryWeaponAmmoChangesEvent>();
        this.ForwardEventToChildren<ScorePointsChangeEvent>();
        this.ForwardEventToChildren<PlayerEntersCutsceneTriggerEvent>();
        this.ForwardEventToChildren<TriggerCutsceneEvent>();
        this.ForwardEventToChildren<FadeOutRequestEvent>();
        this.ForwardEventToChildren<FadeInRequestEvent>();
        this.ForwardEventToChildren<ToggleHUDComponentEvent>();
        this.ForwardEventToChildren<InputMousePositionEvent>();
        this.ForwardEventToChildren<InputHorizontalEvent>();
        this.ForwardEventToChildren<InputVerticalEvent>();
        this.ForwardEventToChildren<InputInteractEvent>();
        this.ForwardEventToChildren<TurnEndsEvent>();
        this.ForwardEventToChildren<EnemyActionInitializedEvent>();
        this.ForwardEventToChildren<UpdateAPEvent>();
        this.ForwardEventToChildren<InputEndTurnEvent>();
        this.ForwardEventToChildren<InputSelectActionEvent>();
        this.ForwardEventToChildren<BattleArenaStateChangeEvent>();
        this.ForwardEventToChildren<ActionCancelEvent>();
        this.ForwardEventToChildren<ActionConfirmedEvent>();
        this.ForwardEventToChildren<RadialMenuPositionEvent>();

        this.Subscribe<LevelStartsEvent>(this.OnLevelStarts);
        this.Subscribe<LevelEndsEvent>(this.OnLevelEnds);
        this.Subscribe<CutsceneStartsEvent>(this.OnCutsceneStart);
        this.Subscribe<CutsceneEndsEvent>(this.OnCutsceneEnd);
        this.Subscribe<CinematicStartsEvent>(this.OnCinematicStart);
        this.Subscribe<CinematicEndsEvent>(this.OnCinematicEnd);

        this.Subscribe<BountyBoardOpenEvent>(this.OnBountyBoardOpen);
        this.Subscribe<DialogueStartEvent>(this.OnDialogueStarts);
        this.Subscribe<LevelLoadingStartEvent>(this.OnLevelLoadStarts);

        this.Subscribe<QuestTipToggleVisibilityEvent>(this.OnQuestTipToggle);
        this.Subscribe<HudToggleVisibilityEvent>(this.OnHudToggleVisibility);
        this.Subscribe<ToggleUIComponentEvent>(this.OnUIComponentToggle);
        this.Subscribe<ToggleMainMenuEvent>(this.OnMainMenuToggle);
        this.Subscribe<InputMainMenuEvent>(this.OnMainMenu);
        this.Subscribe<InputCloseGUIWindowEvent>(this.OnCloseGUIWindow);
        // CloseActiveScreenEvent and ToggleUIComponentEvent are handled both here and, below, as
        // child events, so either side can close the active screen or toggle a component.
        this.Subscribe<CloseActiveScreenEvent>(this.OnActiveScreenClose);
        this.Subscribe<SkillLearnedEvent>(this.OnSkillLearn);
        this.Subscribe<ToggleTBControlsEvent>(this.OnTBControlsShow);
        this.Subscribe<BattleEnteredEvent>(this.OnBattleStart);
        this.Subscribe<BattleEndsEvent>(this.OnBattleEnd);
        this.Subscribe<FlashHUDEvent>(this.OnHUDFlash);

        this.SubscribeAsChild<DialogueEndsEvent>(OnDialogueEnds, this);
        this.SubscribeAsChild<BountyBoardCloseEvent>(OnBountyBoardClose, this);
        this.SubscribeAsChild<CloseActiveScreenEvent>(OnActiveScreenClose, this);
        this.SubscribeAsChild<ToggleUIComponentEvent>(OnUIComponentToggle, this);
        this.SubscribeAsChild<ToggleActiveScreenInputsEvent>(OnToggleInputsOnActiveScreen, this);
        this.SubscribeAsChild<NewGameClickedEvent>(OnNewGameClick, this);


        this.ForwardEvent<CutsceneStartsEvent>(this);
        this.ForwardEvent<NoticeAcceptedEvent>(this);
        this.ForwardEvent<LevelLoadingCompleteEvent>(this);
        this.ForwardEvent<CutsceneEndsEvent>(this);
        this.ForwardEvent<RequestQuestTipEvent>(this);
        this.ForwardEvent<PlayerWeaponInfoRequestEvent>(this);

        //Combat
        this.ForwardEvent<ActionMoveEvent>(this);
        this.ForwardEvent<ActionSecondaryShootEvent>(this);
        this.ForwardEvent<ActionAimEvent>(this);
        this.ForwardEvent<ActionChangedEvent>(this);
        this.ForwardEvent<ActionReloadEvent>(this);
        this.ForwardEvent<ActionMeleeEvent>(this);
        this.ForwardEvent<ActionBloodsuckEvent>(this);
        this.ForwardEvent<ActionDynamiteEvent>(this);
        this.ForwardEvent<ActionSkillEvent>(this);
        this.ForwardEvent<ActionHealEvent>(this);

        this.ForwardEvent<EndTurnPressedEvent>(this);

        this.ForwardEvent<EntryTextDisappearedEvent>(this);
    }

    #region Event Responses

    private void OnHUDFlash(EventContextBase context)
    {
        this.HUDComponent.StartFade();
    }

    private void OnBattleStart(EventContextBase context)
    {
        // Cast with as, so a source that is not a BattleSystemHub leaves CurrentBattle null.
        BattleArenaHud.CurrentBattle = context.Source as BattleSystemHub;
        // Set before SetGameViewMode below, which turns it into BattleArena when no screen is
        // open.
        InBattle = true;

        this.EnableComponent(this.TurnBasedControl);
        this.EnableComponent(this.BattleArenaHud);
        this.NotifyChildren<BattleEnteredEvent>(context);
        this.HUDComponent.SetVisible();
        this.HUDComponent.StartFade();

        this.SetGameViewMode();
    }

    private void OnBattleEnd(EventContextBase context)
    {
        InBattle = false;

        this.DisableComponent(this.TurnBasedControl);
        this.DisableComponent(this.BattleArenaHud);
        // Cleared after the battle HUD is disabled. InBattle is already false, so SetGameViewMode
        // falls back to InGameFree unless a screen is open.
        this.BattleArenaHud.CurrentBattle = null;

        this.NotifyChildren<BattleEndsEvent>(context);
        this.HUDComponent.SetVisible();
        this.SetGameViewMode();
    }

    private void OnTBControlsShow(EventContextBase context)
    {
        ActionWheelToggleEventContext ctxt = context as ActionWheelToggleEventContext;

        if(ctxt.Toggle)
        {
            BattleActionSelected = true;
            TurnBasedControl.CurrentActor = ctxt.CurrentActor;
            TurnBasedControl.Show();
            this.BattleArenaHud.OpenRadialMenu();
            this.HUDComponent.SetVisible();
        }
        else
        {
            // Closing the wheel keeps BattleActionSelected set while an action is still active. It
            // is cleared only when the closed wheel left no action chosen.
            if (TurnBasedControl.ActiveAction == TurnBasedControlComponent.ActionType.None)
            {
                BattleActionSelected = false;
            }

            TurnBasedControl.Hide();
            this.BattleArenaHud.CloseRadialMenu();
            this.HUDComponent.StartFade();
        }
    }

    private void OnNewGameClick(EventContextBase context)
    {
        // Calls OnComponentDisable directly, skipping the ComponentEnabled check that
        // DisableComponent makes, then passes the click event on.
        EndImage.OnComponentDisable();
        Controls.OnComponentDisable();

        this.Notify<NewGameClickedEvent>(context);
    }

    private void OnSkillLearn(EventContextBase context)
    {
        this.EnableComponent(this.SkillUI);
        this.NotifyChildren<SkillLearnedEvent>(context);
    }

    private void OnActiveScreenClose(EventContextBase context)
    {
        // Relies on a screen being open, since DeactivateActiveScreen calls OnScreenDisable on the
        // current one.
        this.DeactivateActiveScreen();
    }

    private void OnToggleInputsOnActiveScreen(EventContextBase context)
    {
        // With no screen open the toggle is ignored. True resubscribes the screen's input handlers
        // and false removes them.
        if (this.ActiveScreen == null)
            return;

        ToggleEventContext toggleContext = context as ToggleEventContext;

        if (toggleContext.Toggle)
        {
            ActiveScreen.SubscribeForInputEvents();
        }
        else
        {
            ActiveScreen.UnsubscribeFromInputEvents();
        }
    }

    private void OnCloseGUIWindow(EventContextBase context)
    {
        // On the main menu with the controls panel open, this input closes only the panel and
        // leaves the menu up.
        if (ActiveScreen is MainMenuScreen && Controls.ComponentEnabled)
        {
            this.DisableComponent(Controls);
        }
        else
        {
            // Otherwise it closes the active screen only once level info exists, and never the
            // loading or dialogue screen. Dialogue is closed by DialogueEndsEvent instead.
            if (GameControl.Instance.InfoAboutCurrentLevel != null && ActiveScreen != null && !(ActiveScreen is LoadingScreen) && !(ActiveScreen is DialogueScreen))
                this.DeactivateActiveScreen();
        }
    }

    private void OnMainMenu(EventContextBase context)
    {
        // Ignored during cutscenes and while the controls panel is shown. If the main menu is
        // already active, ActivateScreen returns at once.
        if (CutscenePlaying || Controls.gameObject.activeInHierarchy)
            return;

        this.ActivateScreen(this.MainMenuScreen);
    }

    private void OnMainMenuToggle(EventContextBase context)
    {
        ToggleEventContext ctxt = context as ToggleEventContext;

        if (ctxt.Toggle)
            this.ActivateScreen(this.MainMenuScreen);
        else
            this.DeactivateScreen(this.MainMenuScreen);
    }

    private void OnUIComponentToggle(EventContextBase context)
    {
        ToggleEventContext ctxt = context as ToggleEventContext;

        // Info holds a UIComponentTypes value, cast back here. Values the switch does not handle
        // do nothing.
        if (ctxt.Toggle)
            this.EnableComponent((GUIControl.UIComponentTypes)ctxt.Info);
        else
            this.DisableComponent((GUIControl.UIComponentTypes)ctxt.Info);
    }

    private void OnHudToggleVisibility(EventContextBase context)
    {
        ToggleEventContext ctxt = context as ToggleEventContext;

        if (ctxt.Toggle)
            this.HUDComponent.Show();
        else
            this.HUDComponent.Hide();
    }

    private void OnQuestTipToggle(EventContextBase context)
    {
        ToggleEventContext ctxt = context as ToggleEventContext;

        if (ctxt.Toggle)
            this.QuestTip.Show();
        else
            this.QuestTip.Hide();
    }

    private void OnLevelLoadStarts(EventContextBase context)
    {
        // Loading info is assigned before activation, so it is in place when the screen's
        // OnScreenEnable runs.
        LoadingScreen.LoadingInfo = context as LoadingEventContext;
        this.ActivateScreen(LoadingScreen);
    }

    private void OnDialogueEnds(EventContextBase context)
    {
        this.DeactivateScreen(DialogueScreen);
        this.Notify<DialogueEndsEvent>(context);
        this.Notify<PlayerInputToggleEvent>(new ToggleEventContext(this, true));
    }

    private void OnDialogueStarts(EventContextBase context)
    {
        // The dialogue is assigned before activation for the same reason. Player input stays off
        // until OnDialogueEnds turns it back on.
        DialogueScreen.CurrentDialogue = context.Source as DialogueSystemHub;
        this.ActivateScreen(DialogueScreen);
        this.Notify<PlayerInputToggleEvent>(new ToggleEventContext(this, false));
    }

    private void OnBountyBoardClose(EventContextBase context)
    {
        // Player input is re-enabled before the close event is passed on.
        this.Notify <PlayerInputToggleEvent> (new ToggleEventContext(this, true));
        this.Notify<BountyBoardCloseEvent>(context);
    }

    private void OnBountyBoardOpen(EventContextBase context)
    {
        this.ActivateScreen(BountyBoardScreen);
    }

    private void OnCinematicEnd(EventContextBase context)
    {
        // Only components flagged Reactive are shown again.
        this.ShowAllEnabledComponents();
    }

    private void OnCinematicStart(EventContextBase context)
    {
        this.HideAllComponents();
    }

    private void OnCutsceneEnd(EventContextBase context)
    {
        CutscenePlaying = false;
    }

    private void OnCutsceneStart(EventContextBase context)
    {
        CutscenePlaying = true;
    }

    private void OnLevelEnds(EventContextBase context)
    {
        LevelEndsContext ctxt = context as LevelEndsContext;

        // With an end image, the fader is enabled first and the fade-out request goes to the
        // children with OpenEndingImage passed along as a delegate. Otherwise the request is
        // notified without it.
        if(ctxt.ShowEndImage)
        {
            this.EnableComponent(GUIControl.UIComponentTypes.TransitionFader);

            this.NotifyChildren<FadeOutRequestEvent>(new FadingEventContext(this, true, ctxt.FadeToBlackDelay, -1, null, this.OpenEndingImage, 0.5f));
        }
        else
        {
            this.Notify<FadeOutRequestEvent>(new FadingEventContext(this, true));
        }
    }

    private void OnLevelStarts(EventContextBase context)
    {
        LevelStartsContext ctxt = context as LevelStartsContext;

        // Only levels that ask for it open the main menu on load. Other starts leave the current
        // screen as it is.
        if (ctxt.OpenMainMenuOnLevelLoad)
            this.ActivateScreen(MainMenuScreen);
    }

    #endregion

    #region Scene Management Methods

    /// <summary>
    /// Passes seven input events to children. StopForwardingInputEvents removes exactly these
    /// seven.
    /// </summary>
    public void ForwardInputEvents()
    {
        //For other components to subscribe to
        this.ForwardEventToChildren<InputJumpOrContinueEvent>();
        this.ForwardEventToChildren<InputSprintStartEvent>();
        this.ForwardEventToChildren<InputDrawWeaponEvent>();
        this.ForwardEventToChildren<InputHolsterWeaponEvent>();
        this.ForwardEventToChildren<InputBloodsuckingOrBackEvent>();
        this.ForwardEventToChildren<InputReloadEvent>();
        this.ForwardEventToChildren<InputShootStartEvent>();
    }

    public void StopForwardingInputEvents()
    {
        this.StopForwardingEventToChildren<InputJumpOrContinueEvent>();
        this.StopForwardingEventToChildren<InputSprintStartEvent>();
        this.StopForwardingEventToChildren<InputDrawWeaponEvent>();
        this.StopForwardingEventToChildren<InputHolsterWeaponEvent>();
        this.StopForwardingEventToChildren<InputBloodsuckingOrBackEvent>();
        this.StopForwardingEventToChildren<InputReloadEvent>();
        this.StopForwardingEventToChildren<InputShootStartEvent>();
    }

    public void EnumerateScreens()
    {
        // GetComponentsInChildren without includeInactive skips inactive objects, so a screen must
        // be active when this runs to be found.
        ScreenBase[] array = this.gameObject.GetComponentsInChildren<ScreenBase>();

        for (int i = 0; i < array.Length; i++)
        {
            // Each screen gets a back reference to this hub. Screens that do not need
            // initialisation are hidden right away.
            array[i].GUIManager = this;

            if (!array[i].NeedsInit)
                array[i].gameObject.SetActive(false);
        }
    }

    public void ActivateScreen(ScreenBase screen)
    {
        // Reopening the active screen does nothing, so its OnScreenEnable does not run twice in a
        // row.
        if (screen == this.ActiveScreen)
            return;

        if (screen.HideComponentsWhileActive)
        {
            this.HideAllComponents();
        }

        if (ActiveScreen != null)
        {
            // The current screen decides through OnInterupt whether it comes back later. Either
            // way, it is disabled before the new one is enabled.
            if (ActiveScreen.OnInterupt())
                InteruptedScreens.Push(ActiveScreen);

            ActiveScreen.OnScreenDisable();
        }

        // ActiveScreen is updated only after OnScreenEnable, so during that call it still refers
        // to the previous, already disabled screen.
        screen.OnScreenEnable();

        ActiveScreen = screen;
        this.SetGameViewMode();
        this.Notify<ScreenChangesEvent>(new ScreenChangeEventContext(this, ActiveScreen));
    }

    public void DeactivateScreen(ScreenBase screen)
    {
        if (screen == ActiveScreen)
            this.DeactivateActiveScreen();
    }

    public void DeactivateActiveScreen()
    {
        ScreenBase deactivatedScreen = ActiveScreen;
        // ActiveScreen is cleared before OnScreenDisable runs. Anything the screen triggers while
        // closing, such as a nested DeactivateScreen for the same screen, finds no active screen
        // and does nothing.
        ActiveScreen = null;

        deactivatedScreen.OnScreenDisable();

        // A stacked screen is resumed with OnResume rather than OnScreenEnable, and components are
        // left as they are. For example, if the bounty board allowed interruption when the main
        // menu opened over it, closing the menu resumes the board.
        if (InteruptedScreens.Count > 0)
        {
            ActiveScreen = InteruptedScreens.Pop();
            ActiveScreen.OnResume();
            this.Notify<ScreenChangesEvent>(new ScreenChangeEventContext(this, ActiveScreen));
        }
        else
        {
            this.ShowAllEnabledComponents();
            // Here ActiveScreen is null, so the event reports that no screen is open.
            this.Notify<ScreenChangesEvent>(new ScreenChangeEventContext(this, ActiveScreen));
        }

        this.SetGameViewMode();
    }

    public void EnumerateUIComponents()
    {
        UIComponentBase[] array = this.gameObject.GetComponentsInChildren<UIComponentBase>();

        for (int i = 0; i < array.Length; i++)
        {
            // Components marked IDoNotEnumerate stay out of the list and keep whatever state they
            // had.
            if (array[i] is IDoNotEnumerate)
            {

                continue;
            }

            UIComponents.Add(array[i]);

            // Components not enabled on awake have their game object deactivated until they are
            // enabled.
            if (array[i].EnabledOnAwake)
            {
                array[i].OnComponentEnable();
            }
            else
            {
                array[i].gameObject.SetActive(false);
            }
        }
    }


    public void HideAllComponents()
    {
        for (int i = 0; i < UIComponents.Count; i++)
        {
            UIComponents[i].Hide();
        }
    }

    public void ShowAllEnabledComponents()
    {
        for (int i = 0; i < UIComponents.Count; i++)
        {
            // Only Reactive components are shown. HideAllComponents above hides every listed one
            // regardless.
            if (UIComponents[i].Reactive)
            {
                UIComponents[i].Show();
            }
        }
    }


    public void EnableComponent(UIComponentBase component)
    {
        // Guarded so that repeated enable requests run OnComponentEnable once until the component
        // is disabled again.
        if (!component.ComponentEnabled)
            component.OnComponentEnable();
    }

    public void DisableComponent(UIComponentBase component)
    {
        if (component.ComponentEnabled)
            component.OnComponentDisable();
    }


    public void EnableComponent(GUIControl.UIComponentTypes type)
    {
        // SkillUI has no entry in UIComponentTypes, so it can be enabled only through the overload
        // that takes a component.
        switch (type)
        {
            case UIComponentTypes.EndingImage:
                this.EnableComponent(this.EndImage);
                break;
            case UIComponentTypes.HUD:
                this.EnableComponent(this.HUDComponent);
                break;
            case UIComponentTypes.QuestTip:
                this.EnableComponent(this.QuestTip);
                break;
            case UIComponentTypes.TransitionFader:
                this.EnableComponent(this.FaderComponent);
                break;
            case UIComponentTypes.Controls:
                this.EnableComponent(this.Controls);
                break;
            case UIComponentTypes.TurnBasedControl:
                this.EnableComponent(this.TurnBasedControl);
                break;
            case UIComponentTypes.BattleArenaHUD:
                this.EnableComponent(this.BattleArenaHud);
                break;
        }
    }

    public void DisableComponent(GUIControl.UIComponentTypes type)
    {
        switch (type)
        {
            case UIComponentTypes.EndingImage:
                this.DisableComponent(this.EndImage);
                break;
            case UIComponentTypes.HUD:
                this.DisableComponent(this.HUDComponent);
                break;
            case UIComponentTypes.QuestTip:
                this.DisableComponent(this.QuestTip);
                break;
            case UIComponentTypes.TransitionFader:
                this.DisableComponent(this.FaderComponent);
                break;
            case UIComponentTypes.Controls:
                this.DisableComponent(this.Controls);
                break;
            case UIComponentTypes.TurnBasedControl:
                this.DisableComponent(this.TurnBasedControl);
                break;
            case UIComponentTypes.BattleArenaHUD:
                this.DisableComponent(this.BattleArenaHud);
                break;
        }
    }

    #endregion

    #region Other Methods

    public void SetGameViewMode()
    {
        // Screens other than the four matched below leave ViewMode unchanged. Each matching case
        // assigns ViewMode and so raises GameViewChangeEvent, even if the mode is the same.
        if (this.ActiveScreen == null)
        {
            if (InBattle)
            {
                this.ViewMode = GameViewMode.BattleArena;
            }
            else
            {
                this.ViewMode = GameViewMode.InGameFree;
            }
        }
        else if (this.ActiveScreen is MainMenuScreen)
        {
            this.ViewMode = GameViewMode.MainMenu;
        }
        else if (this.ActiveScreen is LoadingScreen)
        {
            this.ViewMode = GameViewMode.LoadingScreen;
        }
        else if (this.ActiveScreen is BountyBoardScreen)
        {
            this.ViewMode = GameViewMode.BountyBoard;
        }
        else if (this.ActiveScreen is DialogueScreen)
        {
            this.ViewMode = GameViewMode.Dialogue;
        }
    }

    public void OpenEndingImage()
    {
        // The closing time is set to 6.0 before OnComponentEnable runs, which calls the component
        // directly without the ComponentEnabled check.
        this.EndImage.TimeBeforeClosing = 6.0f;
        this.EndImage.OnComponentEnable();
    }

    #endregion
}
