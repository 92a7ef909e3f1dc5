// Stand-in for the Unity engine: YieldInstruction (base of what a coroutine can wait for).
namespace UnityEngine
{
    /// <summary>Base class of the instructions a coroutine can yield.</summary>
    public class YieldInstruction
    {
    }
}
