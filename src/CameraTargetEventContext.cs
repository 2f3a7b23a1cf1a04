/*
 * Event context telling a ProCamera2DController what to follow: an array of targets or a single
 * transform, plus a camera mode, an influence weight, a boundary-constraint flag and an optional
 * callback.
 */
using UnityEngine;

public class CameraTargetEventContext : EventContextBase
{
    public Transform CameraTarget;
    public float Influence;
    public ProCamera2DController.CameraMode Mode;
    public bool BoundaryConstrained;
    public Transform[] Targets;
    public System.Action ResponseAction;


    /// <summary>
    /// Array form: CameraTarget stays null and Influence is 1.0; only this constructor defaults
    /// BoundaryConstrained to true.
    /// </summary>
    public CameraTargetEventContext(MyBehaviour source, Transform[] targets, System.Action response, ProCamera2DController.CameraMode mode = ProCamera2DController.CameraMode.FocusFixed, bool constrain = true) : base(source)
    {
        Targets = targets;
        ResponseAction = response;
        Mode = mode;
        Influence = 1.0f;
        BoundaryConstrained = constrain;
    }

    public CameraTargetEventContext(MyBehaviour source, Transform target, ProCamera2DController.CameraMode mode, float influence = 1.0f, bool constrained = false) : base(source)
    {
        CameraTarget = target;
        Influence = influence;
        Mode = mode;
        BoundaryConstrained = constrained;
    }

    /// <summary>
    /// Single target with a callback; BoundaryConstrained is never set here, so it stays false.
    /// </summary>
    public CameraTargetEventContext(MyBehaviour source, Transform target, System.Action response, ProCamera2DController.CameraMode mode = ProCamera2DController.CameraMode.FocusFixed) : base(source)
    {
        CameraTarget = target;
        Influence = 1.0f;
        Mode = mode;
        ResponseAction = response;
    }
}
