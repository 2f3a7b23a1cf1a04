/*
 * Turns area events from its own children into a kill notification sent to its parents. It stays
 * silent from the moment the player dies until the camera is ready again after respawn.
 */
using UnityEngine;

public class TouchKillerSystemHub : SystemHub
{
    public bool IsActive = true;

    /// <summary>
    /// Subscribe here for events
    /// </summary>
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnObjectTouchesKiller, this);
        Subscribe<PlayerDiesEvent>(OnPlayerDies);
        Subscribe<CameraReadyAfterRespawnEvent>(OnCameraReadyAfterRespawn);
    }

    /// <summary>
    /// Triggered when an object enters an area
    /// </summary>
    private void OnObjectTouchesKiller(EventContextBase context)
    {
        var c = (AreaEventContext)context;
        // Both entering and exiting reach this handler, and each sends the notification while
        // active.
        if (IsActive)
        {
            Notify<ObjectTouchesKillerEvent>(new ObjectTouchesKillerContext(this, c.ObjectSystemHub, true, false));
        }
    }

    private void OnPlayerDies(EventContextBase context)
    {
        IsActive = false;
    }

    private void OnCameraReadyAfterRespawn(EventContextBase context)
    {
        IsActive = true;
    }
}
