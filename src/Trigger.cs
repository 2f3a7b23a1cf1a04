/*
 * Base class for area triggers. It records whether a player collider is inside, and its trigger
 * method notifies the parent's ITriggerReceiver, found in Start, before every receiver listed in
 * triggerReceivers.
 */
using UnityEngine;

public class Trigger : MyBehaviour
{
	[HeaderAttribute("Common for all triggers")]
		
	[Tooltip("How often shall the trigger fire. Not implemented yet.")]
	public float triggerRepeatPeriod;
		
	[Tooltip("List of registered receivers for this trigger.")]
	public GameObject[] triggerReceivers;
		
	[Tooltip("Is the trigger in range to actually fire the trigger?")]
	protected bool triggerInRange;
		
	[Tooltip("Direct parent of the object this script is attached to. Is always triggered alongside other receivers.")]
	protected ITriggerReceiver parentTriggerReceiver;

	public override void Start()
	{
		base.Start();

		// A root object has no parent, so parentTriggerReceiver stays null and trigger skips it.
		if (transform.parent != null)
		{
			parentTriggerReceiver = transform.parent.GetComponent<ITriggerReceiver>();
		}
	}
	
	public virtual void OnTriggerEnter2D(Collider2D otherCollider)
	{
		if (otherCollider.BelongsToPlayer())
			triggerInRange = true;
	}
	
	public virtual void OnTriggerExit2D(Collider2D otherCollider)
	{
		if (otherCollider.BelongsToPlayer())
			triggerInRange = false;
	}
	
	protected void broadcastToReceivers()
	{
		foreach (GameObject receiver in triggerReceivers)
		{
			// Array entries left empty are skipped.
			if (receiver != null)
			{
				ITriggerReceiver receiverTarget = receiver.GetComponent(typeof(ITriggerReceiver)) as ITriggerReceiver;
					
				receiverTarget.receiveTrigger();
			}
		}
	}
	
	protected virtual void trigger()
	{
		if (parentTriggerReceiver != null)
		{
			parentTriggerReceiver.receiveTrigger();
		}
		
		broadcastToReceivers();
	}
}
