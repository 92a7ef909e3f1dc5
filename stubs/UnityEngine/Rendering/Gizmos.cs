// Stand-in for the Unity engine: Gizmos (editor drawing, no-ops).
namespace UnityEngine
{
    /// <summary>Editor scene-view drawing; calls do nothing here, the colour is kept.</summary>
    public static class Gizmos
    {
        /// <summary>Colour for the following gizmo calls.</summary>
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        /// <summary>Draws a wireframe box (no-op).</summary>
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
