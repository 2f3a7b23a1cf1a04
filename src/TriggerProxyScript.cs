/*
 * Passes each OnTriggerEnter2D on this object to every listener that implements
 * ITriggerProxyReciever, using a cached cast list that is rebuilt when its size differs from
 * Listeners.
 */
using System.Collections.Generic;
using UnityEngine;

public class TriggerProxyScript : MyBehaviour {

	public List<MyBehaviour> Listeners=new List<MyBehaviour>();

	public List<ITriggerProxyReciever> CachedListeners=new List<ITriggerProxyReciever>();

	public override void Start()
	{
		base.Start();

		CacheListeners();
	}

	public void OnTriggerEnter2D(Collider2D collision)
	{
		// A listener added after Start makes the counts differ, which forces a rebuild before
		// dispatch.
		if (CachedListeners.Count!=Listeners.Count) //someone might have added something to proxy listeners
			CacheListeners();

		for (int i=0;i<CachedListeners.Count;i++)
		{
			CachedListeners[i].OnTrigger(collision);
		}
	}

	public void CacheListeners()
	{
		CachedListeners.Clear();
		for (int i=0;i<Listeners.Count;i++)
		{
			var cached=Listeners[i] as ITriggerProxyReciever;

			if (cached!=null)
				CachedListeners.Add(cached);
			else
			{
				// Listeners that do not implement the interface are removed from Listeners. The
				// i-- keeps the next element from being skipped: removing index 1 shifts the old
				// index 2 into slot 1, and that slot is checked next.
				Listeners.RemoveAt(i);
				i--;
			}
		}
	}
}
