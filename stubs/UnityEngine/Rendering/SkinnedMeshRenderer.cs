// Stand-in for the Unity engine: SkinnedMeshRenderer (no skinning; bounds come from its mesh).
namespace UnityEngine
{
    /// <summary>Renders a skinned mesh; here its bounds are those of the unskinned mesh.</summary>
    public sealed class SkinnedMeshRenderer : Renderer
    {
        // Serialized, so that Instantiate copies the mesh reference as Unity does.
        [SerializeField] private Mesh _sharedMesh;

        /// <summary>The mesh this renderer skins.</summary>
        public Mesh sharedMesh
        {
            get { return _sharedMesh; }
            set { _sharedMesh = value; }
        }

        internal override Mesh GetRenderedMesh()
        {
            return sharedMesh;
        }
    }
}
