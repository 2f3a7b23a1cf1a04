/*
 * Keeps the objects loaded by the population overwatch riding on a platform. Each pausable fixed
 * tick it sets them onto the top of the sticking collider and, when StickHorizontal is set,
 * carries them sideways with the platform. UpdateObjectRelatives has to run before the platform
 * moves; it records each object's x offset from the platform so that PositionStickedObjects can
 * restore that offset afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectPlatformSticking : MyBehaviour
{
	public BoxCollider2D GroundStickingCollider;
	public bool StickHorizontal = true;
	public bool StickVertical = true;
	public AreaPopulationOverwatch PopulationOverwatch;
	public override void PausableFixedUpdate()
	{
		base.PausableFixedUpdate();
		if (this.PopulationOverwatch.LoadedObjects.Count > 0)
		{
			this.PositionStickedObjects();
		}
	}
	public void PositionStickedObjects()
	{
		List<AreaPopulationOverwatch.PopulationWatchInfo> loadedObjects = this.PopulationOverwatch.LoadedObjects;
		for (int i = 0; i < loadedObjects.Count; i++)
		{
			if (loadedObjects[i].Solver != null)
			{
				// Only objects whose next position is below the surface plus 0.25 units are
				// adjusted.
				if (loadedObjects[i].Solver.NextTickPos.y < this.GroundStickingCollider.bounds.max.y + 0.25f)
				{
					Vector2 vector = loadedObjects[i].Collider.transform.position;
					// An object is snapped down to the surface only when it is not rising at 0.5
					// or more. It is carried sideways only when its own horizontal movement is
					// under 0.5, so an object moving on its own keeps its own x.
					if (loadedObjects[i].Solver.Velocity.y < 0.5f)
					{
						// The shift puts the collider's bottom on the surface. For example, a top
						// at 3.0 and a bottom at 2.8 raise the object by 0.2.
						float heightOffset = this.GroundStickingCollider.bounds.max.y - loadedObjects[i].Collider.bounds.min.y;
						vector.y = loadedObjects[i].Collider.transform.position.y + heightOffset;
					}
					if (Mathf.Abs(loadedObjects[i].Solver.HorizontalMovement) < 0.5f)
					{
						vector.x = ((!this.StickHorizontal) ? loadedObjects[i].Collider.transform.position.x : (this.GroundStickingCollider.transform.position.x + loadedObjects[i].LastRelativeX));
					}
					loadedObjects[i].Collider.transform.position = vector;
				}
			}
			else
			{
				// Objects without a solver are always snapped to the surface and offset from the
				// platform transform position, as solver objects are.
				float heightOffset = this.GroundStickingCollider.bounds.max.y - loadedObjects[i].Collider.bounds.min.y;
				loadedObjects[i].Collider.transform.position = new Vector3((!this.StickHorizontal) ? loadedObjects[i].Collider.transform.position.x : (this.GroundStickingCollider.transform.position.x + loadedObjects[i].LastRelativeX), loadedObjects[i].Collider.transform.position.y + heightOffset);
			}
		}
	}
	public void UpdateObjectRelatives()
	{
		for (int i = 0; i < this.PopulationOverwatch.LoadedObjects.Count; i++)
		{
			this.PopulationOverwatch.LoadedObjects[i].LastRelativeX = this.PopulationOverwatch.LoadedObjects[i].Collider.transform.position.x - this.GroundStickingCollider.transform.position.x;
		}
	}
}
