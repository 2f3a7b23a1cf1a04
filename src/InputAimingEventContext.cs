/*
 * Carries one aiming sample: a controller-connected flag, horizontal and vertical aim axes, and
 * optionally a world-space mouse position. Every member is a settable property.
 */
using UnityEngine;

public class InputAimingEventContext : EventContextBase {
    /// <summary>
    /// Controller form; WorldMousePosition is not assigned and stays Vector3.zero.
    /// </summary>
    public InputAimingEventContext(MyBehaviour eventSource, 
        bool isControllerConnected, 
        float aimHorizontal, 
        float aimVertical) : base(eventSource) {
        IsControllerConnected = isControllerConnected;
        AimHorizontal = aimHorizontal;
        AimVertical = aimVertical;
    }

    /// <summary>
    /// Same as the first overload plus the world-space cursor point.
    /// </summary>
    public InputAimingEventContext(MyBehaviour eventSource,
        bool isControllerConnected,
        float aimHorizontal, 
        float aimVertical, 
        Vector3 worldMousePosition) : base(eventSource) {
        IsControllerConnected = isControllerConnected;
        AimHorizontal = aimHorizontal;
        AimVertical = aimVertical;
        WorldMousePosition = worldMousePosition;
    }

    #region Getters/Setters
    public bool IsControllerConnected { get; set; }
    public Vector3 WorldMousePosition { get; set; }
    public float AimHorizontal { get; set; }
    public float AimVertical { get; set; }
    #endregion
}
