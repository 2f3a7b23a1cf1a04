/*
 * Tracks a turn-based actor's health, ammo, action points and cover state, and places it on a
 * NavigationMesh2D waypoint. Start caches the BoxCollider2D, so Start must run before EnterCover,
 * ExitCover, ModifyHealth or Center are used. Entering cover halves the collider height and
 * exiting doubles it back. Falling to zero health marks the actor dead, switches its collider off
 * and plays the death animation.
 */
using UnityEngine;
using Spine.Unity;

public class Actor_Mockup : MonoBehaviour
{ 
    [ReadOnly]
    public int CurrentHealth;
    [HideInInspector]
    public int CurrentAmmo;
    public string StartWaypoint;

    public NavigationMesh2D.Waypoint CurrentWaypoint;
    [HideInInspector]
    public TurnCounter_Mockup Parent;
    [HideInInspector]
    public Cover_Mockup ActiveCover;
    public GameObject ShotPrefab;
    public SkeletonAnimation Animation;
    public string DeathAnimationName;

    BoxCollider2D Collider;

    [HideInInspector]
    public bool Alive = true;//if false no more actions
    public int MaxHealth = 3;
    public int MaxAmmo = 6;

    public int Speed = 5;
    public float Force;
    public float TransitionSpeed = 4;

    public int MaxAPCount = 2;
    public int CurrentAPCount = 2;

    public bool FacingRight = true;

    /// <summary>
    /// Mid-height of the collider above the pivot. A height of 2 gives a point 1 unit up; in cover
    /// the height is 1, so the point is 0.5 up.
    /// </summary>
    public Vector3 Center => transform.position + new Vector3(0, Collider.size.y / 2);

    public virtual void Start()
    {
        CurrentHealth = MaxHealth;
        CurrentAmmo = MaxAmmo;

        Collider = gameObject.GetComponent<BoxCollider2D>();
    }

    public virtual void EnterCover(Cover_Mockup cover)
    {
        ActiveCover = cover;
        // Halving the height and then setting the offset to half of the new height keeps the box's
        // bottom at the pivot. Example: height 2 becomes 1 and offset.y becomes 0.5. Each call
        // halves again, so one ExitCover undoes only one EnterCover.
        Collider.size = new Vector2(Collider.size.x, Collider.size.y / 2);
        Collider.offset = new Vector2(Collider.offset.x, Collider.size.y / 2);
    }

    public virtual void ExitCover()
    {
        ActiveCover = null;
        Collider.size = new Vector2(Collider.size.x, Collider.size.y * 2);
        // The offset is computed from the already doubled height, so the bottom stays at the
        // pivot.
        Collider.offset = new Vector2(Collider.offset.x, Collider.size.y / 2);
    }

    public void InitActor(NavigationMesh2D mesh, TurnCounter_Mockup tc)
    {
        Parent = tc;

        // Named start: the first waypoint whose name matches, ignoring case, is used. If none
        // matches, the position and CurrentWaypoint stay unchanged.
        if (StartWaypoint != string.Empty)
        {
            for (int i = 0; i < mesh.NavMeshPoints.Count; i++)
            {
                if (string.Compare(mesh.NavMeshPoints[i].Name, StartWaypoint, true) == 0)
                {
                    transform.position = mesh.NavMeshPoints[i].Position;
                    CurrentWaypoint = mesh.NavMeshPoints[i];
                    break;
                }
            }
        }
        else
        {
            // No name given: the nearest waypoint by straight-line distance is chosen. The strict
            // < keeps the earlier index on ties. This branch reads index 0, so the mesh needs at
            // least one point.
            int ind = 0;
            float dist = ((Vector3)mesh.NavMeshPoints[0].Position - transform.position).magnitude;

            for (int i = 1; i < mesh.NavMeshPoints.Count; i++)
            {
                float curDist = ((Vector3)mesh.NavMeshPoints[i].Position - transform.position).magnitude; ;

                if (curDist < dist)
                {
                    ind = i; dist = curDist;
                }
            }

            CurrentWaypoint = mesh.NavMeshPoints[ind];
            transform.position = mesh.NavMeshPoints[ind].Position;
        }
    }

    public virtual TrainingShot Shoot()
    {
        // Only spends a round here and returns no shot; subclasses spawn the projectile. No lower
        // bound is applied to CurrentAmmo.
        CurrentAmmo--;

        return null;
    }

    public virtual void ModifyHealth(int change)
    {
        // Negative values damage and positive values heal, with no cap at MaxHealth. Reaching 0 or
        // less clamps health to 0 and plays the death animation once (loop false).
        CurrentHealth += change;

        if (CurrentHealth <= 0)
        {
            CurrentHealth = 0;
            Alive = false;

            Collider.enabled = false;

            Animation.AnimationState.SetAnimation(0, DeathAnimationName, false);
        }
    }
}
