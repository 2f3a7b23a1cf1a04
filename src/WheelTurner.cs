/*
 * Rotates a Spine wheel bone to match how far the object travels while the player interacts with
 * it, and switches the rest of the skeleton between idle and movement animations. Toggling
 * interaction on puts the bone into override mode, records the start position and starts a
 * fixed-update loop that turns the bone; toggling off stops that loop. Player state changes choose
 * the looping animation while pushing. An idle animation requested while the object is inactive is
 * stored and queued on the next OnEnable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

/// <summary>
/// Use this component to animate the Wheel Turning bone of a wheel. Requires rigging of the bone as a parent to to the constraint bone.
/// </summary>
public class WheelTurner : MyBehaviour
{
    // Parameters
    [Tooltip("Bone that is to be rotated. Usualy the bone with the copy rotation constraint.")]
    public SkeletonUtilityBone CentralHandleBone;

    [Tooltip("Paramater that controls how much should wheel turn with movement. Coresponds to radius of wheel.")]
    public float WheelSize;

    [Tooltip("Optional parameter to set animation to the rest of the bones on movement.")]
    public SkeletonAnimation AnimationControl;

    public bool HasMovementAnimations = true;
    // Optional parameter to transition to an alterntive animation if the Player has inteacted with it.
    public bool UseInteractAnimation = true;

    [SpineAnimation]
    public string IdleAnimation = "idle";
    [SpineAnimation]
    public string InteractedIdleAnimation = "idle";
    // Required parameter that sets the animation on movement.
    [SpineAnimation]
    public string MovementAnimation = "movement";

    // State
    private Coroutine Turner;
    private Vector3 LastPosition;
    private bool IsPushing;
    private string CurrentAnimation;
    private string AnimationOnEnable;


    #region Unity Functions
    public override void OnEnable()
    {
        base.OnEnable();
        // Coroutines cannot start on an inactive object, so OnInteract stores the idle animation
        // in AnimationOnEnable instead; it is queued once here and then cleared.
        if (!string.IsNullOrEmpty(AnimationOnEnable))
        {
            AnimationControl.state.AddAnimation(0, AnimationOnEnable, true, 0);
            AnimationOnEnable = string.Empty;
        }
    }
    #endregion

    #region Event Subscription
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<ToggleInteractWithObjectEvent>(OnInteract);
        Subscribe<PlayerStateChangesEvent>(OnStateChange);
    }
    #endregion

    #region Event Receivers
    /// <summary>
    /// Acts only while pushing, with an animation target set and movement animations enabled. It
    /// reads the entry at index 1 of CurrentState: pushing or pulling loops MovementAnimation,
    /// CannonPickup leaves the animation untouched, and any other state loops an idle. IsPushing is
    /// always true inside this branch, so the plain IdleAnimation is chosen only when
    /// UseInteractAnimation is off.
    /// </summary>
    private void OnStateChange(EventContextBase context)
    {
        if (IsPushing && AnimationControl != null)
        {
            PlayerStateChangesContext stateContext = context as PlayerStateChangesContext;

            if (!HasMovementAnimations)
            {
                return;
            }

            switch (stateContext.CurrentState[1])
            {
                case PlayerStateSystemHub.StateNames.PushingObject:
                case PlayerStateSystemHub.StateNames.PullingObject:
                    AnimationControl.state.SetAnimation(0, MovementAnimation, true);
                    break;
                case PlayerStateSystemHub.StateNames.CannonPickup:
                    break;
                default:
                    if (IsPushing && UseInteractAnimation)
                    {
                        AnimationControl.state.SetAnimation(0, InteractedIdleAnimation, true);
                    }
                    else
                    {
                        AnimationControl.state.SetAnimation(0, IdleAnimation, true);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Override mode lets WheelTurn set the bone's rotation from code. LastPosition is reset so the
    /// first step measures movement from the moment interaction begins, and the idle animation is
    /// queued after a short delay rather than set at once.
    /// </summary>
    public void OnInteract(EventContextBase context)
    {
        ToggleEventContext toggleContext = context as ToggleEventContext;
        if (toggleContext.Toggle)
        {
            LastPosition = this.transform.position;
            IsPushing = true;
            CentralHandleBone.mode = SkeletonUtilityBone.Mode.Override;
            Turner = StartCoroutine(WheelTurn());
            if (HasMovementAnimations)
            {
                StartCoroutine(DelayAnimation(UseInteractAnimation ? InteractedIdleAnimation : IdleAnimation));
            }
        }
        else
        {
            // The turning loop stops here, and the bone keeps its last angle.
            IsPushing = false;
            if (Turner != null)
            {
                StopCoroutine(Turner);
            }
            if (HasMovementAnimations)
            {
                if (gameObject.activeInHierarchy)
                {
                    StartCoroutine(DelayAnimation(IdleAnimation));
                }
                else
                {
                    AnimationOnEnable = IdleAnimation;
                }
            }
        }
    }
    #endregion

    #region IEnumarators
    /// <summary>
    /// Each fixed step turns distance travelled into an angle: distance divided by radius gives
    /// radians, times 57.29578 degrees per radian, signed by the horizontal direction. Moving 0.5
    /// units right with WheelSize 0.25 gives 2 radians, about 114.6 degrees, subtracted from the
    /// bone's z angle. A WheelSize of 0 skips the turn to avoid dividing by zero, but the loop
    /// keeps running.
    /// </summary>
    private IEnumerator WheelTurn()
    {
        while (IsPushing)
        {
            if (Mathf.Approximately(WheelSize, 0))
            {
                yield return new WaitForFixedUpdate();
                continue;
            }

            Vector3 difference = this.transform.position - LastPosition;
            LastPosition = this.transform.position;
            float rotation = CentralHandleBone.transform.localEulerAngles.z - (difference.magnitude / WheelSize * 57.29578f * Mathf.Sign(difference.x));
            CentralHandleBone.transform.localEulerAngles = new Vector3(0,0, rotation);
            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// AddAnimation with delay 0 queues the animation after the current entry on track 0 instead of
    /// cutting it off.
    /// </summary>
    private IEnumerator DelayAnimation(string animation, bool loop = true)
    {
        yield return new WaitForSeconds(0.1f);
        AnimationControl.state.AddAnimation(0, animation, loop, 0f);
    }
    #endregion

}
