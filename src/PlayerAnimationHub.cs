/*
 * Drives a Spine skeleton from the player's state machine and turns Spine callbacks into game
 * events. Up to two active states, one per layer, offer body, hands, effect and transitional
 * animations. SetAnimation routes each animation to one of four slots whose tracks 0 to 3 match
 * the indexer, and a slot only accepts an animation whose priority is at least the one it holds
 * now. OnStateEnters clears slots and plays into-animations based on the outgoing state on that
 * layer, then stores the new state and reselects body and hands. On each Spine completion,
 * OnAnimationComplete resets the finished slot's priority and, unless a pending transition watch
 * or the animation itself forbids it, picks the next animation; Spine events and end callbacks
 * become typed notifications, with end notifications keyed by a numeric hash of the animation
 * name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Spine;

/// <summary>
/// Assists in reporting end in end of animations.
/// </summary>

public class PlayerAnimationHub : MyBehaviour
{


    /// <summary>
    /// Counter of outstanding EnableHands(false) calls. While it is above zero, SetAnimation still
    /// records hands animations in the hands slot but does not play them on the skeleton.
    /// </summary>
    public int HandsBlocked = 0;
    
    /// <summary>
    /// Watch record created when a state's into-animation must finish before the animator
    /// transition completes. CheckPendingAnimations consumes it when the watched track completes,
    /// and compares State with whatever state now occupies Layer.
    /// </summary>
    [Serializable]
    public class PendingAnimation
    {
        public int Layer;
        public int Track;
        public PlayerStateBase State;
    }
    /// <summary>
    /// Chooses which slot an animation goes to. Both fills the body and hands slots with one
    /// animation that plays on a single Spine track.
    /// </summary>
    public enum AnimationSlotType
    {
        Body,
        Hands,
        Both,
        Effect1,
        Effect2
    }
    /// <summary>
    /// Bookkeeping for one Spine track: its fixed track index, the priority that gates replacement,
    /// the layer of the state that set it and the animation data it holds.
    /// </summary>
    [Serializable]
    public class AnimationSlot
    {
        public int Track;
        public int Priority;
        public int AnimationLayer;
        public bool TransitionAnimation;
        public PlayerStateBase.AnimationInfo AnimationData;

        /// <summary>
        /// Priority starts at 0, so the first animation of any priority (0 or more) is accepted
        /// into a fresh slot.
        /// </summary>
        public AnimationSlot(int track)
        {
            Track = track;
            Priority = 0;
        }

        /// <summary>
        /// Priority is copied from the animation, so later requests must match or exceed it to
        /// replace it until ResetSlot brings it back to 0.
        /// </summary>
        public void AssignAnimationData(PlayerStateBase.AnimationInfo info, bool transition, int layer)
        {
            Priority = info.Priority;
            if (info == null) Debug.Log("Someone is setting null info.");
            AnimationData = info;
            TransitionAnimation = transition;
            AnimationLayer = layer;
        }

        /// <summary>
        /// With clearData false, only priority and the transition flag are reset and the data
        /// stays, which lets OnAnimationComplete still read what finished and unblock the slot for
        /// any priority.
        /// </summary>
        public void ResetSlot(bool clearData = true)
        {
            Priority = 0;
            if(clearData)AnimationData = null;
            TransitionAnimation = false;
        }

        /// <summary>
        /// Tests if the animation is currently playing.
        /// </summary>
        /// <param name="info">Animation to test.</param>
        /// <returns>True if the animation is still playing.</returns>
        public bool TestIfPlaying(PlayerStateBase.AnimationInfo info)
        {
            // Compares references, not names; the data also survives ResetSlot(false), so a
            // completed animation still matches until another one is assigned.
            if (info == AnimationData) return true;
            return false;
        }
    }

    /// <summary>
    /// The main skeleton used to animate the main characters.
    /// </summary>
    public SkeletonAnimation AnimationObject;

    /// <summary>
    /// Source of the Oriented flag, which SetAnimation uses to choose between the two animation
    /// names.
    /// </summary>
    public PlayerStateSystemHub PlayerStateHub;

    public bool Oriented { get { return PlayerStateHub.Oriented; } }

    public PlayerStateBase[] PlayerStates;

    /// <summary>
    /// Indexed by Spine track (0 to 3). It always stores AnimationName, even when SetAnimation
    /// actually played AnimationName2.
    /// </summary>
    public string[] TrackAnimations = new string[4];

    /// <summary>
    /// Outstanding transition watches. While any exist, the animator's "FinishTransition" bool
    /// stays true.
    /// </summary>
    public List<PendingAnimation> AnimationWatches = new List<PendingAnimation>();

    public AnimationSlot BodySlot;
    public AnimationSlot HandsSlot;
    public AnimationSlot[] EffectSlots;

    /// <summary>
    /// Ids of animations that should raise AnimationEndsEvent once. Ids are added without
    /// duplicates and removed on the first matching Complete or End, so a registration reports only
    /// once.
    /// </summary>
    public List<ulong> EndNotifiableAnimations = new List<ulong>();

    /// <summary>
    /// When true, hands reselection follows completion of the body track rather than the hands
    /// track. SetAnimation sets or clears it on hands playback, and HandleIntoAnimations sets it
    /// for AllAtOnce into-animations that sync hands.
    /// </summary>
    public bool Synchronising = false;

    /// <summary>
    /// Maps a slot index to its slot. Because Start gives each slot the track number equal to its
    /// index, this[entry.TrackIndex] finds the slot for a Spine track. Any other index is logged
    /// and yields null.
    /// </summary>
    public AnimationSlot this[int index]
    {
        get
        {
            switch (index)
            {
                case 0:
                    if(BodySlot == null) Debug.Log("Body entry is missing.");
                    return BodySlot;
                case 1:
                    if (HandsSlot == null) Debug.Log("Hand entry is missing.");
                    return HandsSlot;
                case 2:
                    if (EffectSlots[0] == null) Debug.Log("Effects slot 1 entry is missing.");
                    return EffectSlots[0];
                case 3:
                    if (EffectSlots[1] == null) Debug.Log("Effects slot 2 entry is missing.");
                    return EffectSlots[1];
                default:
                    Debug.Log("Someone wants index " + index);
                    return null;
            }
            
        }
    }

    /// <summary>
    /// Creates the four slots with tracks 0 to 3 and the two-layer state array, then hooks the
    /// Spine callbacks. OnStateEnters relies on PlayerStates being allocated here, so it can only
    /// handle layers 0 and 1.
    /// </summary>
    public override void Start()
    {
        base.Start();
        BodySlot = new AnimationSlot(0);
        HandsSlot = new AnimationSlot(1);
        EffectSlots = new AnimationSlot[2];
        EffectSlots[0] = new AnimationSlot(2);
        EffectSlots[1] = new AnimationSlot(3);
        PlayerStates = new PlayerStateBase[2];
        AnimationObject.state.Event += HandleAnimationEvent;
        AnimationObject.state.End += HandleAnimationEnd;
        AnimationObject.state.Complete += OnAnimationComplete;
    }

    /// <summary>
    /// When state enters, it's provided to be added to state list.
    /// </summary>
    /// <param name="state">State in question which is entering.</param>
    /// <param name="layer">Layer at which it's being added.</param>
    public void OnStateEnters(PlayerStateBase state, int layer, Animator animator)
    {
        // Stored for CheckPendingAnimations, which resets "FinishTransition" on this animator from
        // the Spine completion callback.
        StateMachineAnimator = animator;
        // Weapon attachment notifications go out before any animation of the new state is chosen.
        SolveSpineSlotModifications(state);
        // PlayerStates[layer] still holds the outgoing state here. SolveSlotClearing and
        // HandleIntoAnimations match rules against its name, so both must run before the new state
        // is stored below.
        if (PlayerStates[layer] != null)
        {
            SolveSlotClearing(state, layer);
            var animation = HandleIntoAnimations(state, layer);
            // A non-negative result is the track the into-animation took. Blocking input and
            // watching the transition only happen when one actually played.
            if (animation >= 0)
            {
                if (state.BlockInputUntilIntoEnds)
                {
                    Notify<PlayerEntersBlockingStateEvent>(new EventContextBase(this), false);
                    Log("Blocking Arena Input. Entering state " + state.StateName);
                }
                if (state.FinishIntoBeforeTransition)
                {
                    // The animator is told to wait, and the watch lets CheckPendingAnimations
                    // release it when this track completes.
                    animator.SetBool("FinishTransition", true);
                    AnimationWatches.Add(new PendingAnimation()
                    {
                        Layer = layer,
                        State = state,
                        Track = animation
                    });
                }
            }
        }
        // Stored even on the first entry for a layer, when no slot clearing or into-animation was
        // possible.
        PlayerStates[layer] = state;

        // entering true reuses each state's current AnimationIndex instead of advancing it. An
        // into-animation just placed with higher priority keeps its slot, because SetAnimation
        // rejects lower priorities.
        HandleBodyAnimations(true);
        HandleHandsAnimations(true);
        Log(state.StateName + " just entered. Time : " + Time.realtimeSinceStartup);
    }

    /// <summary>
    /// Animator controller located in the main state machine.
    /// </summary>
    public Animator StateMachineAnimator;
    
    /// <summary>
    /// Handles end call and play appropriate animation for the next state if possible.
    /// </summary>
    /// <param name="entry">Track Entry</param>
    public void OnAnimationComplete(TrackEntry entry)
    {

        // End notification runs for every completion, before the slot bookkeeping and even when
        // reselection is later suppressed.
        if (EndNotifiableAnimations.Count > 0)
        {
            // The finished animation's name is encoded the same way as for lookups, and the result
            // must equal the stored AnimationId for the notification to fire.
            ulong hash = EncodeString(entry.Animation.Name);
            if (EndNotifiableAnimations.Contains(hash))
            {
                EndNotifiableAnimations.Remove(hash);
                Notify<AnimationEndsEvent>(new AnimationEndsEventContext(this, entry.Animation.Name), false);
            }
        }

        // Called before anything else so the watches for this track are consumed on every
        // completion, whether or not a new animation is selected.
        bool canSelectNextAnimation = CheckPendingAnimations(entry);
        var track = entry.TrackIndex;
        var animation = this[track].AnimationData;
        if (animation != null)
        {
            // Both conditions must hold: no watched state has left its layer, and the finished
            // animation allows reselection.
            canSelectNextAnimation &= animation.ReselectAnimation;
        } else
        {
            Debug.Log("WT@? " + track);
            return;
        }
        
        // A Both animation plays on track 1 when it won the hands slot, else on track 0. Walking
        // down from the completed track resets every lower slot still holding the same animation,
        // for example both track 1 and track 0.
        if (animation.AnimationType == AnimationSlotType.Both)
        {
            for(int x = track;x >= 0; x--)
            {
                if (this[x].AnimationData == animation)
                {
                    this[x].ResetSlot(false);
                }
            }
        } else
        {
            // Priority drops to 0 so the next request of any priority is accepted. The data is
            // kept for TestIfPlaying.
            this[track].ResetSlot(false);
        }
        // When reselection is suppressed, the slot stays unblocked but nothing new plays until
        // some other call sets an animation.
        if (!canSelectNextAnimation) return;
        
            // Only body and hands completions pick a next animation. Effect tracks 2 and 3 just
            // free their slot.
            switch (track)
        {
            case 0:
                HandleBodyAnimations();
                // In sync mode, the body's end also restarts hands so both start together.
                if (Synchronising) HandleHandsAnimations();
                break;
            case 1:
                if (animation.AnimationType == AnimationSlotType.Both)
                    HandleBodyAnimations();
                // Outside sync mode, hands pick their own next animation. In sync mode they wait
                // for the body completion above.
                if (!Synchronising)
                    HandleHandsAnimations();
                break;
        }
    }

    /// <summary>
    /// Spine raises End when an entry stops being applied, for example when it is replaced or its
    /// track is cleared. This sends the same one-time notification as OnAnimationComplete for
    /// animations interrupted before completing.
    /// </summary>
    private void HandleAnimationEnd(TrackEntry entry)
    {
        if (EndNotifiableAnimations.Count > 0)
        {
            ulong hash = EncodeString(entry.Animation.Name);
            if (EndNotifiableAnimations.Contains(hash))
            {
                EndNotifiableAnimations.Remove(hash);
                Notify<AnimationEndsEvent>(new AnimationEndsEventContext(this, entry.Animation.Name), false);
            }
        }
    }

    /// <summary>
    /// Handles all events and mediates them to the appropriate callbacks.
    /// </summary>
    /// <param name="entry">Track Entry</param>
    /// <param name="e">Spine event</param>
    public void HandleAnimationEvent(TrackEntry entry, Spine.Event e)
    {

        Log(e.ToString());
        // Dispatch uses the event's string form. Names not listed here are only logged, and
        // several names deliberately raise the same game event.
        switch (e.ToString())
        {
            case "dynamite_end":
                Notify<DynamiteReleaseEvent>(new EventContextBase(this), false);
                break;
            case "dynamite_drawn":
                Notify<DynamiteDirectiveEvent>(new EventContextBase(this), false);
                break;
            case "footstep":
                Notify<FootstepEvent>(new EventContextBase(this), false);
                break;
            case "impact":
                Notify<ImpactEvent>(new EventContextBase(this), false);
                break;
            case "gun_draw_finish":
                Notify<DrawCompleteEvent>(new EventContextBase(this), false);
                break;
            case "reloaded":
                Notify<ReloadCompletesEvent>(new EventContextBase(this), false);
                break;
            case "reload_finish":
                Notify<ReloadAnimationFinishesEvent>(new EventContextBase(this), false);
                // Reload finishing also lifts the arena input block, in that order.
                Notify<ArenaInputBlockEndEvent>(new EventContextBase(this), false);
                break;
            case "ledge_grab_finish":
                Notify<LedgePullUpFinishEvent>(new EventContextBase(this), false);
                // Finishing a ledge grab both reports the pull-up and starts idle.
                Notify<IdleStartedEvent>(new EventContextBase(this), false);
                break;
            case "slide_start":
            case "dodge_start":
                Notify<DodgeStartEvent>(new EventContextBase(this), false);
                break;
            case "slide_end":
            case "dodge_end":
                Notify<DodgeEndEvent>(new EventContextBase(this), false);
                Debug.Log(e.ToString() + " Occured");
                break;
            case "weapon_normal":
                Notify<WeaponAttachmentNormalEvent>(new WeaponAttachmentEventContext(this, WeaponDirectiveEventContext.WeaponTypes.PrimaryWeapon), false);
                break;
            case "weapon_blur":
                Notify<WeaponAttachmentBlurEvent>(new WeaponAttachmentEventContext(this, WeaponDirectiveEventContext.WeaponTypes.PrimaryWeapon), false);
                break;
            case "weapon_holster":
                Notify<WeaponAttachmentHolsterEvent>(new WeaponAttachmentEventContext(this, WeaponDirectiveEventContext.WeaponTypes.PrimaryWeapon), false);
                break;
            case "knife_normal":
                Notify<WeaponAttachmentNormalEvent>(new WeaponAttachmentEventContext(this, WeaponDirectiveEventContext.WeaponTypes.MeleeWeapon), false);
                break;
            case "knife_blur":
                Notify<WeaponAttachmentBlurEvent>(new WeaponAttachmentEventContext(this, WeaponDirectiveEventContext.WeaponTypes.MeleeWeapon), false);
                break;
            case "knife_holster":
                Notify<WeaponAttachmentHolsterEvent>(new WeaponAttachmentEventContext(this, WeaponDirectiveEventContext.WeaponTypes.MeleeWeapon), false);
                break;
            case "shot":
                Notify<HipShotShootsEvent>(new EventContextBase(this), false);
                break;
            case "shotgun_shot":
                Notify<SkillCallbackFiredEvent>(new EventContextBase(this), false);
                break;
            case "smokebomb_end":
                Notify<SkillCallbackFiredEvent>(new EventContextBase(this), false);
                break;
            case "shovel_hit":
                Notify<SkillCallbackFiredEvent>(new EventContextBase(this), false);
                break;
            case "backstab_melee_hit":
                Notify<SkillCallbackFiredEvent>(new EventContextBase(this), false);
                break;
            case "melee_hit":
                Notify<MeleeAttackEvent>(new EventContextBase(this), false);
                break;
            case "grab_end":
                Notify<LedgeGrabFinishEvent>(new EventContextBase(this), false);
                break;
            case "derringer_aiming":
                // All aiming events send an enabled toggle context with the same fixed arguments.
                Notify<ManualSkillTargetingActivationEvent>(new ToggleEventContext(this, true, 0, false, 0f, null), false);
                break;
            case "knife_aiming":
                Notify<ManualSkillTargetingActivationEvent>(new ToggleEventContext(this, true, 0, false, 0f, null), false);
                break;
            case "shotgun_aiming":
                Notify<ManualSkillTargetingActivationEvent>(new ToggleEventContext(this, true, 0, false, 0f, null), false);
                break;
            case "smokebomb_drawn":
                Notify<ManualSkillTargetingActivationEvent>(new ToggleEventContext(this, true, 0, false, 0f, null), false);
                break;
            case "ricochet_aiming":
                Notify<ManualSkillTargetingActivationEvent>(new ToggleEventContext(this, true, 0, false, 0f, null), false);
                break;
            case "setup_finish":
                // Counterpart to the input block raised on entering a state with
                // BlockInputUntilIntoEnds.
                Notify<ArenaInputBlockEndEvent>(new EventContextBase(this), false);
                Log("Unblocking Arena Inputs, setup is finished.");
                break;
            case "bloodsuck_sound":
                Notify<BloodsuckSoundEvent>(new EventContextBase(this), false);
                break;
            case "shoot_aiming":
                Notify<BattleArenaAimingStartsEvent>(new EventContextBase(this), false);
                break;
            case "battle_ready":
                Debug.Log("Player is battle ready");
                Notify<PlayerBattleReadyEvent>(new EventContextBase(this), false);
                break;
            case "interact_end":
                Notify<InteractEndEvent>(new EventContextBase(this), false);
                break;
            case "take_off":
                Notify<SpineEventJumpEvent>(new EventContextBase(this), false);
                break;
            case "high_noon_aiming":
                Notify<HighNoonAimingEvent>(new ToggleEventContext(this, true, 0, false, 0f, null), false);
                break;
            case "backstab_dash_start":
                Notify<SkillMovementUnblockEvent>(new EventContextBase(this), false);
                break;
            case "skill_finished":
                Notify<SkillFinishedEvent>(new EventContextBase(this), false);
                break;
            case "collider_change":
                Notify<HitBoxChangesEvent>(new EventContextBase(this), false);
                break;
        }
    }

    /// <summary>
    /// Forces update to all animations actually playing.
    /// Needed to switch skeleton orientation while emiting new animations.
    /// </summary>
    public void OnFacingChange()
    {
        // Clearing both slots drops their priority to 0, so the reselection below cannot be
        // rejected by whatever was playing.
        BodySlot.ResetSlot();
        HandsSlot.ResetSlot();

        // Called with entering false, so Sequence states advance their index and Random states
        // roll again.
        HandleBodyAnimations();
        HandleHandsAnimations();
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

    }

    /// <summary>
    /// Handles the animation after currently playing body animation finishes, and sets one that fits our needs right now.
    /// </summary>
    public void HandleBodyAnimations(bool entering = false)
    {
        // For each layer, the state with body animations wins. When both layers have them, the
        // strictly higher priority wins and a tie goes to layer 1; for example, priorities 2 and 2
        // choose layer 1.
        int[] selection = ProvideSelection(entering);
        //When first state is entering, state 2 is null.
        if (PlayerStates[0] == null || PlayerStates[0].BodyAnimations.Length == 0)
        {
            if (PlayerStates[1] != null && PlayerStates[1].BodyAnimations.Length > 0)
            {
                SetAnimation(PlayerStates[1].BodyAnimations[selection[1]], PlayerStates[1]);
            }
        }
        else if (PlayerStates[1] == null || PlayerStates[1].BodyAnimations.Length == 0)
        {
            if(PlayerStates[0] != null)SetAnimation(PlayerStates[0].BodyAnimations[selection[0]], PlayerStates[0]);
        }
        else
        {
            // SetAnimation may still reject the winner when the body slot holds a higher priority,
            // in which case nothing changes.
            if (PlayerStates[0].BodyAnimations[selection[0]].Priority > PlayerStates[1].BodyAnimations[selection[1]].Priority)
            {
                SetAnimation(PlayerStates[0].BodyAnimations[selection[0]], PlayerStates[0]);
            }
            else
            {
                SetAnimation(PlayerStates[1].BodyAnimations[selection[1]], PlayerStates[1]);
            }
        }
        
    }

    /// <summary>
    /// Handles the animation after currently playing hands animation finishes, and sets one that fits our needs right now.
    /// </summary>
    public void HandleHandsAnimations(bool entering = false)
    {
        // Mirrors the body selection, using hands indices that are wrapped to each state's hands
        // list.
        int[] selection = ProvideSelection(entering, true);
        //When first state is entering, state 2 is null.
        if (PlayerStates[0] == null || PlayerStates[0].StateHandsAnimations.Length == 0)
        {
            if (PlayerStates[1] != null && PlayerStates[1].StateHandsAnimations.Length > 0)
            {
                SetAnimation(PlayerStates[1].StateHandsAnimations[selection[1]], PlayerStates[1]);
            }
        }
        else if (PlayerStates[1] == null || PlayerStates[1].StateHandsAnimations.Length == 0)
        {
            if (PlayerStates[0] != null) SetAnimation(PlayerStates[0].StateHandsAnimations[selection[0]], PlayerStates[0]);
        }
        else
        {
            // Ties again go to layer 1, because the comparison is strict.
            int state = (PlayerStates[0].StateHandsAnimations[selection[0]].Priority > PlayerStates[1].StateHandsAnimations[selection[1]].Priority) ? 0 : 1;
            SetAnimation(PlayerStates[state].StateHandsAnimations[selection[state]], PlayerStates[state]);
        }
        
    }

    /// <summary>
    /// Handles the selection of animation.
    /// </summary>
    /// <param name="entering">True if the animation is being selected after current finishes.</param>
    /// <returns>List with selection for each state.
    /// Depending on the picking procedure, AnimationIndex of each state is or isn't updated.</returns>
    public int[] ProvideSelection(bool entering, bool handsSelection = false)
    {
        // With entering false, a layer without a state keeps selection 0. Sequence mode returns
        // AnimationIndex + 1 wrapped by the number of body animations.
        int[] bodySelection = new int[2];
        // Not entering means the previous animation finished, so the body index advances or is
        // rolled again and stored. Entering reuses the stored index as it is.
        if (!entering)
        {
            for (int i = 0; i < 2; i++)
            {
                if (PlayerStates[i] == null) continue;
                if (handsSelection)
                {
                    // Hands reuse the index the body already chose, so matching body and hands
                    // animations stay paired at the same position; a shorter hands list wraps it.
                    bodySelection[i] = PlayerStates[i].StateHandsAnimations.Length > 0 ? PlayerStates[i].AnimationIndex % PlayerStates[i].StateHandsAnimations.Length : 0;
                }
                else
                {
                    if (PlayerStates[i].StateAnimationChoosingMode == PlayerStateBase.AnimationPicking.Random)
                    {
                        // Random may repeat the previous index; for example, with three body
                        // animations any of 0, 1 or 2 can come back.
                        bodySelection[i] = UnityEngine.Random.Range(0, PlayerStates[i].BodyAnimations.Length);
                    }
                    else
                    {
                        // Sequence example: three body animations and index 2 give (2 + 1) % 3 =
                        // 0, which loops back to the first.
                        bodySelection[i] = PlayerStates[i].BodyAnimations.Length > 0 ? (PlayerStates[i].AnimationIndex + 1) % PlayerStates[i].BodyAnimations.Length : 0;
                    }
                    // Only the body path writes AnimationIndex. Hands selection reads it, so body
                    // must be selected first for the pair to match.
                    PlayerStates[i].AnimationIndex = bodySelection[i];
                }
            }
        }
        else
        {
            for(int i = 0; i < 2; i++)
            {
                // On entry, the body index is used unwrapped, while hands wrap it by the hands
                // list length. For example, index 3 with two hands animations gives hands index 1.
                if(PlayerStates[i] != null) bodySelection[i] = handsSelection && PlayerStates[i].StateHandsAnimations.Length > 0 ? PlayerStates[i].AnimationIndex % PlayerStates[i].StateHandsAnimations.Length : PlayerStates[i].AnimationIndex;
            }
        }
        return bodySelection;
    }

    /// <summary>
    /// Directs the transitional animations which are played when state changes.
    /// </summary>
    /// <param name="state">Tested state</param>
    /// <param name="layer">Tested layers</param>
    /// <returns>Index of track and layer to wich the animation was set</returns>
    public int HandleIntoAnimations(PlayerStateBase state, int layer)
    {
        
        // -1 tells OnStateEnters that no into-animation played, so no input block or transition
        // watch is set up.
        if (state.IntoAnimations == null || state.IntoAnimations.Length < 1) return -1;
        List<PlayerStateBase.AnimationInfo> possibleInfo = new List<PlayerStateBase.AnimationInfo>();
        for(int i = 0; i < state.IntoAnimations.Length;i++)
        {
            // Candidates are the into-animations declared for the outgoing state on this layer,
            // matched by state name.
            if (state.IntoAnimations[i].State == PlayerStates[layer].StateName) possibleInfo.Add(state.IntoAnimations[i].Info);
        }
        //State does not define the transitional animation from this state.
        if (possibleInfo.Count == 0) return -1;
        
        
        // Default plays only the first candidate, for any mode not listed in the switch.
        int start = 0, end = 1;
        switch (state.IntoAnimationChoosingMode)
        {
            case PlayerStateBase.AnimationPicking.Random:
                start = UnityEngine.Random.Range(0, possibleInfo.Count);
                end = start + 1;
                break;
            case PlayerStateBase.AnimationPicking.Sequence:
                // The index wraps by the number of candidates for this particular previous state.
                // A stored index from another transition is wrapped to this list before use.
                start = state.IntoAnimationIndex % possibleInfo.Count;
                // Example: three candidates and a stored index of 5 give start 2, then the index
                // becomes 6 % 3 = 0 for the next entry.
                state.IntoAnimationIndex++;
                state.IntoAnimationIndex %= possibleInfo.Count;
                end = start + 1;
                break;
            case PlayerStateBase.AnimationPicking.AllAtOnce:
                // Every candidate is played. Each one lands on its own slot type or replaces the
                // previous one on a shared slot, subject to priority.
                end = possibleInfo.Count;
                if (state.IntoSynchingHands)
                {
                    Synchronising = true;
                }
                break;
        }
        // Holds the result of the last candidate only. With several candidates, a rejected last
        // one yields -1 even if earlier ones played.
        int setAnimation = -1;
        for (int i = start; i < end; i++)
        {
            setAnimation = SetAnimation(possibleInfo[i], state, true);
        }
        return setAnimation;
    }

    /// <summary>
    /// Sets appropriate animation
    /// </summary>
    /// <param name="animation">Infomration about the animation</param>
    /// <param name="state">State with which it's associated.</param>
    /// <returns>Track to which the animation was set.</returns>
    public int SetAnimation(PlayerStateBase.AnimationInfo animation, PlayerStateBase state, bool transition = false)
    {
        // The alternate name is used only when the animation type is not Single, the hub is not
        // Oriented, and a second name exists. Effect slots always use the first name.
        bool random = (state.StateAnimationType == PlayerStateBase.AnimationType.Single) || Oriented || animation.AnimationName2 == String.Empty;
        // Each branch plays only when the animation's priority is at least the target slot's. The
        // return value is the slot and track index used, or -1 when rejected.
        switch (animation.AnimationType)
        {
            case AnimationSlotType.Body:
                
                // Equal priority replaces, so an animation at the same priority can restart or
                // swap the body.
                if (animation.Priority >= this[0].Priority)
                {
                    AnimationObject.state.SetAnimation(BodySlot.Track, random? animation.AnimationName : animation.AnimationName2, false);
                    // The Spine call replaces whatever is on the track; the slot then records the
                    // new data with this state's layer.
                    TrackAnimations[BodySlot.Track] = animation.AnimationName;
                    this[0].AssignAnimationData(animation, transition, state.Layer);
                    if (animation.NotifyAboutEnd && !EndNotifiableAnimations.Contains(animation.AnimationId))
                    {
                        EndNotifiableAnimations.Add(animation.AnimationId);
                    }
                    return 0;
                }
                break;
            case AnimationSlotType.Hands:
                if (animation.Priority >= this[1].Priority)
                {
                    // Blocked hands skip the Spine call and end registration, but still assign the
                    // slot and return 1.
                    if (HandsBlocked == 0)
                    {
                        // Sync only turns on when the hands come from the same layer as the body
                        // slot's current animation and the state asks for it. Any other hands
                        // playback turns it off.
                        if (state.StateSynchingHands && state.Layer == BodySlot.AnimationLayer)
                        {
                            Synchronising = true;
                            if (EnableLogging) Debug.Log("Synching in state: " + state.StateName);
                        } else
                        {
                            Synchronising = false;
                        }
                        AnimationObject.state.SetAnimation(HandsSlot.Track, random ? animation.AnimationName : animation.AnimationName2, false);
                        TrackAnimations[HandsSlot.Track] = animation.AnimationName;
                        if (animation.NotifyAboutEnd && !EndNotifiableAnimations.Contains(animation.AnimationId))
                        {
                            EndNotifiableAnimations.Add(animation.AnimationId);
                        }
                    }
                    // Assigned even while hands are blocked, so the slot's priority still gates
                    // later hands requests.
                    this[1].AssignAnimationData(animation, transition, state.Layer);
                    if (this[1].AnimationData == null) Debug.Log("1 has gone crazy.");
                    return 1;
                }
                break;
            case AnimationSlotType.Both:
                //Priority of one of the slots is bigger and the animation needs to be played.
                int mixedSet = -1;
                // Both checks are independent. The animation may win only hands, only body, or
                // both slots, and it is recorded in each slot it wins.
                if (animation.Priority >= this[1].Priority)
                {
                    mixedSet = HandsSlot.Track;
                    this[1].AssignAnimationData(animation, transition, state.Layer);
                    if(this[1].AnimationData == null)Debug.Log("1 has gone crazy.");
                    
                }
                if (animation.Priority >= this[0].Priority)
                {
                    // Max of 1 and 0 keeps the hands track, so a Both animation that won both
                    // slots plays on track 1.
                    mixedSet = Mathf.Max(mixedSet, BodySlot.Track);
                    this[0].AssignAnimationData(animation, transition, state.Layer);
                }
                // When neither slot accepted it, nothing plays and -1 is returned.
                if(mixedSet >= 0)
                {
                    AnimationObject.state.SetAnimation(mixedSet, random ? animation.AnimationName : animation.AnimationName2, false);
                    TrackAnimations[mixedSet] = animation.AnimationName;
                    if (animation.NotifyAboutEnd && !EndNotifiableAnimations.Contains(animation.AnimationId))
                    {
                        EndNotifiableAnimations.Add(animation.AnimationId);
                    }
                    return mixedSet;
                }
                break;
            case AnimationSlotType.Effect1:
                if (animation.Priority >= this[2].Priority)
                {
                    // Effect tracks ignore the alternate name and the hands block.
                    AnimationObject.state.SetAnimation(EffectSlots[0].Track, animation.AnimationName, false);
                    TrackAnimations[EffectSlots[0].Track] = animation.AnimationName;
                    this[2].AssignAnimationData(animation, transition, state.Layer);
                    if (animation.NotifyAboutEnd && !EndNotifiableAnimations.Contains(animation.AnimationId))
                    {
                        EndNotifiableAnimations.Add(animation.AnimationId);
                    }
                    return 2;
                }
                break;
            case AnimationSlotType.Effect2:
                if (animation.Priority >= this[3].Priority)
                {
                    AnimationObject.state.SetAnimation(EffectSlots[1].Track, animation.AnimationName, false);
                    TrackAnimations[EffectSlots[1].Track] = animation.AnimationName;
                    this[3].AssignAnimationData(animation, transition, state.Layer);
                    if (animation.NotifyAboutEnd && !EndNotifiableAnimations.Contains(animation.AnimationId))
                    {
                        EndNotifiableAnimations.Add(animation.AnimationId);
                    }
                    return 3;
                }
                break;
        }
        return -1;
    }

    /// <summary>
    /// Disabling clears the hands track immediately. Enabling only decrements, clamped at 0, so two
    /// disables followed by one enable leave hands blocked, and nothing replays until the next
    /// hands selection.
    /// </summary>
    public void EnableHands(bool enable)
    {
        if(!enable)
        {
            HandsBlocked++;
            AnimationObject.state.ClearTrack(HandsSlot.Track);
        } else
        {
            HandsBlocked--;
            if (HandsBlocked < 0) HandsBlocked = 0;
        }
    }
    
    public bool CheckPendingAnimations(TrackEntry entry)
    {
        // Every watch on this track is removed, and the index steps back after each removal so the
        // next entry is not skipped.
        int track = entry.trackIndex;
        
        bool selection = true;
        
        for (int i = 0; i < AnimationWatches.Count; i++)
        {
            if (track == AnimationWatches[i].Track)
            {
                // A watched state that no longer occupies its layer means the state machine moved
                // on during the into-animation, so reselection is suppressed.
                if (PlayerStates[AnimationWatches[i].Layer] != AnimationWatches[i].State)
                {
                    selection = false;
                }
                AnimationWatches.RemoveAt(i);
                i--;
            }
        }
        // Runs on every completion, including when there were no watches, so the animator flag is
        // kept false whenever nothing is pending.
        if(AnimationWatches.Count == 0)
        {
            StateMachineAnimator.SetBool("FinishTransition", false);
        }
        return selection;
    }

    /// <summary>
    /// Handles the slots to clear
    /// </summary>
    /// <param name="state">Current State</param>
    /// <param name="layer">Layer in which it situates</param>
    public void SolveSlotClearing(PlayerStateBase state, int layer)
    {
        // Every rule whose PreviousState matches the outgoing state's name is applied, so several
        // slots can be cleared on one entry.
        for (int i = 0; i < state.SlotClearings.Length; i++)
        {
            if (state.SlotClearings[i].PreviousState == PlayerStates[layer].StateName)
            {
                switch (state.SlotClearings[i].SlotToClear)
                {
                    case AnimationSlotType.Body:
                        // Resetting the slot drops its priority and data so the new state's
                        // animations are accepted. ClearAnimation also stops the visible Spine
                        // track.
                        BodySlot.ResetSlot();
                        if (state.SlotClearings[i].ClearAnimation)
                        {
                            AnimationObject.state.ClearTrack(BodySlot.Track);
                        }
                        
                        break;
                    case AnimationSlotType.Hands:
                        HandsSlot.ResetSlot();
                        if (state.SlotClearings[i].ClearAnimation)
                        {
                            AnimationObject.state.ClearTrack(HandsSlot.Track);
                        }
                        
                        break;
                    case AnimationSlotType.Both:
                        HandsSlot.ResetSlot();
                        BodySlot.ResetSlot();
                        if (state.SlotClearings[i].ClearAnimation)
                        {
                            AnimationObject.state.ClearTrack(BodySlot.Track);
                            AnimationObject.state.ClearTrack(HandsSlot.Track);
                        }
                        
                        break;
                    case AnimationSlotType.Effect1:
                        EffectSlots[0].ResetSlot();
                        if (state.SlotClearings[i].ClearAnimation)
                        {
                            AnimationObject.state.ClearTrack(EffectSlots[0].Track);
                        }
                        
                        break;
                    case AnimationSlotType.Effect2:
                        EffectSlots[1].ResetSlot();
                        if (state.SlotClearings[i].ClearAnimation)
                        {
                            AnimationObject.state.ClearTrack(EffectSlots[1].Track);
                        }
                        
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Notifies about the replacement of attachments in spine.
    /// </summary>
    /// <param name="script">State which is entering soon.</param>
    public void SolveSpineSlotModifications(PlayerStateBase script)
    {
        // Each refresh entry raises one notification: a known weapon type refreshes that weapon's
        // attachment with its unholster flag, while Other disables the attachment slot named by
        // the entry.
        for (int i = 0; i < script.WeaponSlotRefresh.Length; i++)
        {
            if (script.WeaponSlotRefresh[i].SlotType != PlayerStateBase.WeaponTypes.Other)
            {
                Notify<WeaponAttchementSlotRefreshEvent>(new RefreshEventContext(this, script.WeaponSlotRefresh[i].SlotType, script.WeaponSlotRefresh[i].Unholster), false);
            } else
            {
                Notify<DisableAttachmentSlotEvent>(new SpineAttachmentEventContext(this, script.WeaponSlotRefresh[i].TargetSlotName, null), false);
            }
        }
        
    }

    /// <summary>
    /// Holds the dictionary which stores hashes for animation we need to check up if reached end.
    /// </summary>
    private static Dictionary<string, int> animationHashes;

    /// <summary>
    /// Encodes name for internal checking of animation end without use of strings.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public static UInt64 EncodeString(string name)
    {
        // Order-sensitive weighted sum of lowercase character codes. For example, "ab" gives 97*1
        // + 98*2 = 293. Different names can share a sum.
        UInt64 hash = 0;
        // Lowercasing makes the encoding case-insensitive, so names differing only in case encode
        // the same.
        char[] data = name.ToLower().ToCharArray();
        int[] crycode = { 1, 2, 3, 5, 7, 11, 13, 17, 19, 23,
                29, 31, 37, 41, 43, 47, 49, 53, 59, 61, 67,
                71, 73, 79, 83, 89, 97, 101, 103, 107, 109, 113,
                127, 131, 137, 139, 149};

        for (int i = 0; i < data.Length; i++)
        {
            // Characters past the length of the weight table do not contribute, so names that
            // share that prefix encode the same.
            if (i >= crycode.Length) break;
            // The product is computed as int and then widened. With a single-byte character and
            // the largest weight, the sum stays far below the ulong range.
            hash += (UInt64)(data[i] * crycode[i]);

        }
        return hash;
    }
}
