// Stand-in for the Unity engine: RuntimePlatform (what Application.platform answers).
namespace UnityEngine
{
    /// <summary>The platform the application runs on.</summary>
    public enum RuntimePlatform
    {
        LinuxEditor = 16,
        WebGLPlayer = 17
    }
}
