/*
 * Event context holding a Camera and, as CameraTransform, the transform of the source behaviour.
 */
using UnityEngine;

public class CameraMovesContext : EventContextBase
{
    public CameraMovesContext(MyBehaviour eventSource, Camera camera) : base(eventSource)
    {
        CameraTransform = eventSource.transform;
        Camera = camera;
    }

    public Transform CameraTransform { get; set; }
    public Camera Camera { get; set; }
}
