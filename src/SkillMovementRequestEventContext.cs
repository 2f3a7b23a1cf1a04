using UnityEngine;

/// <summary>
/// Asks the player actor to move to Target for a skill, calling Callback on arrival.
/// </summary>
public class SkillMovementRequestEventContext : EventContextBase
{
    public SkillMovementRequestEventContext(MyBehaviour source, NavigationMesh2D.Waypoint target, bool manualMovement, float speed, SkillControl.WaypointCallback callback) : base(source)
    {
        Target = target;
        ManualMovement = manualMovement;
        Speed = speed;
        Callback = callback;
    }

    public NavigationMesh2D.Waypoint Target;
    public bool ManualMovement;
    public float Speed;
    public SkillControl.WaypointCallback Callback;
}
