// Stand-in for the Unity engine: enums of UnityEngine.Rendering (ShadowCastingMode, IndexFormat, BlendMode, CullMode, CompareFunction).
namespace UnityEngine.Rendering
{
    /// <summary>Whether and how a renderer casts shadows.</summary>
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }

    /// <summary>Size of a mesh's indices.</summary>
    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1
    }

    /// <summary>Blend factors (the values shaders read from material integers).</summary>
    public enum BlendMode
    {
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10
    }

    /// <summary>Which faces are culled.</summary>
    public enum CullMode
    {
        Off = 0
    }

    /// <summary>Depth and stencil comparison functions.</summary>
    public enum CompareFunction
    {
        Always = 8
    }
}
