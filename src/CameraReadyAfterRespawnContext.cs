/*
 * Event context whose CameraTransform is taken from the source behaviour's own transform at
 * construction.
 */
using UnityEngine;

public class CameraReadyAfterRespawnContext : EventContextBase
{
    public CameraReadyAfterRespawnContext(MyBehaviour eventSource) : base(eventSource)
    {
        CameraTransform = eventSource.transform;
    }

    public Transform CameraTransform { get; set; }
}
