/*
 * Resizes and shifts a BoxCollider2D between three configured settings (standing, crouch, hanging)
 * to match the latest state and facing reported by events. It then has the character controller
 * recalculate its ray spacing. When events are subscribed, it decides once whether it follows
 * player state events or enemy state events, and that choice selects SetPlayerSetting or
 * SetEnemySetting for every later refresh. State and facing are cached as they arrive, and
 * collider updates are held back while a battle is active. The collider is reapplied when a battle
 * ends or a respawn starts. A ColliderSettingChangedEvent is sent whenever the chosen setting
 * object differs from the previous one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


//This class is mostly used to switch the size, offset of the boxcollider depending on the current
//player state and player direction
public class PlayerColliderSwapper : MyBehaviour
{
    public BoxCollider2D PlayerCollider;
    /// <summary>
    /// Only SetEnemySetting reads this; it is combined with FacingRight as an exclusive-or to
    /// decide which way the enemy visually faces.
    /// </summary>
    public bool DefaultRight = false;
    //Enemy: Current enemy state
    EnemyStateMachine.EnemyStates EnemyState;
    //Set up the different options of collider setting
    public Collider2DSetting StandingSetting;
    public Collider2DSetting CrouchSetting;
    public Collider2DSetting HangingSetting;
    /// <summary>
    /// Always refers to one of the three setting objects. Collider2DSetting is a class with no
    /// overloaded operators, so comparisons against it check reference identity, not equal values.
    /// </summary>
    Collider2DSetting CurrentSetting;
    //Store a reference to the character controller
    Prime31.CharacterController2D CharacterController;
    //Player facing variable
    bool FacingRight = false;
    //Player State
    PlayerStateSystemHub.StateNames[] PlayerState = new PlayerStateSystemHub.StateNames[2];
    //Determines if this script is attached to the player system hub
    bool PlayerScript = false;
    /// <summary>
    /// While true, incoming state and facing changes are still cached, but the collider is left
    /// untouched until the battle ends or a respawn starts.
    /// </summary>
    bool InBattle = false;
    //Set up function
    public override void Start()
    {
        base.Start();
        // Start fetches the controller lazily, and both Set methods repeat this check so they
        // still work if an event calls them before Start has run.
        if (CharacterController == null)
        {
            CharacterController = this.GetComponent<Prime31.CharacterController2D>();
        }
        if (CurrentSetting == null)
        {
            // Only the reference is seeded and announced here; the collider's actual size and
            // offset stay as authored until the first Set call.
            CurrentSetting = StandingSetting;
            ColliderSettingEventContext context = new ColliderSettingEventContext(this,
                CurrentSetting);
            Notify<ColliderSettingChangedEvent>(context);
        }
    }
    //Function that deals with event notification from outside
    //===============Event Notification ============
    //Subscribe to outside event notification
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        // The hub type fixes the mode for the component's lifetime; PlayerScript records it so the
        // battle, respawn and facing handlers call the matching Set method.
        if (ParentSystemHub is PlayerSystemHub || ParentSystemHub is SecondaryPlayerCharacterSystemHub)
        {
            Subscribe<PlayerStateChangesEvent>(OnPlayerStateChange);
            PlayerScript = true;
        }
        else
        {
            Subscribe<EnemyStateChangeEvent>(OnEnemyStateChange);
            PlayerScript = false;
        }
        // These subscriptions are shared by both modes.
        Subscribe<FacingChangesEvent>(OnFacingChange);
        Subscribe<RequestColliderInfoEvent>(OnInfoRequest);
        Subscribe<BattleEnteredEvent>(OnBattleEntered);
        Subscribe<BattleEndsEvent>(OnBattleEnd);
        Subscribe<RespawnStartsEvent>(OnRespawn);
    }
    void OnBattleEntered(EventContextBase context)
    {
        InBattle = true;
    }
    void OnRespawn(EventContextBase context)
    {
        // Respawn and battle end behave the same way: they clear the battle flag and reapply the
        // collider from whatever state and facing were cached meanwhile.
        InBattle = false;
        if (PlayerScript)
        {
            SetPlayerSetting();
        }
        else
        {
            SetEnemySetting();
        }
    }
    void OnBattleEnd(EventContextBase context)
    {
        InBattle = false;
        if (PlayerScript)
        {
            SetPlayerSetting();
        }
        else
        {
            SetEnemySetting();
        }
    }
    void OnEnemyStateChange(EventContextBase context)
    {
        // The as cast gives null for any other context type, which would throw on the next line.
        EnemyStateChangeContext enemyContext = context as EnemyStateChangeContext;
        EnemyState = enemyContext.CurrentState;
        if (!InBattle)
        {
            SetEnemySetting();
        }
    }
    void OnInfoRequest(EventContextBase context)
    {
        // The requester's context is filled in place; nothing is sent back as a new event.
        ColliderInfoEventContext infoContext = context as ColliderInfoEventContext;
        infoContext.StandingSetting = StandingSetting;
        infoContext.CrouchSetting = CrouchSetting;
        infoContext.HangingSetting = HangingSetting;
        infoContext.Current = CurrentSetting;
    }
    //Change facing variable
    void OnFacingChange(EventContextBase context)
    {
        FacingChangesContext facingContext = context as FacingChangesContext;
        FacingRight = facingContext.FacingRight;
        // Facing is stored before the battle check so the refresh at battle end uses the latest
        // direction.
        if (InBattle)
            return;
        if (PlayerScript)
        {
            SetPlayerSetting();
        }
        else
        {
            SetEnemySetting();
        }
    }
    //change player set up
    void OnPlayerStateChange(EventContextBase context)
    {
        PlayerStateChangesContext stateContext = context as PlayerStateChangesContext;
        PlayerState = stateContext.CurrentState;
        if (!InBattle)
        {
            SetPlayerSetting();
        }
    }
    //=========================================
    //Set the player setting
    public void SetPlayerSetting()
    {
        Vector2 offsetVariable;
        if (CharacterController == null)
        {
            CharacterController = this.GetComponent<Prime31.CharacterController2D>();
        }
        bool settingChanges = false;
        // Only the first entry of the state array picks the collider. Any state not listed falls
        // to default and gets the standing setting, unlike the enemy path.
        switch (PlayerState[0])
        {
            case PlayerStateSystemHub.StateNames.Idle:
            case PlayerStateSystemHub.StateNames.Walk:
            case PlayerStateSystemHub.StateNames.Sprint:
            case PlayerStateSystemHub.StateNames.JumpUp:
            case PlayerStateSystemHub.StateNames.JumpFall:
            case PlayerStateSystemHub.StateNames.Impact:
            case PlayerStateSystemHub.StateNames.PushPullIdle:
            case PlayerStateSystemHub.StateNames.PushingObject:
            case PlayerStateSystemHub.StateNames.PullingObject:
            case PlayerStateSystemHub.StateNames.KnockedBack:
            case PlayerStateSystemHub.StateNames.Dead:
            case PlayerStateSystemHub.StateNames.Ladder_Idle:
            case PlayerStateSystemHub.StateNames.Ladder_Up:
            case PlayerStateSystemHub.StateNames.Ladder_Down:
            case PlayerStateSystemHub.StateNames.Ladder_PullingUp:
            case PlayerStateSystemHub.StateNames.MeleeAttackIdle:
                offsetVariable = StandingSetting.Offset;
                // Setting offsets are authored for facing right and mirrored on x when facing
                // left; for example, an offset of (0.2, -0.5) becomes (-0.2, -0.5), and y is never
                // changed.
                offsetVariable.x = FacingRight ? offsetVariable.x : -offsetVariable.x;
                PlayerCollider.offset = offsetVariable;
                PlayerCollider.size = StandingSetting.Size;
                // Must follow the size change, because the controller's ray spacing depends on the
                // collider's current size.
                CharacterController.recalculateDistanceBetweenRays();
                // Compared before the assignment below. A facing-only change reapplies the offset
                // but sends no notification, because the setting object is the same.
                settingChanges = CurrentSetting != StandingSetting;
                CurrentSetting = StandingSetting;
                break;
            case PlayerStateSystemHub.StateNames.Crouch:
            case PlayerStateSystemHub.StateNames.InCover:
            case PlayerStateSystemHub.StateNames.DodgeSlide:
                offsetVariable = CrouchSetting.Offset;
                offsetVariable.x = FacingRight ? offsetVariable.x : -offsetVariable.x;
                PlayerCollider.offset = offsetVariable;
                PlayerCollider.size = CrouchSetting.Size;
                CharacterController.recalculateDistanceBetweenRays();
                settingChanges = CurrentSetting != CrouchSetting;
                CurrentSetting = CrouchSetting;
                break;
            case PlayerStateSystemHub.StateNames.Hanging:
                offsetVariable = HangingSetting.Offset;
                offsetVariable.x = FacingRight ? offsetVariable.x : -offsetVariable.x;
                PlayerCollider.offset = offsetVariable;
                PlayerCollider.size = HangingSetting.Size;
                CharacterController.recalculateDistanceBetweenRays();
                settingChanges = CurrentSetting != HangingSetting;
                CurrentSetting = HangingSetting;
                break;
            default:
                offsetVariable = StandingSetting.Offset;
                offsetVariable.x = FacingRight ? offsetVariable.x : -offsetVariable.x;
                PlayerCollider.offset = offsetVariable;
                PlayerCollider.size = StandingSetting.Size;
                CharacterController.recalculateDistanceBetweenRays();
                settingChanges = CurrentSetting != StandingSetting;
                CurrentSetting = StandingSetting;
                break;
        }
        if (settingChanges)
        {
            Notify<ColliderSettingChangedEvent>(new ColliderSettingEventContext(this, CurrentSetting));
        }
    }

    //Set the enemy setting
    public void SetEnemySetting()
    {
        Vector2 offsetVariable;
        if (CharacterController == null)
        {
            CharacterController = this.GetComponent<Prime31.CharacterController2D>();
        }
        //determine if the enemy is visually facing right
        bool facingRight = (FacingRight && !DefaultRight) || (!FacingRight && DefaultRight);
        bool settingChanges = false;
        //change collider setting
        switch (EnemyState)
        {
            case EnemyStateMachine.EnemyStates.Idle:
            case EnemyStateMachine.EnemyStates.Walk:
            case EnemyStateMachine.EnemyStates.Jump:
            case EnemyStateMachine.EnemyStates.Fall:
                offsetVariable = StandingSetting.Offset;
                // The enemy path mirrors with the opposite sign to the player path: the offset is
                // negated when visually facing right and kept when facing left.
                offsetVariable.x = facingRight ? -offsetVariable.x : offsetVariable.x;
                PlayerCollider.offset = offsetVariable;
                PlayerCollider.size = StandingSetting.Size;
                CharacterController.recalculateDistanceBetweenRays();
                settingChanges = CurrentSetting != StandingSetting;
                CurrentSetting = StandingSetting;
                break;
            case EnemyStateMachine.EnemyStates.LedgeHanging:
                offsetVariable = HangingSetting.Offset;
                offsetVariable.x = facingRight ? -offsetVariable.x : offsetVariable.x;
                PlayerCollider.offset = offsetVariable;
                PlayerCollider.size = HangingSetting.Size;
                CharacterController.recalculateDistanceBetweenRays();
                settingChanges = CurrentSetting != HangingSetting;
                CurrentSetting = HangingSetting;
                break;
            case EnemyStateMachine.EnemyStates.Cover:
                offsetVariable = CrouchSetting.Offset;
                offsetVariable.x = facingRight ? -offsetVariable.x : offsetVariable.x;
                PlayerCollider.offset = offsetVariable;
                PlayerCollider.size = CrouchSetting.Size;
                CharacterController.recalculateDistanceBetweenRays();
                settingChanges = CurrentSetting != CrouchSetting;
                CurrentSetting = CrouchSetting;
                break;
            // Unlisted enemy states leave the collider and CurrentSetting as they were, so no
            // event is sent.
            default:
                break;
        }
        if (settingChanges)
        {
            Notify<ColliderSettingChangedEvent>(new ColliderSettingEventContext(this, CurrentSetting));
        }
    }
    //Keep notifying the current setting until a listener receives it
    public IEnumerator DelaySetup()
    {
        // Runs as a coroutine. After each fixed update it sends a fresh context and keeps looping
        // until some listener marks that context as received.
        bool wait = true;
        while (wait)
        {
            yield return new WaitForFixedUpdate();
            ColliderSettingEventContext context = new ColliderSettingEventContext(this,
                CurrentSetting);
            Notify<ColliderSettingChangedEvent>(context);
            wait = !context.Recieved;
        }
    }
    [System.Serializable]
    public class Collider2DSetting
    {
        public Vector2 Offset;
        public Vector2 Size;
        public Vector2 TargetOffset;
    }
}
