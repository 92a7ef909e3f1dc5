// Stand-in for the Unity engine: SendMessageOptions (whether a message without a receiver is an error).
namespace UnityEngine
{
    /// <summary>Whether GameObject.SendMessage reports an error when no script receives the message.</summary>
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }
}
