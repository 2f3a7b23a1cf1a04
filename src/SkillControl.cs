/*
 * Runs the player's skills during play and talks to other components only through events. It
 * answers queries about skills, weapons and AP cost, and in battle it turns skill input into
 * selection, aiming, confirmation and finish notifications. Skill data lives in
 * SkillManager.Instance: its per-path arrays and CurrentSkills are read here on each call.
 * SkillInUse and SkillConfirmed hold the state of one skill use. Selecting a skill sets
 * SkillInUse, activation can set SkillConfirmed, and SkillFinished clears both. Battle-only
 * handlers are added on BattleEnteredEvent and removed on BattleEndsEvent, so skill input only
 * gets through between the two.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GALDEVIO.Localization;
using System.Linq;

public class SkillControl : MyBehaviour
{
    /// <summary>
    /// Path a skill set belongs to. Unselected is the enum's default value, so a new SelectedPath
    /// field starts there. GetPassiveSkill and GetPath return null for Unselected and OtherPC.
    /// </summary>
    public enum SkillPath
    {
        Unselected,
        Good,
        Bad,
        Ugly,
        OtherPC
    }

    public delegate void WaypointCallback(PlayerActor act, NavigationMesh2D.Waypoint way);

    /// <summary>
    /// Wraps a bool in a reference type so several holders can share one value. Each conversion
    /// from bool creates a new instance, so assigning a plain bool replaces the shared object
    /// instead of changing it.
    /// </summary>
    public class ObjectBool
    {
        public bool Value;

        public static implicit operator bool(ObjectBool ob)
        {
            return ob.Value;
        }

        public static implicit operator ObjectBool(bool b)
        {
            return new ObjectBool() { Value = b };
        }
    }

    /// <summary>
    /// Read only by GetPassiveSkill. The handlers that pick skills read
    /// SkillManager.Instance.SelectedPath instead, and the two values are not kept in step here.
    /// </summary>
    [HideInInspector]
    public SkillPath SelectedPath;
    /// <summary>
    /// Returned by GetPath. Descriptions and skill lookups elsewhere in this class read
    /// SkillManager.Instance's arrays instead of these fields.
    /// </summary>
    [HideInInspector]
    public SkillBase[] GoodSkills;
    [HideInInspector]
    public SkillBase[] BadSkills;
    [HideInInspector]
    public SkillBase[] UglySkills;

    /// <summary>
    /// Skill currently selected, or null when none is. SkillSelected sets it. SkillFinished clears
    /// it, and so does SkillDeselected while the use is unconfirmed.
    /// </summary>
    public SkillBase SkillInUse;
    public AudioSource SkillSoundSource;

    private SkeletonBonesIK iKBones;
    private BloodManager BloodManager;

    /// <summary>
    /// Guards the battle-only subscriptions, so a repeated start or end event neither adds the
    /// handlers twice nor removes them twice.
    /// </summary>
    private bool InBattle;
    /// <summary>
    /// Becomes true when an activation reports SkillFinished on the skill. While it is true,
    /// SkillDeselected keeps SkillInUse and sends no stop events, so the SkillFinished handler is
    /// the one that ends the use.
    /// </summary>
    private bool SkillConfirmed;

    [HideInInspector]
    public bool GoodFold;
    [HideInInspector]
    public bool BadFold;
    [HideInInspector]
    public bool UglyFold;
    [HideInInspector]
    public bool DebugFold;
    /// <summary>
    /// Fetched lazily by asking over BoneRequestEvent, then cached. If no listener fills the
    /// context, it stays null and the request is sent again on the next read.
    /// </summary>
    private SkeletonBonesIK IKBones
    {
        get
        {
            if (iKBones == null)
            {
                IKScriptRequestContext context = new IKScriptRequestContext(this);
                this.Notify<BoneRequestEvent>(context);
                iKBones = context.SkeletonIKScript;
            }

            return iKBones;
        }
    }

    public override void Start()
    {
        base.Start();
        // OnLearnAll calls BloodManager without a null check, so it expects that component on the
        // same GameObject.
        BloodManager = this.gameObject.GetComponent<BloodManager>();
        AddSkillDescriptionTexts();
    }

    /// <summary>
    /// Copies a localized description onto every skill in the manager's Good, Bad and Ugly arrays,
    /// matched by tag.
    /// </summary>
    private void AddSkillDescriptionTexts()
    {
        LocalizationTextsLoader localizer = new LocalizationTextsLoader();
        // Descriptions are always loaded in British English here.
        RadialItemsTextResources skillTexts =  localizer.GetSkillItemsDescriptionTextResources(AvailableLanguages.ENGLISH_GB);

        foreach (var goodSkill in SkillManager.Instance.GoodSkills)
        {
            // Takes the first entry whose TAG equals the skill's Tag, compared case-sensitively.
            // If none matches, an error is logged, that skill keeps its old description and the
            // loop goes on.
            var description = skillTexts.ItemsTexts.FirstOrDefault(i => i.TAG.Equals(goodSkill.Tag));
            if(description == null)
            {
                Debug.LogError($"Missing localized description: Go to Resources/Localization/[language]/RadialMenu/SkillItemsDescription.[language].json and add the missing description for tag {goodSkill.Tag}");
                continue;
            }

            goodSkill.SetDescription(description.Description);
        }

        foreach (var badSkill in SkillManager.Instance.BadSkills)
        {
            var description = skillTexts.ItemsTexts.FirstOrDefault(i => i.TAG.Equals(badSkill.Tag));
            if (description == null)
            {
                Debug.LogError($"Missing localized description: Go to Resources/Localization/[language]/RadialMenu/SkillItemsDescription.[language].json and add the missing description for tag {badSkill.Tag}");
                continue;
            }

            badSkill.SetDescription(description.Description);
        }

        foreach (var uglySkill in SkillManager.Instance.UglySkills)
        {
            var description = skillTexts.ItemsTexts.FirstOrDefault(i => i.TAG.Equals(uglySkill.Tag));
            if (description == null)
            {
                Debug.LogError($"Missing localized description: Go to Resources/Localization/[language]/RadialMenu/SkillItemsDescription.[language].json and add the missing description for tag {uglySkill.Tag}");
                continue;
            }

            uglySkill.SetDescription(description.Description);
        }
    }

    /// <summary>
    /// The queries subscribed here are answered at all times. Input and activation handlers are
    /// added only inside OnBattleStart.
    /// </summary>
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<BattleEnteredEvent>(OnBattleStart);
        Subscribe<BattleEndsEvent>(OnBattleEnd);
        Subscribe<SkillInfoRequestEvent>(OnSkillRequest);
        Subscribe<SpecificSkillRequestEvent>(OnSpecificRequest);
        Subscribe<SkillCallbackFiredEvent>(OnSkillCallback);
        Subscribe<RequestReloadAPCostEvent>(OnReloadAPRequest);
        Subscribe<SkillContinueEvent>(OnSkillContinue);
        Subscribe<LearnAllCurrentSkillsEvent>(OnLearnAll);
    }

    /// <summary>
    /// Runs when the skill should go on after its path shot. A skill with ContinuedActivation
    /// handles this itself. Any other skill has aiming closed and is confirmed at once, and the
    /// finish event waits until the shot is gone.
    /// </summary>
    private void OnSkillContinue(EventContextBase context)
    {
        ShootParamEventContext realContext = context as ShootParamEventContext;

        if(SkillInUse.ContinuedActivation)
        {
            SkillInUse.OnContinueSkill(this);
        }
        else
        {
            this.Notify<SkillAimingEvent>(new SkillUsedEventContext(this, SkillInUse, SkillManager.Instance.SelectedPath, false));
            this.Notify<SkillConfirmEvent>(new SkillEventContext(this, SkillInUse));

            StartCoroutine(DelaySkillFinished(realContext.Shot));
        }
    }

    /// <summary>
    /// Answers only while the Good path is selected; on other paths IntValue keeps whatever the
    /// requester put there. With no passive skill, or one at level 0, the reply is 1. A passive at
    /// level 2 gives 0.
    /// </summary>
    private void OnReloadAPRequest(EventContextBase context)
    {
        IntEventContext realContext = context as IntEventContext;
        if (SkillManager.Instance.SelectedPath != SkillPath.Good)
            return;
        SkillBase spell = GetSkill(TurnBasedControlComponent.ActionType.PassiveSkill);
        if (spell == null || spell.CurrentLevel == 0)
            realContext.IntValue = 1;
        else
            realContext.IntValue = 0;
    }

    /// <summary>
    /// Runs on an animation event. It fetches the current aiming origin and direction and hands
    /// them to the skill in use; with no skill selected it does nothing.
    /// </summary>
    private void OnSkillCallback(EventContextBase context)
    {
        if (SkillInUse == null)
            return;
        AimingInfoEventContext cont = new AimingInfoEventContext(this, SkillInUse);
        this.Notify<RequestAimingInfoEvent>(cont);
        SkillInUse.AnimationCallbackActivation(cont.OriginPoint, cont.AimingDirection, this);
    }

    /// <summary>
    /// Finds a skill in one of two ways. An empty SkillName means a lookup by SkillID within the
    /// requested path. Otherwise it searches all three paths by name. If nothing matches, Skill is
    /// left unchanged.
    /// </summary>
    private void OnSpecificRequest(EventContextBase context)
    {
        SpecificSkillEventContext realContext = context as SpecificSkillEventContext;
        
        if (realContext.SkillName == string.Empty)
        {
            // The manager's SelectedPath is switched to the requested path only while
            // CurrentSkills is read, then put back, so other callers still see the original
            // selection.
            SkillPath temp = SkillManager.Instance.SelectedPath;
            SkillManager.Instance.SelectedPath = realContext.Path;
            SkillBase[] skills = SkillManager.Instance.CurrentSkills;
            SkillManager.Instance.SelectedPath = temp;

            for(int i = 0; i < skills.Length; i++)
            {
                if(skills[i].SkillID == realContext.SkillID)
                {
                    realContext.Skill = skills[i];
                    break;
                }
            }
        }
        else
        {
            // Looks through Good, then Bad, then Ugly, and stops at the first exact name match. A
            // name used on more than one path therefore gives back the Good one.
            for (int i = 0; i < SkillManager.Instance.GoodSkills.Length; i++)
            {
                if (SkillManager.Instance.GoodSkills[i].SkillName == realContext.SkillName)
                {
                    realContext.Skill = SkillManager.Instance.GoodSkills[i];
                    return;
                }
            }
            for (int i = 0; i < SkillManager.Instance.BadSkills.Length; i++)
            {
                if (SkillManager.Instance.BadSkills[i].SkillName == realContext.SkillName)
                {
                    realContext.Skill = SkillManager.Instance.BadSkills[i];
                    return;
                }
            }
            for (int i = 0; i < SkillManager.Instance.UglySkills.Length; i++)
            {
                if (SkillManager.Instance.UglySkills[i].SkillName == realContext.SkillName)
                {
                    realContext.Skill = SkillManager.Instance.UglySkills[i];
                    return;
                }
            }
        }

    }

    /// <summary>
    /// Answers with SkillManager.Instance.CurrentSkills as it stands, even when that is null.
    /// </summary>
    private void OnSkillRequest(EventContextBase context)
    {
        SkillInfoEventContext realContext = context as SkillInfoEventContext;
        realContext.Skills = SkillManager.Instance.CurrentSkills;
    }

    /// <summary>
    /// Turns on skill input, activation, finish and cancel handling for the length of one battle.
    /// </summary>
    private void OnBattleStart(EventContextBase context)
    {
        if (!InBattle)
        {
            Subscribe<InputSkillEvent>(OnSkillInput);
            Subscribe<ActionSkillEvent>(OnSkillAction);
            Subscribe<SkillFinishedEvent>(SkillFinished);
            Subscribe<SkillActivationEvent>(OnSkillConfirm);
            Subscribe<CancelSkillDirectiveEvent>(OnSkillCancel);
            InBattle = true;
        }
    }

    private void OnBattleEnd(EventContextBase context)
    {
        if (InBattle)
        {
            Unsubscribe<InputSkillEvent>(OnSkillInput);
            Unsubscribe<ActionSkillEvent>(OnSkillAction);
            Unsubscribe<SkillFinishedEvent>(SkillFinished);
            Unsubscribe<SkillActivationEvent>(OnSkillConfirm);
            Unsubscribe<CancelSkillDirectiveEvent>(OnSkillCancel);
            InBattle = false;
        }
    }

    /// <summary>
    /// Expects a selected skill, because SkillInUse is passed straight to SkillDeselected, which
    /// reads its members.
    /// </summary>
    private void OnSkillCancel(EventContextBase context)
    {
        SkillDeselected(SkillInUse);
    }

    /// <summary>
    /// Gets the aim direction from whichever listener answers RequestAimDirectionEvent, then
    /// activates the selected skill at the target position in the event.
    /// </summary>
    private void OnSkillConfirm(EventContextBase context)
    {
        SkillEventContext realContext = context as SkillEventContext;
        DirectionEventContext directionContext = new DirectionEventContext(this, Vector2.zero);
        this.Notify<RequestAimDirectionEvent>(directionContext);

        SkillInUse.OnActivation(realContext.TargetPosition, directionContext.Direction, this);
        if (SkillInUse.SkillFinished) {
            SkillConfirmed = true;
        }

        // SkillConfirmed can still be true from an earlier activation in the same use, so hints
        // are hidden again on every later activation until SkillFinished resets the flag.
        if (SkillConfirmed)
            ShowHints(false, false);
    }

    /// <summary>
    /// Ends the current skill use: it sends the stop event, closes aiming where needed and restores
    /// the colour setting.
    /// </summary>
    private void SkillFinished(EventContextBase context)
    {
        SkillUsedEventContext usedContext = new SkillUsedEventContext(this, SkillInUse, SkillManager.Instance.SelectedPath, false);
        this.Notify<PlayerStopsUsingSkillEvent>(usedContext);
        // Only line and sprite aiming are closed here, and only when the skill does not end aiming
        // itself through ManualDeactivation. Bomb line aiming is not closed in this handler.
        if (SkillInUse.AimingType == SkillBase.SkillAimingType.TargetingLine || SkillInUse.AimingType == SkillBase.SkillAimingType.TargetingSprite)
        {
            if (!SkillInUse.ManualDeactivation)
                this.Notify<SkillAimingEvent>(usedContext);
        }
        if (SkillInUse.UsingColoful)
            this.Notify<ColorfulSettingChangeEvent>(new ColorfulSettingChangeEventContext(this, false, true));
        // Clearing both fields means the next selection starts unconfirmed.
        SkillConfirmed = false;
        SkillInUse = null;
    }

    /// <summary>
    /// Selects a skill by action type. Asking for the skill already in use keeps it selected,
    /// whereas OnSkillInput toggles it off.
    /// </summary>
    private void OnSkillAction(EventContextBase context)
    {

        ActionSkillEventContext realContext = context as ActionSkillEventContext;
        
        SkillBase useSkill = GetSkill(realContext.ActionType);

        if (useSkill == null)
            return;
        if (SkillInUse == useSkill)
        {
            return;
        }
        else if(SkillInUse != null)
        {
            SkillDeselected(SkillInUse);
        }

        RequestActorEventContext actorContext = new RequestActorEventContext(this);
        this.Notify<RequestActorEvent>(actorContext);

        // The previous skill was already deselected above, so a failed CanUseSkill check leaves no
        // skill selected.
        if (!useSkill.CanUseSkill(actorContext.Player))
            return;

        SkillSelected(useSkill);
        // Writes the chosen skill back into the request so the sender can read it.
        realContext.SkillInfo = useSkill;
    }

    /// <summary>
    /// Blood is set to MaxBlood before the null check, so the refill happens even when there are no
    /// current skills.
    /// </summary>
    private void OnLearnAll(EventContextBase context)
    {
        SkillBase[] allSkills = SkillManager.Instance.CurrentSkills;
        this.BloodManager.BloodSet(this.BloodManager.MaxBlood);
        if (allSkills == null)
            return;
        for (int i = 0; i < allSkills.Length; i++)
        {
            LearnSkill(allSkills[i]);
        }
    }

    /// <summary>
    /// Selects a skill by its order number. Pressing the number of the skill already in use
    /// deselects it. Any other valid number swaps the selection, provided the actor can use that
    /// skill.
    /// </summary>
    private void OnSkillInput(EventContextBase context)
    {
        InputSkillEventContext inputContext = context as InputSkillEventContext;
        SkillBase newSkill = GetSkill(inputContext.SkillNumber);
        if (newSkill == null)
            return;

        if (newSkill == SkillInUse)
        {
            SkillDeselected(newSkill);
            return;
        }

        if (SkillInUse != null)
        {
            SkillDeselected(SkillInUse);
        }

        RequestActorEventContext actorContext = new RequestActorEventContext(this);
        this.Notify<RequestActorEvent>(actorContext);

        if (!newSkill.CanUseSkill(actorContext.Player))
            return;

        SkillSelected(newSkill);
    }

    public void ShowHints(bool showSolid, bool showPentrable)
    {
        this.Notify<ShowHintsEvent>(new ShowHintsEventContext(this, showSolid, showPentrable));
    }

    public void CancelAiming()
    {
        SkillUsedEventContext skillUsed = new SkillUsedEventContext(this, SkillInUse, SkillManager.Instance.SelectedPath, false);
        this.Notify<SkillAimingEvent>(skillUsed);
    }

    public void HighNoonCancelAiming()
    {
        this.Notify<HighNoonAimingEvent>(new ToggleEventContext(this, false, 0, false, 0f, null));
    }

    public void FadeTargetingLine()
    {
        this.Notify<FadeTargetingLineEvent>(new EventContextBase(this));
    }

    public ColtWeapon GetPrimaryWeapon()
    {
        WeaponInfoRequestEventContext context = new WeaponInfoRequestEventContext(this);
        this.Notify<WeaponInfoRequestEvent>(context);
        return context.Primary.Weapon as ColtWeapon;
    }

    public MeleeWeaponBasic GetMeleeWeapon()
    {
        WeaponInfoRequestEventContext context = new WeaponInfoRequestEventContext(this);
        this.Notify<WeaponInfoRequestEvent>(context);
        return context.Melee.Weapon as MeleeWeaponBasic;
    }

    /// <summary>
    /// Scans the manager's array for this component's own SelectedPath and returns the first
    /// PassiveSkill found. Returns null if the array has none or the path is Unselected or OtherPC.
    /// </summary>
    public PassiveSkill GetPassiveSkill()
    {
        switch (SelectedPath)
        {
            case SkillPath.Bad:
                for (int i = 0; i < SkillManager.Instance.BadSkills.Length; i++)
                {
                    if (SkillManager.Instance.BadSkills[i] is PassiveSkill)
                        return SkillManager.Instance.BadSkills[i] as PassiveSkill;
                }
                break;
            case SkillPath.Good:
                for (int i = 0; i < SkillManager.Instance.GoodSkills.Length; i++)
                {
                    if (SkillManager.Instance.GoodSkills[i] is PassiveSkill)
                        return SkillManager.Instance.GoodSkills[i] as PassiveSkill;
                }
                break;
            case SkillPath.Ugly:
                for (int i = 0; i < SkillManager.Instance.UglySkills.Length; i++)
                {
                    if (SkillManager.Instance.UglySkills[i] is PassiveSkill)
                        return SkillManager.Instance.UglySkills[i] as PassiveSkill;
                }
                break;
        }
        return null;
    }

    /// <summary>
    /// Starts from the melee weapon's damage and adds "melee_damage" from every Bad skill whose
    /// SkillID is PassiveSkill, whatever path is selected. For example, a weapon damage of 10 plus
    /// a value of 5 gives 15.
    /// </summary>
    public int GetMeleeDamage()
    {
        MeleeWeaponBasic weapone = GetMeleeWeapon();

        int damage = weapone.Damage;

        for(int i = 0; i < SkillManager.Instance.BadSkills.Length; i++)
        {
            if (SkillManager.Instance.BadSkills[i].SkillID == TurnBasedControlComponent.ActionType.PassiveSkill)
            {
                damage += (SkillManager.Instance.BadSkills[i] as PassiveSkill).GetValI("melee_damage");
            }
        }

        return damage;
    }

    public void SkillMoveActor(NavigationMesh2D.Waypoint target, WaypointCallback callback, bool manual, float speed)
    {
        this.Notify<SkillMovementRequestEvent>(new SkillMovementRequestEventContext(this, target, manual, speed, callback));
    }

    public void SetBackstabInfo(bool hasTarget)
    {
        this.Notify<BackstabSkillInitEvent>(new BackstabEventContext(this, hasTarget, true));
    }

    /// <summary>
    /// Has the signature used for the Ammo hit callback that ObjectExists assigns. The ammo
    /// argument is ignored.
    /// </summary>
    public void OnSkillFinished(Ammo ammo)
    {
        this.Notify<SkillFinishedEvent>(new EventContextBase(this));
    }

    public Actor GetActor()
    {
        RequestActorEventContext context = new RequestActorEventContext(this);
        this.Notify<RequestActorEvent>(context);
        return context.Act;
    }

    public void AddCameraTargets(Transform[] targets)
    {
        this.Notify<CameraFocusTargetsEvent>(new CameraTargetEventContext(this, targets, null, ProCamera2DController.CameraMode.FocusFixed, true));
    }

    public void OnBombExplode()
    {
        this.Notify<SkillProjectileHitEvent>(new EventContextBase(this));
    }

    public void SkillAimingEnd()
    {
        SkillUsedEventContext usedContext = new SkillUsedEventContext(this, SkillInUse, SkillManager.Instance.SelectedPath, false);
        this.Notify<SkillAimingEvent>(usedContext);
    }

    public void ShootOnPathParameter(float pathParam, float angle, bool right, Vector2 handPos)
    {
        this.Notify<SkillPathAimEvent>(new ShootParamEventContext(this, pathParam, angle, right, handPos));
    }

    public void DepletePrimaryAmmo(int count)
    {
        this.Notify<DepletePrimaryAmmoEvent>(new IntEventContext(this, count));
    }

    /// <summary>
    /// Fills the record from three sources: the aiming reply (angle, path value, direction,
    /// origin), the movement controller's facing, and the IK right-hand target.
    /// </summary>
    public void GetAimingInfo(HighNoon.AimingRecord record)
    {
        AimingInfoEventContext infoContext = new AimingInfoEventContext(this, SkillInUse);
        this.Notify<RequestAimingInfoEvent>(infoContext);
        record.Angle = infoContext.AimingAngle;
        RequestMovementControllerEventContext movementContext = new RequestMovementControllerEventContext(this);
        this.Notify<RequestMovementControllerEvent>(movementContext);
        record.FacingRight = movementContext.PlayerController.FacingRightProperty;
        record.PathParameter = infoContext.PathValue;
        record.Direction = infoContext.AimingDirection;
        record.OriginPoint = infoContext.OriginPoint;
        record.HandPos = IKBones.HandRightTarget.transform.position;
    }

    /// <summary>
    /// The skill is marked learned and initialized before SkillLearnedEvent is sent, so listeners
    /// already see it ready.
    /// </summary>
    public void LearnSkill(SkillBase skill)
    {
        skill.Learned = true;
        skill.Initialize();
        this.Notify<SkillLearnedEvent>(new SkillEventContext(this, skill));
    }

    /// <summary>
    /// Replaces every "&lt;copy_primary&gt;" in the name with the primary weapon's attachment name
    /// and shows the result in the "weapon_drawn" slot. For example, "hand_&lt;copy_primary&gt;"
    /// with an attachment name of "colt" becomes "hand_colt".
    /// </summary>
    public void NotifyAttachmentShow(string name)
    {
        ColtWeapon prim = GetPrimaryWeapon();

        string primName = name.Replace("<copy_primary>", prim.AttachmentName);

        this.Notify<SetAttachmentEvent>(new SpineAttachmentEventContext(this, "weapon_drawn", primName));
    }

    /// <summary>
    /// Order matters here. Hints and the skill's own select hook run first, then the hand
    /// attachment is changed, then SkillInUse is set. The start, aiming and colour events come
    /// last.
    /// </summary>
    public void SkillSelected(SkillBase skill)
    {
        ShowHints(skill.ShowSolidHints, skill.ShowPenetrableHints);

        skill.OnSkillSelect();

        if (!String.IsNullOrEmpty(skill.HandAttachment))
            NotifyAttachmentShow(skill.HandAttachment);

        // SkillInUse is set before PlayerStartsUsingSkillEvent is sent, so that event's listeners
        // already find it set.
        SkillInUse = skill;

        SkillUsedEventContext usedContext = new SkillUsedEventContext(this, skill, SkillManager.Instance.SelectedPath, true);

        this.Notify<PlayerStartsUsingSkillEvent>(usedContext);
        // All three aiming types open aiming here. SkillFinished closes only line and sprite
        // aiming, while SkillDeselected closes all three.
        if (skill.AimingType == SkillBase.SkillAimingType.TargetingLine || skill.AimingType == SkillBase.SkillAimingType.TargetingSprite || skill.AimingType == SkillBase.SkillAimingType.BombTargetingLine)
        {
            usedContext.Active = true;
            this.Notify<SkillAimingEvent>(usedContext);
        }
        if (skill.UsingColoful)
            this.Notify<ColorfulSettingChangeEvent>(new ColorfulSettingChangeEventContext(this, true, false));
    }

    /// <summary>
    /// While the use is unconfirmed, sends the stop and aiming-close events, restores the colour
    /// setting and clears SkillInUse. Once confirmed, the use is left for SkillFinished to end.
    /// </summary>
    public void SkillDeselected(SkillBase skill)
    {
        if (!SkillConfirmed)
        {
            SkillUsedEventContext usedContext = new SkillUsedEventContext(this, skill, SkillManager.Instance.SelectedPath, false);
            this.Notify<PlayerStopsUsingSkillEvent>(usedContext);
            if (skill.AimingType == SkillBase.SkillAimingType.TargetingLine || skill.AimingType == SkillBase.SkillAimingType.TargetingSprite || skill.AimingType == SkillBase.SkillAimingType.BombTargetingLine)
            {
                this.Notify<SkillAimingEvent>(usedContext);
            }
            if (skill.UsingColoful)
                this.Notify<ColorfulSettingChangeEvent>(new ColorfulSettingChangeEventContext(this, false, true));
            SkillInUse = null;
        }
        // Hints are hidden and OnSkillDeselect runs whether or not the use is confirmed.
        ShowHints(false, false);
        skill.OnSkillDeselect();
    }

    /// <summary>
    /// Returns the first current skill whose Order equals index. Returns null when there are no
    /// current skills or none matches.
    /// </summary>
    public SkillBase GetSkill(int index)
    {
        SkillBase[] CurrentSkills = SkillManager.Instance.CurrentSkills;
        if (CurrentSkills == null)
            return null;
        for (int i = 0; i < CurrentSkills.Length; i++)
        {
            if (CurrentSkills[i].Order == index)
                return CurrentSkills[i];
        }

        return null;
    }

    /// <summary>
    /// Case-insensitive tag search over the Good, Bad and Ugly arrays in that order. The first
    /// match wins, so a tag shared across paths resolves to the Good skill.
    /// </summary>
    public SkillBase GetSkillByTag(string tag)
    {
        for (int i = 0; i < SkillManager.Instance.GoodSkills.Length; i++)
        {
            if (String.Compare(SkillManager.Instance.GoodSkills[i].Tag, tag, true) == 0)
                return SkillManager.Instance.GoodSkills[i];
        }

        for (int i = 0; i < SkillManager.Instance.BadSkills.Length; i++)
        {
            if (String.Compare(SkillManager.Instance.BadSkills[i].Tag, tag, true) == 0)
                return SkillManager.Instance.BadSkills[i];
        }

        for (int i = 0; i < SkillManager.Instance.UglySkills.Length; i++)
        {
            if (String.Compare(SkillManager.Instance.UglySkills[i].Tag, tag, true) == 0)
                return SkillManager.Instance.UglySkills[i];
        }

        return null;
    }

    /// <summary>
    /// Returns the first current skill with the given SkillID, or null. The battle handlers use it
    /// to turn an action type into a skill.
    /// </summary>
    public SkillBase GetSkill(TurnBasedControlComponent.ActionType type)
    {
        SkillBase[] CurrentSkills = SkillManager.Instance.CurrentSkills;
        if (CurrentSkills == null)
            return null;
        for (int i = 0; i < CurrentSkills.Length; i++)
        {
            if (CurrentSkills[i].SkillID == type)
                return CurrentSkills[i];
        }

        return null;
    }

    /// <summary>
    /// Picks one of this component's own arrays based on the manager's SelectedPath. Returns null
    /// for Unselected and OtherPC.
    /// </summary>
    public SkillBase[] GetPath()
    {
        switch (SkillManager.Instance.SelectedPath)
        {
            case SkillPath.Good: return GoodSkills;
            case SkillPath.Bad: return BadSkills;
            case SkillPath.Ugly: return UglySkills;
        }
        return null;
    }



    /// <summary>
    /// Makes a hit by this projectile raise SkillFinishedEvent, and hands the projectile to the
    /// bullet camera.
    /// </summary>
    public void ObjectExists(Ammo ammoScript)
    {
        ammoScript.OnHit = OnSkillFinished;
        this.Notify<BulletCameraCallbackEvent>(new BulletCameraCallbackEventContext(this, ammoScript));
    }


    /// <summary>
    /// For a group of shots, the finish event fires once the query reports that the group has been
    /// destroyed, not on each hit.
    /// </summary>
    public void ObjectExists(ShotgunShot.GroupExistanceQuery query, Ammo[] set = null)
    {
        query.AfterDestruction = OnSkillFinished;
        this.Notify<BulletCameraCallbackEvent>(new BulletCameraCallbackEventContext(this, set));
    }

    public void WaitForStateChange()
    {
        this.Notify<WaitForStateChangeFlagEvent>(new EventContextBase(this));
    }

    /// <summary>
    /// Returns the Action that a WaitForAnimationEndEvent listener stores in the context.
    /// </summary>
    public Action EndSkillOnAnimationComplete()
    {
        WaitForAnimationEndEventContext context = new WaitForAnimationEndEventContext(this);
        this.Notify<WaitForAnimationEndEvent>(context);
        return context.Action;
    }

    /// <summary>
    /// Handles smoke bombs only; for any other ammo this does nothing. The pouch break raises
    /// SkillProjectileHitEvent, the bomb gets the actor's arena, and the skill finishes at once
    /// without waiting for the explosion.
    /// </summary>
    public void WaitForExplosion(ThrowableExplosiveAmmo ammo)
    {
        if (ammo is SmokeBombAmmo)
        {
            SmokeBombAmmo sbA = ammo as SmokeBombAmmo;
            sbA.PouchBreaks = OnBombExplode;
            RequestActorEventContext context = new RequestActorEventContext(this);
            this.Notify<RequestActorEvent>(context);
            sbA.Battle = context.Act.BattleArena;
            this.Notify<SkillFinishedEvent>(new EventContextBase(this));
        }
    }

    /// <summary>
    /// Waits 0.2 seconds on Timeline, then checks once per fixed update until the shot compares
    /// equal to null. If the shot is null from the start, the finish event fires right after the
    /// delay.
    /// </summary>
    public IEnumerator DelaySkillFinished(Ammo shot)
    {
        yield return Timeline.WaitForSeconds(0.2f);
        while (shot != null)
        {
            yield return new WaitForFixedUpdate();
        }
        this.Notify<SkillFinishedEvent>(new EventContextBase(this));
    }
}
