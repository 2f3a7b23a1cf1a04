/*
 * Counts colliders that pass a tag filter and a who-can-trigger filter as they enter and leave
 * this 2D trigger area, and publishes ObjectEntersOrExitsAreaEvent with an AreaEventContext that
 * marks entering or exiting. Both callbacks keep collisionCount and currentRepeatNumber. The count
 * decides, under firstAndLastCollision, whether this collider is the first in or the last out. The
 * repeat number caps how often events fire, and a respawn clears it. ForceTriggerExit publishes an
 * exit outside this bookkeeping.
 */
using UnityEngine;

public class AreaEnterExitTrigger : Trigger
{
	public enum TriggeredBy { everything, playerOnly, playerAndEnemies, enemiesOnly, everythingExceptPlayer }
	/// <summary>
	/// eachCollision fires for every qualifying collider; firstAndLastCollision fires only when the
	/// count reaches 1 on enter or 0 on exit.
	/// </summary>
	public enum CollisionFilter { firstAndLastCollision, eachCollision }

		[HeaderAttribute("Specific for this trigger type")]
		public string AreaName;
		
		[Tooltip("How many times should this trigger fire. 0 = infinity")]
		public int numberOfRepeats;
		
		[Tooltip("Current repetition (how many times has this trigger already fired)")]
		public int currentRepeatNumber;
		
		[Tooltip("Shall this fire upon enter?")]
		public bool triggerOnEnter = true;
		
		[Tooltip("Shall this fire upon exit?")]
		public bool triggerOnExit = true;
		
		[Tooltip("Who can fire this trigger?")]
		public TriggeredBy triggeredBy;
			
		public CollisionFilter whichCollisionsCanTrigger;
		
		/// <summary>
		/// Only colliders passing both filters change this value, so enters and exits stay
		/// balanced.
		/// </summary>
		private int collisionCount = 0;
		
		/// <summary>
		/// Overrides the base handler without calling it, so the base class's triggerInRange is not
		/// updated here.
		/// </summary>
		public override void OnTriggerEnter2D(Collider2D otherCollider)
		{
		// The exit filter below uses the same tags, so area triggers are counted both in and
		// out.
		if (!(otherCollider.CompareTag("Outline") || otherCollider.CompareTag("Player") || otherCollider.CompareTag("EnemyCollider") 
			|| otherCollider.CompareTag("Wagon") || otherCollider.CompareTag("Canon") || otherCollider.CompareTag("Enemy") 
			|| otherCollider.CompareTag("AreaTrigger")))
				return;
			
			Log(AreaName + ": entering");
		
			if (checkIfOtherObjectCanTrigger(otherCollider))
			{
				// Incremented before the enter and repeat checks, so the later exit still finds a
				// matching count even when no event fired.
				collisionCount++;
				
				if (triggerOnEnter && checkIfCollisionCountIsRight(collisionCount,true))
				{
					if (numberOfRepeats == 0 || currentRepeatNumber < numberOfRepeats)
					{
						currentRepeatNumber++;

						Notify<ObjectEntersOrExitsAreaEvent>(new AreaEventContext(this,otherCollider,true));	
					}
				}
			}
		}

		public override void OnTriggerExit2D(Collider2D otherCollider)
		{
			if (!(otherCollider.CompareTag("Outline") || otherCollider.CompareTag("Player") || otherCollider.CompareTag("EnemyCollider") || otherCollider.CompareTag("Enemy") 
			       || otherCollider.CompareTag("Wagon") || otherCollider.CompareTag("Canon") || otherCollider.CompareTag("AreaTrigger")))
				return; 
			
			Log(AreaName + ": exiting");
			
			Log(otherCollider.gameObject.name + " is out.");
			
			if (checkIfOtherObjectCanTrigger(otherCollider))
			{
				// Example with firstAndLastCollision: two objects inside give a count of 2; the
				// first to leave drops it to 1 and fires nothing, and the second drops it to 0 and
				// fires.
				collisionCount--;
				
				if (triggerOnExit && checkIfCollisionCountIsRight(collisionCount,false))
				{
					if (numberOfRepeats == 0 || currentRepeatNumber < numberOfRepeats)
					{
						currentRepeatNumber++;

						Notify<ObjectEntersOrExitsAreaEvent>(new AreaEventContext(this,otherCollider,false));	
					}
				}
			}
		}

	/// <summary>
	/// Force destruction or the entering object will cause state mismatch
	/// </summary>
	/// <param name="other">Other.</param>
	public void ForceTriggerExit( Collider2D other)
	{
		// Publishes an exit directly, leaving collisionCount and currentRepeatNumber unchanged and
		// skipping every filter.
		Notify<ObjectEntersOrExitsAreaEvent>(new AreaEventContext(this,other,false));	
	}


	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();

		// Respawn clears only the repeat counter; collisionCount is left as it is.
		this.Subscribe<RespawnStartsEvent>(OnRespawnStarts);
	}

	private void OnRespawnStarts(EventContextBase context)
	{
		currentRepeatNumber=0;
	}
		
		private bool checkIfOtherObjectCanTrigger(Collider2D otherCollider)
		{
			switch (triggeredBy)
			{
				case TriggeredBy.everything:
					return true;
				
				case TriggeredBy.playerOnly:
					// Takes the first MyBehaviour on the collider's object or its children. A
					// system hub counts only if it is the player hub itself; any other behaviour
					// counts only if its parent hub is the player hub.
					MyBehaviour beh= otherCollider.GetComponentInChildren<MyBehaviour>();

					if (beh==null)
						return false;

					if (beh is SystemHubBase)
					{
						return beh is PlayerSystemHub;
					}
					else
						return beh.ParentSystemHub is PlayerSystemHub;

				case TriggeredBy.enemiesOnly:
					if (otherCollider.BelongsToEnemy())
						return true;
					else
						return false;
				
				case TriggeredBy.playerAndEnemies:
					if (otherCollider.BelongsToPlayer() || otherCollider.BelongsToEnemy())
						return true;
					else
						return false;
				
				case TriggeredBy.everythingExceptPlayer:
					if (!otherCollider.BelongsToPlayer())
						return true;
					else
						return false;
					
				default:
					return false;
			}
		}
		
		private bool checkIfCollisionCountIsRight(int collisionCount, bool entering)
		{
			switch (whichCollisionsCanTrigger)
			{
				case CollisionFilter.eachCollision:
					return true;
				
				case CollisionFilter.firstAndLastCollision:
					// Example: a second object entering makes the count 2 and is rejected, and
					// only the return to 0 fires on exit.
					if ((entering && collisionCount == 1) || (!entering && collisionCount == 0))
						return true;
					else
						return false;

				default:
					return false;
			}
		}
		
		/// <summary>
		/// Clears the count without publishing anything, so any object still inside is no longer
		/// counted.
		/// </summary>
		public void ResetColisionCounter()
		{
			collisionCount = 0;
		}

}
