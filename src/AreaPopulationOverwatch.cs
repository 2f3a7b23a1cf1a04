/*
 * Keeps a list of the colliders currently inside this 2D trigger and raises OnObjectEntry or
 * OnObjectExit as they arrive and leave. Entries are filtered by a ChaseActor check, by layer and
 * tag, by the Exceptions list and by a duplicate check. Exits need no filter: any collider that is
 * in the list is removed. Contains is the shared index lookup for both paths.
 */
using UnityEngine;
using System.Collections.Generic;

public class AreaPopulationOverwatch : MyBehaviour 
{

	public delegate void PopulationCallback(PopulationWatchInfo info);

	public event PopulationCallback OnObjectEntry;
	public event PopulationCallback OnObjectExit;

	/// <summary>
	/// Items that should never be triggered by this trigger (for various reasons)
	/// </summary>
	public List<GameObject> Exceptions = new List<GameObject>();

	public List<PopulationWatchInfo> LoadedObjects = new List<PopulationWatchInfo>();
	
	/// <summary>
	/// Counts as equal to a Collider2D when it wraps that same collider.
	/// </summary>
	public class PopulationWatchInfo : System.IEquatable<Collider2D>
	{
	
		public Collider2D Collider;
		public ForceSolver Solver;
		public float LastRelativeX;
		public PopulationWatchInfo(Collider2D collider)
		{
			Collider=collider;
			// Stays null when the collider's object has no ForceSolver.
			Solver = collider.gameObject.GetComponent<ForceSolver>();
		}
		
		public bool Equals(Collider2D other)
		{
			return Collider==other;
		}
	}
	

	public void OnTriggerEnter2D(Collider2D collision)
	{
        var chAct = collision.GetComponent<ChaseActor>();
		if (chAct != null) //we dont want look targets to trigger enter event for example
			return;

		// Accepts Characters-layer objects not tagged BodyHead, plus every object on PlayerLayer
		// or Obstacles.
		if ((collision.gameObject.layer == LayerMask.NameToLayer("Characters") && string.Compare(collision.gameObject.tag, "BodyHead") != 0)// load only the locale Character Body (not Head)
		    || collision.gameObject.layer == LayerMask.NameToLayer("PlayerLayer")
		    || collision.gameObject.layer == LayerMask.NameToLayer("Obstacles"))  // load everything on Collidables  
		{
			// A collider already in the list is not added twice and raises no second entry event.
			if (Contains(collision)<0 && !Exceptions.Contains(collision.gameObject))
			{
				var newO=new PopulationWatchInfo(collision);

				LoadedObjects.Add(newO);

				if (OnObjectEntry != null)
					OnObjectEntry (newO);
			}
		}
	}
	
	public void OnTriggerExit2D(Collider2D collision)
	{
		// Colliders that were never added give -1 here and raise no exit event.
		int index=Contains(collision);
		if (index >= 0)
		{	
			var inf=LoadedObjects[index];
			
			LoadedObjects.RemoveAt(index);

			if (OnObjectExit != null)
			{
				OnObjectExit(inf);
			}
		}
	}

	/// <summary>
	/// Searches the list in order and returns the index of the entry wrapping this collider, or -1
	/// if none does.
	/// </summary>
	public int Contains(Collider2D coll)
	{
		for (int i=0;i<LoadedObjects.Count;i++)
		{
			if (coll==LoadedObjects[i].Collider)
				return i;
		}
		
		return -1;
	}
	
}
