// Stand-in for the Unity engine: FindObjectsSortMode (order of Object.FindObjectsByType results).
namespace UnityEngine
{
    /// <summary>Whether Object.FindObjectsByType sorts its results.</summary>
    public enum FindObjectsSortMode
    {
        None = 0,
        InstanceID = 1
    }
}
