// Stand-in for UnityEngine's Collision and ContactPoint (no physics engine here).
namespace UnityEngine
{
    public struct ContactPoint
    {
        public Vector3 normal { get; }
    }

    public class Collision
    {
        public Collider collider { get; }

        /// <summary>
        /// Never set, so null; Unity fills in the contacts.
        /// </summary>
        public ContactPoint[] contacts { get; }

        public Vector3 relativeVelocity { get; }

        public GameObject gameObject
        {
            get { return collider != null ? collider.gameObject : null; }
        }

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }
    }
}
