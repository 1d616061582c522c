// Stand-in for UnityEngine's Camera (nothing is rendered: screen and world points map one to one).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic { get; }

        public bool isOrthoGraphic
        {
            get { return orthographic; }
        }

        public float orthographicSize { get; set; } = 5f;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return position;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return position;
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray();
        }
    }
}
