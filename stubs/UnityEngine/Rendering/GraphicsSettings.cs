// Stand-in for the Unity engine: GraphicsSettings and RenderPipelineAsset.
namespace UnityEngine.Rendering
{
    /// <summary>Base class of render pipeline assets.</summary>
    public abstract class RenderPipelineAsset : ScriptableObject
    {
    }

    /// <summary>Project-wide graphics settings.</summary>
    public static class GraphicsSettings
    {
        /// <summary>The render pipeline asset of the project (null for the built-in pipeline).</summary>
        public static RenderPipelineAsset defaultRenderPipeline { get; set; }

        /// <summary>The render pipeline in use: the default one (there are no quality-level overrides here).</summary>
        public static RenderPipelineAsset currentRenderPipeline => defaultRenderPipeline;
    }
}
