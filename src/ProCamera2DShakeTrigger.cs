/*
 * On trigger entry, shakes the ProCamera2D camera with a named preset, or with the inline
 * parameters when the name is empty.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

/// <summary>
/// This script is responsible for shaking the camera
/// </summary>
public class ProCamera2DShakeTrigger : BaseTrigger
{
    /// <summary>
    /// Read only when CameraShakePresetName is empty; its Strength is cast to Vector2 for the call.
    /// </summary>
    public ShakePreset ShakeParameters;
    [Tooltip("Name of the shake Preset Used.")]
    public string CameraShakePresetName = string.Empty;

    protected override void EnteredTrigger()
    {
        base.EnteredTrigger();
        // Only an exactly empty name selects the inline parameters; any other value, including
        // whitespace, is passed as a preset name.
        if (CameraShakePresetName == string.Empty)
            ProCamera2DShake.Instance.Shake(
                ShakeParameters.Duration, (Vector2)ShakeParameters.Strength,
                ShakeParameters.Vibrato, ShakeParameters.Randomness, ShakeParameters.InitialAngle,
                ShakeParameters.Rotation, ShakeParameters.Smoothness, ShakeParameters.IgnoreTimeScale
                );
        else
            ProCamera2DShake.Instance.ShakeUsingPreset(CameraShakePresetName);
    }
}
