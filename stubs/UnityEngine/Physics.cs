// Stand-in for UnityEngine's Physics (no physics engine here: casts find nothing).
namespace UnityEngine
{
    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Ray ray)
        {
            return false;
        }

        public static RaycastHit[] RaycastAll(Ray ray)
        {
            return new RaycastHit[0];
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        /// <summary>
        /// Always empty here; Unity returns the colliders touching or inside the sphere.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return new Collider[0];
        }
    }
}
