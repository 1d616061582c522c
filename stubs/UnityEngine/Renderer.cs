// Stand-in for UnityEngine's Renderer, MeshRenderer and SkinnedMeshRenderer (nothing is drawn).
namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material _material;

        public bool enabled { get; set; } = true;

        public Material material
        {
            get { return _material ?? (_material = new Material((Shader)null)); }
            set { _material = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }
}
