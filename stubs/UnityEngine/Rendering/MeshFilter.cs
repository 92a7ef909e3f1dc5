// Stand-in for the Unity engine: MeshFilter (hands a mesh to the renderer on the same object).
namespace UnityEngine
{
    /// <summary>Holds the mesh that the MeshRenderer on the same object draws.</summary>
    public sealed class MeshFilter : Component
    {
        // Serialized, so that Instantiate copies the mesh reference as Unity does.
        [SerializeField] private Mesh _sharedMesh;

        /// <summary>The mesh, possibly shared with other objects.</summary>
        public Mesh sharedMesh
        {
            get { return _sharedMesh; }
            set { _sharedMesh = value; }
        }
    }
}
