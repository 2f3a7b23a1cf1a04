/*
 * Manages a secondary player character's skills: selecting them, confirming them, spending the
 * skill resource and ending them. It also gives running skills helper calls that eventually end
 * the skill. An ActionSkillEvent selects a skill through OnSkillAction and SkillSelected, and a
 * SkillConfirmEvent pays its blood cost and activates it. A later SkillFinishedEvent, raised by a
 * timer, counter, projectile hit or animation event, clears ActiveSkill. The four battle handlers
 * are subscribed only between BattleEnteredEvent and BattleEndsEvent, guarded by InBattle. Once
 * SkillConfirmed is set, deselecting no longer clears ActiveSkill; only SkillFinished does.
 */
using GALDEVIO;
using GALDEVIO.Localization;
using System.Collections;
using System.Linq;
using UnityEngine;

public class SecondarySkillControl : MyBehaviour
{
    #region Inspector Fields
    /// <summary>
    /// Searched in order by GetSkill. At Start, each skill gets its localized description by Tag.
    /// </summary>
    public SkillBase[] Skills;

    /// <summary>
    /// Lowered by each confirmed skill's BloodCost in OnBloodUse, and reported together with
    /// MaxSkillResource in BloodAmountChangesEvent.
    /// </summary>
    public int CurrentSkillResource;
    public int MaxSkillResource;

    public PCWeaponController WeaponControler;
    #endregion

    #region Private Fields
    private bool InBattle;
    /// <summary>
    /// Counts SkillCounterTickEvent arrivals since the last SetCounterFill.
    /// </summary>
    private int CurrentPoints;
    #endregion

    #region Public Fields
    /// <summary>
    /// The selected skill, or null when none is selected.
    /// </summary>
    public SkillBase ActiveSkill;
    public bool SkillConfirmed;
    #endregion

    #region MyBehaviour Start Methods
    public override void Start()
    {
        base.Start();
        AddSkillDescriptionTexts();
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<SkillInfoRequestEvent>( OnSkillRequest);
        Subscribe<BloodManagerRequestEvent>( OnPCSkillControlRequest);
        Subscribe<BattleEnteredEvent>( OnBattleEntered);
        Subscribe<BattleEndsEvent>( OnBattleEnd);
        Subscribe<SkillCounterTickEvent>( OnSkillCounterTick);
        Subscribe<SkillCallbackFiredEvent>( OnSkillCallback);
    }
    #endregion

    #region Event Handlers
    private void OnSkillCallback(EventContextBase context)
    {
        // Callbacks that arrive with no selected skill are ignored.
        if (ActiveSkill == null)
        {
            return;
        }

        AimingInfoEventContext info = new AimingInfoEventContext(this, ActiveSkill);
        // The aiming direction is filled in by whoever handles the request. The skill then
        // launches from the grenade bone of WeaponControler.
        Notify<RequestAimingInfoEvent>(info);

        ActiveSkill.AnimationCallbackActivation(WeaponControler.SkillGuntipGrenadeBone.transform.position, info.AimingDirection, this);
    }

    private void OnSkillCounterTick(EventContextBase context)
    {
        // Example: after SetCounterFill(3), three ticks bring this to 3, which lets WaitForCounter
        // finish.
        CurrentPoints++;
    }

    private void OnBattleEntered(EventContextBase context)
    {
        // The flag keeps a repeated battle-enter event from subscribing the handlers twice.
        if (!InBattle)
        {
            this.Subscribe<ActionSkillEvent>(OnSkillAction);
            this.Subscribe<SkillFinishedEvent>(SkillFinished);
            this.Subscribe<SkillConfirmEvent>(OnSkillConfirm);
            this.Subscribe<CancelSkillDirectiveEvent>(OnSkillCancel);
            InBattle = true;
        }
    }

    private void OnBattleEnd(EventContextBase context)
    {
        // Removes only what OnBattleEntered added, and only once.
        if (InBattle)
        {
            this.Unsubscribe<ActionSkillEvent>(OnSkillAction);
            this.Unsubscribe<SkillFinishedEvent>(SkillFinished);
            this.Unsubscribe<SkillConfirmEvent>(OnSkillConfirm);
            this.Unsubscribe<CancelSkillDirectiveEvent>(OnSkillCancel);
            InBattle = false;
        }
    }

    private void OnSkillCancel(EventContextBase context)
    {
        if (ActiveSkill != null)
        {
            SkillDeselected(ActiveSkill);
        }
    }

    private void OnSkillConfirm(EventContextBase context)
    {
        SkillEventContext skillContext = context as SkillEventContext;

        // The cost comes from the confirmed skill in the context, while the activation below uses
        // ActiveSkill.
        OnBloodUse(skillContext.Skill.BloodCost);

        // The direction starts at zero and stays there if no handler answers the request.
        DirectionEventContext direction = new DirectionEventContext(this, Vector2.zero);

        Notify<RequestAimDirectionEvent>(direction);
        ActiveSkill.OnActivation(skillContext.TargetPosition, direction.Direction, this);

        // From here on, SkillDeselected keeps ActiveSkill, so a cancel after confirming only hides
        // hints and calls OnSkillDeselect.
        SkillConfirmed = true;

        ShowHints(false, false);
    }

    private void SkillFinished(EventContextBase context)
    {
        // Sends the same stop notifications as SkillDeselected, then clears confirmation and
        // ActiveSkill in every case.
        SkillUsedEventContext skillContext = new SkillUsedEventContext(this, ActiveSkill, SkillManager.Instance.SelectedPath, false);
        Notify<PlayerStopsUsingSkillEvent>(skillContext);

        if (ActiveSkill.AimingType == SkillBase.SkillAimingType.TargetingLine || 
            ActiveSkill.AimingType == SkillBase.SkillAimingType.TargetingSprite ||
            ActiveSkill.AimingType == SkillBase.SkillAimingType.BombTargetingLine)
        {
            Notify<SkillAimingEvent>(skillContext);
        }

        if (ActiveSkill.UsingColoful)
        {
            Notify<ColorfulSettingChangeEvent>(new ColorfulSettingChangeEventContext(this, false, true));
        }
        
        SkillConfirmed = false;
        ActiveSkill = null;
    }

    private void OnSkillAction(EventContextBase context)
    {
        ActionSkillEventContext actionContext = context as ActionSkillEventContext;

        SkillBase skillInfo = GetSkill(actionContext.ActionType);

        if (skillInfo == null)
        {
            return;
        }

        // Selecting the active skill again does nothing, so selection does not toggle the skill
        // off.
        if (ActiveSkill == skillInfo)
        {
            return;
        }

        // The old skill is dropped before the usability check, so a skill that fails CanUseSkill
        // leaves nothing selected.
        if (ActiveSkill != null)
        {
            SkillDeselected(ActiveSkill);
        }

        RequestActorEventContext player = new RequestActorEventContext(this);
        Notify<RequestActorEvent>(player);

        if (skillInfo.CanUseSkill(player.Player) == false)
        {
            return;
        }

        SkillSelected(skillInfo);

        // Written back onto the context only on success, so the sender can read which skill was
        // selected.
        actionContext.SkillInfo = skillInfo;
    }

    private void OnPCSkillControlRequest(EventContextBase context)
    {
        BloodManagerEventContext sharedStateContext = context as BloodManagerEventContext;
        // Answers the request by storing this component in the context.
        sharedStateContext.PCSkillControl = this;
    }

    private void OnSkillRequest(EventContextBase context)
    {
        SkillInfoEventContext callbackInfo = context as SkillInfoEventContext;
        callbackInfo.Skills = Skills;
    }

    private void OnHoneyFinished(EventContextBase context)
    {
        // Removes itself before reporting, so a later HoneyAddingFinishedEvent is not handled
        // until WaitForSlowCompletion subscribes again.
        this.Unsubscribe<HoneyAddingFinishedEvent>(OnHoneyFinished);
        this.Notify<SkillProjectileHitEvent>(new EventContextBase(this));
    }
    #endregion

    #region Public Methods
    public void ShowHints(bool showSolid, bool showPentrable)
    {
        Notify<ShowHintsEvent>(new ShowHintsEventContext(this, showSolid, showPentrable));
    }

    public void OnBloodUse(int amount)
    {
        CurrentSkillResource -= amount;

        // Example: with 10 resource and a cost of 3, this leaves 7 and reports a change of -3.
        NotifyBloodChange(-amount);
    }

    public void SetTauntEffect(int turns, float distance)
    {
        Notify<SetTauntEffectEvent>(new DistanceStatusEffectEventContext(this, turns, distance));
    }

    public void SetInvulnerability(int turns)
    {
        Notify<SetInvulnerabilityEvent>(new TimedStatusEffectEventContext(this, turns));
    }

    public Actor GetActor()
    {
        RequestActorEventContext actor = new RequestActorEventContext(this);

        Notify<RequestActorEvent>(actor);

        return actor.Act;
    }

    public void EndAfterTime(float time)
    {
        StartCoroutine(WaitForSecondsToEnd(time));
    }

    private void AddSkillDescriptionTexts()
    {
        var loader = new LocalizationTextsLoader();
        // Descriptions are always read in English. A tag with no entry is logged and its
        // description is not set.
        var skillDescriptions = loader.GetSkillItemsDescriptionTextResources(AvailableLanguages.ENGLISH_GB);

        for (int i = 0; i < Skills.Length; i++)
        {
            var description = skillDescriptions.ItemsTexts.FirstOrDefault(j => j.TAG.Equals(Skills[i].Tag));

            if(description == null)
            {
                Debug.LogError(string.Format("Missing localized description: Go to Resources/Localization/[language]/RadialMenu/SkillItemsDescription.[language].json and add the missing description for tag {0}", Skills[i].Tag));
                continue;
            }

            Skills[i].SetDescription(description.Description);
        }
    }

    public void SkillSelected(SkillBase skill)
    {
        ShowHints(skill.ShowSolidHints, skill.ShowPenetrableHints);

        skill.OnSkillSelect();
        ActiveSkill = skill;

        SkillUsedEventContext skillContext = new SkillUsedEventContext(this, skill, SkillManager.Instance.SelectedPath, true);
        
        Notify<PlayerStartsUsingSkillEvent>(skillContext);

        // Only the three targeting aiming types raise SkillAimingEvent. It is marked active here
        // and sent again as inactive on deselect or finish.
        if (skill.AimingType == SkillBase.SkillAimingType.TargetingLine ||
            skill.AimingType == SkillBase.SkillAimingType.TargetingSprite ||
            skill.AimingType == SkillBase.SkillAimingType.BombTargetingLine)
        {
            skillContext.Active = true;
            Notify<SkillAimingEvent>(skillContext);
        }
        
        if (skill.UsingColoful)
        {
            // The colorful setting is switched with (true, false) here and reversed with (false,
            // true) when the skill stops.
            Notify<ColorfulSettingChangeEvent>(new ColorfulSettingChangeEventContext(this, true, false));
        }
    }

    public void SkillDeselected(SkillBase skill)
    {
        // For a confirmed skill, the stop notifications are not sent and ActiveSkill is kept.
        // Hints are hidden and OnSkillDeselect runs in both cases.
        if (!SkillConfirmed)
        {
            SkillUsedEventContext skillContext = new SkillUsedEventContext(this, skill, SkillManager.Instance.SelectedPath, false);
            Notify<PlayerStopsUsingSkillEvent>(skillContext);

            if (skill.AimingType == SkillBase.SkillAimingType.TargetingLine ||
                skill.AimingType == SkillBase.SkillAimingType.TargetingSprite ||
                skill.AimingType == SkillBase.SkillAimingType.BombTargetingLine)
            {
                this.Notify<SkillAimingEvent>(skillContext);
            }

            if (skill.UsingColoful)
            {
                this.Notify<ColorfulSettingChangeEvent>(new ColorfulSettingChangeEventContext(this, false, true));
            }

            ActiveSkill = null;
        }
        ShowHints(false, false);
        skill.OnSkillDeselect();
    }

    /// <summary>
    /// Returns the first skill with the given ID, or null when none matches.
    /// </summary>
    public SkillBase GetSkill(TurnBasedControlComponent.ActionType type)
    {
        for (int i = 0; i < Skills.Length; i++)
        {
            if(Skills[i].SkillID == type)
            {
                return Skills[i];
            }
        }

        return null;
    }

    public void NotifyBloodChange(int change)
    {
            Notify<BloodAmountChangesEvent>(new BloodAmountChangesContext(this, CurrentSkillResource, MaxSkillResource, change));
    }


    public void WaitForSlowCompletion()
    {
        // Pairs with OnHoneyFinished, which reports the hit once the honey adding finishes.
        this.Subscribe<HoneyAddingFinishedEvent>(OnHoneyFinished);
    }

    public void SkillFinishedAction()
    {
        this.Notify<SkillProjectileHitEvent>(new EventContextBase(this));
    }

    public void AddCameraTargets(Transform[] targets)
    {
        Notify<CameraFocusTargetsEvent>(new CameraTargetEventContext(this, targets, null, ProCamera2DController.CameraMode.FocusFixed, true));
    }

    public void ObjectExists(Ammo ammoScript)
    {
        // The projectile's hit ends the skill through OnSkillFinished, while the camera is asked
        // to follow the projectile.
        ammoScript.OnHit = OnSkillFinished;
        Notify<BulletCameraCallbackEvent>(new BulletCameraCallbackEventContext(this, ammoScript));
    }

    public void OnSkillFinished(Ammo ammo)
    {
        this.Notify<SkillFinishedEvent>(new EventContextBase(this));
    }

    public void CancelAiming()
    {
        SkillUsedEventContext skillContext = new SkillUsedEventContext(this, ActiveSkill, SkillManager.Instance.SelectedPath, false);
        Notify<SkillAimingEvent>(skillContext);
    }

    public void SetCounterFill(int maxPoints)
    {
        CurrentPoints = 0;
        StartCoroutine(WaitForCounter(maxPoints));
    }

    public void WaitForExplosion(ThrowableExplosiveAmmo ammo)
    {
        // Only honey jars are handled here; other explosive ammo gets no callbacks and no finish
        // notification.
        if (ammo is HoneyJarAmmo)
        {
            HoneyJarAmmo honeyBomb = ammo as HoneyJarAmmo;
            honeyBomb.LinksHoneyed = WaitForSlowCompletion;
            honeyBomb.JarBreaksEmpty = SkillFinishedAction;

            RequestActorEventContext player = new RequestActorEventContext(this);
            Notify<RequestActorEvent>(player);
            honeyBomb.Battle = player.Act.BattleArena;
            // The skill is reported finished right away. The jar's callbacks report the later
            // outcome as SkillProjectileHitEvent.
            Notify<SkillFinishedEvent>(new EventContextBase(this));
        }
    }

    public IEnumerator WaitForSecondsToEnd(float time)
    {
        yield return Timeline.WaitForSeconds(time);
        Notify<SkillFinishedEvent>(new EventContextBase(this));
    }

    public IEnumerator WaitForCounter(int maxPoints)
    {
        // Checks once per physics step. If fewer ticks than maxPoints arrive, this coroutine keeps
        // waiting.
        while(CurrentPoints < maxPoints)
        {
            yield return new WaitForFixedUpdate();
        }

        // After the last tick, a further 0.6 seconds pass before the skill is reported finished.
        yield return Timeline.WaitForSeconds(.6f);
        Notify<SkillFinishedEvent>(new EventContextBase(this));
    }
    #endregion
}
