/*
 * Slows movement along navigation links inside the circle instead of dealing damage. It gathers
 * the waypoints within Radius, then gives each link of setting type 0 whose two ends are both
 * inside a slow of strength Damage through the arena's SlowControl. TargetsFound counts the slows
 * added, and the slows are only shown if at least one was added.
 */
using System.Collections.Generic; 
using UnityEngine;

public class BattleArenaAreaSlower : BattleArenaAreaDamager
{
    public int TargetsFound;

    public override void DealDamage()
    {
        List<NavigationMesh2D.Waypoint> WaypointsInArea = new List<NavigationMesh2D.Waypoint>();
        TargetsFound = 0;

        for (int i = 0; i < BattleArena.NavMesh.NavMeshPoints.Count; i++)
        {
            NavigationMesh2D.Waypoint way = BattleArena.NavMesh.NavMeshPoints[i];
            if (IsInCircle(way.Position))
            {
                WaypointsInArea.Add(way);
            }
        }

        for (int i = 0; i < WaypointsInArea.Count; i++)
        {
            for (int j = 0; j < WaypointsInArea[i].Links.Count; j++)
            {
                if (WaypointsInArea[i].Links[j].Setting.Type != 0)
                {
                    continue;
                }

                // If connected waypoint is inside circle too, apply slow
                if (WaypointsInArea.Contains(WaypointsInArea[i].Links[j].Other(WaypointsInArea[i])))
                {
                    TargetsFound += 1;
                    BattleArena.SlowControl.AddSlow(WaypointsInArea[i].Links[j], this.Damage, true);
                }
            }
        }

        if (TargetsFound > 0)
        {
            BattleArena.SlowControl.ShowSlows();
        }
    }

    public bool IsInCircle(Vector2 vec)
    {
        // The test is inclusive: a point exactly Radius away counts as inside.
        return (((Vector2)this.transform.position - vec).magnitude <= Radius);
    }
}
