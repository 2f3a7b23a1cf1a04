using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Spine.Unity;


///<summary>
///Hub of the BearTrap system. It implements a bear trap that persits in the world once sprung.
///On trigger, snaps shut, effectively trapping the player in place.
///For the BT minigame, the player must press a button to break free of the trap.
///For anything else, the player is stuck until rescued.
///When in the stuck state, enemies can attack the player.
///</summary>
public class BearTrapSystemHub : SystemHubBase, ISerializeLevelObject
{
    /// <summary>
    /// Only Idle, Destroyed and Sad survive a save; every other state is written out as Sad by
    /// GetSerializationData.
    /// </summary>
    public enum BearTrapState {Idle, TriggeredTrans, TriggeredIdle, Closing, Closed, Destruction, Destroyed,
        Sad
    }

    public SkeletonAnimation AnimationObject;
    public string RestingIdleAnim;
    public string TriggeredTransitionAnim;
    public string TriggeredIdleAnim;
    public string ClosingAnim;
    public string ClosedAnim;
    public string DestroyAnim;
    public string SadTrapAnim;

    public BoxCollider2D TriggerCollider;
    public float TriggerDelay = 0.5f;
    public float ClosedDuration = 2f;
    public int Damage = 2;

    public ContextMenu ContextMenuCollider;

    public float MinDist = 1.3f;
    public AreaPopulationOverwatch Overwatch;
    public float SadTrapFallDelay = 1f;

    [HideInInspector]
    public BearTrapState State;

    /// <summary>
    /// Assigned when the trigger fires but never stopped here, so a respawn during the delay still
    /// lets the trap close.
    /// </summary>
    private Coroutine TriggerCoroutine;
    private Coroutine HoldCoroutine;

    private bool DamageDealt;

    public string serializationTag;
    public string SerializationTag
    {
        get => serializationTag;
    }

    public override void Start()
    {
        base.Start();

        // Start forces Idle; a saved state applied through SetState afterwards would be
        // overwritten by this.
        State = BearTrapState.Idle;
        AnimationObject.AnimationState.SetAnimation(0, RestingIdleAnim, true);

        // Both handlers attach to the shared animation state, so every completed or evented
        // animation on track 0 reaches them, including looping ones.
        AnimationObject.AnimationState.Complete += AnimationFinishCallback;
        AnimationObject.AnimationState.Event += OnSpineEvent;
    }

    /// <summary>
    /// This gets called when an event is fired by Spine.
    /// Used to poll animations so that we define when damage gets dealt, for example.
    /// </summary>
    /// <param name="trackEntry">Animation track that has the event</param>
    /// <param name="e">Event payload</param>
    private void OnSpineEvent(Spine.TrackEntry trackEntry, Spine.Event e)
    {
        // Spine events are matched by their string form, so the event name in the animation must
        // read exactly "closed".
        switch (e.ToString())
        {
            case "closed":
                DealDamage();
                break;
        }
    }


    /// <summary>
    /// This is the Spine callback for state transitions.
    /// </summary>
    /// <param name="trackEntry"></param>
    private void AnimationFinishCallback(Spine.TrackEntry trackEntry)
    {
        // Advances the state only when a one-shot animation completes; the looping states fall
        // through and stay where they are.
        switch (State)
        {
            case BearTrapState.Idle:
                break;
            case BearTrapState.TriggeredTrans:
                State = BearTrapState.TriggeredIdle;
                AnimationObject.AnimationState.SetAnimation(0, TriggeredIdleAnim, true);
                break;
            case BearTrapState.TriggeredIdle:
                break;
            case BearTrapState.Closing:
                State = BearTrapState.Closed;
                AnimationObject.AnimationState.SetAnimation(0, ClosedAnim, true);
                /// In case player is already dead by this time
                if (!DamageDealt)
                {
                    StartCoroutine(SadTrap());
                }
                break;
            case BearTrapState.Closed:
                break;
            case BearTrapState.Destruction:
                State = BearTrapState.Destroyed;
                break;
            case BearTrapState.Destroyed:
                break;
        }
    }

    /// <summary>
    /// Standard event subscription
    /// </summary>
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        this.SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnEnter);
        this.SubscribeAsChild<ButtonTriggerFiresEvent>(OnInteract);
        this.ForwardEvent<RegisterInteractableEvent>();
        this.ForwardEvent<InteractInfoQueryEvent>();
        this.ForwardEvent<UnregisterInteractableEvent>();
        this.Subscribe<InputInteractUpEvent>(OnInteractUp);
        this.Subscribe<RespawnStartsEvent>(OnRespawn);
    }

    private void OnRespawn(EventContextBase context)
    {
        // Resets to the same condition as SetState(Idle), re-arming the trigger so the trap can
        // catch again after respawn.
        State = BearTrapState.Idle;
        DamageDealt = false;
        AnimationObject.AnimationState.SetAnimation(0, RestingIdleAnim, true);
        TriggerCollider.gameObject.SetActive(true);
        if (HoldCoroutine != null)
        {
            StopCoroutine(HoldCoroutine);
            HoldCoroutine = null;
        }
        ContextMenuCollider.Hide();
        ContextMenuCollider.gameObject.SetActive(false);
    }

    private void OnInteractUp(EventContextBase context)
    {
        // Releasing the button abandons the hold; the next press starts the count again from zero.
        if (HoldCoroutine != null)
        {
            StopCoroutine(HoldCoroutine);
        }
    }

    private void OnInteract(EventContextBase context)
    {
        if (HoldCoroutine != null)
        {
            StopCoroutine(HoldCoroutine);
        }
        // Any earlier hold is stopped first so two timers cannot both reach ClosedDuration and
        // play the destruction twice.
        HoldCoroutine = StartCoroutine(HoldInteract());
        this.Notify<RefreshInteractibleDisplayEvent>(new EventContextBase(this));
    }

    /// <summary>
    /// Starts the trigger sequence
    /// </summary>
    /// <param name="context"></param>
    private void OnEnter(EventContextBase context)
    {
        AreaEventContext c = context as AreaEventContext;
        // Only an Idle trap reacts, and the trigger collider is hidden at once, so repeated or
        // exit area events cannot restart the sequence.
        if (State == BearTrapState.Idle)
        {
            State = BearTrapState.TriggeredTrans;
            TriggerCollider.gameObject.SetActive(false);
            AnimationObject.AnimationState.SetAnimation(0, TriggeredTransitionAnim, false);
            TriggerCoroutine = StartCoroutine(WaitBeforeClosing());
        }
    }

    /// <summary>
    /// Used to start damaging the player.
    /// </summary>
    private void DealDamage()
    {
        Health nearestPlayer = null;
        Collider2D col = null;

        //Iterate over area populator to find the player in scene.
        for (int i = 0; i < Overwatch.LoadedObjects.Count; i++)
        {
            if (string.Compare(Overwatch.LoadedObjects[i].Collider.gameObject.tag, "Player") == 0)
            {
                nearestPlayer = (Overwatch.LoadedObjects[i].Collider.GetComponent<Health>());
                col = Overwatch.LoadedObjects[i].Collider;
                break;
            }
        }

        if (nearestPlayer!= null)
        {
            // Only vertical distance is checked, so a player who is horizontally away but within
            // MinDist in height is still caught.
            float height = Mathf.Abs(nearestPlayer.transform.position.y - transform.position.y);
            if (height <= MinDist)
            {
                this.Notify<PlayerCaughtInWebEvent>(new WebCaughtEventContext(this, transform.position));
                nearestPlayer.Damage(Damage, transform.position, Ammo.DamageType.MeleeWeapon);
                ContextMenuCollider.gameObject.SetActive(true);
                DamageDealt = true;
                // Snaps the player onto the trap's x and then down onto a platform up to 4 units
                // below, 0.1 above the hit point, so they sit inside the jaws.
                Vector2 newPos = new Vector2(transform.position.x, col.transform.position.y);
                RaycastHit2D hit = Physics2D.Raycast(newPos, Vector2.down, 4f, MasksHolder.Instance.PlatformMask);
                if (hit)
                {
                    newPos.y = hit.point.y + 0.1f;
                }
                col.transform.position = newPos;
            }
        }
    }

    /// <summary>
    /// Sets the bear trap state directly
    /// </summary>
    /// <param name="state"></param>
    public void SetState(BearTrapState state)
    {
        // Idle re-arms the trap, Destroyed replays the destruction animation and reaches Destroyed
        // via the completion callback, and every other value is shown as Sad.
        switch (state)
        {
            case BearTrapState.Idle:
                State = BearTrapState.Idle;
                DamageDealt = false;
                AnimationObject.AnimationState.SetAnimation(0, RestingIdleAnim, true);
                TriggerCollider.gameObject.SetActive(true);
                break;
            case BearTrapState.Destroyed:
                DamageDealt = true;
                State = BearTrapState.Destruction;
                AnimationObject.AnimationState.SetAnimation(0, DestroyAnim, false);
                TriggerCollider.gameObject.SetActive(false);
                break;
            default:
                State = BearTrapState.Sad;
                DamageDealt = true;
                AnimationObject.AnimationState.SetAnimation(0, SadTrapAnim, false);
                TriggerCollider.gameObject.SetActive(false);
                break;
        }
    }

    public SerializationDataBase GetSerializationData()
    {
        BearTrapData data = new BearTrapData(SerializationTag);
        switch(State)
        {
            case BearTrapState.Idle:
                data.State = BearTrapState.Idle;
                break;
            case BearTrapState.Destroyed:
                data.State = BearTrapState.Destroyed;
                break;
            default:
                data.State = BearTrapState.Sad;
                break;            
        }
        return data;
    }

    public void SetSerializedData(SerializationDataBase data)
    {
        SetState((data as BearTrapData).State);
    }

    public void LoadSerializedData(ES2Reader reader)
    {
        // The saved value is read as a plain int and cast, so reordering BearTrapState would
        // change what old saves restore to.
        int intState = reader.Read<int>();
        SetState((BearTrapState)intState);
    }

    /// <summary>
    /// Coroutine to count how long the player has held the interaction button.
    /// </summary>
    /// <returns></returns>
    public IEnumerator HoldInteract()
    {
        float time = 0f;
        // Time advances by Timeline.fixedDeltaTime per physics step; with ClosedDuration 2 and a
        // 0.02 step, the button must be held for about 100 steps.
        while(time < ClosedDuration)
        {
            time += Timeline.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }
        State = BearTrapState.Destruction;
        AnimationObject.AnimationState.SetAnimation(0, DestroyAnim, false);
        this.Notify<PlayerWebBreakFreeEvent>(new EventContextBase(this));
        ContextMenuCollider.Hide();
        ContextMenuCollider.gameObject.SetActive(false);
        HoldCoroutine = null;
    }

    /// <summary>
    /// Coroutine for the delay between trigger and playing the closing animation
    /// </summary>
    /// <returns></returns>
    public IEnumerator WaitBeforeClosing()
    {
        // The delay runs on Timeline rather than real time, so slowing or pausing that clock also
        // delays the closing.
        yield return Timeline.WaitForSeconds(TriggerDelay);
        State = BearTrapState.Closing;
        AnimationObject.AnimationState.SetAnimation(0, ClosingAnim, false);
    }

    public IEnumerator SadTrap()
    {
        yield return Timeline.WaitForSeconds(SadTrapFallDelay);
        /// Bear sad!
        AnimationObject.AnimationState.SetAnimation(0, SadTrapAnim, false);
        State = BearTrapState.Sad;
    }

    /// <summary>
    /// Serialization callback.
    /// </summary>
    public void OnLevelLoaded()
    {
        
    }
}
