/*
 * Drives a Unity Animator and a Spine skeleton for a secondary player character from game events.
 * Gameplay events from SubscribeForEvents become Animator bools, floats, integers and triggers.
 * Spine animation events become gameplay notifications again. RegisterAllChildren must run before
 * Spine callbacks can arrive: it links every PlayerCharacterState behaviour to this machine and
 * records which animations must report their end. When such an animation completes, its name is
 * queued and a coroutine fires the AnimationEnd trigger once for each entry. StateChanged also
 * starts a five second fallback that fires the same trigger if no completion arrives.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Spine;

public class SecondaryPCStateMachine : StateMachineSystemHub
{
    #region Public Fields
    /// <summary>
    /// Animation names whose Spine completion should fire the AnimationEnd trigger.
    /// RegisterAllChildren fills it without duplicates, and each name is matched as a substring of
    /// the completed animation's name.
    /// </summary>
    public List<string> CompletedCallbackAnimations = new List<string>();
    /// <summary>
    /// Pending animation ends. AnimationState_Complete refuses a name that is already waiting, so
    /// each name appears at most once at a time.
    /// </summary>
    public Queue<string> AnimationEndQueue = new Queue<string>();
    /// <summary>
    /// Non-null while AnimationEndQueueController runs, which keeps a second controller from
    /// starting.
    /// </summary>
    public Coroutine AnimationEndCoroutine;
    /// <summary>
    /// Handle to the five second fallback started by StateChanged. It is kept so the fallback can
    /// be stopped when the state changes or the queue drains.
    /// </summary>
    public Coroutine SafeGuardCoroutine;
    /// <summary>
    /// When set, the JumpRecieved bool is cleared on each pre-jump and set again when the Spine
    /// "jump_up" event arrives.
    /// </summary>
    public bool ChecksForJumpEvent;
    #endregion

    #region Private Fields
    /// <summary>
    /// Set on SkillConfirmEvent and cleared on SkillFinishedEvent. While it is set, a stop-using
    /// event does not reset the skill parameters.
    /// </summary>
    private bool SkillConfirmed;
    /// <summary>
    /// Skill sent with each "gatling_shot" notification. It is set when skill use starts and
    /// cleared on finish or on an unconfirmed stop.
    /// </summary>
    private SkillBase CurrentSkill;
    /// <summary>
    /// Guards the Spine callback hookup, so repeated RegisterAllChildren calls do not attach the
    /// handlers again.
    /// </summary>
    private bool Initialized = false;
    #endregion

    #region HSM Override Methods

    /// <summary>
    /// Only layer 0 is tracked, which is why StateChanged writes only index 0 of CurrentState and
    /// PreviousState.
    /// </summary>
    public override int NumberOfLayers
    {
        get { return 1; }
    }

    public override void Start()
    {
        base.Start();
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        Subscribe<VelocityUpdateEvent>( OnVelocityUpdate);
        Subscribe<PreJumpEvent>( OnPreJump);
        Subscribe<ActorMovesEvent>( OnMoveStart);
        Subscribe<ActorStopsEvent>( OnActorStop);

        Subscribe<PhysicsStateChangesEvent>( OnPhysicsStateChanges);
        Subscribe<ThisSystemEntersCoverEvent>( OnPlayerEntersCover);
        Subscribe<ThisSystemExitsCoverEvent>( OnPlayerExitsCover);
        Subscribe<HealthChangesEvent>( OnHealthChanges);
        Subscribe<DrawStartEvent>( OnWeaponDrawStarts);
        Subscribe<HolsterWeaponEvent>( OnWeaponHolster);
        Subscribe<MeleeStateEnterDirectiveEvent>( OnMeleeEnter);
        Subscribe<MeleeStateExitDirectiveEvent>( OnMeleeExit);
        Subscribe<MeleeAttackTriggeredEvent>( OnMeleeTriggered);

        Subscribe<SetReloadStateEvent>( OnReloadState);
        Subscribe<ReloadDirectiveEvent>( OnBattleReaload);
        Subscribe<RespawnStartsEvent>( OnRespawnStarts);
        Subscribe<FlightToggleEvent>( OnFlightToggle);

        Subscribe<PlayerStartsUsingSkillEvent>( OnSkillUseStarts);
        Subscribe<PlayerStopsUsingSkillEvent>( OnSkillUseStops);
        Subscribe<SkillFinishedEvent>( OnSkillFinish);
        Subscribe<SkillConfirmEvent>( OnSkillConfirm);
        Subscribe<SetTauntEffectEvent>( OnTaunt);
    }
    #endregion

    #region Event Handling Methods
    private void OnPreJump(EventContextBase context)
    {
        if (ChecksForJumpEvent)
        {
            // Clearing the flag before the Jumped trigger means JumpRecieved only turns true from
            // this jump's own "jump_up" Spine event.
            Animator.SetBool("JumpRecieved", false);
        }
        Animator.SetTrigger("Jumped");
    }

    private void OnTaunt(EventContextBase context)
    {
        DistanceStatusEffectEventContext data = context as DistanceStatusEffectEventContext;

        // Any positive number of turns, for example 2, turns HoldTheLine on. Zero or a negative
        // count turns it off.
        if (data.TurnsOfEffect > 0f)
        {
            Animator.SetBool("HoldTheLine", true);
        }
        else
        {
            Animator.SetBool("HoldTheLine", false);
        }
    }

    private void OnSkillUseStops(EventContextBase context)
    {
        //For animation cancel
        if (!SkillConfirmed)
        {
            // Only an unconfirmed skill is cleared here. After SkillConfirmEvent the parameters
            // stay until OnSkillFinish.
            Animator.SetBool("SkillActive", false);
            Animator.SetInteger("SkillID", 0);
            CurrentSkill = null;
        }
    }

    private void OnSkillFinish(EventContextBase context)
    {
        // Clears confirmation and the skill parameters together. It also drops a SkillConfirm
        // trigger that was never consumed, so that trigger cannot start the next skill.
        SkillConfirmed = false;
        CurrentSkill = null;
        Animator.ResetTrigger("SkillConfirm");
        Animator.SetBool("SkillActive", false);
        Animator.SetInteger("SkillID", 0);
    }

    private void OnSkillConfirm(EventContextBase context)
    {
        SkillConfirmed = true;
        // A pending AnimationEnd is dropped first, so it is not consumed together with the new
        // SkillConfirm.
        Animator.ResetTrigger("AnimationEnd");
        Animator.SetTrigger("SkillConfirm");
    }

    private void OnSkillUseStarts(EventContextBase context)
    {
        SkillUsedEventContext data = context as SkillUsedEventContext;
        // Skill1 to Skill4 map to SkillID 1 to 4. Any other action type leaves SkillID at its
        // previous value, while SkillActive is still set.
        if (data.TargetSkill.SkillID == TurnBasedControlComponent.ActionType.Skill1)
        {
            Animator.SetInteger("SkillID", 1);
        }
        else if (data.TargetSkill.SkillID == TurnBasedControlComponent.ActionType.Skill2)
        {
            Animator.SetInteger("SkillID", 2);
        }
        else if (data.TargetSkill.SkillID == TurnBasedControlComponent.ActionType.Skill3)
        {
            Animator.SetInteger("SkillID", 3);
        }
        else if (data.TargetSkill.SkillID == TurnBasedControlComponent.ActionType.Skill4)
        {
            Animator.SetInteger("SkillID", 4);
        }

        Animator.SetBool("SkillActive", true);
        CurrentSkill = data.TargetSkill;
    }

    private void OnFlightToggle(EventContextBase context)
    {
        ToggleEventContext data = context as ToggleEventContext;
        Animator.SetBool("Flight", data.Toggle);
    }

    public void OnVelocityUpdate(EventContextBase eventContext)
    {
        VelocityEventContext data = (VelocityEventContext)eventContext;
        Animator.SetFloat("SpeedX", data.Velocity.x);
        Animator.SetFloat("SpeedY", data.Velocity.y);
    }

    private void OnMoveStart(EventContextBase context)
    {
        Animator.SetBool("IsMoving", true);
    }

    private void OnActorStop(EventContextBase context)
    {
        Animator.SetBool("IsMoving", false);
    }

    private void OnPhysicsStateChanges(EventContextBase context)
    {
        PhysicsStateChangesContext physicsContext = (PhysicsStateChangesContext)context;
        // Grounded is true only for ON_THE_GROUND; every other vertical state reports false.
        Animator.SetBool("Grounded", physicsContext.CurrentVerticalState == PhysicsSensors.VerticalStates.ON_THE_GROUND);
    }

    private void OnPlayerEntersCover(EventContextBase context)
    {
        Animator.SetBool("InCover", true);
    }

    private void OnPlayerExitsCover(EventContextBase context)
    {
        Animator.SetBool("InCover", false);
    }

    private void OnHealthChanges(EventContextBase context)
    {
        HealthChangesContext healthChange = (HealthChangesContext)context;
        // Both checks can fire for one event. A change of -10 that leaves health at 0 sets Hit and
        // then clears Alive. A change of 0 with health at 0 only clears Alive.
        if (healthChange.HealthChange < 0f)
        {
            Animator.SetTrigger("Hit");
        }

        if (healthChange.CurrentHealth <= 0f)
        {
            Animator.SetBool("Alive", false);
        }
    }

    private void OnWeaponDrawStarts(EventContextBase context)
    {
        Animator.SetBool("Aiming", true);
    }

    private void OnWeaponHolster(EventContextBase context)
    {
        Animator.SetBool("Aiming", false);
    }

    private void OnMeleeEnter(EventContextBase context)
    {
        Animator.SetBool("MeleeAttackState", true);
    }

    private void OnMeleeExit(EventContextBase context)
    {
        Animator.SetBool("MeleeAttackState", false);
    }

    private void OnMeleeTriggered(EventContextBase context)
    {
        Animator.SetTrigger("MeleeAttackAction");
    }

    private void OnReloadState(EventContextBase context)
    {
        ToggleEventContext data = context as ToggleEventContext;
        if (data.Toggle)
        {
            Animator.SetBool("Reload State", true);
        }
        else
        {
            Animator.SetBool("Reload State", false);
        }
    }

    private void OnBattleReaload(EventContextBase context)
    {
        Animator.SetTrigger("Reload Action");
        // The one-shot reload trigger is fired and the reload state flag is cleared in the same
        // call.
        Animator.SetBool("Reload State", false);
    }

    private void OnRespawnStarts(EventContextBase context)
    {
        // Reverses the death flag set by OnHealthChanges and also leaves cover.
        Animator.SetBool("Alive", true);
        Animator.SetBool("InCover", false);
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// If a state is using a animation with a callback we need to make sure that the checking of if
    /// animation is finished is done long enough by forcing it true. This method stops that check
    /// before the end of the state
    /// </summary>
    /// <param name="state">the state we are changing from</param>
    public void StateChanged(PlayerCharacterState state)
    {
        // Stops the previous state's fallback so its five second timer cannot end the new state.
        if (SafeGuardCoroutine != null)
        {
            StopCoroutine(SafeGuardCoroutine);
            SafeGuardCoroutine = null;
        }
        // Drops any AnimationEnd trigger not yet consumed, so the new state does not start already
        // marked as finished.
        Animator.ResetTrigger("AnimationEnd");
        PreviousState[0] = CurrentState[0];
        CurrentState[0] = state.StateEnum;

        // Observers receive the arrays themselves, with the new value at index 0 of CurrentState
        // and the old value at index 0 of PreviousState.
        Notify<PlayerStateChangesEvent>(new PlayerStateChangesContext(this, CurrentState, PreviousState));

        if (state.NotifyAnimationEnd)
        {
            // Only states flagged NotifyAnimationEnd get the fallback; other states leave by their
            // own transitions.
            SafeGuardCoroutine = StartCoroutine(SafeGuardAnimationEnd());
        }
    }

    private void AnimationState_Complete(TrackEntry trackEntry)
    {
        string currentAnimationName = trackEntry.Animation.Name;
        // Example: with "attack" listed, a completed "attack_2" matches through Contains and
        // queues "attack". If "attack" is already waiting, the loop stops at once and later list
        // entries are not checked.
        for(int i = 0; i < CompletedCallbackAnimations.Count; i++)
        {
            if (currentAnimationName.Contains(CompletedCallbackAnimations[i]))
            {
                if (AnimationEndQueue.Contains(CompletedCallbackAnimations[i]))
                {
                    break;
                }
                AnimationEndQueue.Enqueue(CompletedCallbackAnimations[i]);

                // A running controller drains new entries itself, so a controller is started only
                // when none is active.
                if (AnimationEndCoroutine == null)
                {
                    AnimationEndCoroutine = StartCoroutine(AnimationEndQueueController());
                }
            }
        }
    }

    private void Animation_Event(TrackEntry trackEntry, Spine.Event e)
    {
        // The string form of the Spine event is compared against fixed names. Names that match no
        // branch are only logged.
        string SpineEvent = e.ToString();
        // Basic Shooting Event (shared across all PC characters)
        Log(SpineEvent.ToString());
        if (SpineEvent == "gunshot"){
                Notify<PrimaryWeaponShootsEvent>(new EnemyShootingEventContext(this, true));
        }
        if (SpineEvent == "melee_hit"){
                Notify<MeleeAttackEvent>(new EventContextBase(this));
        }
        if (SpineEvent == "footstep"){
            Notify<FootstepEvent>(new EventContextBase(this));
        }
        if (SpineEvent == "impact"){
            Notify<ImpactEvent>(new EventContextBase(this));
        }
        if (SpineEvent == "gatling_shot")
        {
            // Sends the skill recorded by OnSkillUseStarts. The tick feeds the counter that
            // SecondarySkillControl.WaitForCounter waits on.
            Notify<SkillGatlingShotEvent>(new SkillUsedEventContext(this, CurrentSkill, SkillControl.SkillPath.OtherPC, true));
            Notify<SkillCounterTickEvent>(new EventContextBase(this));
        }
        if (SpineEvent == "skill_finish")
        {
            // Lets the animation itself end the skill, using the same event that
            // SecondarySkillControl's timers raise.
            Notify<SkillFinishedEvent>(new EventContextBase(this));
        }
        if (SpineEvent == "heal" || SpineEvent == "honeybomb_end")
        {
            Notify<SkillCallbackFiredEvent>(new EventContextBase(this));
        }
        if (SpineEvent == "card_aiming" || SpineEvent == "honeybomb_drawn")
        {
            Notify<ManualSkillTargetingActivationEvent>(new ToggleEventContext(this, true));
        }
        if (SpineEvent == "jump_up"){
            Notify<SpineEventJumpEvent>(new EventContextBase(this));
            // Only characters that check jumps set JumpRecieved; OnPreJump clears it again before
            // the next jump.
            if (ChecksForJumpEvent)
            {
                Animator.SetBool("JumpRecieved", true);
            }
        }
    }

    public override void RegisterAllChildren()
    {
        // Collects every PlayerCharacterState behaviour on the Animator's states and points each
        // one at this machine, so it can call back into it.
        var allBehaviours = Animator.GetBehaviours<PlayerCharacterState>();
        for (int i = 0; i < allBehaviours.Length; i++)
        {
            allBehaviours[i].StateMachine = this;

            // Have to set animations to end because they will never notify they end
            if (allBehaviours[i].NotifyAnimationEnd && !CompletedCallbackAnimations.Contains(allBehaviours[i].StateAnimation))
            {
                // Duplicates are skipped because several states may share one animation. Each
                // listed name is what AnimationState_Complete later matches.
                CompletedCallbackAnimations.Add(allBehaviours[i].StateAnimation);
            }
        }

        if (!Initialized)
        {
            // Hooked only once: Event handles named Spine events, and Complete handles finished
            // animations.
            AnimationTarget.AnimationState.Event += new Spine.AnimationState.TrackEntryEventDelegate(Animation_Event);
            AnimationTarget.AnimationState.Complete += new Spine.AnimationState.TrackEntryDelegate(AnimationState_Complete);
            Initialized = true;
        }
    }

    /// <summary>
    /// Coroutine that safe guards that the animation doesnt softlock if an animation runs
    /// just a few frames. The state will only stop being left if the animation exists.
    /// </summary>
    /// <returns></returns>
    public IEnumerator SafeGuardAnimationEnd()
    {
        // Five seconds is the longest a NotifyAnimationEnd state waits before AnimationEnd is
        // forced.
        yield return new WaitForSeconds(5f);
        Animator.SetTrigger("AnimationEnd");
        Debug.Log("Animation End set");
        // Clearing the handle lets StateChanged and the controller see that no fallback is
        // running.
        SafeGuardCoroutine = null;
    }

    public IEnumerator AnimationEndQueueController()
    {
        // The count is read again on each pass, so entries added while this loop waits are also
        // handled.
        while(AnimationEndQueue.Count > 0)
        {
            AnimationEndQueue.Dequeue();
            Animator.SetTrigger("AnimationEnd");
            // A trigger reads true until a transition consumes it. This loop therefore waits one
            // physics step at a time until the Animator has used this end, and only then fires the
            // next one.
            while (Animator.GetBool("AnimationEnd"))
            {
                yield return new WaitForFixedUpdate();
            }

            // Once the last queued end has been consumed, the fallback is no longer needed and is
            // stopped.
            if (AnimationEndQueue.Count == 0)
            {
                if (SafeGuardCoroutine != null)
                {
                    StopCoroutine(SafeGuardCoroutine);
                }
            }
        }

        // Clearing the handle lets the next completed animation start a new controller.
        AnimationEndCoroutine = null;
    }
    #endregion
}
