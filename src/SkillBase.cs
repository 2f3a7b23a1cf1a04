/*
 * Defines one skill as a ScriptableObject asset: its costs, learning level, aiming mode,
 * radial-menu icons, Spine attachments and Colorful post-processing settings. The read-only Get*
 * properties hand these fields to the radial menu. The virtual hooks for selection, targeting,
 * activation, continuation and cancelling default to doing nothing, returning null or returning
 * true, so a concrete skill overrides only the stages it uses. CurrentLevel is the mutable state:
 * Learned steps it or resets it, and the level sprite and CanUseSkill read it.
 */
using System.Collections.Generic;
using UnityEngine;
using GALDEVIO.UI;

[CreateAssetMenu(fileName = "EmptySkill", menuName = "Skills/Skill Base")]
public class SkillBase : ScriptableObject, IRadialMenuItem
{
    public enum SkillAimingType
    {
        TargetingLine,

        SelectGrid,
        SelectEnemy,

        TargetingSprite,

        ConfirmInstant,

        ConfirmOriented,

        BombTargetingLine
    }
    /// <summary>
    /// No explicit values are given, so NotLearned is 0, LevelOne 1 and LevelTwo 2; Learned relies
    /// on NotLearned being 0, and the manager casts these to and from int when recording and
    /// undoing levels.
    /// </summary>
    public enum SkillLevel
    {
        NotLearned,
        LevelOne,
        LevelTwo
    }
    [System.Serializable]
    public class SkillAttachement
    {
        public SkillLevel Level;
        public string SlotName;
        public string AttachementName;
    }

    /// <summary>
    /// Signature for a coroutine effect that receives the skill and its origin point; Unity does
    /// not serialize delegate fields, so CoroutineToBeRun has to be assigned at runtime.
    /// </summary>
    public delegate System.Collections.IEnumerator EffectCorouitne(SkillBase skill, Vector2 originPoint);


    [Header("General")]
    public string SkillName;
    public string Tag;
    public SkillLevel MaxLevel = SkillLevel.LevelTwo;
    public int BloodCost = 0;
    public int APCost = 1;
    /// <summary>
    /// Position within its path; the manager looks skills up by this value and takes the first
    /// match, so two skills in one path sharing an Order hide the later one.
    /// </summary>
    [Range(1, 5)]
    public int Order = 1;
    public SkillLevel CurrentLevel = SkillLevel.NotLearned;
    /// <summary>
    /// Threshold compared against a star count: IsDiscovered and the manager's CanStarBeAdded both
    /// require the count to be at least this, so 0 makes the skill available from the start.
    /// </summary>
    public int SkillLevelNeeded = 0;
    public bool FreeAction = false;
    public bool LastAction;
    public EffectCorouitne CoroutineToBeRun;

    [Header("Aiming Properties")]
    public float TargetingLineLength = 30;
    public string AimPointAttachmentName;
    public bool DrawInWorldCoordinates = false;
    public int Stability = 3;
    public bool ManualLineActivation = true;
    public SkillAimingType AimingType;
    public BattleArenaGridController.EnableType LinkType;
    public AimingControl.AimingSetting AimSetting;
    public bool MultipleStageAiming = false;

    [Header("Hints")]
    public bool ShowSolidHints;
    public bool ShowPenetrableHints;
    

    [Header("GUI visuals")]
    public Sprite LevelOneSprite;
    public Sprite LevelTwoSprite;
    public Sprite WheelActiveIcon;
    public Sprite WheelInactiveIcon;
    public TurnBasedControlComponent.ActionType SkillID;


    [Header("Spine Visuals")]
    public string HandAttachment;
    public List<SkillAttachement> Visuals;

    [Header("Colorful")]
    public bool UsingColoful = false;
    public ColorfulSettingChangeEventContext.ContrastVignetteSetting ContrastVignette;
    public ColorfulSettingChangeEventContext.BrightnessContrastGammaSetting BrightnessContrastGamma;
    public ColorfulSettingChangeEventContext.FastVignetteSetting FastVignette;
    public ColorfulSettingChangeEventContext.HueSaturationValueSetting HueSaturationValue;
    public ColorfulSettingChangeEventContext.VibranceSetting Vibrance;

    [Space(10)]

    [SerializeField]
    int damage;

    [SerializeField]
    bool isAmmoRequested;

    [SerializeField]
    private ButtonTips[] buttonTips;

    /// <summary>
    /// Reading is true for any level above NotLearned. Setting true raises the level one step and
    /// leaves LevelTwo as it is, without consulting MaxLevel; setting false resets to NotLearned.
    /// Example: two true assignments take a fresh skill to LevelTwo, and a third changes nothing.
    /// </summary>
    public bool Learned
    {
        get {return CurrentLevel > 0;}
        set 
        {
            if (value)
            {
                if (CurrentLevel == SkillLevel.NotLearned)
                {
                    CurrentLevel = SkillLevel.LevelOne;
                }
                else if (CurrentLevel == SkillLevel.LevelOne)
                {
                    CurrentLevel = SkillLevel.LevelTwo;
                }
            }
            else
            {
                CurrentLevel = SkillLevel.NotLearned;
            }
        }
    }
    public virtual bool UsesCoroutine
    {get{return false;}}

    /// <summary>
    /// Level-two art appears only once CurrentLevel equals MaxLevel; every other level, NotLearned
    /// included, gets LevelOneSprite. With MaxLevel set to LevelOne, a skill at LevelOne already
    /// shows LevelTwoSprite.
    /// </summary>
    public Sprite GetCurrentLevelSprite
    {
        get
        {
            if (CurrentLevel == MaxLevel)
            {
                return LevelTwoSprite;
            }
            else
            {
                return LevelOneSprite;
            }
        }
    }

    /// <summary>
    /// Private without SerializeField, so Unity keeps it out of the asset; it stays null until
    /// SetDescription runs.
    /// </summary>
    private string descriptionText;

    public virtual bool SkillFinished
    {get{return true;}}
    public virtual bool ContinuedActivation
    {get{return false;}}
    public virtual bool CanCancelSkill
    {get{return true;}}

    public virtual bool ManualDeactivation
    {get{return false;}}

    public string GetName 
    {
        get 
        {
            return SkillName;
        }
    }
    public string GetDescription
    {
        get
        {
            return descriptionText;
        }
    }

    public bool IsFreeAction
    {
        get
        {
            return FreeAction;
        }
    }

    public bool IsAmmoRequested
    {
        get
        {
            return isAmmoRequested;
        }
    }

    public int GetBloodCost
    {
        get
        {
            return BloodCost;
        }
    }
    public int GetActionPointsCost
    {
        get
        {
            return APCost;
        }
    }

    public TurnBasedControlComponent.ActionType GetActionType
    {
        get
        {
            return SkillID;
        }
    }

    public Sprite GetActiveSprite
    {
        get
        {
            return WheelActiveIcon;
        }
    }

    public Sprite GetInactiveSprite
    {
        get
        {
            return WheelInactiveIcon;
        }
    }

    /// <summary>
    /// Builds a new callback object on every read, chosen by SkillID; IDs other than the four skill
    /// slots log a message and yield null, which callers must handle.
    /// </summary>
    public IOnSelectItemCallback GetOnSelectItemCallback
    {
        get 
        {
            switch(SkillID)
            {
                case TurnBasedControlComponent.ActionType.Skill1: 
                    return new OnSkill1SelectItemCallback();
                case TurnBasedControlComponent.ActionType.Skill2: 
                    return new OnSkill2SelectItemCallback();
                case TurnBasedControlComponent.ActionType.Skill3: 
                    return new OnSkill3SelectItemCallback();
                case TurnBasedControlComponent.ActionType.Skill4: 
                    return new OnSkill4SelectItemCallback();
                default: Debug.Log("Should not return null"); return null;
            }
        }
    }
    public ButtonTips[] GetButtonTips
    {
        get 
        {
            return buttonTips;
        }
    }

    public void SetDescription(string descriptionText)
    {
        this.descriptionText = descriptionText;
    }
    public virtual int GetDamage(PlayerActor act)
    {
        return damage;
    }
    public virtual float GetRadius
    {
        get {return 0;}
    }
    public virtual void Initialize() {}
    public virtual void OnSkillSelect() {}
    public virtual void OnSkillDeselect() {}
    public virtual Actor[] TargetSelect(PlayerActor actor, float delta)
    {return null;}
    public virtual void OnActivation(Vector2 pos, Vector2 direction, SkillControl control)
    {}
    public virtual void OnActivation(Vector2 pos, Vector2 direction, SecondarySkillControl control)
    {}
    public virtual void OnContinueSkill(SkillControl control)
    {}
    /// <summary>
    /// Only blood and learned state are checked here, not APCost. Example: with BloodCost 2, a
    /// learned skill is usable by an actor holding 2 blood but not by one holding 1.
    /// </summary>
    public virtual bool CanUseSkill(PlayerActor act)
    {
        return act.CurrentBlood >= BloodCost && Learned;
    }
    public virtual void AnimationCallbackActivation(Vector2 pos, Vector2 direction, SkillControl control)
    {}

    public virtual void AnimationCallbackActivation(Vector2 pos, Vector2 direction, SecondarySkillControl control)
    {}
    public virtual void CancelTarget()
    {}
    public virtual NavigationMesh2D.Waypoint[] TargetSpot(PlayerActor actor, Vector2 delta)
    {
        return null;
    }
    public virtual bool ValidTarget(NavigationMesh2D.Waypoint way, PlayerActor act)
    {
        return true;
    }
    public virtual bool ValidTarget(PlayerActor act)
    {
        return true;
    }
    public virtual Vector3[] TargetingLine(Vector2 startPos, Vector2 direction, float rotationAngle, Actor act)
    {return null;}
    public virtual Sprite GetSpriteTargeting()
    {return null;}
    /// <summary>
    /// Default range written through the ref parameters: start 0, full twice the actor's MoveSpeed,
    /// dot 0, blocks counted. Example: MoveSpeed 3 gives full 6.
    /// </summary>
    public virtual void GetGridDistance(Actor act, ref int start, ref int full, ref int dot, ref bool useBlocks)
    {
        start = 0;
        full = act.MoveSpeed * 2;
        dot = 0;
        useBlocks = true;
    }

    /// <summary>
    /// Copies all five Colorful settings into the caller's context whether or not UsingColoful is
    /// set; passing by ref makes the assignments reach the caller's own copy even if the context is
    /// a struct.
    /// </summary>
    public void EncodeColorfullInfo(ref ColorfulSettingChangeEventContext context)
    {
        context.ContrastVignette = ContrastVignette;
        context.BrightnessContrastGamma = BrightnessContrastGamma;
        context.FastVignette = FastVignette;
        context.HueSaturationValue = HueSaturationValue;
        context.Vibrance = Vibrance;
    }


    /// <summary>
    /// Example: with SkillLevelNeeded 3, a value of 2 returns false and 3 returns true.
    /// </summary>
    public bool IsDiscovered(int skillLevel)
    {
        return skillLevel >= SkillLevelNeeded;
    }
}
