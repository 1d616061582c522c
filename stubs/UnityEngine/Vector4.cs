// Stand-in for UnityEngine's Vector4 (engine not available here).
namespace UnityEngine
{
    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
    }
}
