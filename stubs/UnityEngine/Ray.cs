// Stand-in for UnityEngine's Ray and RaycastHit (no physics engine here: nothing reads a ray, and no cast hits).
namespace UnityEngine
{
    public struct Ray
    {
    }

    public struct RaycastHit
    {
        public Collider collider { get; }

        public float distance { get; }

        public Vector3 point { get; }
    }
}
