/*
 * Enables or disables a squash damager each fixed step, depending on whether the moving platform's
 * direction agrees with Direction on each axis whose component is larger than 0.1.
 */
using UnityEngine;

public class DamagerDirectionEnabler : MyBehaviour
{
    public MovingPlatformSystemHub PlatformFollowing;
    public Vector2 Direction;
    public SquashDamageSystemHub Damager;

    private bool AllowX;
    private bool AllowY;

    public override void Start()
    {
        base.Start();
        AllowX = Mathf.Abs(Direction.x) > 0.1f;
        AllowY = Mathf.Abs(Direction.y) > 0.1f;
    }

    public override void PausableFixedUpdate()
    {
        base.PausableFixedUpdate();

        var d = PlatformFollowing.MovementDirection;
        bool move = true;

        if (AllowX)
        {
            // An axis agrees when the product is zero or positive: Direction (1,0) against motion
            // (-2,0) gives -2, so the damager is disabled; with no axis allowed it stays enabled.
            move = Direction.x * d.x >= 0;
        }

        if (AllowY)
        {
            move &= Direction.y * d.y >= 0;
        }

        if (Damager.Enabled && !move)
        {
            Damager.Enabled = false;
        }
        else if (!Damager.Enabled && move)
        {
            Damager.Enabled = true;
        }
    }
}
