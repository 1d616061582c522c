// Stand-in for UnityEngine's Rigidbody and ForceMode (no physics engine here: values are only kept).
namespace UnityEngine
{
    public enum ForceMode
    {
        Impulse = 1
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }

        public Vector3 angularVelocity { get; set; }

        public float drag { get; set; }

        public float angularDrag { get; set; } = 0.05f;

        public float mass { get; } = 1f;

        public bool isKinematic { get; set; }

        public bool useGravity { get; set; } = true;

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        /// <summary>
        /// No simulation runs, so forces change nothing.
        /// </summary>
        public void AddForce(Vector3 force)
        {
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
        }

        public void AddRelativeTorque(Vector3 torque)
        {
        }
    }
}
