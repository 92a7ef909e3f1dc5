// Stand-in for the Unity engine: GL immediate-mode drawing (no-ops).
namespace UnityEngine
{
    /// <summary>Immediate-mode line drawing; every call does nothing here.</summary>
    public static class GL
    {
        /// <summary>Mode for Begin: pairs of vertices are lines.</summary>
        public const int LINES = 1;

        /// <summary>Saves the matrices (no-op).</summary>
        public static void PushMatrix() { }

        /// <summary>Restores the matrices (no-op).</summary>
        public static void PopMatrix() { }

        /// <summary>Starts drawing primitives (no-op).</summary>
        public static void Begin(int mode) { }

        /// <summary>Ends drawing primitives (no-op).</summary>
        public static void End() { }

        /// <summary>Sets the current vertex colour (no-op).</summary>
        public static void Color(Color c) { }

        /// <summary>Submits a vertex (no-op).</summary>
        public static void Vertex(Vector3 v) { }
    }
}
