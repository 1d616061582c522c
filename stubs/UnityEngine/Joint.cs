// Stand-in for UnityEngine's joints and SoftJointLimit (no physics engine here: values are only kept).
namespace UnityEngine
{
    public struct SoftJointLimit
    {
        public float limit { get; set; }
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }

        public float breakForce { get; set; }

        public float breakTorque { get; set; }
    }

    public class FixedJoint : Joint
    {
    }

    public class ConfigurableJoint : Joint
    {
        public SoftJointLimit lowAngularXLimit { get; set; }

        public SoftJointLimit highAngularXLimit { get; set; }
    }
}
