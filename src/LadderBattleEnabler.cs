/*
 * Looks up the bottom and top waypoints by name in the battle arena's navigation mesh at start,
 * then adds itself to the arena's ladder list.
 */
using UnityEngine;
using static NavigationMesh2D;
public class LadderBattleEnabler : MyBehaviour
{
    public LadderSystemHub TargetLadder;
    public string BottomPoint;
    public Waypoint BottomWaypoint;
    public string TopPoint;
    public Waypoint TopWaypoint;
    public BattleSystemHub BattleArena;

    public override void Start()
    {
        base.Start();
        // BattleArena must be assigned before Start runs, since every step here reads it.
        BottomWaypoint = BattleArena.NavMesh.GetWaypointByName(BottomPoint);
        TopWaypoint = BattleArena.NavMesh.GetWaypointByName(TopPoint);
        BattleArena.Ladders.Add(this);
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
    }
}
