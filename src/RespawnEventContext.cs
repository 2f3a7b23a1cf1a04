/*
 * Event context carrying the active respawn point hub and whether the respawn is a checkpoint
 * respawn, both set by the constructor.
 */
using UnityEngine;

public class RespawnEventContext : EventContextBase
{
    public RespawnEventContext(MyBehaviour eventSource, RespawnPointSystemHub currentlyActiveRespawnPoint, bool checkpoint) : base(eventSource)
    {
        CurrentlyActiveRespawnPoint = currentlyActiveRespawnPoint;
        CheckpointRespawn = checkpoint;
    }

    public bool CheckpointRespawn;

    public RespawnPointSystemHub CurrentlyActiveRespawnPoint { get; set; }
}
