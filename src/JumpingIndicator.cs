/*
 * Bobs the object back and forth in world space between TargetPosition+LocalStart and
 * TargetPosition+LocalEnd. Each fixed step moves Time toward 0 or toward SingleOscilationTime,
 * flips the direction at each end, and interpolates the position linearly.
 */
using UnityEngine;

public class JumpingIndicator : MyBehaviour {
    public Vector2      TargetPosition;
    public Vector2      LocalStart;
    public Vector2      LocalEnd;

    private float       Time;
    private bool        Rising;

    public bool         Enabled = true;
    public float        SingleOscilationTime = 1f;
    public override void FixedUpdate()
    {
        base.FixedUpdate();
        if (!Enabled)
            return;
        if(Rising)
        {
            Time += Timeline.fixedDeltaTime;
            if(Time > SingleOscilationTime)
            {
                Time = SingleOscilationTime;
                Rising = !Rising;
            }
        }
        else
        {
            Time -= Timeline.fixedDeltaTime;
            if (Time < 0f)
            {
                Time = 0f;
                Rising = !Rising;
            }
        }
        // For example, with SingleOscilationTime 1 and Time 0.25, the position is 75% start offset
        // plus 25% end offset. The Vector2 result puts z at 0.
        float f = Time / SingleOscilationTime;
        transform.position = TargetPosition + LocalStart * (1f - f) + LocalEnd * f;
    }
}
