/*
 * Spawns PrefaabToSpawn once when its parent system hub dies, at this object's position plus
 * LocalOffset, under the dynamic objects parent.
 */
using UnityEngine;
using System;

public class SpawnOnDeath : MyBehaviour {

	public GameObject PrefaabToSpawn;
	public Vector2 LocalOffset;

	private bool Dead=false;

	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();
		
		this.Subscribe<ParentSystemHubDiesEvent>(OnSystemHubDies);

		this.Subscribe<RespawnStartsEvent>(OnRespawn);

	}

	void OnRespawn(EventContextBase context)
	{
		Dead=false;
	}

	private void OnSystemHubDies(EventContextBase context)
	{
		var cont=context as HealthChangesContext;
		// Deaths caused by Bloodsuck damage spawn nothing and leave Dead unset.
		if (cont.SourceOfChange==Ammo.DamageType.Bloodsuck)
			return; //we don't do anything with bloodsuck
		
		// Dead prevents a second spawn until RespawnStartsEvent clears it.
		if (!Dead)
		{
			Dead=true;

			Vector2 pos= (Vector2) transform.position;
			pos+=LocalOffset;

			Instantiate(PrefaabToSpawn, pos, Quaternion.Euler(0,0,0),MasksHolder.Instance.DynamicObjectsParent.transform);
		}
	}
}
