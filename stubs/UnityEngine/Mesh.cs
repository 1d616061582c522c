// Stand-in for UnityEngine's Mesh, MeshFilter and CombineInstance (no geometry here).
namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }

        public Matrix4x4 transform { get; set; }
    }

    public class Mesh : Object
    {
        public int vertexCount { get; private set; }

        public Color[] colors { get; set; }

        /// <summary>
        /// Only sums the vertex counts; unlike Unity, no geometry is merged and transforms are
        /// ignored.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes)
        {
            vertexCount = 0;
            foreach (CombineInstance instance in combine)
            {
                vertexCount += instance.mesh.vertexCount;
            }
        }
    }

    public class MeshFilter : Component
    {
        private Mesh _mesh;

        public Mesh mesh
        {
            get { return _mesh ?? (_mesh = new Mesh()); }
            set { _mesh = value; }
        }

        public Mesh sharedMesh
        {
            get { return _mesh; }
        }
    }
}
