/*
 * Copies six constructor arguments unchanged onto public fields, with the EventContextBase source
 * alongside them.
 */
using UnityEngine;

/// <summary>
/// Wall-of-death settings: camera speed and direction, vertical follow, and the shake preset.
/// </summary>
public class WallOfDeathContext : EventContextBase
{
    public WallOfDeathContext(MyBehaviour source, float cameraMovementSpeed, int cameraMovementDirection, bool followPlayerY, bool useFixedY, float fixedYValue, string shakePresetName) : base(source)
    {
        CameraMovementSpeed = cameraMovementSpeed;
        CameraMovementDirection = cameraMovementDirection;
        FollowPlayerY = followPlayerY;
        UseFixedY = useFixedY;
        FixedYValue = fixedYValue;
        ShakePresetName = shakePresetName;
    }

    public float CameraMovementSpeed;
    /// <summary>
    /// A plain int: nothing here limits it to particular values.
    /// </summary>
    public int CameraMovementDirection;
    public bool FollowPlayerY;
    public bool UseFixedY;
    /// <summary>
    /// FixedYValue is stored whatever UseFixedY and FollowPlayerY are; nothing here ties the three
    /// together.
    /// </summary>
    public float FixedYValue;
    public string ShakePresetName;
}
