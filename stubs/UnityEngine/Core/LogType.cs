// Stand-in for the Unity engine: LogType (the kind of a console message).
namespace UnityEngine
{
    /// <summary>The kind of message passed to Application.logMessageReceived.</summary>
    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4
    }
}
