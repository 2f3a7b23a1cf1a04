/*
 * A destructible piece of cover tied to two named waypoints and to the actor currently in it.
 * Start resolves both names, ignoring case, against the scene's NavigationMesh2D. A name with no
 * match leaves that waypoint null; if several points match, the last one wins. When health runs
 * out, the occupant is forced out of cover and the sprite changes.
 */
using UnityEngine;

public class Cover_Mockup : MonoBehaviour
{
    [HideInInspector]
    public NavigationMesh2D.Waypoint LeftWaypoint;
    [HideInInspector]
    public NavigationMesh2D.Waypoint RightWaypoint;

    public string LeftWaypointName;
    public string RightWaypointName;

    public SpriteRenderer Renderer;
    public Sprite DeadSprite;

    public int CurrentHealth = 3;

    public Actor_Mockup Used;

    public void Start()
    {
        var mesh = FindObjectOfType<NavigationMesh2D>();

        for (int i = 0; i < mesh.NavMeshPoints.Count; i++)
        {
            if (string.Compare(mesh.NavMeshPoints[i].Name, LeftWaypointName, true) == 0)
            {
                LeftWaypoint = mesh.NavMeshPoints[i];
            }
            if (string.Compare(mesh.NavMeshPoints[i].Name, RightWaypointName, true) == 0)
            {
                RightWaypoint = mesh.NavMeshPoints[i];
            }
        }
    }

    public void ModifyHealth(int dmg)
    {
        // The argument is added, so damage is passed as a negative number. At 0 or below, the
        // occupant's ExitCover restores its full collider before Used is cleared and the dead
        // sprite is shown.
        CurrentHealth += dmg;
        
        
        if (CurrentHealth <= 0)
        {
            CurrentHealth = 0;
            if (Used != null)
                Used.ExitCover();
            Exited();

            Renderer.sprite = DeadSprite;
        }
    }

    public void Entered(Actor_Mockup actor)
    {
        Used = actor;
    }

    public void Exited()
    {
        Used = null;
    }
}
