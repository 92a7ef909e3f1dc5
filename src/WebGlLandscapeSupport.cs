using UnityEngine;

namespace UltimateProceduralUnderwaterAndIslands
{
    /// <summary>
    /// Central switch for WebGL2 (WebGPU) tuning so editor and other platforms keep maximum quality.
    /// </summary>
    internal static class WebGlLandscapeSupport
    {
        /// <summary>Fewer chunks streamed per frame while web budgeting is active.</summary>
        public const int ChunksPerGenerateFrame = 2;

        /// <summary>Fewer chunk mesh rebuilds per frame while web budgeting is active.</summary>
        public const int ChunkRebuildsPerFrame = 2;

        /// <summary>
        /// One physics collider bake per frame while web budgeting is active.
        /// </summary>
        public const int ColliderBakesPerFrame = 1;

        /// <summary>GPU grass/weed field rebuilds while digging on WebGL (seconds).</summary>
        public const float GrassDigUpdateInterval = 0.45f;

        /// <summary>
        /// True only in a built web player, never in the editor, even when the build target is Web.
        /// </summary>
        public static bool IsWebGlPlayer => Application.platform == RuntimePlatform.WebGLPlayer;

        /// <summary>
        /// WebGL uses WebGPU (Unity 6 always initializes it on this platform), so compute and async GPU
        /// readback are fully available; all landscape work in play mode can be spread across frames.
        /// </summary>
        public static bool ShouldSpreadGeneration => IsWebGlPlayer && Application.isPlaying;

        /// <summary>
        /// Does nothing off the web player. On the web it logs one error when compute shaders are
        /// missing, otherwise one info line about the budgets.
        /// </summary>
        public static void LogStartupDiagnostics(MonoBehaviour context)
        {
            if (!IsWebGlPlayer)
                return;

            if (!SystemInfo.supportsComputeShaders)
            {
                Debug.LogError(
                    "Ultimate Procedural Underwater And Islands: this browser/GPU does not support compute shaders, so digging and terrain " +
                    "generation will not work. In Unity 6 the only Web backend that runs compute shaders is WebGPU (WebGL2 cannot). Enable it " +
                    "in Project Settings → Player → Web → Other Settings → Graphics APIs: turn off Auto Graphics API and add/prioritise WebGPU, " +
                    "then open the build in a WebGPU-capable browser (e.g. recent Chrome or Edge).",
                    context);
                // Stops here so the budget message is not printed for a setup that cannot generate
                // terrain at all.
                return;
            }

            Debug.Log(
                "Ultimate Procedural Underwater And Islands (WebGL): runtime budgets applied — terrain generation and digging rebuilds use " +
                "asynchronous GPU readback (WebGPU has no synchronous readback) and are spread across frames, and GPU grass updates while " +
                "digging are slowed. For smoother play reduce Num Chunks / Num Points Per Axis or disable Landscape GPU Grass.",
                context);
        }
    }
}
