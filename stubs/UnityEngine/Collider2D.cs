// Stand-in for UnityEngine's Collider2D and CircleCollider2D (no physics engine here).
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; }
    }
}
