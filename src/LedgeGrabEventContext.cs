/*
 * Carries a target point as a Vector3 and a platform position as a Vector2.
 */
using UnityEngine;

public class LedgeGrabEventContext : EventContextBase {
    public LedgeGrabEventContext(MyBehaviour source, Vector3 target, Vector2 platform) : base(source) {
        TargetPoint = target;
        PlatformPos = platform;
    }

    public Vector3 TargetPoint;
    public Vector2 PlatformPos;
}
