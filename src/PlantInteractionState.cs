/*
 * Runs a two-state pickable plant on top of InteractionStates: state 0 is unpicked and
 * interactable, and state 1 is picked. Entering state 1 plays the pick sound, sends the
 * item-picked event with PlantTag, can spawn a notification and disables interaction. Button
 * presses advance the state, while save data, PlantPluckedEvent and respawn resets set it
 * directly. SetState reapplies only the idle animation and the interactable flag, and it waits
 * until Start has run and Spine's AnimationState exists.
 */
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Plant that gives an item when picked.
/// </summary>
public class PlantInteractionState : InteractionStates, ISerializeLevelObject
{
	public string PlantTag;
	[HideInInspector]
	public InteractObjectControl InteractControl;
    /// <summary> Should this plant fill on player death and respawn? </summary>
    [Tooltip("Should this chest refil on player death and respawn?")]
    public bool ResetPlantOnRespawn = false;
    public Sprite NotificationSprite;


    [Header("States")]
    /// <summary> 1st state looks like the plant before it is picked </summary>
    public InteractionStates.State PlantBeforePick;
    /// <summary> 2nd state looks like the picked plant </summary>
    public InteractionStates.State PlantPicked;

    [Header("Sounds")]
    public AudioSource PlantPickUpSoundSource;
    public AudioSystem.SoundBundle PlantPickSoundBundle;

    private bool Initialized = false;


    public string serializationTag;
	public string SerializationTag { get { return serializationTag; } }

    public override void Start()
	{
		base.Start();
		// The 0 and 1 indices set by this order are the values saved as Triggered and matched in
		// StateChanged.
		parentStates.Add(PlantBeforePick);
		parentStates.Add(PlantPicked);

        InteractControl = GetComponentInChildren<InteractObjectControl>();

        // Set last, after InteractControl is found, so the OnEnable path never calls SetState
        // without a control.
        Initialized = true;
	}

    public override void OnEnable()
    {
        base.OnEnable();
        if (SpineAnimation != null)
        {
            // OnEnable runs before Start on the first enable, so Initialized is false then and the
            // coroutine applies the state after Start. On later re-enables the state is applied at
            // once.
            if (SpineAnimation.AnimationState != null && Initialized) 
            {
                SetState(currentState);
            }
            else 
            {
               StartCoroutine(WaitForSpineAnimAndInit()); 
            }
        }
    }

    /// <summary> Connect event fire-ups with our handlers. </summary>
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        this.Subscribe<ButtonTriggerFiresEvent>(OnButtonTriggerFiresEvent);
        if(ResetPlantOnRespawn)
            this.Subscribe<RespawnStartsEvent>(ResetState);

        this.Subscribe<PlantPluckedEvent>(OnPlucked);
        this.Subscribe<ObjectEntersOrExitsAreaEvent>(OnEnterExit);
    }

    private void OnPlucked(EventContextBase context)
    {
        var tagContext = context as TagEventContext;
        // A context that is not a TagEventContext (a completed save) marks every plant picked; a
        // tagged one (a respawn roll-back) restores only the plant whose tag matches,
        // case-insensitively, and only the first tag is checked.
        if (tagContext == null || string.Compare(tagContext.Tags[0], SerializationTag, true) == 0)
        {
            currentState = tagContext == null ? 1 : 0;
            SetState(currentState);
        }
    }

    public override void ResetState(EventContextBase context)
    {
        base.ResetState(context);

        Debug.Log("Dynamite is Respawning.");

        // The base reset sets state 0 and calls StateChanged, which has no case for 0, so
        // interaction is re-enabled here.
        InteractControl.EnableInteract(true);
    }


    private void OnEnterExit(EventContextBase context)
    {
        // A state without a highlight animation returns before the context is read, keeping its
        // current animation on both enter and exit.
        if (string.IsNullOrEmpty(parentStates[currentState].IdleHighlightAnimationName))
            return;

        var areaContext = context as AreaEventContext;
        if (areaContext.IsEntering)
        {
            SpineAnimation.AnimationState.SetAnimation(0, parentStates[currentState].IdleHighlightAnimationName, true);
        }
        else
        {
            SpineAnimation.AnimationState.SetAnimation(0, parentStates[currentState].IdleAnimationName, true);
        }
    }

    private void OnButtonTriggerFiresEvent(EventContextBase context)
    {
        this.Notify<SwitchFlippedEvent>(new RegisterEventContext(this, InteractControl));
        NextState();
    }

    public override void StateChanged()
    {
        base.StateChanged();

        switch (currentState)
        {
            case 1: 
                {
                    // Only NextState and ResetState reach this through StateChanged. SetState and
                    // the load paths do not, so restoring a picked plant gives no item again.
                    PlantPickUpSoundSource.Play();

                    Log("Picking up item.");
			        this.Notify<ItemIsPickedUpEvent>(new ItemEventContext(this, this.PlantTag));
                    if (NotificationSprite != null)
                        this.Notify<NotificationSpawnEvent>(new NotificationContext(this, transform.position + Vector3.up * 2f, NotificationSpawner.NotificationTypes.Item, "", NotificationSprite));

                    InteractControl.DisableInteract(true);
			        break; 
                }
            default: { break; }
        }
    }

    #region serialization

    public void SetState(int state)
    {
        if (state == 0)
        {
            // Both branches show the idle animation of currentState; they differ only in whether
            // interaction is enabled.
            SpineAnimation.AnimationState.SetAnimation(0, parentStates[currentState].IdleAnimationName, true);
            InteractControl.EnableInteract(true);
        }
        else
        {
            SpineAnimation.AnimationState.SetAnimation(0, parentStates[currentState].IdleAnimationName, true);
            InteractControl.DisableInteract(true);
        }
    }

    public SerializationDataBase GetSerializationData()
    {
        // Triggered is true only for state 1, so a picked plant saves true and loads back as state
        // 1.
        return new TrapBasicData(serializationTag)
        {
            Triggered = currentState == 1
        };
    }

    public void SetSerializedData(SerializationDataBase data)
    {
        var plantData = data as TrapBasicData;
 
        currentState = (plantData.Triggered) ? 1 : 0;

        // For the first set (eg. in Start) we are not allowed to do anything yet, since spine is not initialized yet
        if (SpineAnimation.AnimationState != null)
        {
            SetState(currentState);
        }
    }

    public void LoadSerializedData(ES2Reader reader)
    {
        var savedState = reader.Read<bool>();

        currentState = (savedState) ? 1 : 0;

        if (SpineAnimation.AnimationState != null)
            SetState(currentState);
    }

    public void OnLevelLoaded()
    {
    }

    public IEnumerator WaitForSpineAnimAndInit()
    {
        // Polls once per frame until Spine has created its AnimationState and Start has run.
        while(SpineAnimation.AnimationState == null || Initialized == false)
        {
            yield return null;
        }

        SetState(currentState);
    }

    #endregion
}
