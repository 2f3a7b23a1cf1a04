/*
 * Turns aiming input into an aim angle for the drawn primary weapon or the active skill, and shows
 * that aim as a targeting line or sprite while posing the Spine skeleton's aim pivot bone to
 * match. Drawing or holstering a weapon, and starting, cancelling or confirming skill aiming,
 * subscribe or unsubscribe an aiming handler for InputAimingEvent. Each handler adds scaled
 * vertical input to AimingAngle, clamps it, feeds horizontal input into CurrentX to decide when to
 * flip facing, and then redraws. AimingAngle and FacingRight are also read by the direction and
 * aiming-info requests that other components send. Returning the bone to Follow mode goes through
 * the BoneRotationDelay coroutine, which is stopped whenever bone aiming starts again.
 */
using Spine.Unity;
using System.Collections;
using UnityEngine;

public class PCAimingControl : MyBehaviour
{
	public PCWeaponController WeaponControl;
	public LineRenderer TargetingLine;
	public SpriteRenderer TargetingSprite;
	public AimingControl.AimingSetting StandingSetting;
	/// <summary>
	/// Written only by SetPathValue: a unit vector built from the size of AimingAngle, with x
	/// signed by facing and y signed by the angle.
	/// </summary>
	private Vector2 AimingVector;
	[ReadOnly]
	public WeaponBase DrawnWeapon;
	[ReadOnly]
	public float AimingAngle;
	[ReadOnly]
	public float PathParameter;
	/// <summary>
	/// Horizontal aim input compared against plus or minus FacingChangeTreshold in CheckFlipping.
	/// It accumulates with mouse input and is overwritten with controller input.
	/// </summary>
	private float CurrentX;
	[HideInInspector]
	public bool FacingRight = true;
	private PlayerStateSystemHub.StateNames[] CurrentState;
	public float MouseSensitivity = 3.0f;
	public float ControllerSensitivity = 2.0f;
	public float TargetingLineWidth = 0.1f;
	public float FacingChangeTreshold = 75;
	public float StartAlpha = 0.7f;
	public float EndAlpha = 0.05f;
	/// <summary>
	/// The alpha of these colours is overwritten from StartAlpha and EndAlpha in Start and
	/// SetupLineBones, so the inspector values win over these literals.
	/// </summary>
	Color start = new Color(1, 1, 1, 0.7f);
	Color end = new Color(1, 1, 1, 0.05f);
	private bool SubscribedForBattleEvents;
	private SkeletonBonesIK iKBones;
	public SkillBase ActiveSkill;

	/// <summary>
	/// Lazily asks listeners for the IK script through BoneRequestEvent and caches it. If nobody
	/// fills the context, the result stays null and the request is repeated on the next access.
	/// </summary>
	public SkeletonBonesIK IKBones
	{
		get
		{
			if (iKBones == null)
			{
				IKScriptRequestContext context = new IKScriptRequestContext(this);
				this.Notify<BoneRequestEvent>(context, false);
				iKBones = context.SkeletonIKScript;
			}

			return iKBones;
		}
	}

	private PlayerActor actor;
    public Coroutine BoneRotationDelay;
    /// <summary>
    /// Same lazy request-and-cache pattern as IKBones, using RequestActorEvent; a null answer is
    /// not cached.
    /// </summary>
    public PlayerActor PActor
    {
        get
        {
            if (actor != null)
                return actor;

            var request = new RequestActorEventContext(this);
            this.Notify<RequestActorEvent>(request, false);
            actor = request.Player;
            return actor;
        }
    }

    public override void Start()
    {
        base.Start();
        start.a = StartAlpha;
        end.a = EndAlpha;
	}
    /// <summary>
    /// InputAimingEvent is not subscribed here; it is added and removed per weapon or skill, so
    /// aiming input is only handled while something is being aimed.
    /// </summary>
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        this.Subscribe<HolsterWeaponEvent>(OnPrimaryHolster, false);
		this.Subscribe<DrawStartEvent>(OnPrimaryDraw, false);
		this.Subscribe<FacingChangesEvent>(OnFacingChange, false);
		this.Subscribe<WeaponRecoilsEvent>(OnPrimaryWeaponShoot, false);
		this.Subscribe<PlayerStateChangesEvent>(OnPlayerStateChange, false);
		this.Subscribe<RequestAimDirectionEvent>(OnAimDirectionRequest, false);
		this.Subscribe<RequestAimingInfoEvent>(OnAimingInfoRequest, false);
		this.Subscribe<SkillAimingEvent>(OnSkillAimingToggle, false);
		this.Subscribe<SkillConfirmEvent>(OnSkillConfirmed, false);
        this.Subscribe<ManualSkillTargetingActivationEvent>(OnSkillAimingManual, false);
    }
    ///////////////--------------EVENT HANDLING STUFF----------------\\\\\\\\\\\\\\\\\\\\\

    
    private void OnSkillConfirmed(EventContextBase context)
    {
        if(ActiveSkill != null)
        {
            switch (ActiveSkill.AimingType)
            {
                case SkillBase.SkillAimingType.TargetingLine:
                    SetupCardBones(false);
                    this.Unsubscribe<InputAimingEvent>(OnSkillAimBone);
                    ActiveSkill = null;
                    break;

                case SkillBase.SkillAimingType.BombTargetingLine:
                    TargetingLine.gameObject.SetActive(false);
                    this.Unsubscribe<InputAimingEvent>(OnSkillAim);
                    ActiveSkill = null;
                    break;
            }
            
        }
    }
    /// <summary>
    /// Starts aiming for the skill stored earlier by OnSkillAimingToggle; ActiveSkill is
    /// dereferenced without a null check, so that toggle must come first. A false Toggle does
    /// nothing here.
    /// </summary>
    private void OnSkillAimingManual(EventContextBase context)
    {
        ToggleEventContext toggleContext = context as ToggleEventContext;
        if (toggleContext.Toggle)
        {
            switch (ActiveSkill.AimingType)
            {
                case SkillBase.SkillAimingType.TargetingLine:
                    this.Subscribe<InputAimingEvent>(OnSkillAimBone);
                    CurrentX = 0;
                    AimingAngle = 0;
                    SetupCardBones(true);
                    break;
 
                case SkillBase.SkillAimingType.BombTargetingLine:
                    // The bomb line starts tilted 20 degrees upward and does not take over the aim
                    // bone.
                    AimingAngle = 20;
                    TargetingLine.gameObject.SetActive(true);
                    this.Subscribe<InputAimingEvent>(OnSkillAim);
                    break;
                case SkillBase.SkillAimingType.TargetingSprite:
                    break;
            }
        }
    }
    private void OnFacingChange(EventContextBase context)
	{
		FacingChangesContext senderContext = context as FacingChangesContext;
		FacingRight = senderContext.FacingRight;
	}

	private void OnPlayerStateChange(EventContextBase context)
	{
		PlayerStateChangesContext playerContext = context as PlayerStateChangesContext;
		CurrentState = playerContext.CurrentState;
	}

	/// <summary>
	/// Writes a unit direction mirrored in x for left facing. For example, AimingAngle 30 while
	/// facing left gives (-0.866, 0.5).
	/// </summary>
	private void OnAimDirectionRequest(EventContextBase context)
	{
		DirectionEventContext vectorContext = context as DirectionEventContext;
		float angle = (AimingAngle > 0 ? AimingAngle : AimingAngle + 360) * Mathf.Deg2Rad;
		if (FacingRight)
		{
			vectorContext.Direction.x = Mathf.Cos(angle);
			vectorContext.Direction.y = Mathf.Sin(angle);
		}
		else
		{
			vectorContext.Direction.x = -Mathf.Cos(angle);
			vectorContext.Direction.y = Mathf.Sin(angle);
		}
	}

	/// <summary>
	/// Origin is the gun tip bone's world position. The direction uses the same mirroring as
	/// OnAimDirectionRequest.
	/// </summary>
	private void OnAimingInfoRequest(EventContextBase context)
	{
		AimingInfoEventContext infoContext = context as AimingInfoEventContext;

		infoContext.OriginPoint = IKBones.GunTip.transform.position;
		float ux = Mathf.Cos(AimingAngle * Mathf.Deg2Rad);
		float uy = Mathf.Sin(AimingAngle * Mathf.Deg2Rad);
		Vector2 u = new Vector2(FacingRight ? ux : -ux, uy);
		infoContext.AimingDirection = u.normalized;
	}

	/// <summary>
	/// The shotgun is checked first. A drawn weapon that is neither a shotgun nor a Colt is left
	/// drawn.
	/// </summary>
	private void OnPrimaryHolster(EventContextBase context)
	{
		if (DrawnWeapon != null)
		{
			if(DrawnWeapon as ShotgunWeapon)
			{
				HolsterPrimaryShotgun();
				return;
			}
			ColtWeapon weapon = DrawnWeapon as ColtWeapon;
			if (weapon != null)
			{
				HolsterPrimaryColt();
			}
		}
	}

	/// <summary>
	/// Acts only when nothing is drawn, so repeated draw events cannot subscribe a second aiming
	/// handler.
	/// </summary>
	private void OnPrimaryDraw(EventContextBase context)
	{
		if (DrawnWeapon == null)
		{
			if (WeaponControl.PrimaryWeapon as ShotgunWeapon)
			{
				DrawPrimaryShotgun();
				return;
			}
			{ 
				ColtWeapon weapon = WeaponControl.PrimaryWeapon as ColtWeapon;
				if (weapon != null)
				{
					DrawPrimaryColt();
				}
			}
		}
		
	}

    private void OnPrimaryWeaponShoot(EventContextBase context)
    {
 
    }

	/// <summary>
	/// Mouse input accumulates CurrentX. Controller input sets it to 2 * stick * threshold, so with
	/// a threshold of 75 a stick value of -0.6 gives -90 and flips a right-facing aimer. The angle
	/// is clamped before SetPathValue reads it, and flipping is checked before the line is drawn.
	/// </summary>
	private void OnPrimaryAim(EventContextBase context)
	{

		InputAimingEventContext aimContext = context as InputAimingEventContext;

		if (DrawnWeapon != null)
		{

			// This handler is only subscribed by DrawPrimaryColt, so DrawnWeapon is expected to be
			// a ColtWeapon here.
			ColtWeapon weapon = DrawnWeapon as ColtWeapon;
            float maxLength = GetTargetingLength(weapon.Accuracy);
			if (!aimContext.IsControllerConnected)
			{
				AimingAngle += aimContext.AimVertical * MouseSensitivity;
				ConstrainAimingAngle();
				CurrentX += aimContext.AimHorizontal;
				CheckFlipping();
				SetPathValue();
				DrawSingleLineLocal(maxLength);
			}
			else
			{
				AimingAngle += aimContext.AimVertical * ControllerSensitivity;
				ConstrainAimingAngle();
				CurrentX = 2 * aimContext.AimHorizontal * FacingChangeTreshold;
				CheckFlipping();
				SetPathValue();
				DrawSingleLineLocal(maxLength);

			}
		}
	}

	/// <summary>
	/// Same input handling as OnPrimaryAim, but instead of moving the path and line it rotates the
	/// aim pivot bone directly by AimingAngle.
	/// </summary>
	private void OnShotgunAim(EventContextBase context)
	{

		InputAimingEventContext aimContext = context as InputAimingEventContext;

		if (DrawnWeapon != null)
		{

			ShotgunWeapon weapon = DrawnWeapon as ShotgunWeapon;
			if (!aimContext.IsControllerConnected)
			{
				AimingAngle += aimContext.AimVertical * MouseSensitivity;
				ConstrainAimingAngle();
				CurrentX += aimContext.AimHorizontal;
				CheckFlipping();
			}
			else
			{
				AimingAngle += aimContext.AimVertical * ControllerSensitivity;
				ConstrainAimingAngle();
				CurrentX = 2 * aimContext.AimHorizontal * FacingChangeTreshold;
				CheckFlipping();
			}
			IKBones.AimPivotBone.transform.localRotation = Quaternion.Euler(0,0, AimingAngle);
		}
	}

    private void OnSkillAimingToggle(EventContextBase context)
    {
        SkillUsedEventContext skillAimContext = context as SkillUsedEventContext;
        if (skillAimContext.Active)
        {
            ActiveSkill = skillAimContext.TargetSkill;
        }
        else
        {
            // Cancelling undoes whatever the skill's aiming type set up and then clears the skill.
            // TargetingSprite (the reticule) set nothing up.
            if(ActiveSkill != null)
            {
                switch (ActiveSkill.AimingType)
                {
                    case SkillBase.SkillAimingType.BombTargetingLine:
                        TargetingLine.gameObject.SetActive(false);
                        this.Unsubscribe<InputAimingEvent>(OnSkillAim);
                        break;
                    case SkillBase.SkillAimingType.TargetingLine:
                        SetupCardBones(false);
                        this.Unsubscribe<InputAimingEvent>(OnSkillAimBone);
                        break;
                    case SkillBase.SkillAimingType.TargetingSprite:
                        break;
                }
                ActiveSkill = null;
            }
        }
    }

    /// <summary>
    /// Handles input for bomb-style skills: it clamps to the skill's own aim setting and redraws
    /// the skill's custom line from the grenade bone.
    /// </summary>
    private void OnSkillAim(EventContextBase context)
    {
        InputAimingEventContext aimContext = context as InputAimingEventContext;

        if(ActiveSkill != null)
        {
            if (!aimContext.IsControllerConnected)
            {
                AimingAngle += aimContext.AimVertical * MouseSensitivity;
                ConstraintSkillAiming(ActiveSkill);
                CurrentX += aimContext.AimHorizontal;
                CheckFlipping();
                CustomTargetingLines(ActiveSkill);
            }
            else
            {
                AimingAngle += aimContext.AimVertical * ControllerSensitivity;
                ConstraintSkillAiming(ActiveSkill);
                CurrentX = 2 * aimContext.AimHorizontal * FacingChangeTreshold;
                CheckFlipping();
                CustomTargetingLines(ActiveSkill);
            }
        }
    }

    /// <summary>
    /// Handles input for line skills aimed with the bone: it clamps to the skill setting, redraws
    /// the line from the knife bone, and then rotates the pivot bone.
    /// </summary>
    private void OnSkillAimBone(EventContextBase context)
    {
        InputAimingEventContext aimContext = context as InputAimingEventContext;

        if (ActiveSkill != null)
        {
            ShotgunWeapon weapon = DrawnWeapon as ShotgunWeapon;
            if (!aimContext.IsControllerConnected)
            {
                AimingAngle += aimContext.AimVertical * MouseSensitivity;
                ConstraintSkillAiming(ActiveSkill);
                CurrentX += aimContext.AimHorizontal;
                CheckFlipping();
            }
            else
            {
                AimingAngle += aimContext.AimVertical * ControllerSensitivity;
                ConstraintSkillAiming(ActiveSkill);
                CurrentX = 2 * aimContext.AimHorizontal * FacingChangeTreshold;
                CheckFlipping();
            }
            SkillTargetingLinesBone(ActiveSkill);
            IKBones.AimPivotBone.transform.localRotation = Quaternion.Euler(0, 0, AimingAngle);
        }
    }

    /// <summary>
    /// DrawnWeapon is assigned before the oscillation coroutine starts, because that coroutine
    /// loops only while DrawnWeapon is non-null. Holstering ends it.
    /// </summary>
    public void DrawPrimaryColt()
	{
		this.Subscribe<InputAimingEvent>(OnPrimaryAim);
		CurrentX = 0;
		AimingAngle = 0;
		DrawnWeapon = WeaponControl.PrimaryWeapon;
		SetupLineBones(true);
		SetPathValue();
		ColtWeapon weapon = DrawnWeapon as ColtWeapon;
		StartCoroutine(OscilateSingleLine(weapon));
        float maxLength = GetTargetingLength(weapon.Accuracy);
		DrawSingleLineLocal(maxLength);
	}

	/// <summary>
	/// Clearing DrawnWeapon also ends the running OscilateSingleLine loop at its next step.
	/// </summary>
	public void HolsterPrimaryColt()
	{
		this.Unsubscribe<InputAimingEvent>(OnPrimaryAim);
		DrawnWeapon = null;
		SetupLineBones(false);
	}

	public void DrawPrimaryShotgun()
	{
		this.Subscribe<InputAimingEvent>(OnShotgunAim);
		CurrentX = 0;
		AimingAngle = 0;
		DrawnWeapon = WeaponControl.PrimaryWeapon;
		SetupSpriteBones(true);
	}

	public void HolsterPrimaryShotgun()
	{
		this.Unsubscribe<InputAimingEvent>(OnShotgunAim);
		DrawnWeapon = null;
		SetupSpriteBones(false);
	}

	/// <summary>
	/// Starting to aim stops any pending ease-back so it cannot keep rotating the bone, then puts
	/// the pivot bone in Override mode. Stopping starts the ease-back, which hands the bone back
	/// later.
	/// </summary>
	private void SetupCardBones(bool aim) {
		if (aim)
		{
			if (BoneRotationDelay != null)
			{
				StopCoroutine(BoneRotationDelay);
				BoneRotationDelay = null;
			}
			AimingAngle = 0;
			IKBones.AimPivotBone.mode = SkeletonUtilityBone.Mode.Override;
		}
		else
		{
			BoneRotationDelay = StartCoroutine(DelayBoneRotationSetupEnd());
		}
		TargetingLine.gameObject.SetActive(aim);
	}

	/// <summary>
	/// Same bone hand-off as SetupCardBones, but it toggles the targeting sprite instead of the
	/// line.
	/// </summary>
	private void SetupSpriteBones(bool aim)
	{
		if (aim)
		{
			if(BoneRotationDelay != null)
			{
				StopCoroutine(BoneRotationDelay);
				BoneRotationDelay = null;
			}
			AimingAngle = 0;	
			IKBones.AimPivotBone.mode = SkeletonUtilityBone.Mode.Override;
		}
		else
		{
			BoneRotationDelay = StartCoroutine(DelayBoneRotationSetupEnd());
		}
		TargetingSprite.gameObject.SetActive(aim);
	}

	private void SetupLineBones(bool aim)
	{
		// The skeleton's first path constraint is used as the aim path; it is put into percent
		// mode at the centre parameter while aiming, and its translate mix is zeroed when aiming
		// stops.
		Spine.PathConstraint path = IKBones.SkeletonUtility.skeletonAnimation.Skeleton.PathConstraints.Items[0];
		if (aim)
		{
			path.Data.PositionMode = Spine.PositionMode.Percent;
			path.TranslateMix = 1;
			AimingAngle = 0;
			AimingControl.AimingSetting setting = GetAimSetting();
			path.Position = setting.CenterParameter;
			start.a = StartAlpha;
			end.a = EndAlpha;
		}
		else
		{
			AimingAngle = 0;
			path.TranslateMix = 0;
		}
		TargetingLine.gameObject.SetActive(aim);
	}

	/// <summary>
	/// Maps the angle onto the path position. With MaxAngle 60, MinAngle -40 and parameters Min
	/// 0.2, Center 0.5, Max 0.8: angle 30 gives (60-30)/60 = 0.5, so 0.5*0.3+0.2 = 0.35. Angle -20
	/// gives 0.5*0.3+0.5 = 0.65. Angle 0 takes the else branch and lands on Center. Results are
	/// then clamped to the Min to Max range.
	/// </summary>
	private void SetPathValue()
	{
		Spine.PathConstraint path = IKBones.SkeletonUtility.skeletonAnimation.Skeleton.PathConstraints.Items[0];

		AimingControl.AimingSetting setting = GetAimSetting();

		if (AimingAngle > 0)
		{
			float percentAngle = (setting.MaxAngle - AimingAngle) / (setting.MaxAngle);
			path.Position = percentAngle * (setting.CenterParameter - setting.MinParameter) + setting.MinParameter;
		}
		else
		{
			float percentAngle = AimingAngle / setting.MinAngle;
			float inverseRange = setting.MaxParameter - setting.CenterParameter;
			path.Position = percentAngle * inverseRange + setting.CenterParameter;
		}
		if (path.Position > setting.MaxParameter)
		{
			path.Position = setting.MaxParameter;
		}
		if (path.Position < setting.MinParameter)
		{
			path.position = setting.MinParameter;
		}
		PathParameter = path.position;
		AimingVector = new Vector2();
		float rad = Mathf.Abs(AimingAngle) * Mathf.Deg2Rad;
		AimingVector.x = Mathf.Cos(rad) * (FacingRight ? 1 : -1);
		AimingVector.y = Mathf.Sin(rad) * (AimingAngle > 0 ? 1 : -1);
	}

	/// <summary>
	/// Raycasts in world space from the line's position plus the gun tip offset. The line itself is
	/// stored along its own local x axis, so the world distance is divided by the absolute lossy
	/// scale. For example, a hit 10 units away with scale -2 gives a local length of 5.
	/// </summary>
	public void DrawSingleLineLocal(float maxLength)
	{
		Vector3[] positions = new Vector3[2];
		positions[0] = WeaponControl.PrimaryWeapon.GunTipOffset;
		Vector3 scaledOffset = TargetingLine.transform.position + positions[0];
		Vector2 aimingDirection = Vector2.zero;
		float angle = AimingAngle;
		angle *= Mathf.Deg2Rad;
		aimingDirection.x = Mathf.Cos(angle) * (FacingRight ? 1 : -1);
		aimingDirection.y = Mathf.Sin(angle);

		RaycastHit2D hit = Physics2D.Raycast(scaledOffset, aimingDirection, maxLength, MasksHolder.Instance.ArenaTargetingLineMask);

		ColliderPenetrableByAmmo penetrable = hit ? hit.collider.gameObject.GetComponent<ColliderPenetrableByAmmo>() : null;
		// A hit shortens the line unless the collider carries ColliderPenetrableByAmmo and lets
		// the player faction through; otherwise the line runs the full maxLength.
		if (hit && !(penetrable != null && penetrable.CanPenetrate(Actor.Factions.Player)))
		{
			Vector3 scaledShootingVector = Vector3.right * (hit.point - (Vector2) scaledOffset).magnitude;
			scaledShootingVector.x /= Mathf.Abs(TargetingLine.transform.lossyScale.x);
			scaledShootingVector.y /= Mathf.Abs(TargetingLine.transform.lossyScale.y);
			positions[1] = positions[0] + scaledShootingVector;
		}
		else
		{
			Vector3 scaledShootingVector = Vector3.right * maxLength;
			scaledShootingVector.x /= Mathf.Abs(TargetingLine.transform.lossyScale.x);
			scaledShootingVector.y /= Mathf.Abs(TargetingLine.transform.lossyScale.y);
			positions[1] = positions[0] + scaledShootingVector;
		}

		TargetingLine.positionCount = 2;
		TargetingLine.SetPositions(positions);
		TargetingLine.startWidth = TargetingLineWidth;
		TargetingLine.endWidth = TargetingLineWidth;
		TargetingLine.sortingOrder = 100;
		TargetingLine.startColor = start;
		TargetingLine.endColor = end;
		TargetingLine.transform.localRotation = Quaternion.Euler(0, 0, 0);
	}

    /// <summary>
    /// Reparents the line under the grenade bone at zero local offset, asks the skill for its
    /// points, and divides each point by the line's absolute scale per axis before drawing. It
    /// passes the z component of the bone's rotation quaternion as given.
    /// </summary>
    public void CustomTargetingLines(SkillBase skill)
    {
        Vector2 aimingDirection = Vector2.zero;
        float angle = AimingAngle;
        angle *= Mathf.Deg2Rad;
        aimingDirection.x = Mathf.Cos(angle) * (FacingRight ? 1 : -1);
        aimingDirection.y = Mathf.Sin(angle);


        TargetingLine.transform.SetParent(WeaponControl.SkillGuntipGrenadeBone.transform);
        TargetingLine.transform.localPosition = Vector3.zero;
        Vector2 origin = WeaponControl.SkillGuntipGrenadeBone.transform.position;
        Vector3[] positions = skill.TargetingLine(origin, aimingDirection, WeaponControl.SkillGuntipGrenadeBone.transform.rotation.z, PActor);
        for (int i = 0; i < positions.Length; i++)
        {
            positions[i] = new Vector3(positions[i].x / Mathf.Abs(TargetingLine.transform.lossyScale.x), positions[i].y / Mathf.Abs(TargetingLine.transform.lossyScale.y));
        }

        TargetingLine.positionCount = positions.Length;
        TargetingLine.SetPositions(positions);
        TargetingLine.startWidth = TargetingLineWidth;
        TargetingLine.endWidth = TargetingLineWidth;
        TargetingLine.sortingOrder = 100;
        TargetingLine.startColor = start;
        TargetingLine.endColor = end;
        TargetingLine.transform.rotation = Quaternion.Euler(0, 0, 0);
    }

    /// <summary>
    /// Same as CustomTargetingLines but anchored to the knife bone, and it resets localRotation
    /// rather than world rotation.
    /// </summary>
    public void SkillTargetingLinesBone(SkillBase skill)
    {
        Vector2 aimingDirection = Vector2.zero;
        float angle = AimingAngle;
        angle *= Mathf.Deg2Rad;
        aimingDirection.x = Mathf.Cos(angle) * (FacingRight ? 1 : -1);
        aimingDirection.y = Mathf.Sin(angle);


        TargetingLine.transform.SetParent(WeaponControl.SkillGuntipKnifeBone.transform);
        TargetingLine.transform.localPosition = Vector3.zero;
        Vector2 origin = WeaponControl.SkillGuntipKnifeBone.transform.position;
        Vector3[] positions = skill.TargetingLine(origin, aimingDirection, WeaponControl.SkillGuntipKnifeBone.transform.rotation.z, PActor);
        for (int i = 0; i < positions.Length; i++)
        {
            positions[i] = new Vector3(positions[i].x / Mathf.Abs(TargetingLine.transform.lossyScale.x), positions[i].y / Mathf.Abs(TargetingLine.transform.lossyScale.y));
        }

        TargetingLine.positionCount = positions.Length;
        TargetingLine.SetPositions(positions);
        TargetingLine.startWidth = TargetingLineWidth;
        TargetingLine.endWidth = TargetingLineWidth;
        TargetingLine.sortingOrder = 100;
        TargetingLine.startColor = start;
        TargetingLine.endColor = end;
        TargetingLine.transform.localRotation = Quaternion.Euler(0, 0, 0);
    }

    /// <summary>
    /// Returns StandingSetting regardless of player state.
    /// </summary>
    public AimingControl.AimingSetting GetAimSetting()
	{
        AimingControl.AimingSetting setting = StandingSetting;
		return setting;
	}

	/// <summary>
	/// When SubscribedForBattleEvents is true, it flips toward the mouse cursor's side of the
	/// player. Otherwise it flips once CurrentX passes the threshold against the facing, and it
	/// resets CurrentX so the next flip needs the full threshold again.
	/// </summary>
	public void CheckFlipping()
	{
		if (SubscribedForBattleEvents)
		{
			Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
			Vector3 targetingVector = mouseRay.origin - transform.position;
			if ((FacingRight && targetingVector.x < 0) || (!FacingRight && targetingVector.x > 0))
			{
				this.Notify<AimerFlipsEvent>(new EventContextBase(this), false);
			}
		}
		else
		{
			if ((FacingRight && CurrentX < -FacingChangeTreshold) || (!FacingRight && CurrentX > FacingChangeTreshold))
			{
				this.Notify<AimerFlipsEvent>(new EventContextBase(this), false);
				CurrentX = 0;
			}
		}
	}

	/// <summary>
	/// Lower stability gives a wider sway in degrees: 1 gives 24, 2 gives 16, and 3 or any other
	/// value gives 8.
	/// </summary>
	public float GetMaxOscilation(int stability)
	{
		switch (stability)
		{
			case 1:
				{
					return 24;
				}
			case 2:
				{
					return 16;
				}
			case 3:
				{
					return 8;
				}
		}
		return 8;
	}

	/// <summary>
	/// Sway speed in degrees per second: 1 gives 10, 2 gives 6.5, 3 or unknown gives 3, and 4 gives
	/// 0, which stops the sway.
	/// </summary>
	public float GetOscilationSpeed(int stability)
	{
		switch (stability)
		{
			case 1:
				{
					return 10;
				}
			case 2:
				{
					return 6.5f;
				}
			case 3:
				{
					return 3;
				}
			case 4:
				{
					return 0;
				}
		}
		return 3;
	}

	/// <summary>
	/// Ray and line length in world units, 8 per accuracy level from 1 to 4; any other value gives
	/// 24.
	/// </summary>
	public float GetTargetingLength(int accuracy)
	{
		switch (accuracy)
		{
			case 1:
				{
					return 8;
				}
			case 2:
				{
					return 16;
				}
			case 3:
				{
					return 24;
				}
			case 4:
				{
					return 32;
				}
		}
		return 24;
	}

	public void ConstrainAimingAngle()
	{
		if (AimingAngle > StandingSetting.MaxAngle)
		{
			AimingAngle = StandingSetting.MaxAngle;
		}
		if (AimingAngle < StandingSetting.MinAngle)
		{
			AimingAngle = StandingSetting.MinAngle;
		}
	}

    /// <summary>
    /// Unlike ConstrainAimingAngle, this clamps against the skill's own setting, and the lower
    /// bound is only checked when the upper one did not apply.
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
	/// Sways AimingAngle up and then down by a random amplitude between 2 and the maximum, pausing
	/// 0.2 seconds at each turn. With stability 2, an amplitude of 10 takes about 10 / 6.5 ≈ 1.5
	/// seconds. The coroutine neither clamps nor redraws; that happens on the next aim input.
	/// </summary>
	public IEnumerator OscilateSingleLine(ColtWeapon weaponUsed)
	{ 
		float maxOscilation = GetMaxOscilation(weaponUsed.Stability);
		float speed = GetOscilationSpeed(weaponUsed.Stability);

		float amount = Random.Range(2, maxOscilation);
		bool rise = true;
		float change = 0;
		while(DrawnWeapon != null)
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
	/// Eases the angle toward zero at 180 degrees per second, in the direction fixed at start. For
	/// 45 degrees with a 0.02 step, delta is 3.6, and after 12 steps the remaining 1.8 is within
	/// delta, so the loop ends. The bone then returns to Follow mode and the handle is cleared.
	/// </summary>
	public IEnumerator DelayBoneRotationSetupEnd()
	{
		float sign = -Mathf.Sign(AimingAngle);
		float delta = 180 * Timeline.fixedDeltaTime;
		while (Mathf.Abs(AimingAngle) > delta)
		{
			AimingAngle += (sign * delta);
			IKBones.AimPivotBone.transform.localRotation = Quaternion.Euler(0, 0, AimingAngle);
			yield return new WaitForFixedUpdate();
		}

		IKBones.AimPivotBone.mode = SkeletonUtilityBone.Mode.Follow;		
		BoneRotationDelay = null;
	}
}
