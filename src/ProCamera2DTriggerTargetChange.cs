using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

/// <summary>
/// This script will respond to OnTriggerEnter/Stay/Exit events and add/remove targets to ProCamera2D.
/// You can use this script with any collider by changing its Is Trigger option to true.
/// </summary>
public class ProCamera2DTriggerTargetChange : BaseTrigger
{
    public Transform Target;
    public Vector2 Influence;
    /// <summary>
    /// When set, every other target has its influence zeroed while the camera is in this trigger.
    /// </summary>
    public bool Exclusive = false;

    protected override void EnteredTrigger()
    {
        base.EnteredTrigger();

        // The influence pair is passed as horizontal then vertical.
        ProCamera2D.Instance.AddCameraTarget(Target, Influence.x, Influence.y);

        if (Exclusive)
        {
            for (int i = 0; i < ProCamera2D.Instance.CameraTargets.Count; i++)
            {
                if (ProCamera2D.Instance.CameraTargets[i].TargetTransform != Target)
                {
                    ProCamera2D.Instance.CameraTargets[i].TargetInfluenceH = 0f;
                    ProCamera2D.Instance.CameraTargets[i].TargetInfluenceV = 0f;
                }
            }
        }
    }

    protected override void ExitedTrigger()
    {
        base.ExitedTrigger();

        // The target is removed before influences are restored, so the loop below touches only the
        // remaining targets.
        ProCamera2D.Instance.RemoveCameraTarget(Target);

        if (Exclusive)
        {
            for (int i = 0; i < ProCamera2D.Instance.CameraTargets.Count; i++)
            {
                // Every remaining target gets full influence back, whatever values it had before
                // entry.
                ProCamera2D.Instance.CameraTargets[i].TargetInfluenceH = 1f;
                ProCamera2D.Instance.CameraTargets[i].TargetInfluenceV = 1f;
            }
        }
    }
}
