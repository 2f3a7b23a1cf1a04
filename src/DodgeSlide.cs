/*
 * Turns vertical and horizontal input into crouching, sliding and dodge rolls. Pushing down past a
 * threshold crouches from idle or walk and slides from sprint. While crouched, a horizontal push
 * toward the facing side that grows past a threshold starts a roll. Both moves go through
 * SlideDash, which raises a DodgeOccuredEvent and then blocks repeats until a cooldown coroutine
 * ends. Standing up is refused while raycasts find platform geometry inside the standing collider,
 * and the input handlers are dropped on entering battle and subscribed again when it ends.
 */
using System.Collections;
using UnityEngine;
using static AudioSystem;

public class DodgeSlide : MyBehaviour
{
    public SoundBundle SlideSound;
    public AudioSource SlideSoundSource;

    /// <summary>
    /// Controller axes are analog while keyboard axes sit at 0 or 1 in size, hence separate
    /// thresholds. Slide thresholds are negative because a downward push gives a value below them.
    /// </summary>
    public float ControllerRollTreshX = 0.55f, KeyboardRollTreshX = 0.1f, ControllerSlideTreshY = -0.75f, KeyboardSlideTreshY = -0.4f;

    /// <summary>
    /// LastXOnCrouch is the horizontal size a roll is measured from; HorizontalInputSize is the
    /// latest absolute horizontal value.
    /// </summary>
    float LastXOnCrouch = 0f, HorizontalInputSize = 0f;

    /// <summary>
    /// Block stays true from a slide or dodge until its cooldown ends.
    /// </summary>
    bool FacingRight = true, Crouch = false, Block = false;

    public float SlideCooldown = 1f, DodgeCooldown = 1.4f;

    [Tooltip("Set in units per second.")]
    public float SlideSpeed;

    public ColliderPenetrableByAmmo PenetrationScript;

    PlayerStateSystemHub.StateNames[] CurrentState = new PlayerStateSystemHub.StateNames[2];

    public override void Start()
    {
        base.Start();
        if (PenetrationScript == null)
        {
            PenetrationScript = GetComponent<ColliderPenetrableByAmmo>();
        }
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        // Cleared so that the call below subscribes the input handlers at start.
        RealTimeInput = false;
        SubscribeRealTimeInputs(false);
        Subscribe<PlayerStateChangesEvent>(OnPlayerStateChange);
        Subscribe<FacingChangesEvent>(OnFacingChange);
        Subscribe<BattleEnteredEvent>(OnBattleEnter);
        Subscribe<BattleEndsEvent>(OnBattleEnd);
    }

    void OnBattleEnd(EventContextBase context)
    {
        SubscribeRealTimeInputs();
    }

    void OnBattleEnter(EventContextBase context)
    {
        SubscribeTurnBasedInputs();
    }

    /// <summary>
    /// True while the horizontal and vertical handlers are subscribed; it keeps them from being
    /// subscribed twice or unsubscribed when absent.
    /// </summary>
    bool RealTimeInput = false;

    void SubscribeRealTimeInputs(bool unsubscribe = true)
    {
        if (!RealTimeInput)
        {
            RealTimeInput = true;
            Subscribe<InputHorizontalEvent>(OnHorizontalInput);
            Subscribe<InputVerticalEvent>(OnVerticalInput);
        }
    }

    void SubscribeTurnBasedInputs(bool unsubscribe = true)
    {
        if (RealTimeInput)
        {
            RealTimeInput = false;

            if (unsubscribe)
            {
                Unsubscribe<InputHorizontalEvent>(OnHorizontalInput);
                Unsubscribe<InputVerticalEvent>(OnVerticalInput);
            }
        }
    }

    void OnFacingChange(EventContextBase context)
    {
        var facingChangeContext = context as FacingChangesContext;
        FacingRight = facingChangeContext.FacingRight;
    }

    void OnPlayerStateChange(EventContextBase context)
    {
        var playerStateContext = context as PlayerStateChangesContext;
        CurrentState = playerStateContext.CurrentState;
        // A crouch entered from another source also arms roll detection, with the current
        // horizontal size as the baseline.
        if (CurrentState[0] == PlayerStateSystemHub.StateNames.Crouch)
        {
            Crouch = true;
            LastXOnCrouch = HorizontalInputSize;
        }
    }

    void OnVerticalInput(EventContextBase context) //02. Game Logic
    {
        var inputContext = context as InputEventContext;

        float SlidingTreshold = inputContext.IsControllerConnected ? ControllerSlideTreshY : KeyboardSlideTreshY;

        // On a keyboard, a value of -1 is below -0.4, so from walk this crouches and from sprint
        // it crouches and slides. A downward push in any other state does nothing.
        if (Crouch == false && inputContext.FloatValue < SlidingTreshold)
        {
            if (CurrentState[0] == PlayerStateSystemHub.StateNames.Idle || CurrentState[0] == PlayerStateSystemHub.StateNames.Walk)
            {
                //WeAreCrouching
                Crouch = true;

                Notify<CrouchToggleEvent>(new ToggleEventContext(this, true));

                LastXOnCrouch = HorizontalInputSize;
            }
            else if (CurrentState[0] == PlayerStateSystemHub.StateNames.Sprint)
            {
                Crouch = true;
                //This needs to be set before SlideDash()
                LastXOnCrouch = HorizontalInputSize;

                Notify<CrouchToggleEvent>(new ToggleEventContext(this, true));

                SlideDash(true);
            }
        }
        else if (Crouch == true)
        {
            //If we release the input or the axis hits the treshold
            if (inputContext.FloatValue > SlidingTreshold || !inputContext.KeyDown)
            {
                // If CanStandUp finds no headroom, Crouch stays true and the next vertical input
                // tries again.
                if (CanStandUp())
                {
                    Crouch = false;

                    Notify<CrouchToggleEvent>(new ToggleEventContext(this, false));
                }
            }
        }
    }

    void OnHorizontalInput(EventContextBase context) //02. Game Logic
    {
        var inputContext = context as InputEventContext;
        //We going to dodge only to the direction we are facing at the time the axis hits treshold next time
        HorizontalInputSize = Mathf.Abs(inputContext.FloatValue);

        // The size has already been recorded, but input pointing away from the facing side goes no
        // further, so a roll only goes the way the player faces.
        if ((FacingRight == true && inputContext.FloatValue < 0) || (FacingRight == false && inputContext.FloatValue > 0) )
        {
            return;
        }

        //If we start to crouch but then release the Y axis, the returned value is zero
        LastXOnCrouch = HorizontalInputSize < LastXOnCrouch ? HorizontalInputSize : LastXOnCrouch;

        if (inputContext.IsControllerConnected)
        {
            //If we release it a bit, but its more than 0, the dash is trigged only once

            if (Crouch == true && (HorizontalInputSize - LastXOnCrouch > ControllerRollTreshX))
            {
                // A baseline of 1 is cut back to the current size on the next input, so the same
                // held push cannot roll again until the stick eases off and is pushed further.
                LastXOnCrouch = 1f;
                SlideDash(false);
            }
        }
        else
        {
            //On keyboard we got only 1 or 0, so we test only release of the key input
            if (Crouch == true && (HorizontalInputSize - LastXOnCrouch > KeyboardRollTreshX))
            {
                LastXOnCrouch = 1f;
                SlideDash(false);
            }
        }
    }

    /// <summary>
    /// Does nothing while blocked. The slide flag is true for a slide from sprint and false for a
    /// crouched roll. The cooldown is DodgeCooldown when the stored state is Crouch and
    /// SlideCooldown otherwise.
    /// </summary>
    void SlideDash(bool slide)
    {
        if (Block == false)
        {
            Block = true;

            LastXOnCrouch = 1f;
            //we going to call roll
            Notify<DodgeOccuredEvent>(new DodgeEventContext(this, SlideSpeed, slide));
            SlideSoundSource.Play();

            if (CurrentState[0] == PlayerStateSystemHub.StateNames.Crouch)
            {
                StartCoroutine(RefreshBlock(DodgeCooldown));
            }
            else
                StartCoroutine(RefreshBlock(SlideCooldown));
        }
    }

    /// <summary>
    /// Ray offsets and directions for CanStandUp, relative to the transform position and computed
    /// once from the collider settings.
    /// </summary>
    Vector2 LeftCornerDir, RightCornerDir;

    Vector2 RayOffset, TopDir;
    bool StandupConstantsReady = false;

    /// <summary>
    /// Casts three rays, each up to 5 units, from the top centre of the crouch collider: toward the
    /// standing collider's top-left corner, toward its top-right corner, and straight up by the
    /// height difference. Any hit closer than its ray's target length means geometry inside the
    /// standing shape and makes the result false. For example, a crouch height of 1 and a standing
    /// height of 2 give TopDir a length of 1, so a ceiling hit at 0.6 blocks standing up.
    /// </summary>
    bool CanStandUp()
    {
        if (StandupConstantsReady == false)
        {
            ColliderInfoEventContext context = new ColliderInfoEventContext(this);
            Notify<RequestColliderInfoEvent>(context);
            PlayerColliderSwapper.Collider2DSetting crouch = context.CrouchSetting;
            RayOffset = crouch.Offset + new Vector2(0f, crouch.Size.y / 2);

            PlayerColliderSwapper.Collider2DSetting setting = context.StandingSetting;
            LeftCornerDir = new Vector2(setting.Offset.x - setting.Size.x / 2, setting.Offset.y + setting.Size.y / 2) - RayOffset;
            RightCornerDir = new Vector2(setting.Offset.x + setting.Size.x / 2, setting.Offset.y + setting.Size.y / 2) - RayOffset;

            TopDir = Vector2.up * (context.StandingSetting.Size.y - context.CrouchSetting.Size.y);

            StandupConstantsReady = true;
        }

        bool result = true;
        Vector2 origin = (Vector2)transform.position + RayOffset;
        RaycastHit2D hit = Physics2D.Raycast(origin, LeftCornerDir, 5f, MasksHolder.Instance.PlatformWithoutOneWay);
        if (hit)
        {
            result &= hit.distance > LeftCornerDir.magnitude;
        }

        hit = Physics2D.Raycast(origin, RightCornerDir, 5f, MasksHolder.Instance.PlatformWithoutOneWay);
        if (hit)
        {
            result &= hit.distance > RightCornerDir.magnitude;
        }

        hit = Physics2D.Raycast(origin, TopDir, 5f, MasksHolder.Instance.PlatformWithoutOneWay);
        if (hit)
        {
            result &= hit.distance > TopDir.magnitude;
        }

        return result;
    }

    /// <summary>
    /// Clears Block after the given number of seconds so the next SlideDash can run.
    /// </summary>
    IEnumerator RefreshBlock(float length)
    {
        yield return new WaitForSeconds(length);

        Block = false;
    }
}
