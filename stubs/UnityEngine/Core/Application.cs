// Stand-in for the Unity engine: Application (Play-mode state, platform, data folder, log event).
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>Run-time information about the application.</summary>
    public static class Application
    {
        /// <summary>Environment variable that names the folder persistentDataPath answers.</summary>
        const string PersistentDataPathVariable = "UNITY_STANDIN_PERSISTENT_DATA_PATH";

        /// <summary>Receives every message logged through Debug.</summary>
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Raised for every message logged through Debug.</summary>
        public static event LogCallback logMessageReceived;

        /// <summary>True in Play mode (after EngineHost.EnterPlayMode, until Quit or NewScene).</summary>
        public static bool isPlaying => SceneRuntime.IsPlaying;

        /// <summary>The platform the host says the application runs on (EngineHost.Platform).</summary>
        public static RuntimePlatform platform => EngineHost.Platform;

        /// <summary>
        /// Folder for data that outlives a run: the folder named by the environment variable
        /// UNITY_STANDIN_PERSISTENT_DATA_PATH when it is set (read on every call), else
        /// ~/.local/share/unity-standin.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string configured = Environment.GetEnvironmentVariable(PersistentDataPathVariable);
                if (!string.IsNullOrEmpty(configured))
                {
                    return configured;
                }
                string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                return Path.Combine(home, ".local", "share", "unity-standin");
            }
        }

        // Host side (not Unity API): hands a logged message to the logMessageReceived handlers.
        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            LogCallback handlers = logMessageReceived;
            if (handlers == null)
            {
                return;
            }
            foreach (LogCallback handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(condition, stackTrace, type);
                }
                catch (Exception exception)
                {
                    // A failing handler must not stop the others nor log again (that could loop).
                    Console.Error.WriteLine("Exception in a logMessageReceived handler: " + exception);
                }
            }
        }
    }
}
