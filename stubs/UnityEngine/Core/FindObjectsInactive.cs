// Stand-in for the Unity engine: FindObjectsInactive (whether the Find*ObjectByType calls see inactive objects).
namespace UnityEngine
{
    /// <summary>Whether the object searches include components on inactive GameObjects.</summary>
    public enum FindObjectsInactive
    {
        Exclude = 0,
        Include = 1
    }
}
