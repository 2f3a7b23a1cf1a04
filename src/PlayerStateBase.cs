using Spine;
using Spine.Unity;
using System;
using UnityEngine;

/*
How to define new state?
1. Create a new script overriding this abstract class. There is not much need to modify code yet. Think of at least levels of arms and if defined state is for ground or air.
For pure instances you can take look at FallB2AirborneState and AirborneState. Both are empty but belongs to other categories.
2. Add it to a Animator Controller and setup transitions. Each transition should have assigned following Conditions and Notifications:

for X axis transition condition:
TransitionCondition#PlayerStateMoveX0
EventNotifier#StateTransitionEventNotifier

for Y axis transition condition:
TransitionCondition#PlayerStateMoveY0
EventNotifier#StateTransitionEventNotifier

For ActionChangeState define Boolean parameter in Animator controller and sync it with the state of defined name.
3. If your state is movement related add at least single animation for moving action. Name it "Move" and fill the field.
4. Define other animations directly from state name. (Idle, TransitionIn, TransitionOut, AirBorne...)
5. Assign alternative animations in case there is no gun in hands. We miss some general animations so they are separated a bit.
Just to reduce size, we need to make single animation covering all of the levels in some version.

By default player is facing right. Animators needs root animation to support flip my negative greater than threshold Scale.x. With an 0.5 threshold we avoid accidentaly flip when the motion is slower.
But it doesn't matter, I coded player flip by setupping hierarchy position and scale directly.

6. You can crate multiple transitions with multiple conditions. If you want define multiple times transition condition, its not going to work. Use AND conditions.
*/

public class PlayerStateBase : MyStateMachineBehaviour
{
    [Serializable]
    public class AnimationInfo
    {
        public float Delay;
        [ReadOnly]
        public string AnimationName;
        public string AnimationName2;
        public int Priority;
        public float Duration;
        public bool NotifyAboutEnd;
        public ulong AnimationId;
        public bool ReselectAnimation;
        public PlayerAnimationHub.AnimationSlotType AnimationType;
    }

    [Serializable]
    public class IntoAnimationInfo
    {
        public PlayerStateSystemHub.StateNames State;
        public AnimationInfo Info;
    }

    [Serializable]
    public class AnimationSlotClearing
    {
        public PlayerStateSystemHub.StateNames PreviousState;
        public bool ClearAnimation;
        public PlayerAnimationHub.AnimationSlotType SlotToClear;
    }

    [Serializable]
    public class WeaponAttachmentRefreshField
    {
        public WeaponTypes SlotType;
        public string TargetSlotName;
        public bool Unholster;
    }

    public enum AnimationType { Single, Oriented }

    public enum AnimationPicking { Sequence, Random, AllAtOnce }
    public enum WeaponTypes { PrimaryWeapon, MeleeWeapon, ExplosiveWeapon, Other }


    [Tooltip("State name. Used for internal logic.")]
    public PlayerStateSystemHub.StateNames StateName;
    [Tooltip("Skeleton Data asset. Needed for setting of animations.")]
    public SkeletonDataAsset SkeletonAnimationAsset;

    [Tooltip("When true, transition animations from this state can't be interupted.")]
    [HideInInspector]
    public bool FinishIntoBeforeTransition;//blend between into animation and state animation transition to blend between multiple TransitionIn animations
    [Tooltip("Block hand animation for IK solver.")]
    [HideInInspector]
    public bool BlockHands;
    [HideInInspector]
    public bool BlockInputUntilIntoEnds;//recieve all propert animations and stuff for any instant in the instance
    [HideInInspector]
    public bool IntoSynchingHands;
    [HideInInspector]
    public bool StateSynchingHands;//defines whether to switch off hands for like 3 frames
    [HideInInspector]
    public int AnimationIndex;//Can you control state animation stepping. Randomize etc.?
    [HideInInspector]
    public IntoAnimationInfo[] IntoAnimations;
    [HideInInspector]
    public WeaponAttachmentRefreshField[] WeaponSlotRefresh;
    [HideInInspector]
    public AnimationSlotClearing[] SlotClearings;

    [HideInInspector]
    public AnimationPicking IntoAnimationChoosingMode = AnimationPicking.Random;//mode for transitioning into instance
    [HideInInspector]
    public AnimationInfo[] BodyAnimations;//read and recieve random or sequence of animations for state
    [HideInInspector]
    public AnimationPicking StateAnimationChoosingMode = AnimationPicking.Random;
    [HideInInspector]
    public AnimationInfo[] StateHandsAnimations;//animation for arms adjusting

    [HideInInspector]
    public AnimationType StateAnimationType;

    //dev purpose
    [HideInInspector]
    public int IntoAnimationIndex;//Can you control state animation stepping. Randomize etc.?

    [HideInInspector]
    public int Layer;//layer

    /// <summary>
    /// Records the layer and this state, shifts current into previous for that layer, clears a
    /// pending action trigger, and then broadcasts the change. ParentStateMachine must be set, or
    /// nothing past the layer is done.
    /// </summary>
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Layer = layerIndex;//Defines where actioned
        if (ParentStateMachine == null) return;
        PlayerStateSystemHub PSSH = ParentStateMachine as PlayerStateSystemHub;
        PSSH.AnimationHub.EnableHands(!BlockHands);
        PSSH.AnimationHub.OnStateEnters(this, layerIndex, animator);
        PSSH.ActiveStates[layerIndex] = this;//somehowhow defines what layer?
        PSSH.PreviousState[layerIndex] = PSSH.CurrentState[layerIndex];//defines what layer?
        PSSH.CurrentState[layerIndex] = StateName;//defines  what layer?
        // ActionChangeState sets its own trigger before calling here, so it is excluded from this
        // reset.
        if (PSSH.Triggered[layerIndex] && !(this is ActionChangeState))
        {
            PSSH.Triggered[layerIndex] = false;//discard interrupt on use of crucial states
            // ActionTaken is cleared only when neither layer 0 nor layer 1 still holds a trigger.
            if(!PSSH.Triggered[0] && !PSSH.Triggered[1]) animator.SetBool("ActionTaken", false);//as the action happens in upperbody, there should be only stuff in upperbody to reset bool
            PSSH.StartCoroutine(PSSH.FlashTrigger("ActionEnds"));
        }
        Notify<PlayerStateChangesEvent>(new PlayerStateChangesContext(ParentStateMachine, PSSH.CurrentState, PSSH.PreviousState));
    }

    //for now only walk involves this animation
    public void FacingChanges()
    {
        PlayerStateSystemHub PSSH = ParentStateMachine as PlayerStateSystemHub;
        // Clears every track whose animation matches the current body or hands animation for
        // AnimationIndex. Empty tracks are skipped.
        Spine.TrackEntry[] subtracks = PSSH.AnimationTarget.state.Tracks.Items;
        for (int i = 0; i < subtracks.Length; i++)
        {
            if (subtracks[i] == null) continue;
            if (subtracks[i].Animation.Name == BodyAnimations[AnimationIndex].AnimationName || subtracks[i].Animation.Name == BodyAnimations[AnimationIndex].AnimationName2) PSSH.AnimationTarget.state.ClearTrack(i);
            else if (StateHandsAnimations.Length > AnimationIndex) if (StateHandsAnimations[AnimationIndex].AnimationName == subtracks[i].Animation.Name || StateHandsAnimations[AnimationIndex].AnimationName2 == subtracks[i].Animation.Name) PSSH.AnimationTarget.state.ClearTrack(i);
        }
    }

    /// <summary>
    /// Caches an id for each animation name. Only AnimationName is encoded, not AnimationName2.
    /// </summary>
    public void EncodeAnimations()
    {
        for (int i = 0; i < BodyAnimations.Length; i++)
            BodyAnimations[i].AnimationId = PlayerAnimationHub.EncodeString(BodyAnimations[i].AnimationName);
        for (int i = 0; i < StateHandsAnimations.Length; i++)
            StateHandsAnimations[i].AnimationId = PlayerAnimationHub.EncodeString(StateHandsAnimations[i].AnimationName);
        for (int i = 0; i < IntoAnimations.Length; i++)
            IntoAnimations[i].Info.AnimationId = PlayerAnimationHub.EncodeString(IntoAnimations[i].Info.AnimationName);
    }
}
