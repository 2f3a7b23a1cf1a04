/*
 * Counts pickups of items whose tag matches ItemTagToPick, ignoring case, and completes the
 * objective once ItemCount reaches zero. While incomplete it forwards RespawnStartsEvent to its
 * children. Completion sends ObjectiveCompleteEvent to the children, stops that forwarding and
 * sets Completed. Completed is saved as the Triggered flag of TrapBasicData and restored through
 * SetSerializedData or LoadSerializedData; the load path also brings the forwarding state in line
 * and sends PlantPluckedEvent to the children.
 */
using UnityEngine;

public class PlantRetrievalSystemHub:SystemHubBase,ISerializeLevelObject {
  public string ItemTagToPick;
  public int ItemCount;

  public string serializationTag;
  public string SerializationTag
  {
    get{return serializationTag;}
  }

  public bool Completed;
  public bool CheckpointTaken;
  public bool IsForwarding;

  protected override void SubscribeForEvents()
  {
    base.SubscribeForEvents();
    Subscribe<ItemIsPickedUpEvent>(OnItemPickedUp);
    SubscribeAsChild<ItemIsPickedUpEvent>(OnItemPickedUp,this);
    // IsForwarding tracks whether forwarding to children is active, so it is started only once and
    // can be stopped later.
    if(!Completed && !IsForwarding)
    {
      ForwardEventToChildren<RespawnStartsEvent>();
      IsForwarding = true;
    }
    ForwardEvent<RespawnStartsEvent>(this);
    ForwardEvent<NotificationSpawnEvent>(this);
    ForwardEvent<RegisterInteractableEvent>(this);
    ForwardEvent<InteractInfoQueryEvent>(this);
    ForwardEvent<UnregisterInteractableEvent>(this);
    ForwardEvent<SwitchFlippedEvent>(this);
    Subscribe<CheckpointTakenEvent>(OnCheckpointTaken);
  }

  protected virtual void OnCheckpointTaken(EventContextBase context)
  {
    if(Completed)
    {
      CheckpointTaken = true;
    }
  }

  protected virtual void OnItemPickedUp(EventContextBase context)
  {
    ItemEventContext iec = context as ItemEventContext;
    // The comparison ignores case, so "Plant" matches "plant". Because the check is ItemCount <=
    // 0, a start value of 0 also completes on the first matching item.
    if(string.Compare(iec.ItemTag,ItemTagToPick,true) == 0)
    {
      ItemCount --;
      if(ItemCount <= 0)
      {
        NotifyChildren<ObjectiveCompleteEvent>(new EventContextBase(this));
        StopForwardingEventToChildren<RespawnStartsEvent>();
        IsForwarding = false;
        Completed = true;
      }
    }
  }

  public SerializationDataBase GetSerializationData()
  {
    return new TrapBasicData(serializationTag)
    {
      Triggered = Completed
    };
  }

  public void SetSerializedData(SerializationDataBase data)
  {
    TrapBasicData tbdd = data as TrapBasicData;
    Completed = tbdd.Triggered;
    CheckpointTaken = tbdd.Triggered;
  }

  public void LoadSerializedData(ES2Reader reader)
  {
    bool triggered = reader.Read<bool>();
    Completed = triggered;
    CheckpointTaken = triggered;

    // These two checks match forwarding to the loaded state: an untriggered save resumes
    // forwarding, and a triggered one stops it.
    if(!IsForwarding && !triggered)
    {
      ForwardEventToChildren<RespawnStartsEvent>();
      IsForwarding = true;
    }
    if(IsForwarding && triggered)
    {
      StopForwardingEventToChildren<RespawnStartsEvent>();
      IsForwarding = false;
    }
    if(triggered)
    {
      NotifyChildren<PlantPluckedEvent>(new EventContextBase(this));
    }
  }

  public void OnLevelLoaded()
  {
  }
}
