// Stand-in for the Unity engine: MaterialPropertyBlock (only as a parameter type of Graphics calls).
namespace UnityEngine
{
    /// <summary>Per-draw property overrides; nothing in the project fills one, so it holds nothing.</summary>
    public sealed class MaterialPropertyBlock
    {
    }
}
