// Stand-in for the Unity engine: Texture base class, TextureWrapMode and FilterMode.
namespace UnityEngine
{
    /// <summary>Base class of textures: size and sampling settings.</summary>
    public abstract class Texture : Object
    {
        /// <summary>Width in pixels.</summary>
        public virtual int width { get; protected set; }

        /// <summary>Height in pixels.</summary>
        public virtual int height { get; protected set; }

        /// <summary>How coordinates outside 0..1 are sampled.</summary>
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        /// <summary>How the texture is filtered when sampled.</summary>
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>Texture coordinate wrapping.</summary>
    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    /// <summary>Texture filtering.</summary>
    public enum FilterMode
    {
        Bilinear = 1
    }
}
