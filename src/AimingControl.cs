/*
 * Turns aiming input into a character's aim for a Spine skeleton. Input events arrive through
 * handlers subscribed to InputAimingEvent. Each handler updates AimingAngle and the horizontal
 * accumulator CurrentX, clamps the angle to the current stance, skill or throw limits, and maps it
 * onto the skeleton's first path constraint and IK bones. It then draws a targeting line, a
 * targeting sprite, or a dynamite trajectory with a blast circle. SubscribedForBattleEvents
 * records which input handlers are active, and the two subscribe methods switch between that
 * battle mode and real-time mode. Coroutines for sway, recoil recovery and head rotation run
 * alongside and share AimingAngle, KickBackProgress, AccuracyAngle and DrawnWeapon.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Spine;
using System.Linq;

/// <summary>
/// Relies on the base class's Subscribe, Unsubscribe, Notify and Subscriptions members to exchange
/// events with the rest of the character. It lazily fetches the actor, IK bones and Sharpshooter
/// skill by sending request events and caching the answer.
/// </summary>
public class AimingControl : MyBehaviour
{
    public WeaponController WeaponControl;
    public LineRenderer TargetingLine;
    public SpriteRenderer TargetingSprite;

    /// <summary>
    /// Angle limits in degrees, plus path-constraint positions for one stance. SetPathValue maps
    /// MaxAngle to position 0, angle 0 to CenterParameter and MinAngle to 1, then clamps the result
    /// into MinParameter..MaxParameter; GetAngleFromPathPos applies the inverse.
    /// </summary>
    [System.Serializable]
    public class AimingSetting
    {
        public float MinParameter;
        public float MaxAngle = 40;
        public float MinAngle = -40;
        public float MaxParameter = 1;
        public float CenterParameter = 0.42f;
    }

    /// <summary>
    /// Picked from CurrentState by ConstrainAimingAngle and GetAimSetting. CoverSetting is
    /// consulted only by ConstrainAimingAngle.
    /// </summary>
    public AimingSetting StandingSetting;
    public AimingSetting CrouchSetting;
    public AimingSetting CoverSetting;
    /// <summary>
    /// When a controller is connected and this is set, OnPrimaryAim treats the stick as a position:
    /// the vertical axis sets the angle directly instead of adding to it.
    /// </summary>
    public bool AbsoluteAiming;

    /// <summary>
    /// Mouse aim sensitivity
    /// </summary>
    public float MouseSensitivity = 3;

    /// <summary>
    /// Controller(left stick) aim sensitivity
    /// </summary>
    public float ControllerSensitivity = 2;

    /// <summary>
    /// Pushing force of weapon during recoil
    /// </summary>
    public float KickBack = 0.1f;
    /// <summary>
    /// Upper bound for AccuracyAngle when recoil spread from several shots accumulates in
    /// OnPrimaryWeaponShoot.
    /// </summary>
    public float MaxSpreadAngle = 20f;
    /// <summary>
    /// The start point from where we draw the predicted dynamite trajectory
    /// </summary>
    [Header("Dynamite Aiming")]
    public Vector2 AimStartPoint;
    public float TargetingLineWidth = 0.1f;
    /// <summary>
    /// Limit on CurrentX that CheckFlipping compares against: once accumulated or scaled horizontal
    /// input passes it against the facing direction, a flip is requested.
    /// </summary>
    public float FacingChangeTreshold = 75f;
    public float StartAlpha = 0.7f;
    public float EndAlpha = 0.05f;
    /// <summary>
    /// Point count of CircleBasics. After changing it, RecalculateCircleBasics must run again, or
    /// GetCirclePositions indexes past the old array.
    /// </summary>
    public int DynamiteExplosionCircleSegments = 100;
    public LineRenderer TargetingCircle;

    /// <summary>
    /// Clamp range for the throw angle while a dynamite weapon is drawn. DynamiteTargetingLine also
    /// uses MaxThrowAngle and MinThrowAngle, together with ZeroRecoilAngle and the recoil limits,
    /// to tilt the aim pivot bone.
    /// </summary>
    public float MaxThrowAngle = 60f;
    public float MinThrowAngle = -20f;
    public float ZeroRecoilAngle = 0;
    public float ThrowDuration = 0.5f;
    public float MaxRecoilAngle = 10;
    public float MinRecoilAngle = -10;

    // The color at the start of the line
    Color start = new Color(1, 1, 1, 0.7f);
    // The color at the end of the line
    Color end = new Color(1, 1, 1, 0.05f);

    /// <summary>
    /// Updated only by FacingChangesEvent; every direction vector below mirrors its x component
    /// when this is false.
    /// </summary>
    [HideInInspector]
    public bool FacingRight = true;

    /// <summary>
    /// Unit-circle points, built once in Start, that GetCirclePositions scales and offsets.
    /// </summary>
    Vector2[] CircleBasics;

    private PlayerActor actor;
    /// <summary>
    /// Fetched on first use with RequestActorEvent. If no listener fills the context, the result
    /// stays null and the request is repeated on the next access.
    /// </summary>
    public PlayerActor PActor
    {
        get
        {
            if (actor == null)
            {
                RequestActorEventContext context = new RequestActorEventContext(this);
                Notify<RequestActorEvent>(context);
                actor = context.Player;
            }
            return actor;
        }
    }

    /// <summary>
    /// The weapon currently aimed with. Several coroutines loop only while it is non-null, so
    /// setting it to null also ends OscilateSingleLine and RotateHead.
    /// </summary>
    [ReadOnly] public WeaponBase DrawnWeapon;
    /// <summary>
    /// Aim elevation in degrees before sway and spread: positive raises the line, and the facing
    /// side is applied separately through FacingRight.
    /// </summary>
    [ReadOnly] public float AimingAngle;
    /// <summary>
    /// Local x offset of the right-hand IK target: negative right after a shot, and stepped back to
    /// 0 by RecoverRecoil.
    /// </summary>
    float KickBackProgress = 0;

    [HideInInspector] public Vector2 AimingVector;
    /// <summary>
    /// Extra degrees added to the drawn line by recoil spread. It is raised per shot, capped at
    /// MaxSpreadAngle and decays in RecoverRecoil.
    /// </summary>
    [HideInInspector] public float AccuracyAngle = 0.0f;
    /// <summary>
    /// Additional angle offset added, together with AccuracyAngle, when the line and gun hand are
    /// oriented.
    /// </summary>
    [ReadOnly] public float EffectAngle = 0f;
    Coroutine RecoilCoroutine;
    /// <summary>
    /// Two-slot state: slot 0 is compared against stance values such as Crouch and UsingSkill, and
    /// slot 1 against action values such as Aiming and InCoverAiming.
    /// </summary>
    PlayerStateSystemHub.StateNames[] CurrentState = new PlayerStateSystemHub.StateNames[2];
    /// <summary>
    /// Horizontal input measure for flipping. With a mouse it accumulates deltas; with a controller
    /// it is overwritten every input, as twice the stick value times FacingChangeTreshold.
    /// </summary>
    float CurrentX = 0;
    /// <summary>
    /// Current and goal rotation of the aim pivot, which RotateHead eases between during dynamite
    /// aiming.
    /// </summary>
    float LastHeadRotation = 0;
    float TargetHeadRotation = 0;
    Coroutine HeadRotationCoroutine;
    SkillBase SkillInUse;
    /// <summary>
    /// True in battle mode, after SubscribeForBattleEvents. In that mode OnPrimaryAim is subscribed
    /// only while a weapon is drawn; in real-time mode it stays subscribed.
    /// </summary>
    bool SubscribedForBattleEvents = false;
    public float TargetingLineFadeTime = 0.5f;
    /// <summary>
    /// Path-constraint positions per second that InterpolatePathShootAndContinue moves while
    /// steering the aim to a requested target.
    /// </summary>
    public float AutomatedPathSpeed = 0.5f;

    PassiveSkill SharpshooterSkillCached;
    /// <summary>
    /// The passive skill returned for the Good skill path. A CurrentLevel above 0 adds one to
    /// weapon or skill accuracy and stability before the lookup tables are consulted.
    /// </summary>
    public PassiveSkill SharpshooterSkill
    {
        get
        {
            if (SharpshooterSkillCached == null)
            {
                SpecificSkillEventContext context = new SpecificSkillEventContext(this, SkillControl.SkillPath.Good, TurnBasedControlComponent.ActionType.PassiveSkill);

                Notify<SpecificSkillRequestEvent>(context);
                SharpshooterSkillCached = context.Skill as PassiveSkill;
            }
            return SharpshooterSkillCached;
        }
    }


    SkeletonBonesIK iKBones;
    /// <summary>
    /// Cached IK bone script, requested through BoneRequestEvent on first use and again while it is
    /// still null.
    /// </summary>
    public SkeletonBonesIK IKBones
    {
        get
        {
            if (iKBones == null)
            {
                IKScriptRequestContext context = new IKScriptRequestContext(this);
                Notify<BoneRequestEvent>(context);
                iKBones = context.SkeletonIKScript;
            }
            return iKBones;
        }
    }

    /// <summary>
    /// AimStartPoint is mirrored on x for the facing side. For example, position (2,1),
    /// AimStartPoint (0.5,0.3) and facing left give (1.5,1.3).
    /// </summary>
    public Vector2 DynamiteOriginPoint
    {
        get
        {
            Vector2 point = transform.position;
            point.y += AimStartPoint.y;
            point.x += AimStartPoint.x * (FacingRight ? 1 : -1);
            return point;
        }
    }
    /// <summary>
    /// Copies the inspector alphas into the line colors and builds CircleBasics before any dynamite
    /// or skill circle is drawn.
    /// </summary>
    public override void Start()
    {
        base.Start();
        start.a = StartAlpha;
        end.a = EndAlpha;

        AccuracyAngle = 0.0f;

        RecalculateCircleBasics();
    }

    Coroutine OscilationCoroutine;

    /// <summary>
    /// While the targeting line is shown, the hand IK target is pushed along its local x by
    /// KickBackProgress every frame, so recoil recovery from the coroutine becomes visible.
    /// </summary>
    public override void Update()
    {
        base.Update();
        if (TargetingLine.gameObject.activeInHierarchy)
        {
            IKBones.HandRightTarget.gameObject.transform.localPosition = new Vector3(KickBackProgress, 0f, 0f);
        }
    }

    /// <summary>
    /// Ends with a forced switch into real-time mode, which subscribes OnPrimaryAim and clears
    /// SubscribedForBattleEvents before any battle starts.
    /// </summary>
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        this.Subscribe<HolsterWeaponEvent>(OnPrimaryHolster);
        this.Subscribe<DrawStartEvent>(OnPrimaryDraw);
        this.Subscribe<FacingChangesEvent>(OnFacingChange);
        this.Subscribe<WeaponRecoilsEvent>(OnPrimaryWeaponShoot);
        this.Subscribe<PlayerStateChangesEvent>(OnPlayerStateChange);
        this.Subscribe<BattleEnteredEvent>(OnBattleEnter);
        this.Subscribe<BattleEndsEvent>(OnBattleEnd);
        this.Subscribe<RequestAimDirectionEvent>(OnAimDirectionRequest);
        this.Subscribe<RequestAimingInfoEvent>(OnAimingInfoRequest);
        this.Subscribe<FadeTargetingLineEvent>(OnFadeTargetingLine);
        this.Subscribe<ManualSkillTargetingActivationEvent>(OnSkillTargetingLine);
        this.Subscribe<SkillPathAimEvent>(OnSkillShoot);
        this.Subscribe<HighNoonAimingEvent>(OnHighNoonAiming);
        SubscribeForRealTimeEvents(false, true);
    }

    /// <summary>
    /// Behaves like OnPrimaryDraw but is driven by a toggle context, and acts only when it is
    /// switched on while nothing is drawn. The primary weapon must be a ColtWeapon, because its
    /// accuracy and stability are read through that cast.
    /// </summary>
    private void OnHighNoonAiming(EventContextBase context)
    {
        var toggleContext = context as ToggleEventContext;
        if (toggleContext.Toggle && DrawnWeapon == null)
        {
            // In battle mode OnPrimaryAim is not subscribed by default, so aiming input is
            // connected here; in real-time mode it already is.
            if (SubscribedForBattleEvents)
            {
                this.Subscribe<InputAimingEvent>(OnPrimaryAim);
            }            
            CurrentX = 0;
            AimingAngle = 0;
            
            DrawnWeapon = WeaponControl.PrimaryWeapon;

            // Asks for the weapon's aim attachment point and moves GunTipTrans there, so the line
            // starts at the muzzle.
            PointAttachmentEventContext toolTipContext = new PointAttachmentEventContext(this, WeaponControl.PrimaryWeapon.AimAttachmentName);

            Notify<SetPointAttachementEvent>(toolTipContext);
            IKBones.GunTipTrans.localPosition = new Vector3(toolTipContext.Attachment.X, toolTipContext.Attachment.Y);
            SetupLineBones(true);
            SetPathValue();
            ColtWeapon weapon = DrawnWeapon as ColtWeapon;
            // The sway keeps running until DrawnWeapon is cleared; the handle is kept so
            // OnSkillShoot can stop it.
            OscilationCoroutine = StartCoroutine(OscilateSingleLine(weapon));
            DrawSingleLineLocal(GetTargetingLength(weapon.Accuracy));
        }
    }

    /// <summary>
    /// Drives a scripted shot: manual aiming and sway are stopped first, so neither can move
    /// AimingAngle while the coroutine steers the path to the requested value.
    /// </summary>
    private void OnSkillShoot(EventContextBase context)
    {
        // Fire, but not with actual weapon code
        var paramEventContext = context as ShootParamEventContext;
        if (Subscriptions.ContainsKey(typeof(InputAimingEvent)))
        {
            this.Unsubscribe<InputAimingEvent>(OnPrimaryAim);
        }
        if (OscilationCoroutine != null)
        {
            StopCoroutine(OscilationCoroutine);
        }
        
        RequestMovementControllerEventContext movContext = new RequestMovementControllerEventContext(this);
        Notify<RequestMovementControllerEvent>(movContext);
        // An orientation change is requested only when the movement controller's facing differs
        // from the facing in the shot context.
        if ((!movContext.PlayerController.FacingRightProperty && paramEventContext.FacingRight) || (movContext.PlayerController.FacingRightProperty && !paramEventContext.FacingRight))
        {
            PlayerOrientationContext orientationContext = new PlayerOrientationContext(this, paramEventContext.FacingRight);
            Notify<PlayerOrientationEvent>(orientationContext);
        }

        StartCoroutine(InterpolatePathShootAndContinue(paramEventContext.PathParam, paramEventContext.AimingAngle, paramEventContext.HandPosition));
    }

    /// <summary>
    /// Moves the path position toward target at AutomatedPathSpeed per fixed step and rotates the
    /// aim pivot to match, then snaps to the exact target and angle. For example, from 0.42 to 0.6
    /// at speed 0.5 with a 0.02 step, it moves 0.01 per step, about 18 steps. If the start already
    /// equals the target, the loop is skipped.
    /// </summary>
    public IEnumerator InterpolatePathShootAndContinue(float target, float angle, Vector2 pos)
    {
        PathConstraint path = IKBones.SkeletonUtility.skeletonAnimation.Skeleton.PathConstraints.Items[0];
        float dir = Mathf.Sign(target - path.Position) * AutomatedPathSpeed;

        while ((dir > 0 && path.Position < target) || (dir < 0 && path.Position > target))
        {
            yield return new WaitForFixedUpdate();

            path.Position += dir * Timeline.fixedDeltaTime;

            IKBones.AimPivotBone.transform.rotation = Quaternion.Euler(0, 0, GetAngleFromPathPos(path.Position));
            IKBones.WeaponSlotBone.transform.localRotation = Quaternion.Euler(0, 0, 0);
        }
        path.Position = target;
        AimingAngle = angle;
        IKBones.AimPivotBone.transform.rotation = Quaternion.Euler(0, 0, AimingAngle);
        IKBones.WeaponSlotBone.transform.localRotation = Quaternion.Euler(0, 0, 0);

        ShootParamEventContext context = new ShootParamEventContext(this, target, angle, true);

        // After any shot, it waits while kickback and spread are both still recovering. With no
        // recoil at all, it waits a fixed 0.1 s. The shoot event then fires, and the continue
        // event follows 0.1 s later.
        if (KickBackProgress < 0 || AccuracyAngle > 0)
        {
            while (KickBackProgress < 0 && AccuracyAngle > 0)
            {
                yield return new WaitForFixedUpdate();
            }
        }
        else
        {
            yield return Timeline.WaitForSeconds(0.1f);
        }

        Notify<SkillShootEvent>(context);
        yield return Timeline.WaitForSeconds(0.1f);
        Notify<SkillContinueEvent>(context);
    }    

    /// <summary>
    /// Handles the second stage for skills flagged ManualLineActivation, which OnSkillAimingToggle
    /// stored in SkillInUse without showing a line. It requires SkillInUse to be set, and a false
    /// toggle does nothing here.
    /// </summary>
    private void OnSkillTargetingLine(EventContextBase context)
    {
        var toggleContext = context as ToggleEventContext;

        if (toggleContext.Toggle)
        {
            switch (SkillInUse.AimingType)
            {
                case SkillBase.SkillAimingType.TargetingLine:
                    SetupLineBones(toggleContext.Toggle);
                    // In real-time mode OnPrimaryAim is subscribed, and it must be removed before
                    // the skill handler takes the same input, or both would move AimingAngle.
                    if (!SubscribedForBattleEvents)
                    {
                        this.Unsubscribe<InputAimingEvent>(OnPrimaryAim);
                    }
                    this.Subscribe<InputAimingEvent>(OnSkillAim);
                    if (SkillInUse.Stability > 0)
                    {
                        StartCoroutine(OscilateSkillLine(SkillInUse));
                    }
                    break;
                case SkillBase.SkillAimingType.TargetingSprite:
                    SetupSpriteBones(true);
                    if (!SubscribedForBattleEvents)
                    {
                        this.Unsubscribe<InputAimingEvent>(OnPrimaryAim);
                    }
                    this.Subscribe<InputAimingEvent>(OnSpriteAim);
                    break;
                case SkillBase.SkillAimingType.BombTargetingLine:
                    // The bomb line starts in the middle of the skill's range; for example, limits
                    // of 60 and -20 start it at 20 degrees.
                    AimingAngle = (SkillInUse.AimSetting.MaxAngle + SkillInUse.AimSetting.MinAngle) / 2;
                    IKBones.AimPivotBone.mode = SkeletonUtilityBone.Mode.Override;
                    PointAttachmentEventContext pointContext = new PointAttachmentEventContext(this, SkillInUse.AimPointAttachmentName);

                    Notify<SetPointAttachementEvent>(pointContext);
                    if (pointContext.Attachment != null)
                    {
                        IKBones.GunTipTrans.localPosition = new Vector3(pointContext.Attachment.X, pointContext.Attachment.Y);
                    }
                    else
                    {
                        // Without an attachment, the line object itself is reset to its parent's
                        // origin instead of moving the gun tip.
                        TargetingLine.transform.localPosition = Vector3.zero;
                    }
                    
                    this.Subscribe<InputAimingEvent>(OnSkillAim);
                    TargetingLine.gameObject.SetActive(true);
                    TargetingCircle.gameObject.SetActive(true);
                    break;
            }
        }
    }

    private void OnFadeTargetingLine(EventContextBase context)
    {
        StartCoroutine(FadeTargetingLine());
    }

    /// <summary>
    /// Reports the muzzle's world position, AimingAngle, the path position and a unit direction
    /// mirrored for facing. AccuracyAngle and EffectAngle, which the drawn line adds, are not
    /// included.
    /// </summary>
    private void OnAimingInfoRequest(EventContextBase context)
    {
        var aimContext = context as AimingInfoEventContext;

        PathConstraint path = IKBones.SkeletonUtility.skeletonAnimation.Skeleton.PathConstraints.Items[0];

        
        aimContext.OriginPoint = IKBones.GunTip.transform.position;
        aimContext.AimingAngle = AimingAngle;
        aimContext.PathValue = path.Position;
        // For example, 30 degrees facing left gives (-0.866, 0.5).
        float cos = Mathf.Cos(AimingAngle * Mathf.Deg2Rad);
        float sin = Mathf.Sin(AimingAngle * Mathf.Deg2Rad);
        Vector2 aimVector = new Vector2(FacingRight ? cos : -cos, sin);
        aimContext.AimingDirection = aimVector.normalized;
    }

    /// <summary>
    /// Enters battle mode once; while the flag is already set, nothing happens. With unsubscribe
    /// set, OnPrimaryAim is removed first, so aiming input stays idle until a draw, skill or
    /// dynamite handler subscribes.
    /// </summary>
    void SubscribeForBattleEvents(bool unsubscribe = false)
    {
        if (!SubscribedForBattleEvents)
        {
            if (unsubscribe)
            {
                this.Unsubscribe<InputAimingEvent>(OnPrimaryAim);
            }
            this.Subscribe<SkillAimingEvent>(OnSkillAimingToggle);
            this.Subscribe<DynamiteDirectiveEvent>(OnDynamiteStartAim);
            this.Subscribe<DynamiteAimEndEvent>(OnDynamiteEndAim);
            SubscribedForBattleEvents = true;
        }
    }

    /// <summary>
    /// Returns to real-time mode, with OnPrimaryAim handling input and the battle-only handlers
    /// removed when unsubscribe is set. forceSub lets Start-time subscription run while the flag is
    /// already false.
    /// </summary>
    public void SubscribeForRealTimeEvents(bool unsubscribe = false, bool forceSub = false)
    {
        if (SubscribedForBattleEvents || forceSub)
        {
            if (unsubscribe)
            {
                this.Unsubscribe<SkillAimingEvent>(OnSkillAimingToggle);
                this.Unsubscribe<DynamiteDirectiveEvent>(OnDynamiteStartAim);
                this.Unsubscribe<DynamiteAimEndEvent>(OnDynamiteEndAim);
            }
            this.Subscribe<InputAimingEvent>(OnPrimaryAim);
            SubscribedForBattleEvents = false;
        }
    }

    /// <summary>
    /// Writes the aim as a unit vector, with x mirrored when facing left. Negative angles are
    /// shifted by 360 degrees, which leaves cos and sin unchanged: -30 and 330 give the same
    /// direction.
    /// </summary>
    private void OnAimDirectionRequest(EventContextBase context)
    {
        var dirContext = context as DirectionEventContext;

        float angleInRads = (AimingAngle > 0 ? AimingAngle : AimingAngle + 360) * Mathf.Deg2Rad;

        if (FacingRight)
        {
            dirContext.Direction.x = Mathf.Cos(angleInRads);
            dirContext.Direction.y = Mathf.Sin(angleInRads);
        }
        else
        {
            dirContext.Direction.x = -Mathf.Cos(angleInRads);
            dirContext.Direction.y = Mathf.Sin(angleInRads);
        }
    }

    private void OnBattleEnter(EventContextBase context)
    {
        SubscribeForBattleEvents(true);
    }

    private void OnBattleEnd(EventContextBase context)
    {
        SubscribeForRealTimeEvents(true);
    }

    /// <summary>
    /// Replaces CurrentState with the context's own array, since array assignment does not copy.
    /// Work happens only when slot 1 actually changes.
    /// </summary>
    private void OnPlayerStateChange(EventContextBase context)
    {
        var pscContext = context as PlayerStateChangesContext;
        // Holds the previous slot-1 value, falling back to 0 when no array is held, so the early
        // return below compares old and new.
        var cachedState = CurrentState == null ? 0 : CurrentState[1];
        CurrentState = pscContext.CurrentState;
        if (cachedState == CurrentState[1])
        {
            return;
        }
        switch (pscContext.CurrentState[1])
        {
            case PlayerStateSystemHub.StateNames.InCoverAiming:
            case PlayerStateSystemHub.StateNames.Aiming:
                // Entering an aiming state sets up the line bones after one fixed step, since a
                // negative delay means WaitForFixedUpdate.
                StartCoroutine(DelayedBonesSetup(-1, true));
                break;
            // These states keep whatever bone setup the dynamite, cannon or skill code made.
            case PlayerStateSystemHub.StateNames.DynamiteAiming:
            case PlayerStateSystemHub.StateNames.DynamiteThrow:
            case PlayerStateSystemHub.StateNames.CannonPickup:
            case PlayerStateSystemHub.StateNames.UsingSkill:
            case PlayerStateSystemHub.StateNames.UsingCanon:
                break;
            default:
                // Any other state releases the aiming bones and hides the targeting line.
                SetupLineBones(false);
                break;
        }
    }

    private void OnFacingChange(EventContextBase context)
    {
        var fcContext = context as FacingChangesContext;
        FacingRight = fcContext.FacingRight;
    }

    /// <summary>
    /// Repeated draw events are ignored while a weapon is drawn. The primary weapon must be a
    /// ColtWeapon for the sway and line length below.
    /// </summary>
    private void OnPrimaryDraw(EventContextBase context)
    {
        if (DrawnWeapon == null)
        {
            if (SubscribedForBattleEvents)
            {
                this.Subscribe<InputAimingEvent>(OnPrimaryAim);
            }
            CurrentX = 0;
            AimingAngle = 0;
            DrawnWeapon = WeaponControl.PrimaryWeapon;
            PointAttachmentEventContext toolTipContext = new PointAttachmentEventContext(this, WeaponControl.PrimaryWeapon.AimAttachmentName);

            Notify<SetPointAttachementEvent>(toolTipContext);
            IKBones.GunTipTrans.localPosition = new Vector3(toolTipContext.Attachment.X, toolTipContext.Attachment.Y);
            SetupLineBones(true);
            // This runs after SetupLineBones, which zeroes AimingAngle, so that in battle with a
            // mouse the starting angle follows the cursor height. SetPathValue then places the
            // path to match that angle.
            if (!InputManager.Instance.ControllerConnected && SubscribedForBattleEvents)
            {
                SolveBADrawWeapon();
            }
            SetPathValue();
            ColtWeapon weapon = DrawnWeapon as ColtWeapon;
            OscilationCoroutine = StartCoroutine(OscilateSingleLine(weapon));
            DrawSingleLineLocal(GetTargetingLength(weapon.Accuracy));
        }
    }

    /// <summary>
    /// Clearing DrawnWeapon also ends the sway and head-rotation coroutines on their next step.
    /// </summary>
    private void OnPrimaryHolster(EventContextBase context)
    {
        if (DrawnWeapon != null)
        {
            if (SubscribedForBattleEvents)
            {
                this.Unsubscribe<InputAimingEvent>(OnPrimaryAim);
                
            }
            
            DrawnWeapon = null;
            SetupLineBones(false);
        }
    }

    /// <summary>
    /// Handles the three input modes: absolute stick, mouse deltas and relative stick. Each then
    /// checks flipping, updates the path and redraws. Line length comes from accuracy plus the
    /// Sharpshooter bonus: accuracy 2 with the skill learned gives 3, which is 24 units.
    /// </summary>
    private void OnPrimaryAim(EventContextBase context)
    {
        InputAimingEventContext aimingContext = context as InputAimingEventContext;
        
        if (DrawnWeapon != null)
        {
            ColtWeapon weapon = DrawnWeapon as ColtWeapon;
            float maxTargetingline = GetTargetingLength(weapon.Accuracy + (SharpshooterSkill.CurrentLevel > 0 ? 1 : 0));
            if (aimingContext.IsControllerConnected && AbsoluteAiming)
            {
                // Absolute mode bypasses ConstrainAimingAngle: a vertical value of 0.5 with
                // MaxAngle 40 gives 20 degrees. A horizontal value of -0.6 with threshold 75 gives
                // CurrentX -90, which passes -75 and flips a right-facing aimer.
                AimingAngle = StandingSetting.MaxAngle * aimingContext.AimVertical;                
                CurrentX = 2 * aimingContext.AimHorizontal * FacingChangeTreshold;
                
                CheckFlipping();
                SetPathValue();
                DrawSingleLineLocal(maxTargetingline);
            }
            else if (!aimingContext.IsControllerConnected)
            {
                // Mouse deltas accumulate in CurrentX, so a flip needs sustained sideways movement
                // past FacingChangeTreshold; CheckFlipping then resets it.
                AimingAngle += aimingContext.AimVertical * MouseSensitivity;
                ConstrainAimingAngle();

                CurrentX += aimingContext.AimHorizontal;
                
                CheckFlipping();
                SetPathValue();
                DrawSingleLineLocal(maxTargetingline);
            }
            else
            {
                AimingAngle += aimingContext.AimVertical * ControllerSensitivity;
                ConstrainAimingAngle();
                CurrentX = 2 * aimingContext.AimHorizontal * FacingChangeTreshold;
                
                
                CheckFlipping();
                SetPathValue();
                DrawSingleLineLocal(maxTargetingline);
            }                       
        }

        // The pivot and weapon slot are set even when no weapon is drawn, so the pivot always
        // follows the current AimingAngle.
        IKBones.AimPivotBone.transform.rotation = Quaternion.Euler(0, 0, AimingAngle);
        IKBones.WeaponSlotBone.transform.localRotation = Quaternion.Euler(0, 0, 0);
    }

    /// <summary>
    /// Clamps AimingAngle by stance: standing by default, crouch from slot 0, and cover aiming from
    /// slot 1, which takes precedence over crouch. While a dynamite weapon is drawn, the throw
    /// limits replace all of these.
    /// </summary>
    public void ConstrainAimingAngle()
    {
        AimingSetting setting = StandingSetting;
        if (CurrentState[0] == PlayerStateSystemHub.StateNames.Crouch)
        {
            setting = CrouchSetting;
        }
        if (CurrentState[1] == PlayerStateSystemHub.StateNames.InCoverAiming)
        {
            setting = CoverSetting;
        }
        if (DrawnWeapon is DynamiteWeaponBasic)
        {
            if (AimingAngle > MaxThrowAngle)
            {
                AimingAngle = MaxThrowAngle;
            }
            if (AimingAngle < MinThrowAngle)
            {
                AimingAngle = MinThrowAngle;
            }
        }
        else
        {
            if (AimingAngle > setting.MaxAngle)
            {
                AimingAngle = setting.MaxAngle;
            }
            if (AimingAngle < setting.MinAngle)
            {
                AimingAngle = setting.MinAngle;
            }
        }        
    }

    /// <summary>
    /// Pushes the hand back by KickBack and widens the spread by the weapon's RecoilSpread, capped
    /// at MaxSpreadAngle. For example, 15 plus 8 is capped to 20. Only one recovery coroutine runs
    /// at a time.
    /// </summary>
    private void OnPrimaryWeaponShoot(EventContextBase context)
    {
        KickBackProgress = -KickBack;
        AccuracyAngle += (DrawnWeapon as ColtWeapon).RecoilSpread;
        AccuracyAngle = AccuracyAngle > MaxSpreadAngle ? MaxSpreadAngle : AccuracyAngle;

        if (RecoilCoroutine == null)
        {
            RecoilCoroutine = StartCoroutine(RecoverRecoil());
        }
    }

    /// <summary>
    /// Does nothing without an explosive weapon. Otherwise it swaps DrawnWeapon to it, starts at 20
    /// degrees, takes manual control of the pivot and connects OnDynamiteAim.
    /// </summary>
    private void OnDynamiteStartAim(EventContextBase context)
    {
        if (WeaponControl.ExplosiveWeapon == null)
        {
            return;
        }

        AimingAngle = 20;
        DrawnWeapon = WeaponControl.ExplosiveWeapon;

        IKBones.AimPivotBone.mode = SkeletonUtilityBone.Mode.Override;
        PointAttachmentEventContext pointContext = new PointAttachmentEventContext(this, WeaponControl.ExplosiveWeapon.AimAttachmentName);

        Notify<SetPointAttachementEvent>(pointContext);
        if (pointContext.Attachment != null)
        {
            IKBones.GunTipTrans.localPosition = new Vector3(pointContext.Attachment.X, pointContext.Attachment.Y);
        }
        else
        {
            TargetingLine.transform.localPosition = Vector3.zero;
        }
        this.Subscribe<InputAimingEvent>(OnDynamiteAim);
        TargetingLine.gameObject.SetActive(true);
        // The circle is activated only after this first draw, so if it was inactive its points are
        // set on the next aim input.
        DynamiteTargetingLine(WeaponControl.ExplosiveWeapon);
        TargetingCircle.gameObject.SetActive(true);
    }

    /// <summary>
    /// Clearing DrawnWeapon here also stops RotateHead, which then zeroes the pivot before the bone
    /// returns to Follow mode.
    /// </summary>
    private void OnDynamiteEndAim(EventContextBase context)
    {
        DrawnWeapon = null;
        IKBones.AimPivotBone.mode = SkeletonUtilityBone.Mode.Follow;
        TargetingLine.gameObject.SetActive(false);
        this.Unsubscribe<InputAimingEvent>(OnDynamiteAim);
        TargetingCircle.gameObject.SetActive(false);
    }

    /// <summary>
    /// Uses the same input handling as OnPrimaryAim. Because DrawnWeapon is now dynamite,
    /// ConstrainAimingAngle applies the throw limits before the trajectory is redrawn.
    /// </summary>
    private void OnDynamiteAim(EventContextBase context)
    {
        InputAimingEventContext aimingContext = context as InputAimingEventContext;
        if (aimingContext.IsControllerConnected)
        {
            AimingAngle += aimingContext.AimVertical * ControllerSensitivity;
            CurrentX = 2 * aimingContext.AimHorizontal * FacingChangeTreshold;
        }
        else
        {
            AimingAngle += aimingContext.AimVertical * MouseSensitivity;
            CurrentX += aimingContext.AimHorizontal;
        }

        ConstrainAimingAngle();

        CheckFlipping();
        DynamiteTargetingLine(DrawnWeapon as DynamiteWeaponBasic);


        // Only one head-rotation coroutine runs; it clears its handle when it ends.
        if (HeadRotationCoroutine == null)
        {
            HeadRotationCoroutine = StartCoroutine(RotateHead());
        }
    }

    private void OnSkillAimingToggle(EventContextBase context)
    {        
        var skillContext = context as SkillUsedEventContext;
        // The token "<copy_primary>" in the skill's attachment name is replaced by the primary
        // weapon's attachment name, so a skill can reuse the gun's muzzle point.
        PointAttachmentEventContext pointContext = new PointAttachmentEventContext(this, skillContext.TargetSkill.AimPointAttachmentName.Replace("<copy_primary>", WeaponControl.PrimaryWeapon.AimAttachmentName));

        Notify<SetPointAttachementEvent>(pointContext);
        if (skillContext.Active)
        {
            SkillInUse = skillContext.TargetSkill;

            switch (skillContext.TargetSkill.AimingType)
            {
                case SkillBase.SkillAimingType.TargetingLine:                
                case SkillBase.SkillAimingType.BombTargetingLine:

                    IKBones.GunTipTrans.localPosition = new Vector3(pointContext.Attachment.X, pointContext.Attachment.Y);
                    // Skills with ManualLineActivation only record the skill and muzzle here;
                    // OnSkillTargetingLine later shows the line and connects input.
                    if (!SkillInUse.ManualLineActivation)
                    {
                        SetupLineBones(true);
                        if (!SubscribedForBattleEvents)
                        {
                            this.Unsubscribe<InputAimingEvent>(OnPrimaryAim);
                        }
                        TargetingLine.useWorldSpace = skillContext.TargetSkill.DrawInWorldCoordinates;
                        SetSkillPointAttachement(SkillInUse);

                        this.Subscribe<InputAimingEvent>(OnSkillAim);
                        if (SkillInUse.Stability > 0)
                        {
                            StartCoroutine(OscilateSkillLine(SkillInUse));
                        }
                    }
                    break;
                case SkillBase.SkillAimingType.TargetingSprite:
                    IKBones.GunTipTrans.transform.localPosition = new Vector3(pointContext.Attachment.X, pointContext.Attachment.Y);
                    TargetingSprite.sprite = SkillInUse.GetSpriteTargeting();
                    if (!SkillInUse.ManualLineActivation)
                    {
                        SetupSpriteBones(true);
                        if (!SubscribedForBattleEvents)
                        {
                            this.Unsubscribe<InputAimingEvent>(OnPrimaryAim);
                        }
                        this.Subscribe<InputAimingEvent>(OnSpriteAim);
                    }
                    break;
            }
        }
        else
        {
            switch (SkillInUse.AimingType)
            {
                case SkillBase.SkillAimingType.TargetingLine:
                    SetupLineBones(false);
                    TargetingLine.useWorldSpace = false;
                    // HighNoon aims through OnPrimaryAim, with DrawnWeapon set by
                    // OnHighNoonAiming. Removing that handler and clearing the weapon also ends
                    // OscilateSingleLine.
                    if (SkillInUse is HighNoon)
                    {
                        if (Subscriptions.ContainsKey(typeof(InputAimingEvent)))
                        {
                            this.Unsubscribe<InputAimingEvent>(OnPrimaryAim);
                        }
                        DrawnWeapon = null;
                    }
                    else
                    {
                        this.Unsubscribe<InputAimingEvent>(OnSkillAim);
                    }
                    // In real-time mode, input goes back to primary aiming once the skill is
                    // dropped.
                    if (!SubscribedForBattleEvents)
                    {
                        this.Subscribe<InputAimingEvent>(OnPrimaryAim);
                    }
                    break;
                case SkillBase.SkillAimingType.TargetingSprite:
                    SetupSpriteBones(false);
                    this.Unsubscribe<InputAimingEvent>(OnSpriteAim);
                    if (!SubscribedForBattleEvents)
                    {
                        DrawnWeapon = null;
                        this.Unsubscribe<InputAimingEvent>(OnSpriteAim);
                    }
                    break;
                case SkillBase.SkillAimingType.BombTargetingLine:
                    this.Unsubscribe<InputAimingEvent>(OnSkillAim);
                    TargetingLine.gameObject.SetActive(false);
                    TargetingCircle.gameObject.SetActive(false);
                    // SetupLineBones zeroes AimingAngle, so the bomb angle is saved and restored
                    // around it.
                    var tempAngle = AimingAngle;
                    SetupLineBones(false);
                    AimingAngle = tempAngle;
                    break;
            }
            // Clearing SkillInUse ends OscilateSkillLine and makes OnSkillAim and OnSpriteAim
            // ignore input.
            SkillInUse = null;
        }
    }

    /// <summary>
    /// Same input handling as OnSkillAim, but it rotates the targeting sprite instead of drawing a
    /// line. It ignores input when no skill is in use.
    /// </summary>
    private void OnSpriteAim(EventContextBase context)
    {
        var aimingContext = context as InputAimingEventContext;
        if (SkillInUse != null)
        {
            if (aimingContext.IsControllerConnected)
            {
                AimingAngle += aimingContext.AimVertical * ControllerSensitivity;
                ConstraintSkillAiming(SkillInUse);
                CurrentX = 2 * aimingContext.AimHorizontal * FacingChangeTreshold;
                CheckFlipping();
                SetSkillPathValue(SkillInUse);
                SpriteAiming(SkillInUse);
            }
            else
            {
                AimingAngle += aimingContext.AimVertical * MouseSensitivity;
                ConstraintSkillAiming(SkillInUse);
                CurrentX += aimingContext.AimHorizontal;
                CheckFlipping();
                SetSkillPathValue(SkillInUse);
                SpriteAiming(SkillInUse);
            }
        }
    }

    /// <summary>
    /// Clamps to the skill's own limits, updates the path with the skill's setting and asks the
    /// skill for its line points.
    /// </summary>
    private void OnSkillAim(EventContextBase context)
    {
        var aimingContext = context as InputAimingEventContext;
        if (SkillInUse != null )
        {
            if (aimingContext.IsControllerConnected)
            {
                AimingAngle += aimingContext.AimVertical * ControllerSensitivity;
                ConstraintSkillAiming(SkillInUse);
                CurrentX = 2 * aimingContext.AimHorizontal * FacingChangeTreshold;
                CheckFlipping();
                SetSkillPathValue(SkillInUse);
                CustomTargetingLines(SkillInUse);
            }
            else
            {
                AimingAngle += aimingContext.AimVertical * MouseSensitivity;
                ConstraintSkillAiming(SkillInUse);
                CurrentX += aimingContext.AimHorizontal;
                CheckFlipping();
                SetSkillPathValue(SkillInUse);
                CustomTargetingLines(SkillInUse);
            }            
        }
    }

    /// <summary>
    /// BATTLE only function, get the current aiming vector based on next battle action
    /// </summary>
    public void SolveBADrawWeapon()
    {
        // The start angle is the vertical distance from the muzzle to the mouse ray's origin,
        // times MouseSensitivity, with no clamp. For example, 2 units above the muzzle at
        // sensitivity 3 gives 6 degrees.
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        Vector3 dir = (ray.origin - IKBones.GunTip.transform.position);
        float yDiff = dir.y;
        AimingAngle = yDiff * MouseSensitivity;
    }

    /// <summary>
    /// An empty attachment name leaves the gun tip where it is.
    /// </summary>
    public void SetSkillPointAttachement(SkillBase skill)
    {
        if (!string.IsNullOrEmpty(skill.AimPointAttachmentName))
        {
            PointAttachmentEventContext context = new PointAttachmentEventContext(this, skill.AimPointAttachmentName);
            Notify<SetPointAttachementEvent>(context);
            IKBones.GunTipTrans.localPosition = new Vector3(context.Attachment.X, context.Attachment.Y);
        }
    }

    /// <summary>
    /// Returns a new two-element array holding the first two entries in reverse order. It needs at
    /// least two entries, and any further entries are not copied.
    /// </summary>
    public Vector3[] SwapVertices(Vector3[] verts)
    {
        Vector3[] toSwap = new Vector3[2];
        toSwap[0] = verts[1];
        toSwap[1] = verts[0];
        return toSwap;
    }

    /// <summary>
    /// Only requests a flip through AimerFlipsEvent; FacingRight changes only when
    /// FacingChangesEvent arrives.
    /// </summary>
    public void CheckFlipping()
    {
        // In battle with a mouse, a flip is requested whenever the cursor ray lies on the other
        // side of the character, and CurrentX is left untouched.
        if (SubscribedForBattleEvents && !InputManager.Instance.ControllerConnected)
        {
            // BA mouse-based aiming - Pick a new way
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            Vector3 dir = (ray.origin - transform.position);

            if ((FacingRight && dir.x < 0) || (!FacingRight && dir.x > 0))
            {
                Notify<AimerFlipsEvent>(new EventContextBase(this));
            }
        }
        else
        {
            // Otherwise CurrentX must pass the threshold against the facing direction, and it is
            // reset after the request so the next flip needs fresh input.
            if (FacingRight && CurrentX < -FacingChangeTreshold || !FacingRight && CurrentX > FacingChangeTreshold)
            {
                Notify<AimerFlipsEvent>(new EventContextBase(this));
                CurrentX = 0;
            }
        }
        
    }

    /// <summary>
    /// Uses else-if, which clamps correctly as long as MaxAngle is not below MinAngle.
    /// </summary>
    public void ConstraintSkillAiming(SkillBase skill)
    {
        if (AimingAngle > skill.AimSetting.MaxAngle)
        {
            AimingAngle = skill.AimSetting.MaxAngle;
        }
        else if (AimingAngle < skill.AimSetting.MinAngle)
        {
            AimingAngle = skill.AimSetting.MinAngle;
        }
    }
    /// <summary>
    /// Chooses the setting used for path mapping: crouch, or the skill's setting when slot 0 is
    /// UsingSkill and a skill is held. CoverSetting is not considered here.
    /// </summary>
    public AimingSetting GetAimSetting()
    {
        AimingSetting setting = StandingSetting;
        if (CurrentState[0] == PlayerStateSystemHub.StateNames.Crouch)
        {
            setting = CrouchSetting;
        }
        if (CurrentState[0] == PlayerStateSystemHub.StateNames.UsingSkill && SkillInUse != null)
        {
            setting = SkillInUse.AimSetting;
        }
        return setting;
    }

    /// <summary>
    /// Unlike SetupLineBones, this leaves the path position alone, and on release it does not
    /// return the aim pivot to Follow or reset head rotation.
    /// </summary>
    private void SetupSpriteBones(bool aim)
    {
        PathConstraint path = IKBones.SkeletonUtility.skeletonAnimation.Skeleton.PathConstraints.Items[0];
        if (aim)
        {
            path.Data.PositionMode = PositionMode.Percent;
            path.TranslateMix = 1;
            AimingAngle = 0;
            IKBones.HandRightTarget.mode = SkeletonUtilityBone.Mode.Override;            
            IKBones.AimPivotBone.mode = SkeletonUtilityBone.Mode.Override;
            IKBones.WeaponSlotBone.mode = SkeletonUtilityBone.Mode.Override;
            IKBones.GunHandBone.mode = SkeletonUtilityBone.Mode.Override;
            IKBones.WeaponSlotBone.position = false; //stop translation bone
            IKBones.WeaponSlotBone.transform.localRotation = Quaternion.Euler(0, 0, 0);
        }
        else
        {
            AimingAngle = 0;
            path.TranslateMix = 0;
            IKBones.HandRightTarget.mode = SkeletonUtilityBone.Mode.Follow;            
            IKBones.WeaponSlotBone.mode = SkeletonUtilityBone.Mode.Follow;
            IKBones.WeaponSlotBone.position = true;
            IKBones.GunHandBone.mode = SkeletonUtilityBone.Mode.Follow;
        }
        TargetingSprite.gameObject.SetActive(aim);
    }

    /// <summary>
    /// Aiming puts the path in percent mode at the center of the current setting, puts the hand,
    /// pivot, weapon slot and gun hand under script control, and restores the line alphas.
    /// Releasing hands them back to the animation.
    /// </summary>
    void SetupLineBones(bool aim)
    {
        PathConstraint path = IKBones.SkeletonUtility.skeletonAnimation.Skeleton.PathConstraints.Items[0];
        if (aim)
        {
            path.Data.PositionMode = PositionMode.Percent;
            path.TranslateMix = 1;
            AimingAngle = 0;
            AimingSetting setting = GetAimSetting();
            // For example, CenterParameter 0.42 places the hand at 42 percent along the path,
            // which GetAngleFromPathPos maps to 0 degrees.
            path.Position = setting.CenterParameter;
            IKBones.HandRightTarget.mode = SkeletonUtilityBone.Mode.Override;
            IKBones.AimPivotBone.mode = SkeletonUtilityBone.Mode.Override;
            IKBones.WeaponSlotBone.mode = SkeletonUtilityBone.Mode.Override;
            IKBones.GunHandBone.mode = SkeletonUtilityBone.Mode.Override;
            IKBones.WeaponSlotBone.position = false; //stop translation bone
            IKBones.WeaponSlotBone.transform.localRotation = Quaternion.Euler(0, 0, 0);
            start.a = StartAlpha;
            end.a = EndAlpha;
        }
        else
        {
            AimingAngle = 0;
            path.TranslateMix = 0;
            TargetHeadRotation = 0;
            // The pivot is reset over a frame by the coroutine rather than being switched to
            // Follow at once.
            StartCoroutine(DisableHeadRotation());
            IKBones.HandRightTarget.mode = SkeletonUtilityBone.Mode.Follow;
            IKBones.WeaponSlotBone.mode = SkeletonUtilityBone.Mode.Follow;
            IKBones.AimPivotBone.mode = SkeletonUtilityBone.Mode.Follow;
            IKBones.WeaponSlotBone.position = true;
            IKBones.GunHandBone.mode = SkeletonUtilityBone.Mode.Follow;
        }
        TargetingLine.gameObject.SetActive(aim);
    }

    /// <summary>
    /// Zeroes the pivot's world rotation, waits one frame, then returns the bone to animation
    /// control.
    /// </summary>
    public IEnumerator DisableHeadRotation()
    {
        IKBones.AimPivotBone.transform.rotation = Quaternion.Euler(0, 0, 0);
        yield return null;
        IKBones.AimPivotBone.mode = SkeletonUtilityBone.Mode.Follow;
    }

    /// <summary>
    /// Each fixed step lowers alpha by the step and multiplies both color alphas by it, so the fade
    /// compounds and runs faster than linear. For example, 0.5 s with a 0.02 step gives 0.04 per
    /// step and about 25 steps. The colors reach the renderer only when a draw method assigns them.
    /// </summary>
    public IEnumerator FadeTargetingLine()
    {
        float alpha = 1;
        float step = (1 / TargetingLineFadeTime) * Timeline.fixedDeltaTime;
        while (alpha > 0)
        {
            yield return new WaitForFixedUpdate();
            alpha -= step;
            start.a *= alpha;
            end.a *= alpha;
        }
        // Hides the line, then restores the inspector alphas so the next line starts at full
        // strength.
        TargetingLine.gameObject.SetActive(false);

        // Clean alpha
        start.a = StartAlpha;
        end.a = EndAlpha;
    }

    /// <summary>
    /// Uses the same angle-to-path mapping as SetPathValue, but with the skill's AimSetting, and it
    /// forces TranslateMix to 1.
    /// </summary>
    void SetSkillPathValue(SkillBase skill)
    {
        PathConstraint path = IKBones.SkeletonUtility.skeletonAnimation.Skeleton.PathConstraints.Items[0];
        path.TranslateMix = 1;
        if (AimingAngle > 0)
        {
            float midPart = (skill.AimSetting.MaxAngle - AimingAngle) / skill.AimSetting.MaxAngle;            
            path.Position = midPart * skill.AimSetting.CenterParameter;
        }
        else
        {
            float midPart = AimingAngle / skill.AimSetting.MinAngle;
            float remain = 1 - skill.AimSetting.CenterParameter;
            path.Position = midPart * remain + skill.AimSetting.CenterParameter;
        }

        if (path.Position > skill.AimSetting.MaxParameter)
        {
            path.Position = skill.AimSetting.MaxParameter;
        }
        if (path.Position < skill.AimSetting.MinParameter)
        {
            path.Position = skill.AimSetting.MinParameter;
        }

        Vector2 aimVector = new Vector2();

        float temp = Mathf.Abs(AimingAngle) * Mathf.Deg2Rad;

        aimVector.x = Mathf.Cos(temp) * (FacingRight ? 1f : -1f);
        aimVector.y = Mathf.Sin(temp) * (AimingAngle > 0 ? 1f : -1f);
        AimingVector = aimVector;
        IKBones.HandRightTarget.transform.localPosition = new Vector3(KickBackProgress, 0f, 0f);
    }

    /// <summary>
    /// Maps AimingAngle onto the first path constraint and stores the resulting unit aim vector in
    /// AimingVector. With limits of 40 and -40 and a center of 0.42: 20 degrees gives
    /// (40-20)/40*0.42 = 0.21, 0 gives 0.42, and -20 gives 0.5*0.58+0.42 = 0.71.
    /// </summary>
    void SetPathValue()
    {
        PathConstraint path = IKBones.SkeletonUtility.skeletonAnimation.Skeleton.PathConstraints.Items[0];
        AimingSetting setting = GetAimSetting();
        if (AimingAngle > 0)
        {
            float midPart = (setting.MaxAngle - AimingAngle) / setting.MaxAngle;
            path.Position = midPart * setting.CenterParameter;
        }
        else
        {
            float midPart = AimingAngle / setting.MinAngle;
            float remain = 1 - setting.CenterParameter;
            path.Position = midPart * remain + setting.CenterParameter;
        }

        // Clamps the result into the setting's parameter range, so a narrower
        // MinParameter..MaxParameter stops the hand before the path ends.
        if (path.Position > setting.MaxParameter)
        {
            path.Position = setting.MaxParameter;
        }
        if (path.Position < setting.MinParameter)
        {
            path.Position = setting.MinParameter;
        }

        // Built from the absolute angle, with signs restored from FacingRight and the angle's
        // sign, which gives the same unit vector as cos and sin of the signed angle.
        Vector2 aimVector = new Vector2();
        
        float temp = Mathf.Abs(AimingAngle) * Mathf.Deg2Rad;

        aimVector.x = Mathf.Cos(temp) * (FacingRight ? 1f : -1f);
        aimVector.y = Mathf.Sin(temp) * (AimingAngle > 0 ? 1f : -1f);
        AimingVector = aimVector;
        IKBones.HandRightTarget.transform.localPosition = new Vector3(KickBackProgress, 0f, 0f);
    }

    /// <summary>
    /// Runs until both kickback and spread are gone. The decay rate is fixed at the start from the
    /// drawn weapon: RecoilSpread 8 over AccuracySpeed 0.5 gives 16 per time unit.
    /// </summary>
    public IEnumerator RecoverRecoil()
    {
        var speed = (DrawnWeapon as ColtWeapon).RecoilSpread / (DrawnWeapon as ColtWeapon).AccuracySpeed;
        while (AccuracyAngle > 0f || KickBackProgress < 0f)
        {
            yield return Timeline.WaitForSeconds(0.02f);

            // With KickBack 0.1, a shot's -0.1 returns in ten ticks of 0.01 each, and any
            // overshoot is snapped to 0.
            if (KickBackProgress < 0)
            {
                KickBackProgress += KickBack / 10;
            }
            else
            {
                KickBackProgress = 0;
            }
            AccuracyAngle -= speed * Timeline.fixedDeltaTime;
            AccuracyAngle = AccuracyAngle < 0 ? 0 : AccuracyAngle;
        }
        // Clearing the handle lets the next shot start a fresh recovery.
        RecoilCoroutine = null;
    }

    /// <summary>
    /// Each fixed step moves the pivot 10 percent of the way toward TargetHeadRotation, using
    /// angle-aware interpolation. Within 0.2 degrees it snaps to the target. The pivot is zeroed
    /// when the weapon is put away.
    /// </summary>
    public IEnumerator RotateHead()
    {
        while (DrawnWeapon != null)
        {
            if (Mathf.Abs(LastHeadRotation - TargetHeadRotation) < 0.2f)
            {
                IKBones.AimPivotBone.transform.rotation = Quaternion.Euler(0, 0, TargetHeadRotation);
                LastHeadRotation = TargetHeadRotation;
            }
            else
            {
                float currenRot = Mathf.LerpAngle(LastHeadRotation, TargetHeadRotation, 0.1f);
                LastHeadRotation = currenRot;
                IKBones.AimPivotBone.transform.rotation = Quaternion.Euler(0, 0, currenRot);
            }
            yield return new WaitForFixedUpdate();
        }
        IKBones.AimPivotBone.transform.rotation = Quaternion.Euler(0, 0, 0);
        HeadRotationCoroutine = null;
    }

    /// <summary>
    /// Sways AimingAngle up and down at a speed set by stability, turning after a random amount
    /// between 2 and the maximum and pausing 0.2 s at each turn. For example, stability 2 gives a
    /// maximum of 16 and 6.5 degrees per second. Only the angle changes; bones and line follow on
    /// the next aim input. The sway stops when SkillInUse is cleared.
    /// </summary>
    public IEnumerator OscilateSkillLine(SkillBase skill)
    {
        float maxOscilation = GetMaxOscilation(skill.Stability + (SharpshooterSkill.CurrentLevel > 0 ? 1 : 0));
        float speed = GetOscilationSpeed(skill.Stability + (SharpshooterSkill.CurrentLevel > 0 ? 1 : 0));

        float amount = Random.Range(2, maxOscilation);
        bool rise = true;

        float change = 0;

        while (SkillInUse != null)
        {
            yield return new WaitForFixedUpdate();
            if (rise)
            {
                change += speed * Timeline.fixedDeltaTime;
                AimingAngle += speed * Timeline.fixedDeltaTime;
                if (change >= amount)
                {
                    amount = Random.Range(2, maxOscilation);
                    change = 0;
                    rise = false;
                    yield return Timeline.WaitForSeconds(0.2f);
                }
            }
            else
            {
                change += speed * Timeline.fixedDeltaTime;
                AimingAngle -= speed * Timeline.fixedDeltaTime;
                if (change >= amount)
                {
                    amount = Random.Range(2, maxOscilation);
                    change = 0;
                    rise = true;
                    yield return Timeline.WaitForSeconds(0.2f);
                }
            }
        }
    }

    /// <summary>
    /// Same sway as OscilateSkillLine, but it uses the weapon's stability and runs while
    /// DrawnWeapon is set.
    /// </summary>
    public IEnumerator OscilateSingleLine(ColtWeapon weaponUsed)
    {
        float maxOscilation = GetMaxOscilation(weaponUsed.Stability + (SharpshooterSkill.CurrentLevel > 0 ? 1 : 0));
        float speed = GetOscilationSpeed(weaponUsed.Stability + (SharpshooterSkill.CurrentLevel > 0 ? 1 : 0));

        float amount = Random.Range(2, maxOscilation);
        bool rise = true;

        float change = 0;

        while (DrawnWeapon != null)
        {
            yield return new WaitForFixedUpdate();
            if (rise)
            {

                change += speed * Timeline.fixedDeltaTime;
                AimingAngle += speed * Timeline.fixedDeltaTime;
                if (change >= amount)
                {
                    amount = Random.Range(2, maxOscilation);
                    change = 0;
                    rise = false;
                    yield return Timeline.WaitForSeconds(0.2f);
                }
            }
            else
            {
                change += speed * Timeline.fixedDeltaTime;
                AimingAngle -= speed * Timeline.fixedDeltaTime;
                if (change >= amount)
                {
                    amount = Random.Range(2, maxOscilation);
                    change = 0;
                    rise = true;
                    yield return Timeline.WaitForSeconds(0.2f);
                }
            }
        }
        // Clears the handle so OnSkillShoot does not stop a coroutine that has already ended.
        OscilationCoroutine = null;
    }

    /// <summary>
    /// Inverse of the SetPathValue mapping, after clamping pos into 0..1. With limits of 40 and -40
    /// and a center of 0.42: 0.21 gives 40-0.5*40 = 20, and 0.71 gives 0.29/0.58*-40 = -20.
    /// </summary>
    public float GetAngleFromPathPos(float pos)
    {
        float position = pos;

        position = position < 0 ? 0 : position;
        position = position > 1 ? 1 : position;

        AimingSetting setting = GetAimSetting();

        if (position < setting.CenterParameter)
        {
            float midPart = (setting.MaxAngle - position / setting.CenterParameter * (setting.MaxAngle));
            return midPart;
        }
        else
        {
            float remain = (1 - setting.CenterParameter);
            float part = (position - setting.CenterParameter) / remain * setting.MinAngle;
            return part;
        }
    }

    /// <summary>
    /// Higher stability gives a smaller maximum swing; 3 and any unlisted value give 8.
    /// </summary>
    public float GetMaxOscilation(int stability)
    {
        switch (stability)
        {
            case 1:
                return 24;
            case 2:
                return 16;
            case 3:
                return 8;
            default:
                        return 8;

        }
    }

    /// <summary>
    /// Sway speed in degrees per second; stability 4 gives 1, and unlisted values give 3.
    /// </summary>
    public float GetOscilationSpeed(int stability)
    {
        switch (stability)
        {
            case 1:
                return 10;
            case 2:
                return 6.5f;
            case 3:
                return 3;
            case 4:
                return 1;
            default:
                return 3;
        }
    }
    /// <summary>
    /// Eight units per accuracy point from 1 to 4, and 24 otherwise. Accuracy 4 plus the
    /// Sharpshooter bonus becomes 5, which gives 24.
    /// </summary>
    public float GetTargetingLength(int accuracy)
    {
        switch (accuracy)
        {
            case 1:
                return 8;
            case 2:
                return 16;
            case 3:
                return 24;
            case 4:
                return 32;
            default:
                return 24;
        }
    }
    /// <summary>
    /// Draws the predicted throw path from DynamiteOriginPoint and tilts the aim pivot for the
    /// throw angle. It also draws the blast circle around the last path point when the circle is
    /// active.
    /// </summary>
    public void DynamiteTargetingLine(DynamiteWeaponBasic weapon)
    {
        TargetingLine.transform.rotation = Quaternion.identity;
        
        float cos = Mathf.Cos(AimingAngle * Mathf.Deg2Rad);
        float sin = Mathf.Sin(AimingAngle * Mathf.Deg2Rad);
        Vector2 aimVector = FacingRight ? new Vector2(cos, sin) : new Vector2(-cos, sin);
        // The launch velocity is the unit aim direction times the weapon's ThrowForce.
        aimVector *= weapon.ThrowForce;
        ForceSolver force = weapon.AmmoScript.Force;
        System.Collections.Generic.List<Vector3> positions = ForceSolver.GetTrajectory(aimVector, DynamiteOriginPoint, force.Gravity, force.Mass, force.Bounciness, force.StaticFriction, force.DynamicFriction, 80, 0.1f);
        // Each point is divided by the line's absolute lossy scale, as in DrawSingleLineLocal, so
        // a mirrored or scaled parent does not distort the path.
        for (int i = 0; i < positions.Count; i++)
        {
            positions[i] = new Vector3(positions[i].x / Mathf.Abs(TargetingLine.transform.lossyScale.x), positions[i].y / Mathf.Abs(TargetingLine.transform.lossyScale.y));
        }

        // For example, with a zero angle of 0, 30 degrees gives 30/60*10 = 5, and -10 degrees
        // gives -10/-20*-10 = -5.
        float angle = AimingAngle > ZeroRecoilAngle ? ((AimingAngle - ZeroRecoilAngle) / MaxThrowAngle) * MaxRecoilAngle : ((AimingAngle - ZeroRecoilAngle) / MinThrowAngle) * MinRecoilAngle;
        
        IKBones.AimPivotBone.transform.localRotation = Quaternion.Euler(0, 0, angle);
        TargetingLine.positionCount = positions.Count;
        TargetingLine.SetPositions(positions.ToArray());
        TargetingLine.startWidth = TargetingLineWidth;
        TargetingLine.endWidth = TargetingLineWidth;
        TargetingLine.GetComponent<Renderer>().sortingOrder = 100;
        TargetingLine.startColor = start;
        // Both ends use the start color.
        TargetingLine.endColor = start;
        TargetingLine.transform.rotation = Quaternion.Euler(0, 0, 0);

        // Needs a non-empty trajectory, since the last point is read for the circle center. The
        // blast size grows by the short-fuse skill's explosion_radius value.
        if (TargetingCircle.gameObject.activeSelf)
        {
            float diameter = WeaponControl.ExplosiveWeapon.BlastDiameter;
            diameter += WeaponControl.ShortFuseSkill.GetValF("explosion_radius");
            Vector3[] linePoints = GetCirclePositions(positions[positions.Count - 1], diameter);
            TargetingCircle.positionCount = linePoints.Length;
            TargetingCircle.SetPositions(linePoints);
            TargetingCircle.GetComponent<Renderer>().sortingOrder = 101;
            TargetingCircle.transform.rotation = Quaternion.Euler(0, 0, 0);
        }
    }

    /// <summary>
    /// Orients the gun hand with the full angle, including spread and effect, mirrored by a 180
    /// degree Y turn when facing left. The skill then builds the line from the gun tip's world
    /// position.
    /// </summary>
    public void CustomTargetingLines(SkillBase skill)
    {
        Vector2 aimAngle = Vector2.zero;
        float angle = AimingAngle + AccuracyAngle + EffectAngle;

        IKBones.GunHandBone.transform.rotation = Quaternion.Euler(0f, FacingRight ? 0 : 180f, angle);

        angle *= Mathf.Deg2Rad;

        aimAngle.x = Mathf.Cos(angle) * (FacingRight ? 1 : -1);
        aimAngle.y = Mathf.Sin(angle);

        Vector2 position = IKBones.GunTipTrans.transform.position;

        Vector3[] line = skill.TargetingLine(position, aimAngle, IKBones.GunHandBone.transform.eulerAngles.z, PActor);

        TargetingLine.positionCount = line.Length;
        TargetingLine.SetPositions(line);
        TargetingLine.startWidth = TargetingLineWidth;
        TargetingLine.endWidth = TargetingLineWidth;
        TargetingLine.GetComponent<Renderer>().sortingOrder = 100;
        TargetingLine.startColor = start;
        TargetingLine.endColor = end;
        TargetingLine.transform.localRotation = Quaternion.Euler(0, 0, 0);

        if (TargetingCircle.gameObject.activeSelf)
        {
            // Centers the circle on the last point the skill returned, so the skill must return at
            // least one point while the circle is shown.
            Vector3[] linePoints = GetCirclePositions(line[line.Length - 1], SkillInUse.GetRadius);
            TargetingCircle.positionCount = linePoints.Length;
            TargetingCircle.SetPositions(linePoints);
            TargetingCircle.GetComponent<Renderer>().sortingOrder = 101;
        }
    }

    /// <summary>
    /// Draws a two-point line from the line object's origin along its own local x, with zero local
    /// rotation. Its world direction therefore comes from its parents, which the gun-hand rotation
    /// above turns.
    /// </summary>
    public void DrawSingleLineLocal(float maxLength)
    {
        Vector3[] line = new Vector3[2];
        line[0] = Vector3.zero;
        Vector3 position = TargetingLine.transform.position + line[0]; //If we use world coordinates, it will be from the muzzle point
        Vector2 aimAngle = Vector2.zero;
        float angle = AimingAngle + AccuracyAngle + EffectAngle;

        IKBones.GunHandBone.transform.rotation = Quaternion.Euler(0f, FacingRight ? 0 : 180f, angle);
        
        angle *= Mathf.Deg2Rad;

        aimAngle.x = Mathf.Cos(angle) * (FacingRight ? 1 : -1);
        aimAngle.y = Mathf.Sin(angle);

        // The length is the distance to the first blocking hit along the full aim direction, or
        // maxLength when nothing blocks.
        float distance = GetPrimaryLineLength(position, aimAngle, maxLength);

        Vector3 vec = Vector3.right * distance;

        //global scale is always 1 so we need to divide with the local scale to get it back to 1 in the global
        vec.x /= Mathf.Abs(TargetingLine.transform.lossyScale.x);
        vec.y /= Mathf.Abs(TargetingLine.transform.lossyScale.y);
        
        // For example, a hit at 10 units under a lossy x scale of -0.5 gives a local end point 20
        // units along x.
        line[1] = line[0] + vec;

        TargetingLine.positionCount = 2;
        TargetingLine.SetPositions(line);
        TargetingLine.startWidth = TargetingLineWidth;
        TargetingLine.endWidth = TargetingLineWidth;
        TargetingLine.GetComponent<Renderer>().sortingOrder = 100;
        TargetingLine.startColor = start;
        TargetingLine.endColor = end;
        TargetingLine.transform.localRotation = Quaternion.Euler(0, 0, 0);
    }

    /// <summary>
    /// Applies the same rotation to the sprite and the weapon slot, mirrored by Y for facing, with
    /// AimingAngle as the Z angle.
    /// </summary>
    public void SpriteAiming(SkillBase skill)
    {
        var quater = Quaternion.Euler(0f, FacingRight ? 0 : 180f, AimingAngle);
        TargetingSprite.transform.rotation = quater;
        IKBones.WeaponSlotBone.transform.rotation = quater;
    }

    /// <summary>
    /// Scales the cached unit points by radius and moves them to center.
    /// </summary>
    public Vector3[] GetCirclePositions(Vector2 center, float radius)
    {
        Vector3[] positions = new Vector3[DynamiteExplosionCircleSegments];
        for (int i = 0; i < DynamiteExplosionCircleSegments; i++)
        {
            positions[i] = CircleBasics[i] * radius + center;
        }

        return positions;
    }



    public void RecalculateCircleBasics()
    {
        CircleBasics = new Vector2[DynamiteExplosionCircleSegments];
        // Dividing by segments minus one puts the last point on top of the first, closing the
        // loop. For example, 100 segments give a step of about 0.0635 radians.
        float timeStep = (2 * Mathf.PI) / (DynamiteExplosionCircleSegments - 1);
        for (int i = 0; i < DynamiteExplosionCircleSegments; i++)
        {
            float x = timeStep * i;
            Vector2 pos = new Vector2(Mathf.Cos(x), Mathf.Sin(x));
            CircleBasics[i] = pos;
        }
    }

    /// <summary>
    /// Finds the two centers of circles of the given radius through both points. The perpendicular
    /// bisector is written as x = n2*y + n1 and substituted into the circle equation, giving a
    /// quadratic in y.
    /// </summary>
    public void GetCircleCenter(Vector3 pos1, Vector3 pos2, float radius, out Vector2 cent1, out Vector2 cent2)
    {
        cent1 = new Vector2();
        cent2 = new Vector2();

        float xy1Sum = (pos1.x * pos1.x) + (pos1.y * pos1.y);
        float xy2Sum = (pos2.x * pos2.x) + (pos2.y * pos2.y);

        // Requires different x values for the two points, since both n1 and n2 divide by their
        // difference.
        float n1 = xy2Sum - xy1Sum;
        n1 /= (2 * (pos2.x - pos1.x));

        float n2 = (pos1.y - pos2.y) / (pos2.x - pos1.x);

        float A = (n2 * n2) + 1;

        float B = ((2 * n2 * n1) - (2 * pos2.x * n2) - (2 * pos2.y));

        float C = n1 * n1 - (2 * pos2.x * n1) + (pos2.x * pos2.x) + (pos2.y * pos2.y) - radius * radius;

        // If the points are more than twice the radius apart, det is negative and Mathf.Sqrt
        // yields NaN for both centers.
        float det = B * B - 4 * A * C;
        float sqrt = Mathf.Sqrt(det);

        cent1.y = (-B + sqrt) / (2 * A);
        cent2.y = (-B - sqrt) / (2 * A);

        cent1.x = (n2 * cent1.y) + n1;
        cent2.x = (n2 * cent2.y) + n1;
    }

    public List<Vector3> GetDynamiteTargetingLine(Vector2 initVelocity, Vector2 origin)
    {
        Vector2 velocity = initVelocity;

        List<Vector3> positions = new List<Vector3>();

        Vector2 prevGizmoPosition = origin;

        int resolution = 35;

        positions.Add(Vector3.zero);

        for (int i = 0; i < resolution; i++)
        {
        }
        return positions;
    }

    /// <summary>
    /// In battle, it finds the first hit, along the line's mask plus characters, that player ammo
    /// cannot penetrate. Outside battle, it uses a single raycast against the vision-blocking mask.
    /// </summary>
    public float GetPrimaryLineLength(Vector2 start, Vector2 vec, float maxLength)
    {
        if (SubscribedForBattleEvents)
        {
            RaycastHit2D[] hit = Physics2D.LinecastAll(start, start + (vec.normalized * maxLength), MasksHolder.Instance.GetTargetingLineMask(SubscribedForBattleEvents) | MasksHolder.Instance.CharactersMask);
            for (int i = 0; i < hit.Length; i++)
            {
                // The cover the actor is standing behind never stops its own line.
                if (PActor.ActiveCover != null && PActor.ActiveCover.Collider == hit[i].collider)
                {
                    continue;
                }
                if (MasksHolder.Instance.BelongsToLayerMask(hit[i].collider.gameObject, MasksHolder.Instance.CharactersMask))
                {
                    // Among character colliders only "BodyHead" tags count, compared
                    // case-insensitively. Hits on the actor's own hub, on colliders without a
                    // MyBehaviour, or on actors of the same affiliation are skipped.
                    if (string.Compare(hit[i].collider.tag, "BodyHead", true) != 0)
                    {
                        continue;
                    }

                    MyBehaviour character = hit[i].collider.GetComponent<MyBehaviour>();
                    if (character != null && character.ParentSystemHub == PActor.ParentSystemHub)
                    {
                        continue;
                    }
                    if (character == null)
                    {
                        continue;
                    }
                    Actor actorOfChar = character.ParentSystemHub.GetComponent<Actor>();
                    if (actorOfChar && PActor.Affiliation == actorOfChar.Affiliation)
                    {
                        continue;
                    }
                }
                // Non-character hits, and enemy heads, end the line unless they carry a component
                // that lets player ammo penetrate.
                ColliderPenetrableByAmmo penetrableByAmmo = hit[i].collider.GetComponent<ColliderPenetrableByAmmo>();
                if (penetrableByAmmo == null || (!penetrableByAmmo.CanPenetrate(Actor.Factions.Player)))
                {
                    return hit[i].distance;
                }
            }
            return maxLength;
        }
        else
        {
            RaycastHit2D hit = Physics2D.Raycast(start, vec, maxLength, MasksHolder.Instance.GetVisionBlockingMask(SubscribedForBattleEvents));
            if (hit)
            {
                return hit.distance;
            }
            return maxLength;
        }
    }

    /// <summary>
    /// A time of zero or less waits one fixed step; otherwise it waits the given time before
    /// setting up or releasing the line bones.
    /// </summary>
    public IEnumerator DelayedBonesSetup(float time, bool set)
    {
        if (time <= 0)
        {
            yield return new WaitForFixedUpdate();
        }
        else
        {
            yield return Timeline.WaitForSeconds(time);
        }
        SetupLineBones(set);
    }
}
