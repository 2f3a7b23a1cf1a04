/*
 * Event context carrying the currently active respawn point hub, exactly as the caller passes it.
 */
using UnityEngine;

public class PlayerEntersRespawnPointContext: EventContextBase
{
    public PlayerEntersRespawnPointContext(MyBehaviour eventSource, RespawnPointSystemHub currentlyActiveRespawnPoint) : base(eventSource)
    {
        CurrentlyActiveRespawnPoint = currentlyActiveRespawnPoint;
    }

    public RespawnPointSystemHub CurrentlyActiveRespawnPoint { get; set; }
}
