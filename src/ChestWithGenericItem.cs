/*
 * Runs a three-state chest on top of InteractionStates: closed, open with the item, and open and
 * empty. Each button-trigger event advances one state. StateChanged then either plays the open
 * sound and can snap the player into place, or hands over the item, spawns a notification and
 * disables interaction. After every change the current state's interaction type is copied to
 * InteractControl. State, respawn flag and interaction type are saved and restored together.
 */
using UnityEngine;

/// <summary>
/// This is the handler for the chest that will give a certain item on use.
/// </summary>
public class ChestWithGenericItem : InteractionStates, ISerializeLevelObject
{
    [Header("Chest properties")]
	public string serializationTag;
	public Item Item;
    public InteractObjectControl InteractControl;
    /// <summary> Should this chest refil on player death and respawn? </summary>
    [Tooltip("Should this chest refil on player death and respawn?")]
    public bool resetChestOnRespawn = false;

    /// <summary> 1st state looks like closed chest </summary>
    public InteractionStates.State chestClosed;
    /// <summary> 2nd state looks like open chest with the desired item </summary>
    public InteractionStates.State chestOpenWithItem;
    /// <summary> 3rd state looks like open chest without item (opened before) </summary>
    public InteractionStates.State chestOpenWithoutItem;

    public bool FacingRight;
    public bool OffsetOnOpening;
    public Vector2 OpeningOffset;

    [Header("Sounds")]
    public AudioSource ChestSoundSource;
    public AudioClip ChestOpenSound;
    public AudioClip ItemTakenSound;

    public string SerializationTag { get { return serializationTag; } }

    public override void Start()
    {
        base.Start();

        // The order of these Adds fixes the indices 0, 1 and 2 that StateChanged switches on and
        // that are saved as CurrentState.
        parentStates.Add(chestClosed);
        parentStates.Add(chestOpenWithItem);
        parentStates.Add(chestOpenWithoutItem);
        
        if (InteractControl == null)
            InteractControl = GetComponentInChildren<InteractObjectControl>();
    }

    /// <summary> Connect event fire-ups with our handlers. </summary>
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        this.Subscribe<ButtonTriggerFiresEvent>(OnButtonTriggerFiresEvent);
        this.Subscribe<CheckpointTakenEvent>(OnCheckpointTaken);

        // The respawn subscription exists only if the flag is set when subscribing; a later change
        // to the flag is honoured in ResetState instead.
        if (resetChestOnRespawn)
            this.Subscribe<RespawnStartsEvent>(ResetState);
    }

    private void OnCheckpointTaken(EventContextBase context)
    {
        // Once the chest is opened (state 1 or 2) and a checkpoint is taken, later respawns keep
        // it open.
        if(currentState > 0)
            resetChestOnRespawn = false;
    }

    public override void StateChanged()
    {
        base.StateChanged();

        this.Notify<ChangeHighlightStateEvent>(new ChangeHighlightStateEventContext(this, currentState));

		switch (currentState)
		{
			case 1: 
				{
					Log("Opening chests.");
                    this.ChestSoundSource.PlayOneShot(ChestOpenSound);
                    if (this.OffsetOnOpening == true)
                    {
                        this.Notify<PlayerOrientationEvent>(new PlayerOrientationContext(this, FacingRight));
                        // The player is placed at the chest position plus OpeningOffset. For
                        // example, a chest at (10, 0) with offset (-1, 0) puts the player at (9,
                        // 0).
                        GameControl.Instance.Player.transform.position = this.transform.position + (Vector3)this.OpeningOffset;
                    }
                    break;
				}
			case 2: 
				{
					Log("Picking up item.");
					this.Notify<ItemIsPickedUpEvent>(new ItemEventContext(this, this.Item));
                    this.Notify<NotificationSpawnEvent>(new NotificationContext(this, this.transform.position + Vector3.up * 2f, NotificationSpawner.NotificationTypes.Item, this.Item.ItemName, this.Item.NotificationSprite));
                    this.ChestSoundSource.PlayOneShot(ItemTakenSound);
                    this.InteractControl.DisableInteract(true);
					break; 
				}
		}

        // This runs for every state, including 0 after a reset, so the interaction type always
        // matches parentStates[currentState].
        if (InteractControl != null)
            InteractControl.InteractType = parentStates[currentState].InteractionType;
    }

    private void OnButtonTriggerFiresEvent(EventContextBase context)
    {
        this.Notify<SwitchFlippedEvent>(new RegisterEventContext(this, InteractControl));
        NextState();
    }

    /// <summary> Logic from respawn - if 'resetChestOnRespawn' is 'true' call 'ResetState(...)' from base class. </summary>
    public override void ResetState(EventContextBase context)
    {
        // A checkpoint may have cleared the flag after the subscription was made; this check turns
        // the reset into a no-op in that case.
        if (resetChestOnRespawn)
            base.ResetState(context);
    }

    public SerializationDataBase GetSerializationData()
    {
        // The control is looked up here as well as in Start, so ChestData gets a control even when
        // this runs first.
        if (InteractControl == null)
            InteractControl = GetComponentInChildren<InteractObjectControl>();

        var data = new ChestData(SerializationTag, this);
        return data;
    }

    public void SetSerializedData(SerializationDataBase data)
    {
        var converted = data as ChestData;

        // The index is set directly without calling StateChanged, so no sounds, item pickup or
        // player move are replayed on load.
        currentState = converted.CurrentState;
        resetChestOnRespawn = converted.ShouldRespawn;
        InteractControl.InteractType = converted.InteractionType;
    }

    public void LoadSerializedData(ES2Reader reader)
    {
        // Reads the state as an int, then the respawn flag as a bool, then the interaction type as
        // an int, in that order.
        currentState = reader.Read<int>();
        resetChestOnRespawn = reader.Read<bool>();
        InteractControl.InteractType = reader.Read<int>();
    }

    public void OnLevelLoaded()
    {
    }
}
