/*
 * Shows and animates arena hint overlays: meshes on the penetrable and solid hitbox layers, plus
 * cover and breakable-object meshes registered one at a time by other components. Start gathers
 * and hides the layer meshes. RegisterCoverObject and RegisterBreakableObject add single meshes,
 * and a registered breakable is taken out of the solid list. ToggleActionShow and ToggleForceShow
 * store flags and the current actor, then ShowHints decides which groups are visible. While any
 * group is shown, the MoveFill coroutine scrolls the texture offsets of the meshes and rebuilds
 * them on every fixed step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleArenaHintHelper : MyBehaviour
{
	/// <summary>
	/// Together with Pattern this sets the wrap period for UV offsets. With the defaults, 256 / 64
	/// gives a period of 4.
	/// </summary>
	public const float DisplayPattern = 256f;
	public float Pattern = 64f;

	/// <summary>
	/// Offset change per unit of timeline time. MoveFill multiplies it by the fixed step once, when
	/// the coroutine starts.
	/// </summary>
	public Vector2 MoveSpeed = new Vector2(-0.25f, 0f);

	public List<BattleArenaHintHelper.HintInfo> PenetrableHints;
	public List<BattleArenaHintHelper.HintInfo> SolidHints;
	public List<BattleArenaHintHelper.CoverHintInfo> CoverHints;
	public List<BattleArenaHintHelper.BreakableObjectHintInfo > BreakableHints;

	public Coroutine MoveCoroutine;
	
	/// <summary>
	/// ShowHints ORs ForceShow with each action flag, so a forced show overrides both action flags.
	/// </summary>
	private bool ForceShow;
	private bool ActionSolid;
	private bool ActionPenetrable;
	/// <summary>
	/// ToggleSolids reads this to decide which covers to show, so set it through ToggleActionShow
	/// or ToggleForceShow before showing solids.
	/// </summary>
	private Actor CurrentActor;

	public override void Start()
	{
		base.Start();
		
		// GetHintInfos skips renderers that are already in BreakableHints, so breakables in the
		// serialized list stay out of these layer lists.
		PenetrableHints = GetHintInfos(Utilities.GetObjectOfTypeOnLayerInChildren<MeshRenderer>(transform, LayerMask.NameToLayer("HitBoxPenetrable")));
		SolidHints = GetHintInfos(Utilities.GetObjectOfTypeOnLayerInChildren<MeshRenderer>(transform, LayerMask.NameToLayer("HitBoxSolid")));
		
		if (BreakableHints == null)
			BreakableHints = new List<BreakableObjectHintInfo> ();
		
		if (CoverHints == null)
			CoverHints = new List<CoverHintInfo> ();
		
		// Every layer hint starts hidden and only appears through ShowHints.
		for (int i = 0; i < PenetrableHints.Count; i++)
			{
			PenetrableHints[i].Renderer.enabled = false;
			}
		
		for (int i = 0; i < SolidHints.Count; i++)
			{
			SolidHints[i].Renderer.enabled = false;
			}
	}

	public void ToggleActionShow (bool solid, bool penetrable, Actor act)
		{
		ActionSolid = solid;
		ActionPenetrable = penetrable;
		CurrentActor = act;

		ShowHints ();
		}

	public void ToggleForceShow (bool show, Actor act)
		{
		ForceShow = show;
		CurrentActor = act;

		ShowHints ();
		}

	public void ToggleSolids (bool show)
		{
		for (int i = 0; i < SolidHints.Count; i++)
			{
			SolidHints[i].Renderer.enabled = show;
			}
		
		if (show)
			{
			for (int i = 0; i < CoverHints.Count; i++)
				{
					// Each cover is hidden first, so a cover shown for the previous actor
					// disappears unless it also applies to the current one.
					CoverHints[i].Renderer.enabled = false;
					if (!CoverHints[i].Cover.BlocksActor (CurrentActor))
						{
						continue;
						}
					
					// A cover is shown only when it blocks the current actor and that actor is not
					// standing on the cover's center waypoint.
					if (CurrentActor.CurrentWaypoint != CoverHints[i].Cover.CenterWaypoint) 
						{
						CoverHints[i].Renderer.enabled = true;
						}
				}

			for (int i = 0; i < BreakableHints.Count; i++)
				{
					if (!BreakableHints[i].BreakableObject.Alive)
						{
						continue;
						}

					// This branch only switches breakables on, and only those still alive.
					BreakableHints[i].Renderer.enabled = true;
				}
			}
		else
			{
			for (int i = 0; i < CoverHints.Count; i++)
				{
					CoverHints[i].Renderer.enabled = false;
				}

			for (int i = 0; i < BreakableHints.Count; i++)
				{
					BreakableHints[i].Renderer.enabled = false;
				}
			}
		}

	public void TogglePenetrable (bool show)
		{
		for (int i = 0; i < PenetrableHints.Count; i++)
			{
			PenetrableHints[i].Renderer.enabled = show;
			}
		}

	private void ShowHints ()
		{
		if (ForceShow || ActionSolid)
			{
			ToggleSolids (true);
			}
		else
			{
			ToggleSolids (false);
			}

		if (ForceShow || ActionPenetrable)
			{
			TogglePenetrable (true);
			}
		else
			{
			TogglePenetrable (false);
			}

		// The scroll runs while at least one group is shown. The null check keeps a second
		// coroutine from starting, and stopping clears the handle so a later show can restart it.
		if (ForceShow || ActionPenetrable || ActionSolid)
			{
			if (MoveCoroutine == null)
				{
				MoveCoroutine = StartCoroutine (MoveFill ());
				}
			}
		else 
			{
			if (MoveCoroutine != null)
				{
				StopCoroutine (MoveCoroutine);
				MoveCoroutine = null;
				}
			}
		}

	/// <summary>
	/// Turns renderers into hint entries. A renderer is dropped if it belongs to a registered
	/// breakable or has no Ferr2DT_PathTerrain, because MoveFill needs the terrain to scroll it.
	/// </summary>
	public List<BattleArenaHintHelper.HintInfo > GetHintInfos (List<MeshRenderer> data)
		{
		List<BattleArenaHintHelper.HintInfo> info = new List<BattleArenaHintHelper.HintInfo > ();

		for (int i = 0; i < data.Count; i++)
			{
				if (BreakableHints != null)
				{
					bool continueLoop = false;
					for (int j = 0; j < BreakableHints.Count; j++)
						{
							if (BreakableHints[j].Renderer == data[i])
								{
								continueLoop = true;
								break;
								}
						}

					if (continueLoop)
						{
						continue;
						}
				}

			BattleArenaHintHelper.HintInfo newInfo = new BattleArenaHintHelper.HintInfo ();
			Ferr2DT_PathTerrain terrain = data[i].GetComponent<Ferr2DT_PathTerrain> ();
			if (terrain == null) 
				{
				continue;
				}

			newInfo.Renderer = data[i];
			newInfo.Terrain = terrain;

			info.Add (newInfo);
			}

		return info;
		}

	public void RegisterCoverObject (TBCoverSystemHub cover)
		{
		if (CoverHints == null)
			{
			CoverHints = new List<CoverHintInfo> ();
			}
		
		// Only the first child renderer that is on the Covers layer and has a terrain is hidden
		// and registered. The break stops the search there.
		MeshRenderer[] renderers = cover.GetComponentsInChildren<MeshRenderer>();
		int solidLayer = LayerMask.NameToLayer("Covers");
		for (int i = 0; i < renderers.Length; i++)
			{
			if (renderers[i].gameObject.layer != solidLayer)
				{
				continue;
				}

			Ferr2DT_PathTerrain terrain = renderers[i].GetComponent<Ferr2DT_PathTerrain>();
			if (terrain == null)
				{
				continue;
				}

			renderers[i].enabled = false;

			CoverHintInfo coverInfo = new CoverHintInfo 
				{
				Renderer = renderers[i],
				Terrain = terrain,
				Cover = cover
				};
			
			CoverHints.Add (coverInfo);

			break;
			}
		}

	public void RegisterBreakableObject (BreakableObjectArenaEnabler enabler)
		{
		if (BreakableHints == null)
			{
			BreakableHints = new List<BreakableObjectHintInfo> ();
			}
		
		MeshRenderer[] renderers = enabler.GetComponentsInChildren<MeshRenderer>();
		for (int i = 0; i < renderers.Length; i++)
			{
				Ferr2DT_PathTerrain terrain = renderers[i].GetComponent<Ferr2DT_PathTerrain>();
			
				if (terrain == null)
				{
				continue;
				}

				// The solid entry with the same terrain is removed, so this mesh is toggled and
				// scrolled only as a breakable. At most one entry is removed.
				if (SolidHints != null)
					{
						for (int j = 0; j < SolidHints.Count; j++)
							{
							if (SolidHints[j].Terrain == terrain)
								{
								SolidHints.RemoveAt (j);
								break;
								}
							}
					}

				renderers[i].enabled = false;

				BreakableObjectHintInfo coverInfo = new BreakableObjectHintInfo 
					{
					Renderer = renderers[i],
					Terrain = terrain,
					BreakableObject = enabler
					};
			
				BreakableHints.Add (coverInfo);

				break;
			}
		}
	
	/// <summary>
	/// Scrolls every hint texture one step per fixed update until it is stopped. Penetrable and
	/// solid meshes move whether or not they are visible, while covers and breakables move only
	/// while enabled.
	/// </summary>
	public IEnumerator MoveFill ()
		{
		float Period = DisplayPattern / Pattern;
		// The wrap amount points against the movement. With MoveSpeed.x = -0.25 and a period of 4,
		// xSign is +4.
		float xSign = -Mathf.Sign (MoveSpeed.x) * Period;
		float ySign = -Mathf.Sign (MoveSpeed.y) * Period;
		Vector2 delta = MoveSpeed * Timeline.fixedDeltaTime;

		while (true)
			{
			for (int i = 0; i < PenetrableHints.Count; i++)
				{
				Vector2 newOffset = PenetrableHints[i].Terrain.uvOffset + delta;
				// When an offset passes the period it jumps back by one period. For example,
				// -4.005 plus 4 becomes -0.005.
				if (Mathf.Abs (newOffset.x) > Period)
					{
					newOffset.x += xSign;
					}

				if (Mathf.Abs (newOffset.y) > Period)
					{
					newOffset.y += ySign;
					}

				PenetrableHints[i].Terrain.uvOffset = newOffset;
				// The new offset only takes effect once the terrain mesh is rebuilt.
				PenetrableHints[i].Terrain.Build (true);
				}

			for (int i = 0; i < SolidHints.Count; i++)
				{
				Vector2 newOffset = SolidHints[i].Terrain.uvOffset + delta;
				if (Mathf.Abs (newOffset.x) > Period)
					{
					newOffset.x += xSign;
					}
				
				if (Mathf.Abs (newOffset.y) > Period)
					{
					newOffset.y += ySign;
					}
				
				SolidHints[i].Terrain.uvOffset = newOffset;
				SolidHints[i].Terrain.Build (true);
				}

			for (int i = 0; i < CoverHints.Count; i++)
				{
					if (!CoverHints[i].Renderer.enabled)
						{
						continue;
						}

				Vector2 newOffset = CoverHints[i].Terrain.uvOffset + delta;
				if (Mathf.Abs (newOffset.x) > Period)
					{
					newOffset.x += xSign;
					}
				
				if (Mathf.Abs (newOffset.y) > Period)
					{
					newOffset.y += ySign;
					}
				
				CoverHints[i].Terrain.uvOffset = newOffset;
				CoverHints[i].Terrain.Build (true);
				}

			for (int i = 0; i < BreakableHints.Count; i++)
				{
					if (!BreakableHints[i].Renderer.enabled)
						{
						continue;
						}

					Vector2 newOffset = BreakableHints[i].Terrain.uvOffset + delta;
					if (Mathf.Abs (newOffset.x) > Period)
						{
						newOffset.x += xSign;
						}
					
					if (Mathf.Abs (newOffset.y) > Period)
						{
						newOffset.y += ySign;
						}
					
					BreakableHints[i].Terrain.uvOffset = newOffset;
					BreakableHints[i].Terrain.Build (true);
				}

			yield return new WaitForFixedUpdate ();
			}
		}

	public class HintInfo 
		{
		public MeshRenderer Renderer;
		public Ferr2DT_PathTerrain Terrain;
		}

	public class CoverHintInfo : HintInfo
		{
		public TBCoverSystemHub Cover;
		}
	
	public class BreakableObjectHintInfo : HintInfo
		{
		public BreakableObjectArenaEnabler BreakableObject;
		}
	}
