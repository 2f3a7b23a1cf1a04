/// <summary>
/// Carries one NavigationMesh2D.Waypoint target, stored exactly as given to the constructor.
/// </summary>
public class WaypointAnnouncementEventContext : EventContextBase {
    public WaypointAnnouncementEventContext(MyBehaviour source, NavigationMesh2D.Waypoint way) : base(source) {
        TargetWaypoint = way;
    }

    // Public vars
    #region Getters/Setters
    public global::NavigationMesh2D.Waypoint TargetWaypoint;
    #endregion
}
