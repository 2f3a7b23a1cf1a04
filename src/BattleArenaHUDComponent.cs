/*
 * Drives the battle arena HUD prompts: the hold-to-end-turn radial, the confirm and cancel key
 * hints, the reinforcement turn counter and the enemy action banner. Everything reacts to bus
 * events subscribed in SubscribeForEvents. The arena state recorded by OnArenaStateChange selects
 * which hints SetTexts writes, and Visible keeps the controls from being toggled twice. On enable
 * the controls stay hidden while the entry animation plays; EntryAnimationShow then raises
 * EntryTextDisappearedEvent, which this same component handles to reveal the controls. Holding the
 * end-turn input runs HoldPassButton, which fills the radial and raises EndTurnPressedEvent once
 * the hold has lasted HoldDuration.
 */
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BattleArenaHUDComponent : UIComponentBase
{

    /// <summary>
    /// Each prompt icon comes as a controller and keyboard pair. Whenever a hint is written, the
    /// member of the pair is picked from InputManager.Instance.ControllerConnected or from the
    /// connection event.
    /// </summary>
    public Sprite OpenMenuButtonController;
    public Sprite OpenMenuButtonKeyboard;

    public Sprite ConfirmActionButtonController;
    public Sprite ConfirmActionButtonKeyboard;

    public Sprite ConfirmMoveButtonController;
    public Sprite ConfirmMoveButtonKeyboard;

    public Sprite NextTurnButtonController;
    public Sprite NextTurnButtonKeyboard;

    public Sprite CancelButtonController;
    public Sprite CancelButtonKeyboard;

    //Turn Stuff
    public Text TurnsLeftText;
    /// <summary>
    /// Parent of the reinforcement counter; it is hidden whenever the turns-to-reinforcements value
    /// is negative.
    /// </summary>
    public RectTransform TurnCounterParent;
    /// <summary>
    /// Radial image filled from 0 to 1 while the end-turn input is held; it is reset to 0 when the
    /// hold stops or the controls are shown.
    /// </summary>
    public Image RadialNextTurn;
    public Image NextTurnKey;
    public Text NextTurnText;

    /// <summary>
    /// Seconds the end-turn input must be held. HoldPassButton advances by 1 / HoldDuration per
    /// second, so 0 gives an infinite step that completes on the fixed update after the press, and
    /// a negative value never completes.
    /// </summary>
    public float HoldDuration = 1f;

    public Image ConfirmKey;
    public Text ConfirmText;

    public Image CancelKey;
    public Text CancelText;

    public SkeletonGraphic EntryAnimation;
    public string EntryAnimationName;

    /// <summary>
    /// Must be assigned before OnComponentEnable runs, because that method reads the reinforcement
    /// schedule from it.
    /// </summary>
    [HideInInspector]
    public BattleSystemHub CurrentBattle;
    
    /// <summary>
    /// Turn number handed to GetNextReinforcements. It is reset to 0 on enable and when the entry
    /// text disappears, and it is updated from each TurnEndsEvent.
    /// </summary>
    private int TurnCount;
    /// <summary>
    /// Set while the end-turn input is held; HoldPassButton polls it on each fixed step and stops
    /// when it turns false.
    /// </summary>
    private bool PassButtonDown;
    /// <summary>
    /// Running hold coroutine, or null once it finishes; a new press stops the old one so only one
    /// fill runs at a time.
    /// </summary>
    Coroutine HoldDownCoroutine;
    /// <summary>
    /// Running enemy banner coroutine, or null once the banner has hidden itself.
    /// </summary>
    Coroutine EnemyActionNameCoroutine;

    public Image EnemyActionIndicator;
    public Text EnemyActionName;

    /// <summary>
    /// Latest action from ActionChangedEvent; it is cleared to None when the enemy turn hides the
    /// controls.
    /// </summary>
    TurnBasedControlComponent.ActionType CurrentAction;
    BattleArenaInputController.BattleArenaGUIState ArenaState;
    /// <summary>
    /// Mirrors the last SetControlsVisible argument, so state changes only toggle the controls when
    /// visibility actually changes.
    /// </summary>
    bool Visible;

    protected override void SubscribeForEvents()
    {

        base.SubscribeForEvents();
        Subscribe<InputControllerConnectionChangesEvent>(OnControllerChange);
        Subscribe<EnemyActionInitializedEvent>(EnemyActionStart);
        Subscribe<ActionChangedEvent>(OnActionChange);
        Subscribe<ActionCancelEvent>(OnActionCancel);
        Subscribe<InputEndTurnEvent>(OnInputEndTurn);
        Subscribe<TurnEndsEvent>(OnTurnEnd);
        Subscribe<BattleArenaStateChangeEvent>(OnArenaStateChange);
        Subscribe<EntryTextDisappearedEvent>(OnEntryTextDisappear);

    }

    /// <summary>
    /// Raised by this component's own EntryAnimationShow; only then do the controls appear, with
    /// hints matching the current arena state.
    /// </summary>
    private void OnEntryTextDisappear(EventContextBase context)
    {
        SetControlsVisible(true);
        TurnCount = 0;
        SetTexts();
    }

    /// <summary>
    /// The enemy turn hides the controls if they are shown. Any state declared after EnemyTurn in
    /// the enum shows them and rewrites the hints. States declared before EnemyTurn only record the
    /// new state.
    /// </summary>
    private void OnArenaStateChange(EventContextBase context)
    {
        var ctx = (BattleArenaStateChangeEventContext)context;
        ArenaState = ctx.Current;

        if (ArenaState == BattleArenaInputController.BattleArenaGUIState.EnemyTurn)
        {
            if (Visible)
            {
                CurrentAction = TurnBasedControlComponent.ActionType.None;
                SetControlsVisible(false);
            }
        }
        else if (ArenaState > BattleArenaInputController.BattleArenaGUIState.EnemyTurn)
        {
            if (!Visible)
            {
                SetControlsVisible(true);
            }
            SetTexts();
        }


    }

    /// <summary>
    /// Cancelling an action returns the hints to the open-menu prompt.
    /// </summary>
    private void OnActionCancel(EventContextBase context)
    {
        CloseRadialMenu();
    }

    private void OnActionChange(EventContextBase context)
    {
        var ctx = (ActionChangedEventContext)context;
        CurrentAction = ctx.NewAction;
    }

    /// <summary>
    /// A press restarts the hold from zero. A release only clears PassButtonDown, and the running
    /// coroutine resets the radial on its next fixed step.
    /// </summary>
    private void OnInputEndTurn(EventContextBase context)
    {
        var ctx = (InputHoldButtonEventContext)context;
        if (ctx.IsDown)
        {
            if(HoldDownCoroutine != null)
            {
                StopCoroutine(HoldDownCoroutine);
            }
            PassButtonDown = true;
            HoldDownCoroutine = StartCoroutine(HoldPassButton());
        }
        else
        {
            PassButtonDown = false;
        }
    }

    /// <summary>
    /// A new enemy action stops any banner still showing, so the fade starts over with the new
    /// name.
    /// </summary>
    void EnemyActionStart(EventContextBase context)
    {
        var ctx = (EnemyActionEventContext)context;
        if(EnemyActionNameCoroutine != null)
        {
            StopCoroutine(EnemyActionNameCoroutine);
        }
        EnemyActionNameCoroutine = StartCoroutine(ShowName(ctx.ActionName));
    }

    /// <summary>
    /// A negative TurnsTillNextReinforcements hides the counter, and it is not shown again here,
    /// only by the next OnComponentEnable; a value of 3 writes "3 TURNS".
    /// </summary>
    void OnTurnEnd(EventContextBase context)
    {
        var ctx = (TurnsLeftEventContext)context;
        TurnCount = ctx.TurnCount;
        if (ctx.TurnsTillNextReinforcements >= 0)
        {
            TurnsLeftText.text = ctx.TurnsTillNextReinforcements.ToString() + " TURNS";
        }
        else
        {
            TurnCounterParent.gameObject.SetActive(false);
            return;
        }
    }

    /// <summary>
    /// Swaps the next-turn and confirm icons when a controller connects or disconnects. The confirm
    /// icon becomes the open-menu one whatever the arena state is, and the cancel icon is left as
    /// it was.
    /// </summary>
    void OnControllerChange(EventContextBase context)
    {
        var ctx = (InputControllerConnectionChangesContext)context;

        if (ctx.IsControllerConnected)
        {
            NextTurnKey.sprite = NextTurnButtonController;
            ConfirmKey.sprite = OpenMenuButtonController;
        }
        else
        {
            NextTurnKey.sprite = NextTurnButtonKeyboard;
            ConfirmKey.sprite = OpenMenuButtonKeyboard;
        }
    }

    /// <summary>
    /// Hints shown while the action menu is open: a confirm prompt plus a Close prompt whose parent
    /// object is re-enabled.
    /// </summary>
    public void OpenRadialMenu()
    {
        ConfirmKey.sprite = InputManager.Instance.ControllerConnected ? ConfirmActionButtonController : ConfirmActionButtonKeyboard;
        ConfirmText.text = "Confirm";

        CancelKey.transform.parent.gameObject.SetActive(true);
        CancelKey.sprite = InputManager.Instance.ControllerConnected ? CancelButtonController : CancelButtonKeyboard;
        CancelText.text = "Close";
    }
    /// <summary>
    /// Returns to the open-menu hint and hides the cancel prompt's parent object.
    /// </summary>
    public void CloseRadialMenu()
    {
        ConfirmKey.sprite = InputManager.Instance.ControllerConnected ? OpenMenuButtonController : OpenMenuButtonKeyboard;
        ConfirmText.text = "Open action menu";

        CancelKey.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Toggles the key and text objects themselves. The cancel prompt's parent is handled
    /// separately by SetTexts and the menu methods, so both must be active for the cancel prompt to
    /// appear.
    /// </summary>
    public void SetControlsVisible(bool enable)
    {
        Visible = enable;
        RadialNextTurn.gameObject.SetActive(enable);
        NextTurnKey.gameObject.SetActive(enable);
        ConfirmKey.gameObject.SetActive(enable);
        ConfirmText.gameObject.SetActive(enable);

        CancelKey.gameObject.SetActive(enable);
        CancelText.gameObject.SetActive(enable);

        NextTurnText.gameObject.SetActive(enable);

        if (enable)
        {
            RadialNextTurn.fillAmount = 0f;
        }
    }

    /// <summary>
    /// Writes the confirm and cancel hints for ArenaState, picking controller or keyboard icons at
    /// call time. SkillSelected and states without a case leave the current hints untouched.
    /// </summary>
    public void SetTexts()
    {
        switch (ArenaState)
        {

            case BattleArenaInputController.BattleArenaGUIState.NoActionSelected:
                
                ConfirmKey.sprite = InputManager.Instance.ControllerConnected ? OpenMenuButtonController : OpenMenuButtonKeyboard;
                ConfirmText.text = "Open action menu";

                CancelKey.transform.parent.gameObject.SetActive(false);
                break;

            case BattleArenaInputController.BattleArenaGUIState.MoveSelected:

                ConfirmKey.sprite = InputManager.Instance.ControllerConnected ? ConfirmMoveButtonController : ConfirmMoveButtonKeyboard;
                ConfirmText.text = "Confirm destination";

                CancelKey.transform.parent.gameObject.SetActive(true);
                CancelKey.sprite = InputManager.Instance.ControllerConnected ? CancelButtonController : CancelButtonKeyboard;
                CancelText.text = "Cancel action";
                break;

            case BattleArenaInputController.BattleArenaGUIState.HealSelected:

                ConfirmKey.sprite = InputManager.Instance.ControllerConnected ? ConfirmActionButtonController : ConfirmActionButtonKeyboard;
                ConfirmText.text = "Confirm heal";

                CancelKey.transform.parent.gameObject.SetActive(true);
                CancelKey.sprite = InputManager.Instance.ControllerConnected ? CancelButtonController : CancelButtonKeyboard;
                CancelText.text = "Cancel action";
                break;

            case BattleArenaInputController.BattleArenaGUIState.ShootSelected:

                ConfirmKey.sprite = InputManager.Instance.ControllerConnected ? ConfirmActionButtonController : ConfirmActionButtonKeyboard;
                ConfirmText.text = "Shoot";

                CancelKey.transform.parent.gameObject.SetActive(true);
                CancelKey.sprite = InputManager.Instance.ControllerConnected ? CancelButtonController : CancelButtonKeyboard;
                CancelText.text = "Cancel action";
                break;

            case BattleArenaInputController.BattleArenaGUIState.ReloadSelected:

                ConfirmKey.sprite = InputManager.Instance.ControllerConnected ? ConfirmActionButtonController : ConfirmActionButtonKeyboard;
                ConfirmText.text = "Confirm reload";

                CancelKey.transform.parent.gameObject.SetActive(true);
                CancelKey.sprite = InputManager.Instance.ControllerConnected ? CancelButtonController : CancelButtonKeyboard;
                CancelText.text = "Cancel action";
                break;

            case BattleArenaInputController.BattleArenaGUIState.DynamiteSelected:

                ConfirmKey.sprite = InputManager.Instance.ControllerConnected ? ConfirmActionButtonController : ConfirmActionButtonKeyboard;
                ConfirmText.text = "Throw dynamite";

                CancelKey.transform.parent.gameObject.SetActive(true);
                CancelKey.sprite = InputManager.Instance.ControllerConnected ? CancelButtonController : CancelButtonKeyboard;
                CancelText.text = "Cancel action";
                break;

            case BattleArenaInputController.BattleArenaGUIState.SkillSelected:
                break;
        }
    }

    /// <summary>
    /// Hides the enemy banner and the controls, and resets the radial and icons. It then sets up
    /// the counter from the battle's schedule before starting the entry animation.
    /// </summary>
    public override void OnComponentEnable()
    {
        EnemyActionIndicator.gameObject.SetActive(false);
        base.OnComponentEnable();
        SetControlsVisible(false);
        

        RadialNextTurn.fillAmount = 0f;

        if (InputManager.Instance.ControllerConnected)
        {
            NextTurnKey.sprite = NextTurnButtonController;
            ConfirmKey.sprite = OpenMenuButtonController;
        }
        else
        {
            NextTurnKey.sprite = NextTurnButtonKeyboard;
            ConfirmKey.sprite = OpenMenuButtonKeyboard;
        }


        // A new battle starts counting turns from 0.
        TurnCount = 0;
        // A negative result hides the counter; otherwise a result of 5, for example, shows "5
        // TURNS".
        int turns = CurrentBattle.GetNextReinforcements(TurnCount);
        if (turns >= 0)
        {
            TurnCounterParent.gameObject.SetActive(true);
            TurnsLeftText.text = turns.ToString() + " TURNS";
        }
        else
        {
            TurnCounterParent.gameObject.SetActive(false);
        }

        this.Show();
        StartCoroutine(EntryAnimationShow());
    }

    /// <summary>
    /// With HoldDuration 1 and a fixed step of 0.02 s, phase grows by 0.02 per iteration, so the
    /// event fires after about 50 fixed steps. Either way out, release or completion, resets the
    /// radial to 0 and clears HoldDownCoroutine.
    /// </summary>
    public IEnumerator HoldPassButton()
    {
        var phase = 0f;
        var step = 1f / HoldDuration;

        while (PassButtonDown)
        {
            // Checked before filling, so the event fires at most once per hold and the loop then
            // ends.
            if (phase >= 1f)
            {
                RadialNextTurn.fillAmount = 1f;
                this.Notify<EndTurnPressedEvent>(new EventContextBase(this));
                break;
            }

            RadialNextTurn.fillAmount = phase;
            phase += step * Timeline.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }

        RadialNextTurn.fillAmount = 0f;
        HoldDownCoroutine = null;
    }

    /// <summary>
    /// Fades the banner in over 0.4 s while growing it from scale 0.9 to 1.0 (0.9 + 0.4 / 4). It
    /// then holds the banner for 2.5 s and hides it.
    /// </summary>
    public IEnumerator ShowName(string name)
    {


        // Starts fully transparent, so a restarted banner does not flash at the previous alpha.
        Color c = Color.white;
        c.a = 0f;
        EnemyActionIndicator.color = c;
        EnemyActionName.color = c;

        EnemyActionName.text = name.ToUpper();
        EnemyActionIndicator.gameObject.SetActive(true);
        float time = 0f;
        float challengeTime = 0.4f;

        while (time < challengeTime)
        {
            yield return new WaitForFixedUpdate();
            time += Timeline.fixedDeltaTime;
            c.a = time / challengeTime;

            EnemyActionIndicator.color = c;
            EnemyActionName.color = c;

            var scaleOffset = 0.9f + time / 4f;

            EnemyActionIndicator.rectTransform.localScale = new Vector3(scaleOffset, scaleOffset, 1f);
        }

        yield return Timeline.WaitForSeconds(2.5f);


        EnemyActionIndicator.gameObject.SetActive(false);
        EnemyActionNameCoroutine = null;
    }

    /// <summary>
    /// Plays the entry animation once on track 0, waits 2 s, raises EntryTextDisappearedEvent and
    /// hides the skeleton.
    /// </summary>
    public IEnumerator EntryAnimationShow()
    {
        EntryAnimation.gameObject.SetActive(true);
        EntryAnimation.AnimationState.SetAnimation(0, EntryAnimationName, false);
        yield return Timeline.WaitForSeconds(2f);

        Notify<EntryTextDisappearedEvent>(new EventContextBase(this));

        EntryAnimation.gameObject.SetActive(false);
    }
}
