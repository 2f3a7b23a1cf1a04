/*
 * Event context pairing a MiteActor with a NavigationMesh2D waypoint as its target, both set by
 * the constructor.
 */
using UnityEngine;

public class MiteJumpEventContext : EventContextBase
{
    public NavigationMesh2D.Waypoint TargetWaypoint;
    public MiteActor Actor;
    public MiteJumpEventContext(MyBehaviour source, NavigationMesh2D.Waypoint target, MiteActor actor) : base(source)
    {
        TargetWaypoint = target;
        Actor = actor;
    }
}
