/*
 * An enemy that flies between the navigation mesh's aerial waypoints and can neither be
 * bloodsucked nor use cover. NavigateToWaypoint plans an aerial path, caps its length by action
 * points, hands the steps to the movement controller's flying coroutine and charges AP.
 * MoveInstruction resolves an AI move target to an aerial waypoint and then calls
 * NavigateToWaypoint.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlyerActor : EnemyActor
{
	public override bool CanBeBloodsucked => false;

	public override bool CanUseCover => false;

	public override void NavigateToWaypoint(NavigationMesh2D navMesh, NavigationMesh2D.Waypoint dest, bool dropToGround = false, EnemyMovementController.FacingMode forceFace = EnemyMovementController.FacingMode.NoFlip)
	{
		List<NavigationMesh2D.NavigationInstruction> list = navMesh.FindPath(base.transform.position, dest.Position, Motion, BattleArena.SlowControl.ActiveSlows, dropToGround, BattleArena.GetTakenWaypoints(this), BattleArena.GetBlockingWaypoints(this), NavigationMesh2D.WaypointType.Aerial);
		if (list == null || list.Count == 0)
		{
			// With no path, the actor only reports it is out of cover; it does not move and is
			// charged no AP.
			this.Notify<UpdateCoverStatusEvent>(new ToggleEventContext(this, false), false);
			return;
		}
		int num = list.Count;
		// A first step within 0.5 units of the current position is not counted.
		if ((list[0].Destination - (Vector2)base.transform.position).magnitude < 0.5)
		{
			num--;
		}
		// Unless IgnoreAP is set, paths are cut to 2 * MoveSpeed steps.
		if (!IgnoreAP && num > 2 * MoveSpeed)
		{
			list = list.GetRange(0, 2 * MoveSpeed);
		}
		base.CurrentWaypoint = navMesh.GetClosestWaypoint(list[list.Count - 1].Destination, NavigationMesh2D.WaypointType.Aerial);
		// The AP cost rounds up: 5 steps at MoveSpeed 3 cost 2.
		num = Mathf.CeilToInt((float)num / (float)MoveSpeed);
		MovementController.AddInstrctions(list);
		MovementController.StartCoroutine(MovementController.MoveFlying(forceFace));
		StartCoroutine(ReachedTargetPositionQuery());
		if (!IgnoreAP)
		{
			CurrentAp -= num;
		}
		// IgnoreAP covers only a single navigation.
		IgnoreAP = false;
	}

	public override void MoveInstruction(AIInstruction instruct)
	{
		// With no waypoint name, the target position is matched to the first aerial point within
		// 0.5 units; otherwise names are compared case-insensitively. With no match, the actor
		// does not move.
		if (instruct.WaypointName == string.Empty)
		{
			NavigationMesh2D.Waypoint waypoint = null;
			for (int i = 0; i < BattleArena.NavMesh.AerialPoints.Count; i++)
			{
				if ((instruct.Target - BattleArena.NavMesh.AerialPoints[i].Position).magnitude < 0.5f)
				{
					waypoint = BattleArena.NavMesh.AerialPoints[i];
					break;
				}
			}
			if (waypoint != null)
			{
				NavigateToWaypoint(BattleArena.NavMesh, waypoint);
			}
			return;
		}
		NavigationMesh2D.Waypoint waypoint2 = null;
		for (int j = 0; j < BattleArena.NavMesh.AerialPoints.Count; j++)
		{
			if (string.Compare(BattleArena.NavMesh.AerialPoints[j].Name, instruct.WaypointName, ignoreCase: true) == 0)
			{
				waypoint2 = BattleArena.NavMesh.AerialPoints[j];
				break;
			}
		}
		if (waypoint2 != null)
		{
			NavigateToWaypoint(BattleArena.NavMesh, waypoint2);
		}
	}
}
