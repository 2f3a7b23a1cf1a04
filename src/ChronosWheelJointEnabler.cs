/*
 * Scales a WheelJoint2D motor's speed by the Timeline timeScale, always relative to the motor
 * speed read when the joint was first cached, so repeated changes never compound.
 */
using UnityEngine;

/// <summary>
/// Super hacky class, because Chronos won't allow for body overrides for Wheel Joints (which is a necessity for background wheels).
/// </summary>
[DisallowMultipleComponent]
public class ChronosWheelJointEnabler : MyBehaviour
{
    WheelJoint2D ThisWheelJoint;

    /// <summary>
    /// This is the base speed that every scaled value is derived from; it is set only by
    /// CacheWheelJoint.
    /// </summary>
    float InitialMotorSpeed;
    float CurrentTimescale = 1.0f;

    public override void Start ()
    {
        base.Start();

        if (null != Timeline)
        {
            CurrentTimescale = Timeline.time;
        }
        CacheWheelJoint();
    }
	
	public override void Update ()
    {
        base.Update();

        if (null != Timeline && !Mathf.Approximately(CurrentTimescale, Timeline.timeScale))
        {
            if (null == ThisWheelJoint)
            {
                CacheWheelJoint();
            }
            if (null != ThisWheelJoint)
            {
                CurrentTimescale = Timeline.timeScale;

                // JointMotor2D is a struct, so the copy is edited and then assigned back; for
                // example, a base of 200 at timeScale 0.5 gives 100.
                JointMotor2D OldMotor2D = ThisWheelJoint.motor;
                OldMotor2D.motorSpeed = InitialMotorSpeed * Timeline.timeScale;
                ThisWheelJoint.motor = OldMotor2D;
            }
        }
	}

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
    }

    private void CacheWheelJoint()
    {
        ThisWheelJoint = this.GetComponent<WheelJoint2D>();
        if(null != ThisWheelJoint)
        {
            InitialMotorSpeed = ThisWheelJoint.motor.motorSpeed;
        }
    }
}
