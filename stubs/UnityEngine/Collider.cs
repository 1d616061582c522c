// Stand-in for UnityEngine's Collider, BoxCollider, SphereCollider and PhysicMaterial (no physics engine here).
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public bool isTrigger { get; set; }

        public PhysicMaterial sharedMaterial { get; set; }
    }

    public class BoxCollider : Collider
    {
    }

    public class SphereCollider : Collider
    {
        public float radius { get; } = 0.5f;
    }

    public class PhysicMaterial : Object
    {
        public float dynamicFriction { get; set; }

        public float staticFriction { get; set; }
    }
}
