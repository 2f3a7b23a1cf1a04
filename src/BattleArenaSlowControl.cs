/*
 * Manages movement slows on navigation links, along with their optional honey sprites. Default
 * slows are stored by waypoint names and resolved by SetupDefaultSlows. Slows added at runtime go
 * into InProgress with transparent sprites, and ShowSlows fades them in. When the fade ends,
 * InProgress is cleared, sprites for every active slow are chosen from their neighbours, and
 * HoneyAddingFinishedEvent is raised.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleArenaSlowControl : MyBehaviour
{
	/// <summary>
	/// Inspector form of a default slow. The two waypoint names are looked up as Regular waypoints
	/// when the defaults are applied.
	/// </summary>
	[System.Serializable]
	public class SlowInfoSerialized
		{
		public string Way1;
		public string Way2;

		public int LinkIndex;
		public bool Foldout;

		public int Amount;
		public bool Honey;

		public SlowInfoSerialized (NavigationMesh2D.WaypointLink link, int index, int amount, bool honey)
			{
			Way1 = link.FirstPoint.Name;
			Way2 = link.SecondPoint.Name;
			LinkIndex = index;

			Amount = amount;
			Honey = honey;

			Foldout = false;
			}

		public override string ToString()
			{
			if (string.IsNullOrEmpty(Way1) && string.IsNullOrEmpty(Way2))
				{
				return "<Empty>";
				}

			return Way1 + " , " + Way2;
			}
		}

	public class SlowInfo
		{
		public NavigationMesh2D.WaypointLink TargetLink;
		public int SlowAmount;
		public SpriteRenderer SlowVisuals;

		public bool MonitorFoldout;

		public SlowInfo (NavigationMesh2D.WaypointLink link, int amount)
			{
			TargetLink = link;
			SlowAmount = amount;
			}
		}

	public BattleSystemHub BattleArena;
	public List<SlowInfoSerialized> DefaultSlows;

	/// <summary>
	/// Keyed by link, so each link holds at most one slow.
	/// </summary>
	public Dictionary<NavigationMesh2D.WaypointLink, SlowInfo> ActiveSlows;
	/// <summary>
	/// Links added since the last fade finished. ShowNewSlows fades exactly these and then clears
	/// the list.
	/// </summary>
	public List<NavigationMesh2D.WaypointLink> InProgress;

	public Coroutine ShowCoroutine;
	public float ShowTime = 0.8f;

	public override void Start ()
		{
		base.Start();

		InProgress = new List<NavigationMesh2D.WaypointLink>();
		ActiveSlows = new Dictionary<NavigationMesh2D.WaypointLink, SlowInfo >();
		}

	public void AddSlow (NavigationMesh2D.WaypointLink target, int amount, bool honey)
		{
		// do not need to add, update
		if (ActiveSlows.ContainsKey (target))
			{
			// For a link that already has a slow, only the amount changes. The honey flag is
			// ignored, and nothing is added to InProgress.
			ActiveSlows[target].SlowAmount = amount;
			return;
			}

		SlowInfo info = new SlowInfo (target, amount);
		CreateSlowVisuals (info);
		info.SlowVisuals.color = Color.clear;

		ActiveSlows.Add (target, info);
		InProgress.Add (info.TargetLink);

		// Sprites are chosen using only other links in the current batch. The final choice is made
		// across all active slows when the fade ends.
		SolveSpritesInProgress ();
		}

	public void SetupDefaultSlows ()
		{
		for (int i = 0; i < DefaultSlows.Count; i++)
			{
			NavigationMesh2D.Waypoint first = BattleArena.NavMesh.GetWaypointByName (DefaultSlows[i].Way1, NavigationMesh2D.WaypointType.Regular);
			NavigationMesh2D.Waypoint second = BattleArena.NavMesh.GetWaypointByName (DefaultSlows[i].Way2, NavigationMesh2D.WaypointType.Regular);

			if (first == null || second == null)
				{
				Debug.Log ("Waypoint " + first + " or " + second + " was not found.");
				continue;
				}

			NavigationMesh2D.WaypointLink link = first.GetLink (second);
			if (link == null)
				{
				Debug.Log ("Link " + first + " - " + second + " was not found.");
				continue;
				}

			SlowInfo info = new SlowInfo (link, DefaultSlows[i].Amount);

			// Defaults without honey slow the link but get no sprite. They appear at full opacity
			// at once, without a fade.
			if (DefaultSlows[i].Honey)
				{
				CreateSlowVisuals (info);
				}

			ActiveSlows.Add (link, info);
			}

		SolveSpritesOnFinish ();
		}
	
	/// <summary>
	/// Restarts the fade from zero, so any slows still fading are faded again together with the new
	/// ones.
	/// </summary>
	public void ShowSlows ()
		{
		if (ShowCoroutine != null)
			{
			StopCoroutine (ShowCoroutine);
			ShowCoroutine = null;
			}

		ShowCoroutine = StartCoroutine (ShowNewSlows());
		}

	public void ClearAllSlows ()
		{
		if (ShowCoroutine != null)
			{
			StopCoroutine (ShowCoroutine);
			}

		foreach (KeyValuePair<NavigationMesh2D.WaypointLink, SlowInfo> pair in ActiveSlows)
			{
			if (pair.Value.SlowVisuals != null)
				{
				Destroy (pair.Value.SlowVisuals.gameObject);
				}
			}

		ActiveSlows.Clear ();
		InProgress.Clear ();
		}

	/// <summary>
	/// The sprite sits at the link's midpoint, under the grid's sprite parent. Its direction is
	/// measured from the waypoint with the smaller x, so it points rightwards along the link.
	/// </summary>
	public void CreateSlowVisuals (SlowInfo info)
		{
		GameObject obj = new GameObject("Slow visual", typeof(SpriteRenderer));
		Vector2 npcDirection = info.TargetLink.Direction (info.TargetLink.FirstPoint.Position.x < info.TargetLink.SecondPoint.Position.x ? info.TargetLink.FirstPoint : info.TargetLink.SecondPoint);

		obj.transform.parent = BattleArena.GridController.SpriteParent;
		Vector2 position = (info.TargetLink.FirstPoint.Position + info.TargetLink.SecondPoint.Position) / 2;
		obj.transform.position = position;
		// The angle is signed, so a downward-sloping link rotates the opposite way to an upward one.
		obj.transform.rotation = Quaternion.Euler (0f, 0f, Mathf.Atan2 (npcDirection.y, npcDirection.x) * Mathf.Rad2Deg);

		info.SlowVisuals = obj.GetComponent<SpriteRenderer>();
		info.SlowVisuals.sortingOrder = 60;
		}

	public void SolveSpritesInProgress ()
		{
		for (int i = 0; i < InProgress.Count; i++)
			{
			NavigationMesh2D.WaypointLink link = InProgress[i];
			SpriteRenderer visual = ActiveSlows[InProgress[i]].SlowVisuals;
			if (visual == null)
				{
				continue;
				}

			// A side counts when a neighbouring link exists there (key 0 or more), is of Normal
			// type, is in the current batch, and has a sprite. Honey on only the left gives
			// HoneyRight, honey on only the right gives HoneyLeft, and honey on both sides or
			// neither gives HoneyCenter.
			bool leftEnough = link.LeftWay.LeftKey >= 0 && link.LeftWay.LeftLink.Setting.Type == NavigationMesh2D.LinkType.Normal && InProgress.Contains (link.LeftWay.LeftLink) && ActiveSlows[link.LeftWay.LeftLink].SlowVisuals != null;
			bool rightEnough = link.RightWay.RightKey >= 0 && link.RightWay.RightLink.Setting.Type == NavigationMesh2D.LinkType.Normal && InProgress.Contains (link.RightWay.RightLink) && ActiveSlows[link.RightWay.RightLink].SlowVisuals != null;
			if (leftEnough && !rightEnough)
				{
				visual.sprite = SpriteManager.Instance.HoneyRight;
				}
			else if (!leftEnough && rightEnough)
				{
				visual.sprite = SpriteManager.Instance.HoneyLeft;
				}
			else if ((!leftEnough && !rightEnough) || (leftEnough && rightEnough))
				{
				visual.sprite = SpriteManager.Instance.HoneyCenter;
				}
			}
		}

	public void SolveSpritesOnFinish ()
		{
		foreach (KeyValuePair<NavigationMesh2D.WaypointLink, SlowInfo> pair in ActiveSlows)
			{
			NavigationMesh2D.WaypointLink link = pair.Key;
			SpriteRenderer visual = pair.Value.SlowVisuals;
			if (visual == null)
				{
				continue;
				}

			// Same rule as SolveSpritesInProgress, but the neighbours are looked up among all
			// active slows instead of the current batch.
			bool leftEnough = link.LeftWay.LeftKey >= 0 && link.LeftWay.LeftLink.Setting.Type == NavigationMesh2D.LinkType.Normal && ActiveSlows.ContainsKey (link.LeftWay.LeftLink) && ActiveSlows[link.LeftWay.LeftLink].SlowVisuals != null;
			bool rightEnough = link.RightWay.RightKey >= 0 && link.RightWay.RightLink.Setting.Type == NavigationMesh2D.LinkType.Normal && ActiveSlows.ContainsKey (link.RightWay.RightLink) && ActiveSlows[link.RightWay.RightLink].SlowVisuals != null;
			if (leftEnough && !rightEnough)
				{
				visual.sprite = SpriteManager.Instance.HoneyRight;
				}
			else if (!leftEnough && rightEnough)
				{
				visual.sprite = SpriteManager.Instance.HoneyLeft;
				}
			else if ((!leftEnough && !rightEnough) || (leftEnough && rightEnough))
				{
				visual.sprite = SpriteManager.Instance.HoneyCenter;
				}
			}
		}

	public IEnumerator ShowNewSlows()
		{
		float time = 0f;

		while (time < ShowTime)
			{
			// Alpha rises linearly over time. With ShowTime 0.8 and a fixed step of 0.02, alpha
			// reaches 0.5 after 20 steps and the loop ends after 40.
			float alpha = time / ShowTime;
			Color color = new Color(1f, 1f, 1f, alpha);

			for (int i = 0; i < InProgress.Count; i++)
				{
				SlowInfo infi = ActiveSlows[InProgress[i]];
				infi.SlowVisuals.color = color;
				}

			yield return new WaitForFixedUpdate();
			time += Timeline.fixedDeltaTime;
			}

		// The last step stops below 1, so the batch is set to opaque white explicitly.
		for (int i = 0; i < InProgress.Count; i++)
			{
			SlowInfo infi = ActiveSlows[InProgress[i]];
			infi.SlowVisuals.color = Color.white;
			}

		InProgress.Clear();
		ShowCoroutine = null;
		SolveSpritesOnFinish ();

		// Raised only after InProgress is cleared and the sprites are resolved, so listeners see
		// the finished layout.
		Notify<HoneyAddingFinishedEvent> (new EventContextBase(this), false);
		}
	}
