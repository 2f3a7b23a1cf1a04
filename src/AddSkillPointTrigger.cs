/*
 * Grants StarCount stars to the player and can spawn an item notification above the collider that
 * entered. This happens only on the first entry into this object's area while Taken is false.
 * Taken is cleared in Start and then set on collection. It is saved into TriggerData and restored
 * by both load paths, so a collected pickup stays collected after a load.
 */
using UnityEngine;

public class AddSkillPointTrigger : SystemHubBase, ISerializeLevelObject
{
    public Sprite NotificationSprite;
    [ReadOnly] public bool Taken = false;
	public string serializationTag;

	public int StarCount = 1;

	public string SerializationTag
	{
		get { return serializationTag; }
	}

	public override void Start ()
    {
        base.Start();

        Taken = false;
	}

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        this.SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnAreaEnter, this);
    }

    private void OnAreaEnter(EventContextBase context)
    {
        var eventContext = context as AreaEventContext;
        if (eventContext.IsEntering && !Taken)
        {
            Taken = true;
            this.Notify<AddStarsToPlayerEvent>(new IntEventContext(this, StarCount));

            if (NotificationSprite != null)
            {
                var colliderBounds = eventContext.ObjectCollider.bounds;
                // The notification spawns at the top edge of the entering collider, centred
                // horizontally. For example, bounds from x 2 to 6 with max y 3 give the point (4,
                // 3).
                var spawnPoint = new Vector2(colliderBounds.min.x + (colliderBounds.max.x - colliderBounds.min.x) / 2, colliderBounds.max.y);
                this.Notify<NotificationSpawnEvent>(new NotificationContext(this, spawnPoint, NotificationSpawner.NotificationTypes.Item, "", NotificationSprite));
            }
        }
    }

    #region serialization

    public SerializationDataBase GetSerializationData()
	{
		var data = new TriggerData(SerializationTag, Taken);
		return data;
	}

	public void LoadSerializedData(ES2Reader reader)
	{
		Taken = reader.Read<bool>();
	}

	public void SetSerializedData(SerializationDataBase data)
	{
		var trigData = data as TriggerData;
        Taken = trigData.Triggered;
	}


	public void OnLevelLoaded()
	{ 
	}

    #endregion
}
