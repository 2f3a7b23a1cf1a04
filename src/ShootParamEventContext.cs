using UnityEngine;

/// <summary>
/// Aim for a skill shot along the aim path; the shooter fills in Shot.
/// </summary>
public class ShootParamEventContext : EventContextBase
{
    public ShootParamEventContext(MyBehaviour source, float pathParam, float aimingAngle, bool facingRight, Vector2 handPosition = default(Vector2)) : base(source)
    {
        PathParam = pathParam;
        AimingAngle = aimingAngle;
        FacingRight = facingRight;
        HandPosition = handPosition;
    }

    public float PathParam;
    public float AimingAngle;
    public bool FacingRight;
    public Vector2 HandPosition;
    public Bullet Shot;
}
