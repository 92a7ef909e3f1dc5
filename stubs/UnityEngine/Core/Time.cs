// Stand-in for the Unity engine: Time (frame time, advanced by EngineHost.Step).
namespace UnityEngine
{
    /// <summary>Time information of the current frame, set by the frame loop (EngineHost).</summary>
    public static class Time
    {
        /// <summary>Seconds since Play mode (or the scene) started, at the start of this frame.</summary>
        public static float time { get; internal set; }

        /// <summary>Seconds from the previous frame to this one.</summary>
        public static float deltaTime { get; internal set; }

        /// <summary>Like time, but never scaled.</summary>
        public static float unscaledTime { get; internal set; }

        /// <summary>Number of frames that have started.</summary>
        public static int frameCount { get; internal set; }

        // Host side (not Unity API): back to time zero, frame zero.
        internal static void ResetClock()
        {
            time = 0f;
            deltaTime = 0f;
            unscaledTime = 0f;
            frameCount = 0;
        }

        // Host side (not Unity API): starts a new frame of the given length.
        internal static void BeginFrame(float frameDeltaTime)
        {
            frameCount++;
            deltaTime = frameDeltaTime;
            time += frameDeltaTime;
            unscaledTime += frameDeltaTime;
        }
    }
}
