// Stand-in for the Unity engine: SystemInfo (what the device supports).
namespace UnityEngine
{
    /// <summary>Capabilities of the device the application runs on.</summary>
    public static class SystemInfo
    {
        /// <summary>Compute shaders are supported: the stand-in runs them through their CPU ports.</summary>
        public static bool supportsComputeShaders => true;
    }
}
