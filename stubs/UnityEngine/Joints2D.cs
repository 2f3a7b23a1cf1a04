// Stand-in for Unity's 2D joints (not Unity): Joint2D, AnchoredJoint2D, WheelJoint2D and JointMotor2D keep their
// settings; no joint is solved.
namespace UnityEngine
{
    public struct JointMotor2D
    {
        public float motorSpeed { get; set; }
        public float maxMotorTorque { get; set; }
    }

    public class Joint2D : Behaviour
    {
    }

    public class AnchoredJoint2D : Joint2D
    {
    }

    public sealed class WheelJoint2D : AnchoredJoint2D
    {
        public JointMotor2D motor { get; set; } = new JointMotor2D { maxMotorTorque = 10000f };
    }
}
