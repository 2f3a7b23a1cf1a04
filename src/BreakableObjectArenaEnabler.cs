/*
 * Ties a breakable object's health to the battle's navigation and ledge-grab data. Start registers
 * the object with ParentBattle, which must already be assigned by then. When a health change
 * reports zero or less, each listed nav link is switched to its named setting and rebuilt, and
 * each ledge blocker takes its break values. A respawn event puts links back on their Default
 * setting and blockers back on their original values. GetLink resolves the stored waypoint-name
 * pairs against ParentBattle's nav mesh for both paths.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Spine;

public class BreakableObjectArenaEnabler : MyBehaviour {
	public BoxCollider2D Collider;
	public Health HealthScript;
	[HideInInspector]
	public BattleSystemHub ParentBattle;
	[HideInInspector]
	public List<BattleBreakablePlatformSystemHub.LinkSettingInfo> NavMeshChanges;

	public bool Alive = true;
	public List<LedgeGrabBlockerInfo> LedgeGrabChange = new List<LedgeGrabBlockerInfo>();

	public override void Start() {
		base.Start();
		ParentBattle.RegisterBreakableObject(this);
	}

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
		this.Subscribe<HealthChangesEvent>(OnHealthChange);
        this.Subscribe<RespawnStartsEvent>(OnRespawn);
	}
  
    private void OnRespawn(EventContextBase context) {
		Alive = true;

		// Each link returns to the first setting flagged Default, and the scan stops after that
		// one rebuild. A link with no Default setting keeps whatever setting the break gave it.
		for (int i = 0; i < NavMeshChanges.Count; i++) {
			NavigationMesh2D.WaypointLink link = GetLink(NavMeshChanges[i]);
			if (link != null ) {
				for (int j = 0; j < link.LinkSettings.Count; j++) {
					if ( link.LinkSettings[j].Default) {
						link.CurrentSetting = j;  
                        ParentBattle.GridController.RebuildLink(link);
						break;
					}
				}
			}
		}

		for (int i = 0; i < LedgeGrabChange.Count; i++) {
			LedgeGrabChange[i].Blocker.LeftLedgeGrab = LedgeGrabChange[i].OriginalLeft;
			LedgeGrabChange[i].Blocker.RightLedgeGrab = LedgeGrabChange[i].OriginalRight;
		}
	}

	private void OnHealthChange(EventContextBase context) {

        HealthChangesContext changeContext = context as HealthChangesContext;

		// Only zero or below counts as broken. The ParentBattle check comes after Alive is
		// cleared, so without a battle the object is marked dead but no link or blocker changes.
		if (changeContext.CurrentHealth <= 0) {
			Alive = false;
			if (ParentBattle == null) {
				return;
			}
			for (int i = 0; i < NavMeshChanges.Count; i++) {
				NavigationMesh2D.WaypointLink link = GetLink(NavMeshChanges[i]);
				if (link != null ) {
					// There is no break here, so every setting whose name matches is applied and
					// rebuilt in turn. With duplicate names, the last match stays current.
					for (int j = 0; j < link.LinkSettings.Count; j++) {
						if (link.LinkSettings[j].SettingName == NavMeshChanges[i].SettingName) {
							link.CurrentSetting = j;
                            ParentBattle.GridController.RebuildLink(link);
						}
					}
				} else {
					Debug.Log("Link not found.");
				}
			}

			for (int i = 0; i < LedgeGrabChange.Count; i++) {
				LedgeGrabChange[i].Blocker.LeftLedgeGrab = LedgeGrabChange[i].LeftSetting;
				LedgeGrabChange[i].Blocker.RightLedgeGrab = LedgeGrabChange[i].RightSetting;
			}
		}
	}

	public void ShowHealthBar(bool show) {
        this.Notify<ShowHealthBarsEvent>(new ToggleEventContext(this, show));
	}

	/// <summary>
	/// The Health component is looked up once among the children and then cached. If none is found,
	/// the damage is dropped.
	/// </summary>
	public void DealDamge(int amount, Vector3 position, Ammo.DamageType type) {
		if (HealthScript == null) {
			HealthScript = GetComponentInChildren<Health>();
		}
		if (HealthScript != null) {
			HealthScript.Damage(amount, position, type, false);
		}
	}

	/// <summary>
	/// The match is by ordered names: FirstPoint must equal FirstWay and SecondPoint must equal
	/// SecondWay. A link stored the other way round therefore gives null, and the first match wins.
	/// </summary>
	public NavigationMesh2D.WaypointLink GetLink(BattleBreakablePlatformSystemHub.LinkSettingInfo info) {
		for (int i = 0; i < ParentBattle.NavMesh.NavigationLinks.Count; i++) {
			if (ParentBattle.NavMesh.NavigationLinks[i].FirstPoint.Name == info.FirstWay && ParentBattle.NavMesh.NavigationLinks[i].SecondPoint.Name == info.SecondWay) {
				return ParentBattle.NavMesh.NavigationLinks[i];
			}
		}
		return null;
	}

	[System.Serializable]
	public class LedgeGrabBlockerInfo {
		public LedgeGrabBlocker Blocker;
		public bool LeftSetting;
		public bool RightSetting;

		public bool OriginalLeft;
		public bool OriginalRight;
	}

}
