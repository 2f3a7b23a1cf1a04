/*
 * Runs the radial action wheel for the current turn-based actor. Show asks the actor which actions
 * it may take and can afford, and lays the shown icons out clockwise from the top in equal
 * segments. It then starts a coroutine that turns the stick direction into a selected segment,
 * moving the handle, highlight, blood stain and texts with it. Confirming sends the event for the
 * chosen action, records it as ActiveAction with an ActionChangedEvent, and hides the wheel, while
 * confirmation and cancellation events from elsewhere reset ActiveAction to None. Most input
 * subscriptions are made only once the entry text has disappeared, and they are removed again when
 * a respawn starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TurnBasedControlComponent : UIComponentBase
{
    /// <summary>
    /// One wheel slot as set up in the inspector. Shown decides whether it takes a segment, Enabled
    /// decides whether it can be chosen and which sprite it shows, and Damage doubles as the blood
    /// cost for skill slots.
    /// </summary>
    [System.Serializable]
    public class WheelMenuOptions
    {
        public Image Background;
        public string TitleText;
        public string DescriptionText;
        public int Damage;
        public bool Enabled;
        public bool IsPaired;
        public int APNeeded; //Unused
        public Sprite EnabledSprite;
        public Sprite DisabledSprite;
        public ActionType Action;
        public bool Shown = true;
    }

    /// <summary>
    /// Each value is a single bit, so icons can be tested against the bitmask returned by
    /// GetAllowedActions. None is 0 and matches no mask.
    /// </summary>
    public enum ActionType
    {
        Move = 1,
		Shoot = 2,
        Heal = 4,
        Dynamite = 8,
        Skill1 = 32,
        Skill2 = 64,
        Skill3 = 128,
        Skill4 = 256,
        Reload = 16,
        None = 0,
        Melee = 512,
        Bloodsuck = 1024,
        PassiveSkill = 2048,
        InteractObject = 4096,
        SecondaryShoot = 8192,
        // The weapon actions as one mask entry (PlayerActor.GetAllowedActions): shoot and reload.
        Aim = Shoot | Reload,
    }

    public List<WheelMenuOptions> ActionIcons;
    public Image BloodStain;
    public Transform Handle;
    public float SelectionAngle;
    /// <summary>
    /// True between Show and Hide. The stick tracking loop and confirmation act only while it is
    /// set.
    /// </summary>
    public bool Opened;

    /// <summary>
    /// Confirm and cancel events reset this to None, and OnDrawWeapon acts only while it is None.
    /// </summary>
    public ActionType ActiveAction = 0;

    public Image HighlightImage;
    public RectTransform Highlight;

    public RectTransform TextParent;
    public Text TitleText;
    public Text DescriptionText;
    public Text DamageText;

    [HideInInspector]
    public PlayerActor CurrentActor;
    
    /// <summary>
    /// Index into ActionIcons of the selected icon, counting hidden icons too.
    /// </summary>
    private int SelectedInList = 0;
    /// <summary>
    /// Position of the selection among shown icons only, which is the wheel segment. A value of -1
    /// forces the next SetSelectedIcon call to refresh.
    /// </summary>
    private int RelativeSelected = -1;

    /// <summary>
    /// Written by radial menu position events and the axis handlers. The tracking coroutine reads
    /// it on every fixed step.
    /// </summary>
    private Vector2 StickDirection = Vector2.zero;
    
    public AspectPerservingScaler Scaler;

    /// <summary>
    /// Degrees per shown icon, equal to 360 divided by EnabledActions and recomputed on every Show.
    /// </summary>
    private float SegmentAngleExtent = 0f;
    private int EnabledActions = 0;

    /// <summary>
    /// These handles are kept so a new selection can stop the previous animation before starting
    /// its own.
    /// </summary>
    private Coroutine IconScaleCoroutine;
    private Coroutine HighlightCoroutine;
    private Coroutine ControllerInputCoroutine;
    
    public override void Start()
    {
        base.Start();
        PositionItems();
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        this.Subscribe<EntryTextDisappearedEvent>(OnEntryTextDisappear, false);
        
    }
   
    private void OnEntryTextDisappear(EventContextBase context)
    {
        // Wheel input is wired up only after the entry text has disappeared, so the menu ignores
        // that input until then.
        this.Subscribe<RadialMenuPositionEvent>(OnRadialMenuPositionChange, false);
        this.Subscribe<InputControllerConnectionChangesEvent>(OnControllerConnect, false);

        this.Subscribe<InputSelectActionEvent>(OnConfirmAction, false);
        this.Subscribe<ActionCancelEvent>(OnActionCancel, false);
        this.Subscribe<InputDrawWeaponEvent>(OnDrawWeapon, false);

        this.Subscribe<RespawnStartsEvent>(OnLeaveBattleArena, false);

        this.Subscribe<ActionConfirmedEvent>(OnActionConfirm, false);
    }

    private void OnLeaveBattleArena(EventContextBase context)
    {
        this.Unsubscribe<RadialMenuPositionEvent>(OnRadialMenuPositionChange, false);
        this.Unsubscribe<InputControllerConnectionChangesEvent>(OnControllerConnect, false);

        this.Unsubscribe<InputSelectActionEvent>(OnConfirmAction, false);
        this.Unsubscribe<ActionCancelEvent>(OnActionCancel, false);

        this.Unsubscribe<RespawnStartsEvent>(OnLeaveBattleArena, false);

        this.Unsubscribe<ActionConfirmedEvent>(OnActionConfirm, false);
    }

    private void OnActionConfirm(EventContextBase context)
    {
        ActiveAction = ActionType.None;
    }

    private void OnDrawWeapon(EventContextBase context)
    {
        // Drawing the weapon is a shortcut to aiming. It works only while no action is active and
        // the arena is waiting for a choice.
        if(ActiveAction == ActionType.None && BattleArenaInputController.Instance.ArenaState == BattleArenaInputController.BattleArenaGUIState.NoActionSelected)
        {
            // The actor comes from the arena's actor manager rather than from CurrentActor, and
            // only its Shoot bit is checked.
            int allowedActions = BattleArenaInputController.Instance.CurrentBattleArena.ActorManager.CurrentActor.GetAllowedActions();

            if ((allowedActions & (int)ActionType.Shoot) > 0)
            {
                this.Notify<ActionAimEvent>(new EventContextBase(this), false);

                ActionType prev = ActiveAction;
                // Drawing the weapon always makes shooting the new action.
                ActiveAction = ActionType.Shoot;
                this.Notify<ActionChangedEvent>(new ActionChangedEventContext(this, ActiveAction, prev, null), false);
            }
        }
    }

    private void OnRadialMenuPositionChange(EventContextBase context)
    {
        RadialMenuPositionEventContext rpContext = context as RadialMenuPositionEventContext;

        StickDirection = rpContext.RadialPosition;
    }

    private void OnHorizontal(EventContextBase context)
    {
        if (Opened && InputManager.Instance.ControllerConnected)
        {
            InputEventContext inputContext = context as InputEventContext;
            StickDirection.x = inputContext.FloatValue;
        }
    }

    private void OnVertical(EventContextBase context)
    {
        if (Opened && InputManager.Instance.ControllerConnected)
        {
            InputEventContext inputContext = context as InputEventContext;
            StickDirection.y = inputContext.FloatValue;
        }
    }

    private void OnControllerConnect(EventContextBase context)
    {
        if (Opened)
        {
            InputControllerConnectionChangesContext inputContext = context as InputControllerConnectionChangesContext;
        }
    }
    
    private void OnActionCancel(EventContextBase context)
    {
        ActiveAction = ActionType.None;
    }

    private void OnConfirmAction(EventContextBase context)
    {
        // Nothing happens while the wheel is closed, or while the selected icon is shown but not
        // affordable.
        if (Opened && ActionIcons[SelectedInList].Enabled)
        {
            // Actions with no case here, such as InteractObject, send no action event but are
            // still recorded as ActiveAction below.
            switch (ActionIcons[SelectedInList].Action)
            {
                case ActionType.Move:
                    this.Notify<ActionMoveEvent>(new EventContextBase(this), false);
                    break;
                case ActionType.Shoot:
					this.Notify<ActionAimEvent>(new EventContextBase(this), false);
                    break;
                case ActionType.Reload:
                    this.Notify<ActionReloadEvent>(new EventContextBase(this), false);
                    break;
                case ActionType.Melee:
                    this.Notify<ActionMeleeEvent>(new EventContextBase(this), false);
                    break;
                case ActionType.Bloodsuck:
                    this.Notify<ActionBloodsuckEvent>(new EventContextBase(this), false);
                    break;
                case ActionType.Dynamite:
                    this.Notify<ActionDynamiteEvent>(new EventContextBase(this), false);
                    break;
                case ActionType.Heal:
                    this.Notify<ActionHealEvent>(new EventContextBase(this), false);
                    break;
                case ActionType.Skill1:
                    this.Notify<ActionSkillEvent>(new ActionSkillEventContext(this, ActionType.Skill1), false);
                    break;
                case ActionType.Skill2:
                    this.Notify<ActionSkillEvent>(new ActionSkillEventContext(this, ActionType.Skill2), false);
                    break;
                case ActionType.Skill3:
                    this.Notify<ActionSkillEvent>(new ActionSkillEventContext(this, ActionType.Skill3), false);
                    break;
                case ActionType.Skill4:
                    this.Notify<ActionSkillEvent>(new ActionSkillEventContext(this, ActionType.Skill4), false);
                    break;
            }

            // The change is broadcast with the previous action after the action's own event, and
            // then the wheel closes.
            ActionType prev = ActiveAction;
            ActiveAction = ActionIcons[SelectedInList].Action;
            this.Notify<ActionChangedEvent>(new ActionChangedEventContext(this, ActiveAction, prev, null), false);
            Hide();
        }
    }
    
    private void OnMousePosChange(EventContextBase context)
    {
        InputMousePositionEventContext mpContext = context as InputMousePositionEventContext;

        
        if (Opened)
        {
            Vector2 screenCenter = new Vector2(Screen.width/2f, Screen.height/2f);

            float halfAng = SegmentAngleExtent / 2f;
            Vector2 dir = mpContext.MousePosition - screenCenter;
            // Vector2.Angle is unsigned (0 to 180), so the next line makes it a clockwise angle
            // from up using the sign of x. It then adds half a segment so each segment is centred
            // on its icon.
            float ang = Vector2.Angle(Vector2.up, dir.normalized);

            //Left and right
            ang = dir.x > 0f ? ang + halfAng : 360f - ang + halfAng;
            ang %= 360f;
            SetPointAngle(ang);
            // Taking off the half-segment offset points the handle along the raw direction. The
            // minus sign makes it turn clockwise.
            Handle.rotation = Quaternion.Euler(0f, 0f, -(ang - halfAng));
        }
    }
    
    public override void Show()
    {
        // SetEnabledOptions must run first, because PositionItems relies on the Shown and Enabled
        // flags and on SegmentAngleExtent, which it sets.
        SetEnabledOptions();
        PositionItems();

        // The selection starts on the first shown icon. If no icon is shown, SelectedInList keeps
        // its last value.
        for (int i = 0; i < ActionIcons.Count; i++)
        {
            if (ActionIcons[i].Shown)
            {
                SelectedInList = i;
                break;
            }
        }

        // Setting -1 guarantees that SetSelectedIcon(0) below sees a change and restarts the
        // highlight and icon animations.
        RelativeSelected = -1;
        // base.Show activates the GameObject when the component is enabled, and Unity needs the
        // object active before StartCoroutine can run the coroutines below.
        base.Show();
        Opened = true;
        SetSelectedIcon(0);

        StickDirection = Vector2.zero;

        ControllerInputCoroutine = StartCoroutine(ControllerStickTracking());
    }

    public override void Hide()
    {
        base.Hide();
        Opened = false;
    }

    private void SetPointAngle(float ang)
    {
        // Example with 4 shown icons (90° segments): ang 200 gives floor(200 / 90) = 2, which is
        // the third shown icon.
        int relativeSelection = Mathf.FloorToInt(ang / SegmentAngleExtent);
        if(relativeSelection != RelativeSelected)
        {
            //Action icons have different orders, so we need to find where in the regular
            //actionicons list we are located. If we have a skill but no skill before it 
            //when using the controller wheelmenu. We are still in the position 
            //where the skill should have been, but because it is not toggled, we cant 
            //drop though to the enabled skill.
            int rel = relativeSelection;
            // Walks the list and skips hidden icons to turn the segment number into a list index.
            // With Shown = [yes, no, yes, yes], segment 1 lands on index 2.
            for (int i = 0; i < ActionIcons.Count; i++)
            {
                if (!ActionIcons[i].Shown)
                    continue;

                if(relativeSelection == 0)
                {
                    SelectedInList = i;
                    break;
                }
                
                relativeSelection--;
            }

            SetSelectedIcon(rel);
        }
    }

    private void SetEnabledOptions()
    {
        // Shown follows the actor's allowed mask and Enabled follows CanDoAction, so an icon can
        // be shown yet greyed out.
        int allowedActions = CurrentActor.GetAllowedActions();
        SkillBase[] skills = CurrentActor.GetSkills();
        
        EnabledActions = 0;
        for (int i = 0; i < ActionIcons.Count; i++)
        {
            bool enabled = (allowedActions & (int)ActionIcons[i].Action) > 0;
            ActionIcons[i].Shown = enabled;
            ActionIcons[i].Enabled = CurrentActor.CanDoAction(ActionIcons[i].Action);

            if (enabled)
            {
                EnabledActions++;
            }

            switch (ActionIcons[i].Action)
            {
                case ActionType.Skill1:
                case ActionType.Skill2:
                case ActionType.Skill3:
                case ActionType.Skill4:
                    SkillBase skill = null;
                    for (int k = 0; k < skills.Length; k++)
                    {
                        // Skills are matched to wheel slots when SkillID equals the slot's action.
                        // If none matches, the slot keeps its inspector sprites and texts.
                        if(skills[k].SkillID == ActionIcons[i].Action)
                        {
                            skill = skills[k];
                            break;
                        }
                    }

                    if (skill != null)
                    {
                        ActionIcons[i].EnabledSprite = skill.WheelActiveIcon;
                        ActionIcons[i].DisabledSprite = skill.WheelInactiveIcon;
                        ActionIcons[i].TitleText = skill.SkillName;
                        // The blood cost is stored in Damage, and SetTexts labels it BLOOD COST
                        // for skill slots.
                        ActionIcons[i].Damage = skill.BloodCost;
                        ActionIcons[i].DescriptionText = string.Empty;
                    }

                    break;
            }
        }

        // Example: 5 shown icons give 72° segments and a highlight filled to 0.2 of a circle.
        SegmentAngleExtent = 360f / EnabledActions;
        HighlightImage.fillAmount = SegmentAngleExtent / 360f;
        
        // Turned by half a segment, to match the half-segment offset used when angles are mapped
        // to segments.
        HighlightImage.transform.localRotation = Quaternion.Euler(0f, 0f, SegmentAngleExtent / 2f);
        // Each side of the text area is 0.4 of the wheel's scaler value.
        TextParent.sizeDelta = new Vector2(0.4f * Scaler.Value, 0.4f * Scaler.Value);
    }

    private void SetSelectedIcon(int index)
    {
        // Animations and texts restart only when the segment changes. Otherwise only the highlight
        // rotation is set again.
        if (RelativeSelected != index)
        {
            RelativeSelected = index;
            if (HighlightCoroutine != null)
            {
                StopCoroutine(HighlightCoroutine);
            }

            HighlightCoroutine = StartCoroutine(ShowHighlight());
            if(IconScaleCoroutine != null)
            {
                StopCoroutine(IconScaleCoroutine);
            }

            IconScaleCoroutine = StartCoroutine(ScaleIcon());
            SetTexts();
        }
        else
        {
            Highlight.localRotation = Quaternion.Euler(0f, 0f, RelativeSelected * SegmentAngleExtent);
        }
    }

    private void PositionItems()
    {
        int index = 0;
        for (int i = 0; i < ActionIcons.Count; i++)
        {
            if (ActionIcons[i].Shown)
            {
                // The n-th shown icon sits n segments clockwise from the top (x = sin, y = cos) on
                // a circle of radius Scaler.Value / 2. This lines up with the segments
                // SetPointAngle computes.
                float ang = index * SegmentAngleExtent * Mathf.Deg2Rad;
                Vector2 segPos = new Vector2(Mathf.Sin(ang), Mathf.Cos(ang));
                segPos *= (Scaler.Value / 2f);
                ActionIcons[i].Background.gameObject.transform.localPosition = segPos;
                
                ActionIcons[i].Background.rectTransform.sizeDelta = new Vector2(0.2428f * Scaler.Value, 0.2428f * Scaler.Value);
                index++;

                if (ActionIcons[i].Enabled)
                {
                    ActionIcons[i].Background.sprite = ActionIcons[i].EnabledSprite;
                }
                else
                {
                    ActionIcons[i].Background.sprite = ActionIcons[i].DisabledSprite;
                }

                ActionIcons[i].Background.gameObject.SetActive(true);
            }
            else
            {
                // A hidden icon marked IsPaired is left in whatever active state it already has.
                if (!ActionIcons[i].IsPaired)
                {
                    ActionIcons[i].Background.gameObject.SetActive(false);
                }
            }
        }
    }

    private void PositionBloodStain()
    {
        int index = 0;
        // Counts the shown icons before the selected one, so the stain lands on the same slot
        // PositionItems used. A greyed-out selection hides the stain.
        for (int i = 0; i < ActionIcons.Count; i++)
        {
            if (SelectedInList == i)
            {
                if (!ActionIcons[i].Enabled)
                    {
                    BloodStain.enabled = false;
                    break;
                }
                else
                {
                    BloodStain.enabled = true;
                    float ang = index * SegmentAngleExtent * Mathf.Deg2Rad;
                    Vector2 segPos = new Vector2(Mathf.Sin(ang), Mathf.Cos(ang));
                    segPos *= (Scaler.Value / 2f);
                    BloodStain.rectTransform.localPosition = segPos;
                    BloodStain.rectTransform.sizeDelta = ActionIcons[i].Background.rectTransform.sizeDelta;
                    break;
                }
            }
            else
            if (ActionIcons[i].Shown) index++;
        }
    }

    private void SetTexts()
    {
        if(SelectedInList < 0)
        {
            TitleText.gameObject.SetActive(false);
            DescriptionText.gameObject.SetActive(false);
            DamageText.gameObject.SetActive(false);
        }
        else
        {
            TitleText.gameObject.SetActive(true);
            DescriptionText.gameObject.SetActive(true);
        }

        TitleText.text = ActionIcons[SelectedInList].TitleText.ToUpper();
        DescriptionText.text = ActionIcons[SelectedInList].DescriptionText;

        // Skill slots always show their blood cost, even when it is 0. Other slots show DAMAGE for
        // positive values, HEAL with the absolute value for negative ones (-3 gives HEAL: 3), and
        // nothing for 0.
        if (ActionIcons[SelectedInList].Action == ActionType.Skill1 || ActionIcons[SelectedInList].Action == ActionType.Skill2 || ActionIcons[SelectedInList].Action == ActionType.Skill3 || ActionIcons[SelectedInList].Action == ActionType.Skill4)
        {
            DamageText.gameObject.SetActive(true);
            DamageText.text = "BLOOD COST: " + ActionIcons[SelectedInList].Damage;
        }
        else if (ActionIcons[SelectedInList].Damage > 0)
        {
            DamageText.gameObject.SetActive(true);
            DamageText.text = "DAMAGE: " + ActionIcons[SelectedInList].Damage;
        }
        else if (ActionIcons[SelectedInList].Damage < 0)
        {
            DamageText.gameObject.SetActive(true);
            DamageText.text = "HEAL: " + Mathf.Abs(ActionIcons[SelectedInList].Damage);
        }
        else
        {
            DamageText.gameObject.SetActive(false);
        }
    }

    public IEnumerator ShowHighlight()
    {
        float time = 0f;
        
        Color c = Color.white;
        c.a = 0f;
        HighlightImage.color = c;

        // The highlight wedge turns to the selected segment, and its alpha rises linearly from 0
        // to 1 over 0.4 s of fixed steps.
        Highlight.localRotation = Quaternion.Euler(0f, 0f, -RelativeSelected * SegmentAngleExtent);

        while (time < 0.4f)
        {
            yield return new WaitForFixedUpdate();
            time += Time.fixedDeltaTime;

            c.a = time / 0.4f;
            HighlightImage.color = c;
        }

        HighlightImage.color = Color.white;
        HighlightCoroutine = null;
    }

    public IEnumerator ScaleIcon()
    {
        float time = 0f;
        // Every icon is reset to scale 1 first, so the previously selected one shrinks back at
        // once.
        BloodStain.rectTransform.localScale = Vector3.one;
        foreach (WheelMenuOptions icon in ActionIcons)
            icon.Background.rectTransform.localScale = Vector3.one;
        PositionBloodStain();

        // Over 1 s the stain grows linearly to 1.2. The selected icon grows twice as fast and is
        // held at 1.2 after 0.5 s.
        while (time < 1f)
        {
            yield return new WaitForFixedUpdate();
            time += Time.fixedDeltaTime;
            float scale = 1f + time * 0.2f;
            BloodStain.rectTransform.localScale = new Vector3(scale, scale, 1f);
            if (time < 0.5f)
            {
                scale = 1f + time * 0.4f;
                ActionIcons[SelectedInList].Background.rectTransform.localScale = new Vector3(scale, scale, 1f);
            }
            else
            {
                ActionIcons[SelectedInList].Background.rectTransform.localScale = new Vector3(1.2f, 1.2f, 1f);
            }
        }

        IconScaleCoroutine = null;
    }

    public IEnumerator ControllerStickTracking()
    {
        // The segment size is captured once per Show, since SetEnabledOptions has run just before
        // this coroutine starts.
        float baseAng = SegmentAngleExtent;
        float halfAng = baseAng/2f;
        while (Opened)
        {
            yield return new WaitForFixedUpdate();

            // A zero stick gives Vector2.Angle 0 with x = 0, so the mapping below lands on half a
            // segment. That is segment 0, the first shown icon.
            float ang = Vector2.Angle(Vector2.up, StickDirection);

            //Left and right
            ang = StickDirection.x > 0f ? ang + halfAng : 360f - ang + halfAng;
            ang %= 360f;
            SetPointAngle(ang);
            Handle.rotation = Quaternion.Euler(0f, 0f, -(ang - halfAng));
        }

        ControllerInputCoroutine = null;
    }
}
