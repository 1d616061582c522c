// Stand-in for UnityEngine's Rect (nothing is drawn here, so nothing reads one).
namespace UnityEngine
{
    public struct Rect
    {
        public Rect(float left, float top, float width, float height)
        {
        }
    }
}
