// Stand-in for the Unity engine: MeshFilter (hands a mesh to the renderer on the same object).
namespace UnityEngine
{
    /// <summary>Holds the mesh that the MeshRenderer on the same object draws.</summary>
    public sealed class MeshFilter : Component
    {
        // Serialized, so that Instantiate copies the mesh reference as Unity does.
        [SerializeField] private Mesh _sharedMesh;
        private Mesh _ownMesh;

        /// <summary>The mesh, possibly shared with other objects.</summary>
        public Mesh sharedMesh
        {
            get { return _sharedMesh; }
            set { _sharedMesh = value; }
        }

        /// <summary>
        /// This filter's own mesh: a shared mesh is duplicated on first access (an empty mesh is
        /// created when there is none), as Unity does.
        /// </summary>
        public Mesh mesh
        {
            get
            {
                if (_sharedMesh == null)
                {
                    _ownMesh = new Mesh();
                    _sharedMesh = _ownMesh;
                }
                else if (!ReferenceEquals(_sharedMesh, _ownMesh))
                {
                    _ownMesh = (Mesh)_sharedMesh.HostInstantiate();
                    _ownMesh.name = _sharedMesh.name + " Instance";
                    _sharedMesh = _ownMesh;
                }
                return _ownMesh;
            }
            set
            {
                _ownMesh = value;
                _sharedMesh = value;
            }
        }
    }
}
