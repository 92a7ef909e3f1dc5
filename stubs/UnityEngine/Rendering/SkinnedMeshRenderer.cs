// Stand-in for the Unity engine: SkinnedMeshRenderer (no skinning, and no mesh).
namespace UnityEngine
{
    /// <summary>Renders a skinned mesh; nothing here gives it one, so its bounds are a point at its position.</summary>
    public sealed class SkinnedMeshRenderer : Renderer
    {
        internal override Mesh GetRenderedMesh()
        {
            return null;
        }
    }
}
