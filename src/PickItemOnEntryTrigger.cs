/// <summary>
/// Hands out ItemToPick once, on the first enter event from the child area trigger. It publishes
/// ItemIsPickedUpEvent, then an item notification placed at the horizontal centre of the entering
/// collider's bounds and at their top edge. For example, bounds from x 2 to 6 with max y 3 give the
/// point (4, 3). Exits and all later entries are ignored because Taken stays set.
/// </summary>
public class PickItemOnEntryTrigger : SystemHubBase
{
	public Item ItemToPick;

	[ReadOnlyAttribute]
	public bool Taken = false;

	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();

		SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnAreaEnter);

	}

	void  OnAreaEnter(EventContextBase context)
	{
		if (Taken)
			return;

		var cont=context as AreaEventContext;
		if (cont.IsEntering)
		{
			Taken=true;

			var notifAt=cont.ObjectCollider.bounds; 
			var notifLoc=new UnityEngine.Vector2(notifAt.min.x+(notifAt.max.x-notifAt.min.x)/2f,notifAt.max.y);
			
			Notify<ItemIsPickedUpEvent>(new ItemEventContext(this,ItemToPick));

			Notify<NotificationSpawnEvent>(new NotificationContext(this,notifLoc,NotificationSpawner.NotificationTypes.Item, ItemToPick.ItemName,ItemToPick.NotificationSprite));
			
		}

	}

}
