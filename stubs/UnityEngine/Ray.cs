// Stand-in for UnityEngine's Ray and RaycastHit (engine not available here).
namespace UnityEngine
{
    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; }

        public Vector3 direction { get; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; }

        public float distance { get; }

        public Vector3 point { get; }
    }
}
