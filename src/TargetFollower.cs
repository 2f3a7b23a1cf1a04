/*
 * Moves this object onto a target's position plus an offset, on either or both axes. This happens
 * every frame in play mode, and on each gizmo draw in the editor outside play mode. The settings
 * present at Start are saved and restored when a respawn begins, so runtime changes to what is
 * followed are undone on respawn.
 */
using UnityEngine;

public class TargetFollower : MyBehaviour {
    public bool CurrentlyFollowing;
    public bool FollowX = true;
    public bool FollowY = true;
    public Transform Target;
    public Vector2 Offset = new Vector2 (0, 0);

    /// <summary>
    /// Set only in Start, so the gizmo path stops moving the object once play mode has begun.
    /// </summary>
    private bool CurrentlyInPlayMode = false;
    private bool OriginalCurrentlyFollowing;
    private bool OriginalFollowX;
    private bool OriginalFollowY;
    private Transform OriginalTarget;
    private Vector2 OriginalOffset;
	
	public override void Start () {
        base.Start();
        OriginalCurrentlyFollowing = CurrentlyFollowing;
        OriginalFollowX = FollowX;
        OriginalFollowY = FollowY;
        OriginalTarget = Target;
        OriginalOffset = Offset;
        CurrentlyInPlayMode = true;
    }

    public override void Update()
    {
        base.Update();
        FollowTarget();
    }

    private void OnDrawGizmos()
    {
        if (!CurrentlyInPlayMode)
        {
            Log("Following target in OnDrawGizmos");
            FollowTarget();
        }
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<RespawnStartsEvent>(OnRespawnStarts);
    }

    private void OnRespawnStarts(EventContextBase context)
    {
        CurrentlyFollowing = OriginalCurrentlyFollowing;
        FollowX = OriginalFollowX;
        FollowY = OriginalFollowY;
        Target = OriginalTarget;
        Offset = OriginalOffset;
    }

    private void FollowTarget() {
        if (CurrentlyFollowing && Target != null) {
            Vector2 newPosition = Target.position;
            // Disabled axes keep the current coordinate, so the offset added below is taken off
            // them first.
            if (!FollowX) {
                // Example: with the object at x 5 and Offset.x 2, newPosition.x becomes 3, and
                // adding the offset back yields 5, so x stays put.
                newPosition.x = transform.position.x - Offset.x;
            }
            if (!FollowY) {
                newPosition.y = transform.position.y - Offset.y;
            }
            transform.position = newPosition + Offset;
        }
    }
}
