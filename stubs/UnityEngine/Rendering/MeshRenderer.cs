// Stand-in for the Unity engine: MeshRenderer.
namespace UnityEngine
{
    /// <summary>Renders the mesh of the MeshFilter on the same object.</summary>
    public sealed class MeshRenderer : Renderer
    {
        internal override Mesh GetRenderedMesh()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            return filter != null ? filter.sharedMesh : null;
        }
    }
}
